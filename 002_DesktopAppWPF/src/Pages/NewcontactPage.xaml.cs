/*
 * Shows a window for entering a new contact. The user picks an account, optional groups and an
 * avatar, and fills any number of typed phone, email, IM, address and company rows. The add button
 * packs these into one UserContactItems inside AddContact and closes with DialogResult true.
 * AccountsList_SelectionChanged fills GroupitemSource and nowGroups from the groups list, and a
 * TcpSendThread success handler appends a newly created group. A chosen avatar is kept as a JPEG
 * at Constant.TEMPPIC_ADDCON_FILE_PATH, which the constructor and the remove button clear and the
 * add button reads and deletes. Rows added in code get registered names of the form Section_N,
 * which the delete handler splits to find the section.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using GroupItem = DesktopAppWPF.Common.Contracts.GroupItem;

namespace DesktopAppWPF.Pages
{
    public partial class NewcontactPage : Window
    {


        /// <summary>
        /// Accounts offered in AccountsList. This is the caller's list itself, so when the
        /// constructor removes a SIM card account it is removed from the caller's list too.
        /// </summary>
        public List<ContactAccount> accounts;
        /// <summary>
        /// Widest measured label width, set by the constructor. Label widths, input widths and the
        /// combo margin of added rows all derive from it, so it must be set before any row is
        /// added.
        /// </summary>
        public double maxwid = 0;
        /// <summary>
        /// Group lists for every account, searched by account name and type when the account
        /// selection changes, when a group is created and when the Google default group is added on
        /// save.
        /// </summary>
        public List<GroupItem> groups;

        /// <summary>
        /// Groups of the currently chosen account. ContactAddbtn_Click maps ticked nodes back to
        /// these entries by title and GROUP_ID, and builds no group list at all while this is null.
        /// </summary>
        List<GroupInfo> nowGroups;

        /// <summary>
        /// Phone types for the Tel combo and for added phone rows. The key is what is saved as
        /// PHONE_TYPE, and 0 marks the custom entry.
        /// </summary>
        List<ContactType> cTypes = new List<ContactType>() 
        { 
        
            new ContactType(1, Languages.Resources.HomeTel),
            new ContactType(2, Languages.Resources.MobilePhone),
            new ContactType(3, Languages.Resources.WorkPhone),
            new ContactType(4, Languages.Resources.WorkFax),
            new ContactType(5, Languages.Resources.HomeFax),
            new ContactType(6, Languages.Resources.Pager),
            new ContactType(7, Languages.Resources.OtherPhone),
            new ContactType(8, Languages.Resources.RecallPhone),
            new ContactType(9, Languages.Resources.CarTel),
            new ContactType(10, Languages.Resources.WorkOperator),
            new ContactType(11, Languages.Resources.ISDN),
            new ContactType(12, Languages.Resources.Operator),
            new ContactType(13, Languages.Resources.OtherFax),
            new ContactType(14, Languages.Resources.WirelessDevices),
            new ContactType(15, Languages.Resources.Cable),
            new ContactType(16, Languages.Resources.TTYTDD),
            new ContactType(17, Languages.Resources.WorkMobilePhone),
            new ContactType(18, Languages.Resources.WorkPager),
            new ContactType(19, Languages.Resources.Assistant),
            new ContactType(20, Languages.Resources.MMS),
            new ContactType(0, Languages.Resources.Custom),
        };

        /// <summary>
        /// Email types; the keys become EMAIL_TYPE and 0 is the custom entry.
        /// </summary>
        List<ContactType> EmailTypes = new List<ContactType>()
        {
            new ContactType(1, Languages.Resources.FamilyMail),
            new ContactType(2, Languages.Resources.WorkMail),
            new ContactType(3, Languages.Resources.OtherMail),
            new ContactType(4, Languages.Resources.MobileMail),
            new ContactType(0, Languages.Resources.Custom),
        };

        /// <summary>
        /// IM types start at key 0 and use -1 for custom, so a SelectedValue of 1 picks the second
        /// entry here rather than the first.
        /// </summary>
        List<ContactType> ImTypes = new List<ContactType>()
        {
            new ContactType(0, Languages.Resources.AIM),
            new ContactType(1, Languages.Resources.MSN),
            new ContactType(2, Languages.Resources.Yahoo),
            new ContactType(3, Languages.Resources.Skype),
            new ContactType(4, Languages.Resources.QQ),
            new ContactType(5, Languages.Resources.Hangouts),
            new ContactType(6, Languages.Resources.ICQ),
            new ContactType(7, Languages.Resources.Jabber),
            new ContactType(-1, Languages.Resources.Custom),
        };


        /// <summary>
        /// Postal types; the keys become POSTAL_TYPE and 0 is the custom entry.
        /// </summary>
        List<ContactType> PostalTypes = new List<ContactType>()
        {
            new ContactType(1,Languages.Resources.HomeAddress ),
            new ContactType(2, Languages.Resources.WorkAddress),
            new ContactType(3, Languages.Resources.OtherAddress),
            new ContactType(0, Languages.Resources.Custom),
        };

        /// <summary>
        /// Organization types; the keys become ORG_TYPE and 0 is the custom entry.
        /// </summary>
        List<ContactType> OrganizationTypes = new List<ContactType>()
        {
            new ContactType(1, Languages.Resources.Company),
            new ContactType(2,Languages.Resources.Other),
            new ContactType(0, Languages.Resources.Custom),
        };

        /// <summary>
        /// Holds the result for whoever opens the window. ContactAddbtn_Click replaces its
        /// localContacts with a one-item list each time it saves.
        /// </summary>
        public ContactData AddContact = new ContactData();
        /// <summary>
        /// Group nodes bound to GroupList. Each node's IsSelected is read back when saving.
        /// </summary>
        ObservableNodeList GroupitemSource = new ObservableNodeList();
        /// <summary>
        /// a is the account list and b holds the group lists per account. unknownnum, when given,
        /// prefills the phone box.
        /// </summary>
        public NewcontactPage(List<ContactAccount> a,List<GroupItem> b,string unknownnum="")
        {
            InitializeComponent();
            // Removes any picture left at the temp path, because ContactAddbtn_Click takes the
            // file's existence to mean an avatar was chosen in this window.
            if (File.Exists(Constant.TEMPPIC_ADDCON_FILE_PATH))
            {
                File.Delete(Constant.TEMPPIC_ADDCON_FILE_PATH);
            }
            this.telNum.Text = unknownnum;
            // The success event is static on TcpSendThread, and the Unloaded handler detaches it
            // again.
            TcpSendThread.OnCommandSuccess += TcpSendThread_OnCommandSuccess;
            this.Unloaded += NewcontactPage_Unloaded;
            GroupList.ItemsSource = GroupitemSource;
            this.accounts = a;
            this.groups = b;
            // Only the first account whose type equals SIMCARD, ignoring case, is removed. The
            // break also keeps the index from moving past the item that shifts into the removed
            // slot.
            for (int i=0;i<accounts.Count;i++)
            {
                if (string.Equals(accounts[i].ACCOUNT_TYPE,Common.Constant.SIMCARD,StringComparison.OrdinalIgnoreCase))
                {
                    accounts.Remove(accounts[i]);
                    break;
                }
            }

            // The list shows ACCOUNT_NAME, and SelectedValue yields ACCOUNT_TYPE.
            AccountsList.ItemsSource = accounts;
            AccountsList.DisplayMemberPath = "ACCOUNT_NAME";
            AccountsList.SelectedValuePath = "ACCOUNT_TYPE";
            AccountsList.SelectedIndex = 0;

            // Each type combo shows Value and yields Key, the number later saved as a string.
            Tel.ItemsSource = this.cTypes;
            Tel.DisplayMemberPath = "Value";
            Tel.SelectedValuePath = "Key";
            // Each combo starts on the entry with key 1, which is the first listed type everywhere
            // except IM.
            Tel.SelectedValue = 1;

            Ma.ItemsSource = this.EmailTypes;
            Ma.DisplayMemberPath = "Value";
            Ma.SelectedValuePath = "Key";
            Ma.SelectedValue = 1;

            Im.ItemsSource = this.ImTypes;
            Im.DisplayMemberPath = "Value";
            Im.SelectedValuePath = "Key";
            Im.SelectedValue = 1;

            Ad.ItemsSource = this.PostalTypes;
            Ad.DisplayMemberPath = "Value";
            Ad.SelectedValuePath = "Key";
            Ad.SelectedValue = 1;

            Co.ItemsSource = this.OrganizationTypes;
            Co.DisplayMemberPath = "Value";
            Co.SelectedValuePath = "Key";
            Co.SelectedValue = 1;

            try
            {
                // Measures each section label in its own font so that the label column can take
                // the widest one.
                Size[] SizeCollection = new Size[] { 
            
                                                   MeasureText(this.TelText.Text,this.TelText.FontFamily,
                                                   this.TelText.FontStyle,this.TelText.FontWeight,this.TelText.FontStretch,this.TelText.FontSize), 
                                                   MeasureText(this.EmailText.Text,this.EmailText.FontFamily,
                                                   this.EmailText.FontStyle,this.EmailText.FontWeight,this.EmailText.FontStretch,this.EmailText.FontSize),
                                                   MeasureText(this.IMText.Text,this.IMText.FontFamily,
                                                   this.IMText.FontStyle,this.IMText.FontWeight,this.IMText.FontStretch,this.IMText.FontSize),
                                                   MeasureText(this.AddressText.Text,this.AddressText.FontFamily,
                                                   this.AddressText.FontStyle,this.AddressText.FontWeight,this.AddressText.FontStretch,this.AddressText.FontSize),
                                                   MeasureText(this.CompanyText.Text,this.CompanyText.FontFamily,
                                                   this.CompanyText.FontStyle,this.CompanyText.FontWeight,this.CompanyText.FontStretch,this.CompanyText.FontSize),
                                                   MeasureText(this.commentText.Text,this.commentText.FontFamily,
                                                   this.commentText.FontStyle,this.commentText.FontWeight,this.commentText.FontStretch,this.commentText.FontSize),
                                                   };

                // Keeps the largest width. For example, label widths 48, 63 and 55 leave maxwid at
                // 63.
                for (int i = 0; i < SizeCollection.Length; i++)
                {
                    Size size = SizeCollection[i];
                    maxwid = maxwid > size.Width ? maxwid : size.Width;
                }
                // All labels get the same width so the inputs start in one column.
                TelText.Width = maxwid;
                EmailText.Width = maxwid;
                IMText.Width = maxwid;
                AddressText.Width = maxwid;
                CompanyText.Width = maxwid;
                this.commentText.Width = maxwid;

                // Label plus input keep a fixed total of 457, or 606 for the note. With maxwid 63,
                // each input is 394 wide and the note box is 543.
                telNum.Width = 457 - maxwid;
                emailinput.Width = 457 - maxwid;
                IMinput.Width = 457 - maxwid;
                AddressInput.Width = 457 - maxwid;
                CompanyInput.Width = 457 - maxwid;
                notetext.Width = 606 - maxwid;
            }
            catch (Exception exc)
            {
                // Errors in measuring or sizing are only logged.
                MyDebug.WriteLine("NewContactPage err" + exc.Message);
            }
        }

        /// <summary>
        /// Adds up each character's advance width from the glyph typeface, scaled by the font size,
        /// and takes the largest advance height as the height. For example, advances of 0.5, 0.6
        /// and 0.5 at size 12 give a width of 19.2. If the typeface yields no glyph typeface it
        /// falls back to MeasureTextSize. Any exception, such as a character missing from the glyph
        /// map, returns 100 by 16.
        /// </summary>
        public static Size MeasureText(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            try
            {
                Typeface tf = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
                GlyphTypeface gtf;
                if (!tf.TryGetGlyphTypeface(out gtf))
                {
                    return MeasureTextSize(text, fontFamily, fontStyle, fontWeight, fontStretch, fontSize);
                }

                double totalWidth = 0;
                double totalHeight = 0;

                for (int n = 0; n < text.Length; n++)
                {
                    ushort glyphIndex = gtf.CharacterToGlyphMap[text[n]];
                    double width = gtf.AdvanceWidths[glyphIndex] * fontSize;
                    double height = gtf.AdvanceHeights[glyphIndex] * fontSize;
                    if (height > totalHeight)
                    {
                        totalHeight = height;
                    }

                    totalWidth += width;
                }

                return new Size(totalWidth, totalHeight);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Newcontactpage MeasureText err:" + e.Message);
                return new Size(100, 16);
            }
        }

        /// <summary>
        /// Fallback measure that lays the text out with FormattedText in the current culture, left
        /// to right. The brush does not affect the size.
        /// </summary>
        public static Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch), fontSize, Brushes.Black);
            return new Size(ft.Width, ft.Height);
        }


        private void TcpSendThread_OnCommandSuccess(CommandProcessArgs args)
        {
            // Reacts only to ContactGroup commands. Their payload is a GroupItem holding the new
            // group first in mGroupList and the account it belongs to.
            if (args.Cmd.Cmd == DeviceCmd.ContactGroup)
            {
                GroupItem upInfo = (GroupItem)args.Obj;
                ContactAccount ca = upInfo.mContactAccount;
                try
                {
                    // Dispatcher.Invoke runs the update on the window's thread, which owns
                    // GroupitemSource and the bound GroupList.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        // Adds the created group as an unticked node so it can be chosen at once.
                        Node node = new Node(upInfo.mGroupList[0].TITLE, upInfo.mGroupList[0].GROUP_ID, upInfo.mGroupList[0].SYSTEM_ID);
                        node.IsSelected = false;
                        this.GroupitemSource.Add(node);
                        if (groups == null)
                        {
                            return;
                        }
                        // Reloads nowGroups from the entry for the group's account, so saving
                        // matches ticks against that account's current list. The returns leave
                        // only the lambda, not the handler.
                        for (int i = 0; i < groups.Count; i++)
                        {
                            if (ca.ACCOUNT_NAME == groups[i].mContactAccount.ACCOUNT_NAME && ca.ACCOUNT_TYPE == groups[i].mContactAccount.ACCOUNT_TYPE)
                            {
                                this.nowGroups = groups[i].mGroupList;
                                return;
                            }
                        }
                        return;

                    }));
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("MusicPage-->TcpSendThread_OnCommandSuccess err, err info:" + ex);
                }
            }



        }

        /// <summary>
        /// Detaches from the static success event when the window unloads, so the handler no longer
        /// updates this window.
        /// </summary>
        private void NewcontactPage_Unloaded(object sender, RoutedEventArgs e)
        {
            TcpSendThread.OnCommandSuccess -= TcpSendThread_OnCommandSuccess;
        }

        /// <summary>
        /// Adds one more row (type ComboBox, TextBox, delete image) to a section. str must be the
        /// section panel's name, '_', and a number. The row and its image share that name, and
        /// DeletebtnClick splits it to find the section. A deleted row leaves a number below the
        /// count free, so a number still in use is raised until the name is free.
        /// </summary>
        private void AddStackPanel(StackPanel spl, List<ContactType> Source,string str)
        {

            try
            {
                // The search starts from the child count. If str is Mail_2, that name is still
                // registered and the panel holds 2 children, the loop tries Mail_3, then Mail_4 if
                // that is taken too.
                int index = spl.Children.Count;
                while (this.FindName(str) != null)
                {
                    str = spl.Name + "_" + (++index).ToString();
                }
                StackPanel spanel = new StackPanel();
                // The while loop above and DeletebtnClick both look this name up.
                spanel.Name = str;
                spanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                spanel.Margin = new Thickness(30, 5, 0, 0);

                ComboBox cbox = new ComboBox();
                cbox.Width = 140;
                cbox.Height = 26;
                // Moves the combo right by the measured label width, less 10.
                cbox.Margin = new Thickness(this.maxwid - 10, 0, 0, 0);
                cbox.ItemsSource = Source;
                cbox.DisplayMemberPath = "Value";
                cbox.SelectedValuePath = "Key";
                // Key 1 selects the first listed type, or the second for IM.
                cbox.SelectedValue = 1;

                TextBox tbx = new TextBox();
                tbx.VerticalContentAlignment = VerticalAlignment.Center;
                // Uses the same width rule as the constructor's inputs.
                tbx.Width = 457 - maxwid;
                tbx.Height = 26;
                tbx.FontSize = 13;
                tbx.Margin = new Thickness(10, 0, 0, 0);
                // Only phone rows get the KeyDown filter and the TextChanged letter check, and
                // input method editing is turned off for their box.
                if(spl.Name == "Telphone")
                {
                    tbx.KeyDown += this.KeyDown;
                    tbx.TextChanged += TextBox_TextChanged;
                    InputMethod.SetIsInputMethodEnabled(tbx, false);
                }

                Image image = new Image();
                // The image carries the row's name without being registered, so DeletebtnClick can
                // derive both the section and the row from it.
                image.Name = str;
                image.Margin = new Thickness(5, 0, 0, 0);
                image.Height = 23;
                image.MouseUp += DeletebtnClick;
                image.Source = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_pctool_deletebtn_n.png"));

                spanel.Children.Add(cbox);
                spanel.Children.Add(tbx);
                spanel.Children.Add(image);
                // Registering the row in the window's name scope lets FindName find it later. The
                // name must be unregistered when the row is removed, or it stays taken.
                this.RegisterName(spanel.Name, spanel);
                spl.Children.Add(spanel);

            }
            catch (Exception e)
            {

                MyDebug.WriteLine("NewContactpage err:" + e.Message);
            }
        }

        private void DeletebtnClick(object sender, MouseButtonEventArgs e)
        {
            // Splits the image name at '_'. For Mail_3 the section is Mail and the row is Mail_3.
            Image img = (Image)sender;
            string[] strs = img.Name.ToString().Split('_');

            // FindName on AddDetailinfo resolves through the name scope the rows were registered
            // in.
            StackPanel sPanel = this.AddDetailinfo.FindName(strs[0]) as StackPanel;
            StackPanel ssPanel = this.AddDetailinfo.FindName(img.Name) as StackPanel;

            sPanel.Children.Remove(ssPanel);

            // Unregistering after removal frees the name, such as Mail_3, for the next
            // AddStackPanel call.
            this.UnregisterName(ssPanel.Name);//解除StackPanel注册
        }

        //添加电话信息：
        private void Add_tel(object sender, MouseButtonEventArgs e)
        {
            // Proposes the child count as the row number, for example Telphone_2 when Telphone
            // holds two children. AddStackPanel raises the number if that name is taken.
            string num = "Telphone_" + Telphone.Children.Count.ToString();
            this.AddStackPanel(Telphone, cTypes, num);
        }


        private void Add_mail(object sender, MouseButtonEventArgs e)
        {
            // Email rows use EmailTypes, and the name is a first guess that AddStackPanel adjusts.
            string num = "Mail_" + Mail.Children.Count.ToString();
            this.AddStackPanel(Mail, EmailTypes, num);
        }

        private void Add_IM(object sender, MouseButtonEventArgs e)
        {
            // IM rows use ImTypes, and the name is adjusted the same way.
            string num = "IM_" + IM.Children.Count.ToString();
            this.AddStackPanel(IM, ImTypes, num);
        }

        /// <summary>
        /// 添加地址信息：
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_Address(object sender, MouseButtonEventArgs e)
        {
            // Address rows use PostalTypes, and the name is adjusted the same way.
            string num = "Address_" + Address.Children.Count.ToString();
            this.AddStackPanel(Address, PostalTypes, num);
        }


        /// <summary>
        /// 添加公司信息：
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_company(object sender, MouseButtonEventArgs e)
        {
            // Company rows use OrganizationTypes, and the name is adjusted the same way.
            string num = "Company_" + Company.Children.Count.ToString();
            this.AddStackPanel(Company, OrganizationTypes, num);
        }

        /// <summary>
        /// 取消按钮点击事件，关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes with DialogResult left unset, so AddContact is not filled.
            this.Close();
        }

        //选择图片
        private void ConImageSelected(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // Several files can be selected, but only FileName, the first one, is used below.
                Microsoft.Win32.OpenFileDialog od = new Microsoft.Win32.OpenFileDialog();
                od.Multiselect = true;
                od.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                od.Filter = Languages.Resources.ImgFile + "(*.jpg,*.png)|*.jpg;*.png";
                od.FilterIndex = 2;
                od.RestoreDirectory = true;
                if (od.ShowDialog() == true)
                {
                    // Reads the whole file, then decodes it at 72 by 72. A null bitmap means the
                    // decode failed and a message was already shown, so nothing is stored.
                    byte[] data = GetPictureData(od.FileName);

                    BitmapImage bitimage = ByteArrayToBitmapImage(data);

                    if (bitimage != null)
                    {
                        ContactAvatar.Source = bitimage;

                        //先图片保存到临时地址；    
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        // Re-encodes the decoded 72 by 72 image as JPEG at the temp path.
                        // ContactAddbtn_Click picks this file up as the avatar, and choosing
                        // another picture overwrites it.
                        encoder.Frames.Add(BitmapFrame.Create(bitimage));
                        FileStream fileStream = new FileStream(Constant.TEMPPIC_ADDCON_FILE_PATH, FileMode.Create, FileAccess.ReadWrite);
                        encoder.Save(fileStream);
                        fileStream.Close();
                        // Shows the remove button now that a picture is stored.
                        DeletePicbtn.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine("ConImageSelected err:" + exc.Message);
            }
        }

        /// <summary>
        /// 提取文件转换成字节数组；
        /// </summary>
        /// <param name="imagepath"></param>
        /// <returns></returns>
        public byte[] GetPictureData(string imagepath)
        {
            // Sizes the buffer to the file length and fills it with one Read call.
            FileStream fs = new FileStream(imagepath, FileMode.Open, FileAccess.Read);
            byte[] byteData = new byte[fs.Length];
            fs.Read(byteData, 0, byteData.Length);
            fs.Close();
            return byteData;
        }

        /// <summary>
        /// 流数据转换为BitmapImage
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;
            try
            {
                // DecodePixelHeight and DecodePixelWidth must be set between BeginInit and
                // EndInit. EndInit decodes the bytes and throws on data that is not an image,
                // which leads to the warning and a null result.
                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.DecodePixelHeight = 72;
                bmp.DecodePixelWidth = 72;
                bmp.StreamSource = new System.IO.MemoryStream(byteArray);
                bmp.EndInit();
            }
            catch (Exception e)
            {
                // Callers test for null to detect a failed decode.
                bmp = null;
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SelectOtherPic, true);
                MyDebug.WriteLine("ByteArrayToBitmapImage 4 err:" + e.Message);
            }
            return bmp;
        }

        public byte[] bitmapimagetobytearray(BitmapImage bmp)
        {
            // Returns the bytes of the stream the bitmap was loaded from, read from the start. It
            // returns null when there is no stream, the stream is empty or reading fails.
            // Disposing the BinaryReader also closes that stream.
            byte[] buffer = null;

            try
            {
                System.IO.Stream stream = bmp.StreamSource;

                if (stream != null && stream.Length > 0)
                {
                    stream.Position = 0;
                    using (System.IO.BinaryReader br = new System.IO.BinaryReader(stream))
                    {
                        buffer = br.ReadBytes((Int32)stream.Length);
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("bitmapimagetobytearray 4 err:" + e.Message);
            }
            return buffer;
        }

        /// <summary>
        /// 添加联系人列表：
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContactAddbtn_Click(object sender, RoutedEventArgs e)
        {

            // Builds one UserContactItems from the form section by section. It closes with
            // DialogResult true unless every field is empty and no group was ticked.
            try
            {
                UserContactItems item = new UserContactItems();
                ContactAccount ca = this.AccountsList.SelectedItem as ContactAccount;
                item.mContactAccount = ca;

                bool isChange = false;
                // Groups are collected only once an account's group list has been loaded into
                // nowGroups.
                if (GroupList.ItemsSource != null && this.nowGroups != null)
                {
                    item.mGroupList = new List<GroupInfo>();
                    // Each ticked node is matched to the nowGroups entry with the same title and
                    // GROUP_ID. A node with no match adds nothing.
                    foreach (Node node in (ObservableNodeList)GroupList.ItemsSource)
                    {
                        if (node.IsSelected)
                        {
                            foreach (GroupInfo child in this.nowGroups)
                            {
                                if (child.TITLE == node.Title && child.GROUP_ID == node.GROUP_ID)
                                {
                                    item.mGroupList.Add(child);
                                    break;
                                }
                            }
                        }
                    }
                    // isChange is set before the Google default group is added below, so that
                    // automatic group alone does not count as data entered.
                    if (item.mGroupList.Count > 0)
                    {
                        isChange = true;
                    }
                    if (ca != null)
                    {
                        // For a Google account, the group whose SYSTEM_ID equals SYSTEMIDCONTACTS
                        // is added unless it is already ticked. Only the first matching account
                        // entry and the first matching group are used.
                        if (string.Equals(ca.ACCOUNT_TYPE, Common.Constant.GOOGLEACCOUNT, StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (GroupItem grp in groups)
                            {
                                if (grp.mContactAccount.ACCOUNT_NAME == ca.ACCOUNT_NAME && grp.mContactAccount.ACCOUNT_TYPE == ca.ACCOUNT_TYPE)
                                {
                                    foreach (GroupInfo child in grp.mGroupList)
                                    {
                                        if (string.Equals(child.SYSTEM_ID, Constant.SYSTEMIDCONTACTS, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (item.mGroupList.Contains(child))
                                            {
                                                break;
                                            }
                                            item.mGroupList.Add(child);
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }

                }


                AvatorInfo AvatorInfoItem = new AvatorInfo();
                // A file at the temp path means a picture was chosen here. Its path, bytes and a
                // 72 by 72 bitmap go into the avatar, and then the file is deleted.
                if (System.IO.File.Exists(Constant.TEMPPIC_ADDCON_FILE_PATH))
                {
                    AvatorInfoItem.IMAGE_URI = Constant.TEMPPIC_ADDCON_FILE_PATH;
                    AvatorInfoItem.IMAGE = GetPictureData(Constant.TEMPPIC_ADDCON_FILE_PATH);
                    AvatorInfoItem.IMG = ByteArrayToBitmapImage(AvatorInfoItem.IMAGE);
                       System.IO.File.Delete(Constant.TEMPPIC_ADDCON_FILE_PATH); //安全删除图片
                }
                else
                {
                    // A null IMAGE is what the emptiness test below treats as no avatar.
                    AvatorInfoItem.IMAGE_URI = null;
                    AvatorInfoItem.IMAGE = null;
                 }
                item.mAvatorInfo = AvatorInfoItem;

                NameInfo NameInfoItem = new NameInfo();
                // The name is trimmed, so a name made only of spaces counts as empty.
                NameInfoItem.DISPLAY_NAME = this.ContactName.Text.Trim();

                item.mNameInfo = NameInfoItem;

                List<PhoneInfo> phones = new List<PhoneInfo>();

                // Each row gives its combo key as a string and its trimmed text. Rows with empty
                // text are dropped, so a blank row is never saved.
                foreach (StackPanel spl in Telphone.Children)
                {
                    PhoneInfo phoneinfo = new PhoneInfo();
                    foreach (UIElement ele in spl.Children)
                    {
                        if (ele is ComboBox)
                        {
                            ComboBox combox = ele as ComboBox;
                            phoneinfo.PHONE_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (ele is TextBox)
                        {
                            TextBox txtbox = ele as TextBox;
                            phoneinfo.PHONE_NUMBER = txtbox.Text.Trim();
                        }


                    }
                    if (!String.IsNullOrEmpty(phoneinfo.PHONE_NUMBER))
                    {
                        phones.Add(phoneinfo);
                    }

                }

                item.mPhoneList = phones;

                List<EmailInfo> emails = new List<EmailInfo>();

                // Email rows follow the same rule, giving EMAIL_TYPE and EMAIL_ADDRESS.
                foreach (StackPanel spl in Mail.Children)
                {
                    EmailInfo email = new EmailInfo();

                    foreach (UIElement ele in spl.Children)
                    {
                        if (ele is ComboBox)
                        {
                            ComboBox combox = ele as ComboBox;
                            email.EMAIL_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (ele is TextBox)
                        {
                            TextBox txtbox = ele as TextBox;
                            email.EMAIL_ADDRESS = txtbox.Text.Trim();
                        }
                    }
                    if (!string.IsNullOrEmpty(email.EMAIL_ADDRESS))
                    {
                        emails.Add(email);
                    }

                }

                item.mEmailList = emails;

                List<ImInfo> imInfos = new List<ImInfo>();

                // IM rows give PROTOCOL_TYPE from the IM key, where -1 stands for the custom
                // entry, and the trimmed text as PROTOCOL.
                foreach (StackPanel spl in IM.Children)
                {
                    ImInfo info = new ImInfo();
                    foreach (UIElement ele in spl.Children)
                    {
                        if (ele is ComboBox)
                        {
                            ComboBox combox = ele as ComboBox;
                            info.PROTOCOL_TYPE = combox.SelectedValue.ToString();
                        }
                        if (ele is TextBox)
                        {
                            TextBox txtbox = ele as TextBox;
                            info.PROTOCOL = txtbox.Text.Trim();
                        }
                    }
                    if (!string.IsNullOrEmpty(info.PROTOCOL))
                    {
                        imInfos.Add(info);
                    }

                }

                item.mImList = imInfos;

                List<PostalInfo> postalInfos = new List<PostalInfo>();

                // Each address row holds one line of text, stored as FORMATTED_ADDRESSED.
                foreach (StackPanel spl in Address.Children)
                {
                    PostalInfo info = new PostalInfo();
                    foreach (UIElement ele in spl.Children)
                    {
                        if (ele is ComboBox)
                        {
                            ComboBox combox = ele as ComboBox;
                            info.POSTAL_TYPE = combox.SelectedValue.ToString();
                        }
                        if (ele is TextBox)
                        {
                            TextBox txtbox = ele as TextBox;
                            info.FORMATTED_ADDRESSED = txtbox.Text.Trim();
                        }
                    }
                    if (!string.IsNullOrEmpty(info.FORMATTED_ADDRESSED))
                    {
                        postalInfos.Add(info);
                    }
                }

                item.mPostalList = postalInfos;


                List<OrganizationInfo> organinfos = new List<OrganizationInfo>();

                // Company rows store the key as ORG_TYPE and the text as COMPANY.
                foreach (StackPanel spl in this.Company.Children)
                {
                    OrganizationInfo organinfo = new OrganizationInfo();
                    foreach (UIElement ele in spl.Children)
                    {
                        if (ele is ComboBox)
                        {
                            ComboBox combox = ele as ComboBox;
                            organinfo.ORG_TYPE = combox.SelectedValue.ToString();
                        }
                        if (ele is TextBox)
                        {
                            TextBox txtbox = ele as TextBox;
                            organinfo.COMPANY = txtbox.Text.Trim();
                        }
                    }

                    if (!string.IsNullOrEmpty(organinfo.COMPANY))
                    {
                        organinfos.Add(organinfo);
                    }

                }

                item.mOrganizationList = organinfos;

                NoteInfo noteinfo = new NoteInfo();
                // The note is trimmed like the name, so a blank note counts as empty.
                noteinfo.NOTE = this.notetext.Text.Trim();
                item.mNoteInfo = noteinfo;
                // Builds a fresh one-item list, so pressing add again after the empty warning does
                // not add earlier items.
                this.AddContact.localContacts = new List<UserContactItems>();
                this.AddContact.localContacts.Add(item);

                // Refuses to close when nothing was entered at all: no avatar, name or note, no
                // kept row in any section and no ticked group.
                if ((item.mAvatorInfo.IMAGE == null) && item.mEmailList.Count == 0
                    && !isChange && item.mImList.Count == 0 && item.mNameInfo.DISPLAY_NAME == ""
                    && item.mNoteInfo.NOTE == "" && item.mOrganizationList.Count == 0
                    && item.mPhoneList.Count == 0 && item.mPostalList.Count == 0)
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.Nodata,true);
                }
                else
                {
                    // DialogResult true marks the contact as accepted, and AddContact carries it.
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine("ContactAddbtn_Click err:" + exc.Message);
            }

        }

        //账户选单变化通知：
        private void AccountsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the group choices for the newly picked account. GroupitemSource is cleared,
            // then each groups entry with the same account name and type adds unticked nodes and
            // becomes nowGroups.
            try
            {
                //select account change，add group choose down list

                ContactAccount ca = this.AccountsList.SelectedItem as ContactAccount;
                if (ca != null)
                {
                    this.GroupitemSource.Clear();
                    for (int i = 0; i < groups.Count; i++)
                    {
                        if (ca.ACCOUNT_NAME == groups[i].mContactAccount.ACCOUNT_NAME && ca.ACCOUNT_TYPE == groups[i].mContactAccount.ACCOUNT_TYPE)
                        {
                            this.nowGroups = groups[i].mGroupList;
                            foreach (GroupInfo group in groups[i].mGroupList)
                            {
                                Node node = new Node(group.TITLE, group.GROUP_ID, group.SYSTEM_ID);
                                node.IsSelected = false;
                                this.GroupitemSource.Add(node);
                            }
                        }
                    }
                    // GroupList also receives the account and its group list directly.
                    GroupList.contactAcc = ca;
                    GroupList.Groups = this.nowGroups;
                }
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine("AccountsList_SelectionChanged err:" + exc.Message);
            }

        }

        //关闭按钮事件
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region 拖动窗体
        /// <summary>
        /// Dragging with the left button pressed in the top 40 units of the window moves the
        /// window.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }
        #endregion

        /// <summary>
        /// 电话限制输入条件-v1.5
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Allows the numpad keys from NumPad0 through Divide, which include the operator keys,
            // and the OEM punctuation range from OemSemicolon through OemBackslash.
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.Divide) || (e.Key >= Key.OemSemicolon && e.Key <= Key.OemBackslash))//小键盘数字及运算符、OEM符号键
            {
                e.Handled = false;
            }
            //D0-D9
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // Top-row digit keys are allowed too.
                e.Handled = false;
            }
            else
            {
                // Any other key is marked handled.
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 电话输入时限制英文输入-v1.5
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            // Only the first change in the event is examined.
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            System.Text.RegularExpressions.Regex cnWordReg = new System.Text.RegularExpressions.Regex("[a-zA-Z]");  //声明模糊字符验证及提取字符
            // Offset and AddedLength locate the inserted span so it can be cut out again.
            int offset = change[0].Offset;
            if (change[0].AddedLength > 0)
            {
                // flag ends true only if every character of the whole text lies in 0 to 255 and is
                // not an ASCII letter. The first failing character stops the scan with flag false.
                bool flag = false;
                for (int i = 0; i < tbx.Text.Length; i++)
                {
                    if (tbx.Text[i] >= 0 && tbx.Text[i] <= 255)
                    {
                        if (!cnWordReg.Match(tbx.Text[i].ToString()).Success)
                        {
                            flag = true;
                        }
                        else
                        {
                            flag = false;
                            break;
                        }
                    }
                    else
                    {
                        flag = false;
                        break;
                    }
                }
                if (!flag)
                {
                    // Removes only the inserted span and puts the caret where it began. For
                    // example, pasting "a3" at offset 2 into "12" gives "12a3"; 'a' fails, and
                    // removing 2 characters at offset 2 leaves "12".
                    tbx.Text = tbx.Text.Remove(offset, change[0].AddedLength);
                    tbx.Select(offset, 0);
                }
            }
        }

        private void DeletePicbtn_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {  
           // Restores the default avatar, hides the remove button and deletes the temp file, so
           // saving afterwards stores no picture.
           ContactAvatar.Source = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_pctool_avatar_b_default.png"));
                DeletePicbtn.Visibility = System.Windows.Visibility.Collapsed;
            if (File.Exists(Constant.TEMPPIC_ADDCON_FILE_PATH))
            {
                File.Delete(Constant.TEMPPIC_ADDCON_FILE_PATH);
            }
        }
    }
}
