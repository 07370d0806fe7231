/*
 * Lets the user write one SMS text and choose recipients, either through the MessageAddContacts
 * dialog or by typing numbers into contactInput. It then queues one message per recipient. Three
 * recipient lists must stay in step: cDatas.ContactData is what the window shows, listContact is
 * what SendMsg_Click iterates, and inputContacts holds typed numbers not found among cached
 * contacts. Typed numbers are resolved against cached phone and SIM contacts by ComparePhoneNums.
 * Sending fills sendMsgContacts and the message cache, sends a single TCP command and closes with
 * DialogResult true. ChangeSendBtnStatus is re-run after each edit so Send is enabled only when
 * there is text and at least one recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using System.Windows.Interop;
using DesktopAppWPF.Controls;
namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// SendMsgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MsgSendWindow : Window
    {
        /// <summary>
        /// Reference to the cached contact data taken when the window is created; ComparePhoneNums
        /// searches it.
        /// </summary>
        private ContactData contacts = CacheManager.Instance.Contacts;
        /// <summary>
        /// Recipients actually sent to; ContactData holds the displayed entries, which may be
        /// separate objects with the same number.
        /// </summary>
        private List<Contact> listContact = new List<Contact>();
        /// <summary>
        /// Typed numbers that matched no cached contact; passed to the picker dialog together with
        /// listContact.
        /// </summary>
        private List<Contact> inputContacts = new List<Contact>();
        private ContactDatas cDatas = new ContactDatas();
        /// <summary>
        /// Public so the caller can read the queued messages after the dialog returns true; it is
        /// replaced on each send.
        /// </summary>
        public MessageContract sendMsgContacts = new MessageContract();

        public MsgSendWindow()
        {
            InitializeComponent();
            // The prompt takes the text length and the recipient count, both zero before any
            // input.
            sendPrompt.Text = String.Format(Languages.Resources.SendPrompt, 0, 0);
            this.DataContext = cDatas;
            ChangeSendBtnStatus();
        }

        private void AddContactsToTB(List<Contact> listContact)
        {
            // Uses the count of the list passed in, which hides the listContact field of the same
            // name.
            sendPrompt.Text = String.Format(Languages.Resources.SendPrompt, tbSendContent.Text.Length, listContact.Count);
        }

        private void AddContacts_Click(object sender, RoutedEventArgs e)
        {
            MessageAddContacts MCWindow = new MessageAddContacts(listContact, inputContacts);
            MCWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            MCWindow.Owner = Application.Current.MainWindow;
            MCWindow.ShowDialog();
            if (MCWindow.DialogResult == true)
            {
                // A confirmed selection replaces all current recipients. The displayed entries are
                // cleared and listContact is pointed at the dialog's list.
                cDatas.ContactData.Clear();
                listContact.Clear();
                listContact = MCWindow.choosedContacts;
                foreach (var contact in listContact)
                {
                    // Displayed entries are new objects holding only name and number, so removal
                    // code matches them back to listContact by num, not by reference.
                    Contact inputContact = new Contact();
                    if (contact.rawid != 0)
                    {
                        inputContact.name = contact.name;
                        inputContact.num = contact.num;
                    }
                    else
                    {
                        inputContact.name = contact.name;
                        inputContact.num = contact.num;
                    }
                    cDatas.ContactData.Add(inputContact);
                }
                AddContactsToTB(MCWindow.choosedContacts);
            }
            ChangeSendBtnStatus();
        }

        private void SendMsg_Click(object sender, RoutedEventArgs e)
        {
            // Commits a number still sitting in contactInput, so one typed without pressing Enter
            // is also sent to.
            InputContact();
            if (listContact.Count != 0 && tbSendContent.Text != "")
            {
                MessageContract sendMsgs = new MessageContract();
                sendMsgs.SmsList = new List<SMSEntry>();
                // Reset here so sendMsgContacts holds only this send's messages.
                sendMsgContacts.SmsList = new List<SMSEntry>();

                for (int i = 0; i < listContact.Count; i++)
                {
                    Contact cData = listContact[i];

                    SMSEntry sms = new SMSEntry();
                    // A fresh GUID per message lets later device status updates be matched to it,
                    // as MessageSendResult.UpdateSendMsg does.
                    sms.guid = Utils.getGUID();
                    sms.address = cData.num;
                    sms.body = tbSendContent.Text;
                    sms.date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    sms.longtime = Utils.CSharpTimeToJavaTime(System.DateTime.Now);
                    // Each message starts as QUEUED; the result window counts a message as
                    // successful only once an update changes its type to Sent.
                    sms.type = MsgBox.QUEUED;
                    sendMsgs.SmsList.Add(sms);

                    this.sendMsgContacts.AddMsg(sms, "");
                    // Each message is stored in the shared cache as well as in the command below.
                    CacheManager.Instance.Messages.AddMsg(sms, "");//加到缓存存起来，以便设备连接时发送
                }

                CommonContract trySend = new CommonContract()
                {
                    Cmd = DeviceCmd.Message,
                    CmdParam = CommandParams.Add,
                    Data = JsonUtils.GetJson(sendMsgs)
                };

                // One command carries the messages for all recipients, serialized as JSON.
                TcpSendThread.SendCommand(trySend, false, null, null, true);
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ContactRemove_Click(object sender, RoutedEventArgs e)
        {
            Button del = sender as Button;
            Contact cData = del.DataContext as Contact;
            // The clicked entry is removed from the display by reference. The lists below are
            // searched by number, because listContact can hold different objects for the same
            // number.
            cDatas.ContactData.Remove(cData);
            for (int i = 0; i < listContact.Count; i++)
            {
                Contact c = listContact[i];
                if (c.num == cData.num)
                {
                    listContact.Remove(c);
                }
            }
            for (int i = 0; i < inputContacts.Count; i++)
            {
                Contact c = inputContacts[i];
                if (c.num == cData.num)
                {
                    inputContacts.Remove(c);
                }
            }
            sendPrompt.Text = String.Format(Languages.Resources.SendPrompt, tbSendContent.Text.Length, listContact.Count);
            ChangeSendBtnStatus();
        }

        private void tbSendContent_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            ChangeSendBtnStatus();
            sendPrompt.Text = String.Format(Languages.Resources.SendPrompt, tbSendContent.Text.Length, listContact.Count);
        }

        /// <summary>
        /// Enter commits the typed number as a recipient; Backspace in an empty box removes the
        /// last recipient.
        /// </summary>
        private void contactInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            IEnumerable<Contact> tcontact;
            if (e.Key == Key.Return)  //判断是否为输入回车键
            {
                if (contactInput.Text != "")
                {
                    // A number already shown with exactly the same text is not added again; the
                    // box is still cleared.
                    tcontact = cDatas.ContactData.Where(contact => contact.num == contactInput.Text);
                    if (tcontact.Count() == 0)
                    {
                        // A number found among cached contacts is added under that contact's name.
                        // Otherwise the number doubles as the name and is also recorded in
                        // inputContacts.
                        Contact contact = ComparePhoneNums(contactInput.Text);
                        if (contact == null)
                        {
                            contact = new Contact();
                            contact.num = contactInput.Text;
                            contact.name = contact.num;
                            inputContacts.Add(contact);
                        }
                        cDatas.ContactData.Add(contact);
                        listContact.Add(contact);
                    }
                    contactInput.Clear();
                    contactInput.Focus();

                }

            }
            else if (e.Key == Key.Back)
            {
                // Acts only when the box is already empty, so Backspace still edits a half-typed
                // number. With recipients A and B and an empty box, B is removed.
                if (cDatas.ContactData.Count > 0 && contactInput.Text == "")
                {
                    Contact con = cDatas.ContactData[cDatas.ContactData.Count - 1];
                    if (contactInput.Text == "" && cDatas.ContactData.Count > 0)
                    {
                        cDatas.ContactData.RemoveAt(cDatas.ContactData.Count - 1);
                    }
                    for (int i = 0; i < listContact.Count; i++)
                    {
                        Contact c = listContact[i];
                        if (c.num == con.num)
                        {
                            listContact.Remove(c);
                        }
                    }
                    for (int i = 0; i < inputContacts.Count; i++)
                    {
                        Contact c = inputContacts[i];
                        if (c.num == con.num)
                        {
                            inputContacts.Remove(c);
                        }
                    }
                }
            }
            // Runs after every key so the prompt counts and the Send button follow any change made
            // above.
            sendPrompt.Text = String.Format(Languages.Resources.SendPrompt, tbSendContent.Text.Length, listContact.Count);
            ChangeSendBtnStatus();
        }

        private void ScrollViewer_GotFocus(object sender, RoutedEventArgs e)
        {
            contactInput.Focus();
        }

        /// <summary>
        /// Leaving the box commits its text just as Enter does.
        /// </summary>
        private void contactInput_LostFocus(object sender, RoutedEventArgs e)
        {
            InputContact();
            ChangeSendBtnStatus();
        }

        /// <summary>
        /// Same commit as the Enter branch of contactInput_PreviewKeyDown, but without returning
        /// focus to the box.
        /// </summary>
        private void InputContact()
        {
            IEnumerable<Contact> tcontact;
            if (contactInput.Text != "")
            {
                tcontact = cDatas.ContactData.Where(contact => contact.num == contactInput.Text);
                if (tcontact.Count() == 0)
                {
                    Contact contact = ComparePhoneNums(contactInput.Text);
                    if (contact == null)
                    {
                        contact = new Contact();
                        contact.num = contactInput.Text;
                        contact.name = contact.num;
                        inputContacts.Add(contact);
                    }
                    cDatas.ContactData.Add(contact);
                    listContact.Add(contact);
                    sendPrompt.Text = String.Format(Languages.Resources.SendPrompt, tbSendContent.Text.Length, listContact.Count);
                }
                contactInput.Clear();
            }
        }

        private void contactInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only input is cleared and the hint popup is shown.
            if (contactInput.Text.Trim() == "")
            {
                contactInput.Clear();
                ToolTipPromopt(Languages.Resources.InputPhoneNum);
            }
            TextBox txt = sender as TextBox;
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            // Only the first change is checked; its offset and added length locate the inserted
            // text to undo.
            int offset = change[0].Offset;
            if (change[0].AddedLength > 0)
            {
                double num = 0;
                // A lone "+" is allowed so an international prefix can be typed. Otherwise the
                // text with spaces removed must parse as a number, or the insertion is removed:
                // typing "a" after "138" removes 1 character at offset 3, leaving "138" with the
                // caret at 3.
                if (txt.Text != "" && txt.Text != "+")
                {
                    string s = txt.Text.Replace(" ", "");
                    if (!Double.TryParse(s, out num))
                    {
                        txt.Text = txt.Text.Remove(offset, change[0].AddedLength);
                        txt.Select(offset, 0);
                        ToolTipPromopt(Languages.Resources.InputPhoneNum);
                    }
                }
            }
        }

        /// <summary>
        /// Each call creates its own popup under contactInput and closes it after half a second.
        /// </summary>
        private void ToolTipPromopt(String content)
        {
            Popup pop = new Popup();
            Border b = new Border();
            b.BorderThickness = new System.Windows.Thickness(1);
            TextBlock textBlock = new TextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Text = content;
            textBlock.Background = System.Windows.Media.Brushes.LightGray;
            textBlock.Foreground = Brushes.Gray;
            b.Background = System.Windows.Media.Brushes.Gray;
            b.Child = textBlock;

            pop.Child = b;
            pop.PlacementTarget = contactInput;
            pop.IsOpen = true;
            DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = System.TimeSpan.FromSeconds(0.5)
            };
            timer.Tick += (o, arg) =>
            {
                // Stopping on the first tick makes the timer fire only once.
                timer.Stop();
                pop.IsOpen = false;
            };
            timer.Start();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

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

        private void contactInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that Utils.isNumberic refuses, except "+", before it reaches the
            // box. Pasted text does not raise this event and is checked in
            // contactInput_TextChanged instead.
            if (!Utils.isNumberic(e.Text) && e.Text != "+")
            {
                e.Handled = true;
                ToolTipPromopt(Languages.Resources.InputPhoneNum);
                return;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void ChangeSendBtnStatus()
        {
            // Text is trimmed, so a body of only spaces keeps Send disabled.
            if (tbSendContent.Text.Trim() == "" || cDatas.ContactData.Count == 0)
            {
                SendBtn.IsEnabled = false;
            }
            else
            {
                SendBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the first cached contact whose number, with whitespace and hyphens removed,
        /// equals the trimmed input; phone contacts are searched before SIM contacts. A stored
        /// "138-0000 1111" matches typed "13800001111", and the returned num keeps the stored
        /// formatting. It returns null when nothing matches.
        /// </summary>
        private Contact ComparePhoneNums(String num)
        {
            num = num.Trim();
            String scontactnum = "";
            Contact vo = new Contact();
            for (int i = 0; i < contacts.localContacts.Count; i++)
            {
                if (contacts.localContacts[i].mPhoneList.Count > 0)
                {
                    for (int j = 0; j < contacts.localContacts[i].mPhoneList.Count; j++)
                    {
                        scontactnum = contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER;
                        if (contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER != null && contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER.Length > 0)
                        {
                            scontactnum = Regex.Replace(scontactnum, @"\s", "");
                            scontactnum = Regex.Replace(scontactnum, "-", "");
                            if (scontactnum == num)
                            {
                                string name = contacts.localContacts[i].mNameInfo.DISPLAY_NAME;
                                // A contact with an empty or null display name is shown under the
                                // localized no-name label.
                                if (name == "" || name == null)
                                {
                                    vo.name = Languages.Resources.NoNamedContact;
                                }
                                else
                                {
                                    vo.name = contacts.localContacts[i].mNameInfo.DISPLAY_NAME;
                                }
                                vo.num = contacts.localContacts[i].mPhoneList[j].PHONE_NUMBER;
                                vo.rawid = contacts.localContacts[i].raw_contact_id;
                                return vo;
                            }
                        }
                    }
                }
            }
            // The SIM list may be null or empty, in which case only phone contacts can match.
            if (contacts.simContacts != null && contacts.simContacts.Count > 0)
            {
                for (int i = 0; i < contacts.simContacts.Count; i++)
                {
                    scontactnum = contacts.simContacts[i].num;
                    if (contacts.simContacts[i].num != "")
                    {
                        scontactnum = Regex.Replace(scontactnum, @"\s", "");
                        scontactnum = Regex.Replace(scontactnum, "-", "");
                        if (scontactnum == num)
                        {
                            string name = contacts.simContacts[i].name;
                            if (name == "" || name == null)
                            {
                                vo.name = Languages.Resources.NoNamedContact;
                            }
                            else
                            {
                                vo.name = contacts.simContacts[i].name;
                            }
                            vo.num = contacts.simContacts[i].num;
                            vo.rawid = contacts.simContacts[i].rawId;
                            return vo;
                        }
                    }
                }
            }
            return null;
        }
    }
}
