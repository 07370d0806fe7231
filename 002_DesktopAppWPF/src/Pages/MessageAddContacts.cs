/*
 * Lets the user pick message recipients from the phone's contacts in a dialog, and after Done
 * leaves the result in choosedContacts. Rows come from the shared contact cache: ProcessContacts
 * turns each local phone number and each numbered SIM entry into one Contact row. When the cache
 * is empty, a Contact/Get command is sent; the reply arrives through the static
 * TcpSendThread.OnCommandSuccess event, is merged into the cache, and the rows are rebuilt. The
 * list box selection drives everything: every selection change rebuilds choosedContacts and
 * selectedContacts, one entry per number, and the select-all box, search list and remove buttons
 * all act by changing that selection. Contacts passed in as already chosen are preselected by
 * number, and typed-in ones are added on Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DesktopAppWPF.Pages {
    
    public partial class MessageAddContacts : System.Windows.Window {

        /// <summary>
        /// Shared cache read once at construction; ProcessContacts builds rows from it and the
        /// reply handler checks it for earlier merges.
        /// </summary>
        private DesktopAppWPF.Common.Contracts.ContactData contacts = DesktopAppWPF.Common.CacheManager.Instance.Contacts;
        /// <summary>
        /// Chip list shown in tbAddedContact, rebuilt from the list selection with one entry per
        /// distinct number.
        /// </summary>
        public ContactDatas selectedContacts = new ContactDatas();
        /// <summary>
        /// All rows of the picker; bound to msgcontactListBox, the CollectionViewSource and, until
        /// a search runs, searchList.
        /// </summary>
        private ContactDatas contactdatas = new ContactDatas();
        /// <summary>
        /// Gets the SIM rows too, as the same Contact objects that go into contactdatas.
        /// </summary>
        private ContactDatas simContactdatas = new ContactDatas();
        /// <summary>
        /// Result of the dialog: the picks, one per number, plus on Done the typed-in contacts
        /// whose number is not already present.
        /// </summary>
        public List<Contact> choosedContacts = new List<Contact>();
        /// <summary>
        /// Contacts chosen before the dialog opened; only their num values are used, to preselect
        /// rows.
        /// </summary>
        private List<Contact> existContacts = new List<Contact>();
        /// <summary>
        /// Contacts typed in elsewhere; Done appends those whose number is not picked yet.
        /// </summary>
        private List<Contact> inputedContacts = new List<Contact>();
        private CollectionViewSource contactCvs = new System.Windows.Data.CollectionViewSource();       

        public MessageAddContacts(List<Contact> conlist,List<Contact>inputedcontactslist)
        {
            InitializeComponent();
            // Counter starts at zero; every selection path rewrites it with choosedContacts.Count.
            lb_ContactsChoosed.Text = string.Format(DesktopAppWPF.Languages.Resources.SelectedContact, 0);
            contactCvs = this.FindResource("listingDataView") as CollectionViewSource;
            // Same collection object as the list box uses, so rows added later show up without
            // rebinding.
            contactCvs.Source = this.contactdatas.ContactData;
            
            searchList.ItemsSource = this.contactdatas.ContactData;
            existContacts = conlist;
            inputedContacts = inputedcontactslist;
            
            msgcontactListBox.DataContext = contactdatas;
            tbAddedContact.DataContext = selectedContacts;
            // The Unloaded handler removes the static event subscription made below; otherwise the
            // static event would keep this window alive and keep calling into it after it closes.
            this.Unloaded += new RoutedEventHandler(MessageAddContacts_Unloaded);
            
            // Raised for every successful command; the handler filters for the contact reply.
            TcpSendThread.OnCommandSuccess += new TcpSendThread.ProcessCommandHandler(TcpSendThread_OnCommandSuccess);
        }

        /// <summary>
        /// Fills the list from whatever the cache holds now and preselects prior picks; if the
        /// cache has no contacts it asks the device for them, and the reply later rebuilds the list
        /// through GetContactsInfoDone.
        /// </summary>
        private void MessageAddContacts_Loaded(object sender, RoutedEventArgs e)
        {


            //检查联系人
            if (!DesktopAppWPF.Common.CacheManager.Instance.Contacts.HasContacts)
            {
                TcpSendThread.SendCommand(
                    new DesktopAppWPF.Common.Contracts.CommonContract
                    {
                        Cmd = DesktopAppWPF.Common.DeviceCmd.Contact,
                        CmdParam = DesktopAppWPF.Common.CommandParams.Get,
                    }, false);
            }
            ProcessContacts();
            SelectExistContacts();
        }

        /// <summary>
        /// Selects every row whose number equals the number of a passed-in contact, so two rows
        /// sharing a number are both selected; each Add raises SelectionChanged, which refreshes
        /// the chips and the counter.
        /// </summary>
        private void SelectExistContacts()
        {
            if (existContacts.Count>0)
            {
                foreach (var ex in existContacts)
                {
                    foreach(Contact list in msgcontactListBox.Items){
                        if (ex.num==list.num){
                            msgcontactListBox.SelectedItems.Add(list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates to the same method on the same
        /// target compare equal.
        /// </summary>
        private void MessageAddContacts_Unloaded(object sender, RoutedEventArgs e)
        {
            TcpSendThread.OnCommandSuccess -= new TcpSendThread.ProcessCommandHandler(TcpSendThread_OnCommandSuccess);
        }

        //加载联系人
        private void TcpSendThread_OnCommandSuccess(CommandProcessArgs args)
        {
            // Replies to other commands, or to Contact with another parameter, are ignored.
            if (args.Cmd.Cmd != DesktopAppWPF.Common.DeviceCmd.Contact || args.Cmd.CmdParam != DesktopAppWPF.Common.CommandParams.Get)
            {
                return;
            }
            // Null when the reply carries no ContactData, in which case nothing is rebuilt.
            var len = args.Obj as DesktopAppWPF.Common.Contracts.ContactData;

            if (contacts != null && len != null)
            {

                GetContactsInfoDone(len);
            }
        }

        /// <summary>
        /// Runs its work on the UI thread via Dispatcher.Invoke because the collections it changes
        /// are bound to controls; an exception inside is rethrown by Invoke and only logged here.
        /// </summary>
        private void GetContactsInfoDone(DesktopAppWPF.Common.Contracts.ContactData contactsinfo)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Cleared first because ProcessContacts only appends; without this, every
                    // reply would duplicate the rows.
                    contactdatas.ContactData.Clear();
                    // The page under this dialog caches the same reply (PageBase), so it is merged
                    // here only if that has not happened yet.
                    bool cached = (contactsinfo.localContacts != null && contactsinfo.localContacts.Any(c => contacts.localContacts.Contains(c)))
                        || (contactsinfo.simContacts != null && contactsinfo.simContacts.Any(c => contacts.simContacts.Contains(c)));
                    // The reply counts as already merged if any one of its local or SIM contacts
                    // equals one in the cache by Contains; for example, a reply whose first SIM
                    // entry is already cached is not merged at all.
                    if (!cached)
                        DesktopAppWPF.Common.CacheManager.Instance.Contacts.Merge(contactsinfo);
                    // Rows are rebuilt and prior picks reselected, since clearing the collection
                    // also emptied the list's selection.
                    ProcessContacts();
                    SelectExistContacts();
                   
                }));
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("MessageAddContacts-->GetContactsInfoDone err, err info:" + ex);
            }
        }

        /// <summary>
        /// Appends one row per local phone number and per SIM entry that has a number, without
        /// clearing first; for example, a local contact with two numbers and an empty third gives
        /// two rows sharing name and rawid. A null or empty name becomes the NoNamedContact text.
        /// localContacts is read without a null check, while simContacts is read only if present.
        /// </summary>
        private void ProcessContacts()
        {
            for (int i = 0; i < contacts.localContacts.Count; i++)
            {
                if (contacts.localContacts[i].mPhoneList.Count > 0)
                {
                    for (int j = 0; j < contacts.localContacts[i].mPhoneList.Count; j++)
                    {
                        if (contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER != null && contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER.Length > 0)
                        {
                            Contact tmp = new Contact();
                            var displayName = contacts.localContacts[i].mNameInfo.DISPLAY_NAME;
                            if (displayName == "" || displayName == null)
                                tmp.name = DesktopAppWPF.Languages.Resources.NoNamedContact;
                            else
                                tmp.name = contacts.localContacts[i].mNameInfo.DISPLAY_NAME;
                            tmp.num = contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER;                           
                            tmp.rawid = contacts.localContacts[i].raw_contact_id;
                            contactdatas.ContactData.Add(tmp);
                        }
                    }
                }
            }
            if (contacts.simContacts != null && contacts.simContacts.Count > 0)
            {
                for (int i = 0; i < contacts.simContacts.Count; i++)
                {
                    if (!string.IsNullOrEmpty(contacts.simContacts[i].num))
                    {
                        Contact tmp = new Contact();
                        var displayName = contacts.simContacts[i].name;
                        if (displayName == "" || displayName == null)
                            tmp.name = DesktopAppWPF.Languages.Resources.NoNamedContact;
                        else
                            tmp.name = contacts.simContacts[i].name;
                        tmp.num = contacts.simContacts[i].num;
                        tmp.rawid = contacts.simContacts[i].rawId;
                        contactdatas.ContactData.Add(tmp);
                        // Same object as the row just added to contactdatas.
                        simContactdatas.ContactData.Add(tmp);
                    }

                }
            }

        }

        

        private void ckSelecteAll_Checked_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void ckSelecteAll_Unchecked_1(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// UnselectAll raises SelectionChanged, which empties choosedContacts and the chips; the
        /// chips and the counter are also reset here directly.
        /// </summary>
        private void deleteAll_Click(object sender, RoutedEventArgs e)
        {
            msgcontactListBox.UnselectAll();
            allCheck.IsChecked = false;
            selectedContacts.ContactData.Clear();
            lb_ContactsChoosed.Text = string.Format(DesktopAppWPF.Languages.Resources.SelectedContact, 0);
        }
        //选中
        private void msgcontactListBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            var item = msgcontactListBox.SelectedItems.Count;
            // Both lists are rebuilt from scratch, so they always mirror the current selection.
            selectedContacts.ContactData.Clear();
            choosedContacts.Clear();
            foreach (Contact sc in msgcontactListBox.SelectedItems)
            {
                // Deduplicated by number: selecting two rows with the same number adds only the
                // first, and the counter shows 1.
                var check = choosedContacts.Where(msg => msg.num == sc.num);
                if(check.Count()==0)
                    choosedContacts.Add(sc);

                var isadded = selectedContacts.ContactData.Where(message => message.num == sc.num);
                if (isadded.Count()==0)
                {
                    selectedContacts.ContactData.Add(sc);
                }
                    
            }
            lb_ContactsChoosed.Text = String.Format(DesktopAppWPF.Languages.Resources.SelectedContact, choosedContacts.Count);

            // The select-all box follows the selection and is checked only when every row is
            // selected. Unchecking it here raises allCheck_Unchecked_1, which then does nothing
            // because not every row is selected.
            if (msgcontactListBox.SelectedItems.Count == contactdatas.ContactData.Count)
                allCheck.IsChecked = true;
            else
                allCheck.IsChecked = false;   
        }
        //选中所有多选框
        private void allCheck_Checked_1(object sender, RoutedEventArgs e)
        {
            // SelectAll raises SelectionChanged; the loop below then rebuilds both lists from the
            // now full selection in the same way and sets the counter.
            this.msgcontactListBox.SelectAll();
            
            selectedContacts.ContactData.Clear();
            choosedContacts.Clear();
            foreach (Contact sc in msgcontactListBox.SelectedItems)
            {
                var check = choosedContacts.Where(msg => msg.num == sc.num);
                if (check.Count() == 0)
                    choosedContacts.Add(sc);

                var isadded = selectedContacts.ContactData.Where(message => message.num == sc.num);
                if (isadded.Count() == 0)
                {
                    selectedContacts.ContactData.Add(sc);
                }

            }
                lb_ContactsChoosed.Text = String.Format(DesktopAppWPF.Languages.Resources.SelectedContact, choosedContacts.Count);
        }

        private void allCheck_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // Clears only while every row is still selected, that is, when the user unticks the
            // box; when the selection handler unticks it after one row was deselected, the
            // remaining selection is kept.
            if (msgcontactListBox.SelectedItems.Count == contactdatas.ContactData.Count){
                msgcontactListBox.UnselectAll();
                selectedContacts.ContactData.Clear();
                lb_ContactsChoosed.Text = String.Format(DesktopAppWPF.Languages.Resources.SelectedContact, 0);
                choosedContacts.Clear();
            }                
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds each typed-in contact to choosedContacts unless one with its number is already
        /// there, then closes with DialogResult true; for example, picks {111} and typed {222, 111}
        /// end as {111, 222}.
        /// </summary>
        private void Done_Click(object sender, RoutedEventArgs e)
        {
            foreach(var inputcon in inputedContacts){ 
                //添加已有的联系人
                bool isadd=false;
                // With no picks, the first typed contact is added here and the loop below then
                // finds it, so it is not added twice.
                if(choosedContacts.Count==0){
                    choosedContacts.Add(inputcon);
                }
                for(int i=0;i<choosedContacts.Count;i++){
                    if(inputcon.num==choosedContacts[i].num){
                        isadd=true;
                        break;
                    }
                }
                if(!isadd)
                    choosedContacts.Add(inputcon);
                
            }
                this.DialogResult = true;
                this.Close();
            
        }
        /// <summary>
        /// The button sits in a chip, so its DataContext is that chip's Contact. It is removed by
        /// reference from both lists, then every selected row with the same number is deselected,
        /// each removal raising SelectionChanged. i is stepped back after a removal because later
        /// items shift down one index.
        /// </summary>
        private void ContactRemove_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            var removeItem = bt.DataContext as Contact;
            selectedContacts.ContactData.Remove(removeItem);
            choosedContacts.Remove(removeItem);
            for (int i = 0; i < msgcontactListBox.SelectedItems.Count; i++)
            {
                var sel = msgcontactListBox.SelectedItems[i] as Contact;
                if (sel.num == removeItem.num)
                {
                    msgcontactListBox.SelectedItems.Remove(sel);
                    i -= 1;
                }
            }
        }

        /// <summary>
        /// Shows rows whose name or number contains the trimmed text, case-sensitively, as a new
        /// list rather than a live view; empty text matches every row but hides the list.
        /// </summary>
        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textContent = this.tbSearch.Text;
            this.searchList.ItemsSource = this.contactdatas.ContactData.Where(con => con.name.Contains(textContent.TrimStart().TrimEnd()) || con.num.Contains(textContent.TrimStart().TrimEnd())).ToList();
            // No result starts selected, so a SelectionChanged with an item comes only from the
            // user's pick.
            this.searchList.SelectedIndex = -1;
            if (this.tbSearch.Text == "")
            {
                this.searchList.Visibility = Visibility.Hidden;
                return;
            }
            this.searchList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Filter handler with the same trimmed, case-sensitive name-or-number test as
        /// tbSearch_TextChanged; items that are not a Contact keep the default Accepted value.
        /// </summary>
        private void ShowSearchContent(object sender, FilterEventArgs e)
        {
            var msg = e.Item as Contact;
            if (msg != null)
            {
                if (msg.name.Contains(tbSearch.Text.TrimStart().TrimEnd()) || msg.num.Contains(tbSearch.Text.TrimStart().TrimEnd()))
                {
                    e.Accepted = true;
                }
                else
                    e.Accepted = false;
            }
        }

        /// <summary>
        /// Adds the picked result if that exact object is not in choosedContacts and selects it in
        /// the main list, whose SelectionChanged then rebuilds choosedContacts from the selection.
        /// </summary>
        private void searchList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSearchContent = (sender as ListBox).SelectedItem as Contact;
            if (selectedSearchContent != null)
            {
                if (!choosedContacts.Contains(selectedSearchContent))
                {
                    choosedContacts.Add(selectedSearchContent);
                    msgcontactListBox.SelectedItems.Add(selectedSearchContent);
                }
            }
            this.searchList.Visibility = Visibility.Hidden;
            // Clearing the text raises tbSearch_TextChanged, which replaces the results and clears
            // their selection; the SelectionChanged that follows has no selected item and is
            // skipped by the null check.
            this.tbSearch.Text = "";
        }

        private void tbSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.tbSearch.Text == "")
            {
                this.searchList.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Drags the window while the left button is held within the top 40 pixels, which act as
        /// the title bar.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tbSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            this.searchList.Visibility = Visibility.Hidden;
        }
    }
}
