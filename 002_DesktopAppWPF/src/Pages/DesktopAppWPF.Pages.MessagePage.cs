/*
 * Shows the device's SMS conversations in a filterable grid and drives the message commands sent
 * through TcpSendThread: fetch, send, reply, resend, forward, import, export and delete. Click
 * handlers build MessageContract payloads and send commands. Replies come back through
 * OnCommandSuccess, OnCommandFail, OnCommandProgressChanged and OnTransferEvent, which run their
 * work on the page's dispatcher, update the cached mMessages and rebuild the grid, the message
 * list and the buttons. Imports and multi-message deletes go out in batches: the click handler
 * sends the first batch and each success reply sends the next, with counters kept in page fields
 * and in static MessageCmdProcessor fields. Progress windows open in OnTransferEvent once a
 * batch's first command has been sent, and they close from the success handler.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Controls;
using DesktopAppWPF.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using DesktopAppWPF.CmdProcessor;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for MessagePage.xaml
    /// </summary>
    public partial class MessagePage : PageBase
    {
        /// <summary>
        /// Holds the contract that CacheManager.Instance.Messages returned when the page was built.
        /// Every add, delete and Copy on this page changes that object, and the constructor also
        /// makes it the page's DataContext.
        /// </summary>
        private MessageContract mMessages = CacheManager.Instance.Messages;

        /// <summary>
        /// Set from the send dialog's chosen contacts and handed to the send-result window.
        /// </summary>
        private MessageContract sendMessages = new MessageContract();
        /// <summary>
        /// Full queue of entries chosen for a multi-batch delete. It is emptied when the last batch
        /// is confirmed, when the user cancels, or right after a delete of 10 or fewer has been
        /// sent.
        /// </summary>
        private MessageContract msgsForDelete = new MessageContract();
        /// <summary>
        /// Once-only guard for the initial Get in MessagePage_Loaded_1. ResetGet clears it.
        /// </summary>
        bool isGet = false;
        /// <summary>
        /// MESSAGE_TYPE_ALL and MESSAGE_TYPE_INBOX are compared with smsListBox.SelectedIndex in
        /// the single-message delete path.
        /// </summary>
        private const int MESSAGE_TYPE_ALL = 0;
        private const int MESSAGE_TYPE_INBOX = 1;
        private const int MESSAGE_TYPE_SENT = 2;
        private const int MESSAGE_TYPE_DRAFT = 3;
        private const int MESSAGE_TYPE_OUTBOX = 4;
        private const int MESSAGE_TYPE_FAILED = 5;
        private const int MESSAGE_TYPE_QUEUED = 6;
        /// <summary>
        /// Import counters. msgIndex counts the imported entries acknowledged so far. msgBatchNum
        /// counts those acknowledged in the current batch and is compared with BatchSendNum to
        /// decide when to send the next batch.
        /// </summary>
        private int msgIndex = 0;
        private int msgBatchNum = 0;
        /// <summary>
        /// Offset into msgsForDelete of the delete batch that was sent last.
        /// </summary>
        private int delIndex = 0;

        /// <summary>
        /// Reusable payload for one delete batch of at most 10 entries. It is cleared after each
        /// send.
        /// </summary>
        MessageContract batchContact = new MessageContract();
        /// <summary>
        /// Size of the import batch sent last, at most 100. Because it is static, all MessagePage
        /// instances share it.
        /// </summary>
        private static int BatchSendNum = 0;

        /// <summary>
        /// Payload for the current import batch. It is refilled before each import send.
        /// </summary>
        private MessageContract batchMsgContract = new MessageContract();
        /// <summary>
        /// Filter index seen on the previous call of SMSListBox_SelectionChanged. The grid
        /// selection is cleared only when the filter index has changed.
        /// </summary>
        private int lastListBoxIndex = 0;
        /// <summary>
        /// Set only while an Add reply is being passed to the send-result window, and reset to
        /// false right after.
        /// </summary>
        protected bool needProgress = false;
        /// <summary>
        /// Result window of the last send. Add replies update it for as long as it is not closed.
        /// </summary>
        protected MessageSendResult mSendRtWindow;

        /// <summary>
        /// Set to true when the filter list gets focus. While it is true, a Get reply moves the
        /// view back to the first filter and clears the grid selection.
        /// </summary>
        bool isSmsbt = true;

        /// <summary>
        /// Parsed import file. Its entries get fresh GUIDs so that device replies can be matched
        /// back to them.
        /// </summary>
        MessageContract importedMsgContrat;

        /// <summary>
        /// Header select-all check box. It is either found in the grid's visual tree or taken from
        /// the click sender.
        /// </summary>
        private CheckBox smsSelectAllCB;

        /// <summary>
        /// Avatar bytes and contact item captured in AddContact_Click. They are used when the
        /// device confirms the Contact Add.
        /// </summary>
        private byte[] imgBytes = null;
        private UserContactItems uci;

        /// <summary>
        /// Imported entries whose device ids have been filled in. They are appended to
        /// mMessages.SmsList when the import completes or is cancelled.
        /// </summary>
        private MessageContract updatedImportedMsg = new MessageContract();

        public MessagePage()
        {
            InitializeComponent();

            // An empty SMSGroup gives the detail panel bindings an object to bind to before any
            // conversation is selected.
            MsgInfoPanel.DataContext = new SMSGroup();
            // Shows the typed-character counter at zero before any text is entered.
            txtInputCount.Text = String.Format(Languages.Resources.InputedChar, 0);

            smsListBox.SelectedIndex = 0;

            this.DataContext = mMessages;
        }
        private void MessagePage_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Messages are requested only while the device is connected and only once per isGet
            // cycle. A Loaded event that finds no connection leaves isGet false, so a later Loaded
            // event tries again.
            if(!isGet&&TcpSendThread.IsConnected())
            {
                TcpSendThread.SendCommand(new CommonContract { Cmd = Common.DeviceCmd.Message, CmdParam = Common.CommandParams.Get });
                isGet = true;
            }
        }
        public void ResetGet()
        {
            // Lets the next Loaded event send a new Get.
            isGet = false;
        }
        public override void OnCommandFail(CommandProcessArgs args)
        {
            // Dispatcher.Invoke runs the base handling on the page's dispatcher thread and returns
            // only once it has finished. An exception thrown inside the delegate comes back out of
            // Invoke; it is logged and not rethrown.
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandFail(args);
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("MessagePage-->OnCommandFail err, err info:" + ex);
            }
        }
        public override void OnCommandProgressChanged(ProgressArg arg)
        {
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandProgressChanged(arg);

                    // The progress data is copied only when mProgress is set.
                    if (mProgress != null)
                        mProgress.Copy(arg);
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("MessagePage-->OnCommandProgressChanged err, err info:" + ex);
            }
        }
        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            // Routes a successful reply by command and parameter. It runs on the dispatcher, and
            // any exception from the handling below, including a failed int.Parse or a bad cast,
            // ends in the catch at the bottom.
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandSuccess(args);

                    // Contact and ContactGroup replies do not return here, so they still reach the
                    // CmdParam switch below. There, if args.Obj is not a MessageContract, the
                    // casts give null and the data branches are skipped. Replies for any other
                    // non-message command stop here.
                    if (args.Cmd.Cmd != Common.DeviceCmd.Message && args.Cmd.Cmd != Common.DeviceCmd.MmsAttachment)
                    {
                        if (args.Cmd.Cmd == Common.DeviceCmd.Contact)
                        {
                            if (args.Cmd.CmdParam == Common.CommandParams.Add)
                            {
                                // Expects a conversation to still be selected, because tempEntry
                                // is dereferenced without a check.
                                SMSGroup tempEntry = SmsdataGrid.SelectedValue as SMSGroup;
                                // Puts the avatar bytes captured in AddContact_Click back onto the
                                // item before it is added to localContacts.
                                uci.mAvatorInfo.IMAGE = imgBytes;
                                CacheManager.Instance.Contacts.localContacts.Add(uci);
                                mMessages.UpdateSmsGroup(tempEntry.LastSMS);
                                CloseProgressWindow(ProgressType.Wait);
                                // Tells ContactsPage, through its static flag, that a contact was
                                // added from this page.
                                ContactsPage.isMsgAddContact = true;
                                // RefreshGrid splits this text on commas and reads the raw contact
                                // id from the second part.
                                string id = args.Obj.ToString();
                                RefreshGrid(id);
                            }
                        }
                        else if (args.Cmd.Cmd == Common.DeviceCmd.ContactGroup)
                        {
                            var gi = args.Obj as Common.Contracts.GroupItem;
                            // Merges the returned group into the cached contact groups.
                            RefreshItemSource(gi);
                        }
                        else
                        {
                            return;
                        }

                    }

                    switch (args.Cmd.CmdParam)
                    {
                        case Common.CommandParams.Get:
                            // A Get reply replaces the cache contents through GetMsgInfoDone.
                            MessageContract messages = args.Obj as MessageContract;
                            if (messages != null)
                                GetMsgInfoDone(messages);
                            // Only replies whose Memo is "L" or "FL" close the wait window and
                            // refresh the total hint. Replies with any other Memo value only copy
                            // data in.
                            if (args.Cmd.Memo == "L" || args.Cmd.Memo == "FL")
                            {
                                CloseProgressWindow(ProgressType.Wait);
                                SetMessagesHint();
                            }
                            if (isSmsbt)
                            {
                                smsListBox.SelectedIndex = 0;
                                SmsdataGrid.SelectedIndex = -1;
                            }
                            ChangeButtonsStatus();
                            // Both handlers are called directly with null event args; neither
                            // reads e. This re-runs the filter and rebuilds the detail pane from
                            // the new cache contents.
                            SMSListBox_SelectionChanged(smsListBox, null);
                            SmsdataGrid_SelectionChanged(SmsdataGrid, null);
                            break;
                        case Common.CommandParams.Add:
                            MessageContract addmessages = args.Obj as MessageContract;
                            if (addmessages != null)
                            {
                                // Only the first entry of the reply is read.
                                SMSEntry entry = addmessages.SmsList[0];
                                // Keeps the address of the selected conversation so that
                                // SelectDgItem can select it again after the grid is rebuilt. It
                                // stays empty when nothing is selected, and SelectDgItem then
                                // picks row 0.
                                String tempAddress = "";
                                if (SmsdataGrid.SelectedItem != null)
                                {
                                    tempAddress = (SmsdataGrid.SelectedItem as SMSGroup).LastSMS.realaddress;
                                }

                                // Only outgoing entries (isreceived false) update the send-result
                                // window and the message list here.
                                if (!entry.isreceived) //sent message.
                                {
                                    int selIndex = SmsdataGrid.SelectedIndex;
                                    if (mSendRtWindow != null && !mSendRtWindow.isClosed)
                                    {
                                        // The result window is told to show progress only when the
                                        // entry has reached Sent or Failed. Any other type updates
                                        // the window with the flag false.
                                        if (entry.type == MsgBox.Sent || entry.type == MsgBox.Failed)
                                        {
                                            needProgress = true;
                                        }
                                        mSendRtWindow.UpdateSendMsg(entry);
                                        mSendRtWindow.ShowProgress(needProgress);
                                    }
                                    needProgress = false;
                                    SMSListBox_SelectionChanged(smsListBox, null);
                                    // Falls back to row 0 only when the rebuilt grid has strictly
                                    // fewer rows than the old index. For example, old index 5 with
                                    // 3 rows gives row 0, while old index 3 with 3 rows is left as
                                    // it is.
                                    if (SmsdataGrid.Items.Count < selIndex)
                                        SmsdataGrid.SelectedIndex = 0;

                                    AdjustAllCheckBox();

                                    SMSGroup smsThread = SmsdataGrid.SelectedValue as SMSGroup;
                                    if (smsThread != null)
                                    {
                                        // Rebinds the message list to the selected thread's
                                        // messages, oldest first, so that the updated entry
                                        // appears.
                                        MsgList.ItemsSource = mMessages.SmsList.Where(message => message.realaddress == (SmsdataGrid.SelectedValue as SMSGroup).LastSMS.realaddress).OrderBy(message => message.longtime);
                                        ScrollMsgListToBottom();
                                    }
                                }

                                SMSListBox_SelectionChanged(smsListBox, null);
                                SmsdataGrid_SelectionChanged(SmsdataGrid, null);

                                // Selects the conversation that was selected before the reply, or
                                // row 0 when none was.
                                SelectDgItem(tempAddress);
                                SetMessagesHint();
                            }

                            ChangeButtonsStatus();
                            break;
                        case Common.CommandParams.Import:
                            // A reply with Memo "dpmsg" carries a count in Data, and that count is
                            // added to both counters. When msgIndex reaches
                            // MessageCmdProcessor.importedMsgCount, the two-step window closes and
                            // msgIndex restarts at 0.
                            if (String.Equals(args.Cmd.Memo, "dpmsg", StringComparison.OrdinalIgnoreCase))
                            {
                                msgIndex += int.Parse(args.Cmd.Data);
                                msgBatchNum += int.Parse(args.Cmd.Data);
                                if (msgIndex == MessageCmdProcessor.importedMsgCount)
                                {
                                    CloseProgressWindow(ProgressType.Two);
                                    msgIndex = 0;
                                }
                            }
                            // On cancel, the counters reset and the entries confirmed so far are
                            // merged into the cache. cloneMsg refers to the cached list itself, so
                            // AddRange appends in place, and the assignment then passes that same
                            // list through the SmsList setter.
                            if (args.Cmd.CmdStatus.Equals(CommandStatus.Canceled))
                            {
                                msgIndex = 0;
                                msgBatchNum = 0;
                                List<SMSEntry> cloneMsg = mMessages.SmsList;
                                cloneMsg.AddRange(updatedImportedMsg.SmsList);
                                mMessages.SmsList = cloneMsg;
                                SMSListBox_SelectionChanged(smsListBox, null);
                                SetMessagesHint();
                            }
                            MessageContract importedmessages = args.Obj as MessageContract;
                            if (importedmessages != null)
                            {
                                // Each single-entry reply is matched by guid to its source entry,
                                // which receives the device ids.
                                SMSEntry importedentry = importedmessages.SmsList[0];
                                UpdateImportedMsgId(importedMsgContrat,importedentry);
                                msgIndex++;
                                msgBatchNum++;
                                SetMessagesHint();
                            }
                            // When every entry of the current batch has been acknowledged, the
                            // next batch is sent starting at MessageCmdProcessor.rsvMsgCount. For
                            // example, with 250 entries: batch one has 100 entries; after 100
                            // acks, a call with offset 100 sends 100 more; after those, a call
                            // with offset 200 sends the last 50 and sets BatchSendNum to 50.
                            if (msgBatchNum == BatchSendNum)
                            {
                                ReSetBatchMsgAndSend(MessageCmdProcessor.rsvMsgCount);
                                msgBatchNum = 0;
                            }
                            // The import is complete when the received count equals the total. The
                            // window then closes and the confirmed entries are appended to the
                            // cached list.
                            if (MessageCmdProcessor.rsvMsgCount == MessageCmdProcessor.importedMsgCount)
                            {
                                CloseProgressWindow(ProgressType.Two);

                                List<SMSEntry> cloneMsg = mMessages.SmsList;
                                cloneMsg.AddRange(updatedImportedMsg.SmsList);
                                mMessages.SmsList = cloneMsg;
                                SMSListBox_SelectionChanged(smsListBox, null);
                            }
                            // The grid selection is cleared after every import reply.
                            SmsdataGrid.UnselectAll();
                            ChangeButtonsStatus();

                            break;
                        case Common.CommandParams.Export:
                            // Closes the two-step window that OnTransferEvent opened for the
                            // Export command.
                            CloseProgressWindow(ProgressType.Two);
                            break;
                        case Common.CommandParams.Delete:
                            MessageContract messagesfordelete = args.Obj as MessageContract;
                            if (messagesfordelete != null && messagesfordelete.SmsList != null)
                            {
                                foreach (SMSEntry entry in messagesfordelete.SmsList)
                                {
                                    // Each confirmed entry is removed from the cache. The count
                                    // check skips the call once the cached list is empty.
                                    if (mMessages.SmsList.Count > 0)
                                        mMessages.DeleteMsg(entry);
                                }
                                SMSListBox_SelectionChanged(smsListBox, null);
                                // More batches go out only while the progress window was not
                                // cancelled and queued entries are still unanswered. Otherwise the
                                // queue is dropped and the wait window closes. This is also the path for
                                // single deletes and deletions of 10 or fewer, whose queue was
                                // already emptied when they were sent.
                                if (!ProgressWindow.GetCancelValue() && msgsForDelete.SmsList.Count > delIndex + messagesfordelete.SmsList.Count)
                                {
                                    // Example with 25 queued entries: after the first 10 are
                                    // acknowledged, delIndex becomes 10 and 15 remain, so
                                    // GetRange(10, 10) is sent. After the next ack, delIndex
                                    // becomes 20 and only 5 remain, so GetRange(20, 5) is sent.
                                    // After the third ack, 25 is not greater than 20 + 5, so the
                                    // else branch resets the queue.
                                    delIndex += messagesfordelete.SmsList.Count;
                                    int groupSend = 10;
                                    if (MessageCmdProcessor.delmsgTotal - delIndex < 10)
                                    {
                                        groupSend = MessageCmdProcessor.delmsgTotal - delIndex;
                                    }
                                    batchContact.SmsList = msgsForDelete.SmsList.GetRange(delIndex, groupSend);
                                    TcpSendThread.SendCommand(new CommonContract
                                    {
                                        Cmd = Common.DeviceCmd.Message,
                                        CmdParam = Common.CommandParams.Delete,
                                        Data = JsonUtils.GetJson<MessageContract>(batchContact),
                                        Memo = ""
                                    });
                                    // GetRange returned a new list and Data was serialized before
                                    // this line, so clearing affects neither msgsForDelete nor the
                                    // command already sent.
                                    batchContact.SmsList.Clear();
                                }
                                else
                                {
                                    delIndex = 0;
                                    msgsForDelete.SmsList.Clear();
                                    CloseProgressWindow(ProgressType.Wait);
                                }
                                // MessageCmdProcessor.currentIndex reaching delmsgTotal also ends
                                // the delete. The two-step window closes and the queue and offset
                                // reset.
                                if (MessageCmdProcessor.currentIndex==MessageCmdProcessor.delmsgTotal)
                                {
                                    CloseProgressWindow(ProgressType.Two);
                                    delIndex = 0;
                                    msgsForDelete.SmsList.Clear();
                                }

                                AdjustAllCheckBox();
                                SetMessagesHint();
                            }

                            ChangeButtonsStatus();

                            break;
                        default:
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("MessagePage-->OnCommandSuccess err, err info:" + e);
            }
        }
        public override void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // Opens progress windows once a command has been sent, and reports send
                    // errors.
                    base.OnTransferEvent(args);
                    switch (args.EventType)
                    {
                        case TransferEventArgs.TransferEventType.SendCmdDone:
                            {
                                if (args.RefCmd != null)
                                {
                                    // Among non-message commands, only Contact Add opens a wait
                                    // window. A Contact command with any parameter goes on to the
                                    // switch below, and all other non-message commands return
                                    // here.
                                    if (args.RefCmd.Cmd != Common.DeviceCmd.Message && args.RefCmd.Cmd != Common.DeviceCmd.MmsAttachment)
                                    {
                                        if (args.RefCmd.Cmd == Common.DeviceCmd.Contact)
                                        {
                                            if (args.RefCmd.CmdParam == Common.CommandParams.Add)
                                            {
                                                ShowProgressWindow(ProgressType.Wait, false, false, false, 3600);
                                            }
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                    switch (args.RefCmd.CmdParam)
                                    {
                                        case Common.CommandParams.Add:
                                            break;
                                        case Common.CommandParams.Edit:
                                            break;
                                        case Common.CommandParams.Export:
                                            ShowProgressWindow(ProgressType.Two, false, false, false, 3600);
                                            break;
                                        case Common.CommandParams.Import:
                                            // Only the first import batch carries Memo
                                            // "importstart". Later batches are sent with an empty
                                            // Memo, so the window is not opened again.
                                            if (String.Equals(args.RefCmd.Memo, "importstart", StringComparison.OrdinalIgnoreCase))
                                            {
                                                ShowProgressWindow(ProgressType.Two, false, false, false, 3600);
                                            }
                                            break;
                                        case Common.CommandParams.Get:
                                            ShowProgressWindow(ProgressType.Wait, false, false, false, 3600);
                                            break;
                                        case Common.CommandParams.Delete:
                                            if (args.RefCmd.Cmd != Common.DeviceCmd.MmsAttachment)
                                            {
                                                // Only the first delete command carries Memo
                                                // "delstart". Follow-up batches and single deletes
                                                // ("" and "del") open no window.
                                                if (String.Equals(args.RefCmd.Memo, "delstart", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // The first flag is true only in this call. The
                                                    // delete success path reads
                                                    // ProgressWindow.GetCancelValue to decide whether to
                                                    // keep sending batches.
                                                    ShowProgressWindow(ProgressType.Two, true, false, false, 3600);
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            break;
                        case TransferEventArgs.TransferEventType.SendCmdError:
                            // Any open message box is closed first, so that the failure text with
                            // the event content is the one shown.
                            MyMessageBox.CloseMsgBox();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent);
                            break;
                        default:
                            break;
                    }

                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("MessagePage-->OnTransferEvent err, err info:" + ex);
            }

        }
        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();
        }

        private void RefreshGrid(String id)
        {
            // uci is the contact just appended to localContacts in OnCommandSuccess.
            UserContactItems contactItem=uci;
            Contact contact = new Contact();
            String[] result;
            // Example: the text "x,123" gives 123 as both the Contact rawid and the item's
            // raw_contact_id. Text with fewer than two parts, or a non-numeric second part,
            // throws, and the exception ends in OnCommandSuccess's catch.
            result = id.Split(',');
            contact.rawid = Convert.ToInt64(result[1]);
            contactItem.raw_contact_id = Convert.ToInt64(result[1]);
            contact.name = contactItem.mNameInfo.DISPLAY_NAME;
            if (contactItem.mContactAccount != null)
            {
                contact.account = contactItem.mContactAccount.ACCOUNT_NAME;
                contact.account_type = contactItem.mContactAccount.ACCOUNT_TYPE;
            }
            // Uses the item's decoded image if one is present, otherwise the application's default
            // avatar resource.
            if (contactItem.mAvatorInfo.IMG != null)
                contact.pic = contactItem.mAvatorInfo.IMG;
            else
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        contact.pic = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_pctool_avatar_s_default.png"));
                    }));
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("MessagePage-->RefreshGrid err, err info:" + ex);
                }
            }
            if (contactItem.mPhoneList.Count > 0)
            {
                // Each non-null number is appended after a comma, and the leading comma is then
                // dropped. contact.num starts null, so "123" and "456" build ",123,456", which
                // becomes "123,456".
                for (var i = 0; i < contactItem.mPhoneList.Count; i++)
                {
                    if (contactItem.mPhoneList[i].PHONE_NUMBER != null)
                        contact.num = contact.num + "," + contactItem.mPhoneList[i].PHONE_NUMBER;

                }
                contact.num = contact.num.Substring(1, contact.num.Length - 1);
            }
            if (contactItem.mEmailList.Count > 0)
            {
                // Email addresses are joined the same way as the numbers above.
                for (var i = 0; i < contactItem.mEmailList.Count; i++)
                {
                    if (contactItem.mEmailList[i].EMAIL_ADDRESS != null)
                        contact.email = contact.email + "," + contactItem.mEmailList[i].EMAIL_ADDRESS;
                }
                contact.email = contact.email.Substring(1, contact.email.Length - 1);
            }

            // The new row is added to ContactsPage's static contact data.
            ContactsPage.contactdatas.ContactData.Add(contact);
        }
        private void ckbSelectedAll_Click(object sender, RoutedEventArgs e)
        {
            smsSelectAllCB = sender as CheckBox;
            // The header check box selects or clears every grid row according to its new checked
            // state.
            if (smsSelectAllCB != null && smsSelectAllCB.IsChecked.Value == true)
            {
                SmsdataGrid.SelectAll();
            }
            else if (smsSelectAllCB != null && smsSelectAllCB.IsChecked.Value == false)
            {
                SmsdataGrid.UnselectAll();
            }
        }

        private void GetMsgInfoDone(MessageContract messages)
        {
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // Copies the reply into the cache and binds the grid to the unsorted groups.
                    // Callers then run SMSListBox_SelectionChanged, which replaces this with the
                    // filtered, newest-first view.
                    mMessages.Copy(messages);
                    SmsdataGrid.ItemsSource = mMessages.SMSGroups;
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("MessagePage-->GetMsgInfoDone err, err info:" + ex);
            }
        }

        private void SMSListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Runs on a real filter change and also directly from many handlers with null args to
            // rebuild the grid from the current cache.
            msgButtons.IsEnabled = true;

            // The filter entries are ListBoxItems whose Tag chooses the view. Conversations are
            // keyed by LastSMS.realaddress, and the unread and failed thread sets are checked for
            // that address. A tag other than the three handled leaves ItemsSource unchanged.
            ListBoxItem item = (sender as ListBox).SelectedItem as ListBoxItem;
            if (item != null)
            {
                switch (item.Tag.ToString())
                {
                    case "SMSAll":
                        SmsdataGrid.ItemsSource = mMessages.SMSGroups.OrderByDescending(msg => msg.LastSMS.longtime);
                        break;
                    case "SMSUnread":
                        SmsdataGrid.ItemsSource = mMessages.SMSGroups.Where(msg => mMessages.UnreadedSMSThreads.Contains(msg.LastSMS.realaddress)).OrderByDescending(msg => msg.LastSMS.longtime);
                        break;
                    case "SMSFailed":
                        SmsdataGrid.ItemsSource = mMessages.SMSGroups.Where(msg => mMessages.FailedSMSThreads.Contains(msg.LastSMS.realaddress)).OrderByDescending(msg => msg.LastSMS.longtime);
                        break;
                    default:
                        break;
                }
            }

            // The selection is cleared explicitly only when the filter index differs from the
            // previous call.
            if (smsListBox.SelectedIndex != lastListBoxIndex)
            {
                SmsdataGrid.UnselectAll();
            }
            ChangeButtonsStatus();

            lastListBoxIndex = smsListBox.SelectedIndex;

            // The header check box is looked up in the grid's visual tree and unchecked after each
            // rebuild.
            smsSelectAllCB = UIHelper.TryFindChild<CheckBox>(SmsdataGrid);
            if (smsSelectAllCB != null)
            {
                smsSelectAllCB.IsChecked = false;
            }
        }

        private void SmsdataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Updates the detail pane, the hint text and the reply box from the current grid
            // selection.
            AdjustAllCheckBox();
            if (SmsdataGrid.SelectedItems.Count == 0)
            {
                // With no selection, the compose area is collapsed through the lost-focus handler
                // and the box is made read-only.
                replyMsgSp.Visibility = Visibility.Collapsed;
                tbMessage_LostFocus_1(replyMsgSp, null);
                tbMessage.IsReadOnly = true;
                mMessageHint.Text = String.Format(Languages.Resources.TotalMsgs, mMessages.AllSMSCount);
            }
            else
            {
                replyMsgSp.Visibility = Visibility.Visible;
                // Sums the messages over all selected threads. For example, threads holding 3 and
                // 5 messages give 8.
                int allFoundCount = 0;
                for (int i = 0; i < SmsdataGrid.SelectedItems.Count; i++)
                {
                    SMSGroup tempSms = SmsdataGrid.SelectedItems[i] as SMSGroup;
                    allFoundCount += tempSms.SMSCount;
                }

                mMessageHint.Text = String.Format(Languages.Resources.TotalSMSSelected, allFoundCount);
                if (tbMessage.IsFocused)
                {
                    // The message list shrinks by 70 only when the compose panel was hidden. This
                    // matches the +70 in tbMessage_LostFocus_1, so repeated focus changes do not
                    // keep shrinking it.
                    if (sengMsgPanle.Visibility != Visibility.Visible)
                        MsgList.Height = MsgList.Height - 70;
                    tbMessage.Height = 60;
                    tbMessage.FontSize = 15;
                    sengMsgPanle.Visibility = Visibility.Visible;
                    ScrollMsgListToBottom();
                }
                tbMessage.IsReadOnly = false;
            }
            // SelectedValue is one selected group, so with several rows selected the detail pane
            // shows that one thread only.
            SMSGroup SelectedSms = SmsdataGrid.SelectedValue as SMSGroup;


            if (SelectedSms != null)
            {
                MsgInfoPanel.DataContext = SelectedSms;
                // The thread's messages are those whose realaddress matches the group's last
                // message, shown oldest first.
                MsgList.ItemsSource = mMessages.SmsList.Where(msg => msg.realaddress == SelectedSms.LastSMS.realaddress).OrderBy(msg => msg.longtime);
            }
            else
            {
                MsgInfoPanel.DataContext = new SMSGroup();
                MsgList.ItemsSource = null;
            }
            ScrollMsgListToBottom();
            ChangeButtonsStatus();
        }


        private void ExportMsg_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }

            // Sums the messages of the selected threads; the export dialog shows this count next
            // to the cache total.
            int countOfSelections = SmsdataGrid.SelectedItems.Count;
            int messageTotalCount = 0;
            for (int i = 0; i < countOfSelections; i++)
            {
                messageTotalCount += (SmsdataGrid.SelectedItems[i] as SMSGroup).SMSCount;
            }


            int allmsgcount = mMessages.SmsList.Count;
            // Export stops only when the cache is empty and nothing is selected.
            if (allmsgcount <= 0 && countOfSelections <= 0)
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.NoMsgForExport);
                return;
            }

            ExportMsg window = new ExportMsg(messageTotalCount, allmsgcount);
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();


            if (window.DialogResult == true)
            {
                // When exportway is true, only the selected threads are exported; otherwise the
                // whole cached list is exported.
                bool saveway = window.exportway;

                try
                {
                    Microsoft.Win32.SaveFileDialog svaeFileDialog = new Microsoft.Win32.SaveFileDialog();
                    // The save dialog starts in the user's documents folder.
                    svaeFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    String filter = "{0}(*.txt)|*.txt|{1}(*.*)|*.*";
                    svaeFileDialog.Filter = String.Format(filter, Languages.Resources.TextFile, Languages.Resources.AllFile);
                    svaeFileDialog.Title = Languages.Resources.Export;
                    svaeFileDialog.RestoreDirectory = true;
                    // The default name is a fixed prefix followed by a 14-digit local timestamp in
                    // parentheses.
                    String FileName = "Sms_MelriTec(" + DateTime.Now.ToString("yyyyMMddHHmmss") + ")";
                    svaeFileDialog.FileName = FileName;

                    //序列化
                    MessageContract exportMsg = new MessageContract();
                    exportMsg.SmsList = new List<SMSEntry>();
                    if (saveway)
                    {
                        foreach (SMSGroup sg in SmsdataGrid.SelectedItems)
                        {
                            if (sg!=null)
                            {
                                foreach (SMSEntry ce in mMessages.SmsList)
                                {
                                    if (ce.realaddress == sg.LastSMS.realaddress)
                                    {
                                        exportMsg.SmsList.Add(ce);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The cached list itself is passed in, and the serialization below only
                        // reads it.
                        exportMsg.SmsList = mMessages.SmsList;
                    }

                    string strJson = "";
                    // The JSON is built before the save dialog opens, so it is built even when the
                    // user cancels.
                    strJson = JsonUtils.GetJson(exportMsg);

                    if (svaeFileDialog.ShowDialog() == true)
                    {
                        string toSavePath = svaeFileDialog.FileName.ToString();
                        string strfileName = toSavePath.Substring(toSavePath.LastIndexOf("\\") + 1);
                        // The folder part, up to the last backslash, is what the free-space check
                        // uses.
                        string stdpath = toSavePath.Substring(0, toSavePath.LastIndexOf("\\"));

                        try
                        {
                            // GetBytes returns only the encoded text. The preamble flag of this
                            // UTF8Encoding puts no byte-order mark into that array.
                            byte[] writerByte = new UTF8Encoding(true).GetBytes(strJson);

                            // Free space on the target folder's drive is checked against the
                            // encoded payload size before the file is created.
                            long driveAvailableSpace = Utils.GetSysDriveFreeSpace(stdpath);
                            if (driveAvailableSpace < writerByte.Length)
                            {
                                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ErrorDiskFull);
                                return;
                            }

                            // OpenFile on the save dialog creates the chosen file or truncates an
                            // existing one.
                            FileStream fs = (FileStream)svaeFileDialog.OpenFile();
                            fs.Write(writerByte, 0, writerByte.Length);
                            fs.Close();
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine("ExportMsg_Click err:" + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("ExportMsg_Click 2 err:" + ex.Message);
                }

            }
        }

        private void ReSetBatchMsgAndSend(int msgindex)
        {
            // Sends the next import batch of at most 100 entries, starting at msgindex. Example:
            // 250 entries and msgindex 200 give batchNum 50, so entries 200 to 249 are sent and
            // BatchSendNum becomes 50. When nothing remains, no command is sent and BatchSendNum
            // keeps its old value.
            int batchSend = 0;
            int batchNum = importedMsgContrat.SmsList.Count - msgindex;
            if (batchNum > 0)
            {
                if (batchNum > 100)
                {
                    batchSend = 100;
                }
                else
                {
                    batchSend = batchNum;
                }
                BatchSendNum = batchSend;

                batchMsgContract.SmsList.Clear();

                for (int i = 0; i < batchSend; i++)
                {
                    // The post-increment advances only the local copy of the offset.
                    SMSEntry entryAdd = importedMsgContrat.SmsList[msgindex++];
                    batchMsgContract.SmsList.Add(entryAdd);
                }
                // The empty Memo keeps OnTransferEvent from opening another progress window.
                TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = Common.DeviceCmd.Message,
                    CmdParam = Common.CommandParams.Import,
                    Memo = "",
                    Data = JsonUtils.GetJson<MessageContract>(batchMsgContract)
                });
            }

        }

        private void ImportMsg_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }
            // Each import starts with a fresh batch list and a zero batch counter.
            batchMsgContract.SmsList = new List<SMSEntry>();
            int batchSend = 0;//批量发送短信
            msgBatchNum = 0;
            try
            {
                // Starts the confirmed list empty, so that only this import's entries are merged
                // later.
                if (updatedImportedMsg.SmsList == null)
                {
                    updatedImportedMsg.SmsList = new List<SMSEntry>();
                }
                else
                {
                    updatedImportedMsg.SmsList.Clear();
                }

                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                String filter = "{0}(*.txt)|*.txt|{1}(*.*)|*.*";
                openFileDialog.Filter = String.Format(filter, Languages.Resources.TextFile, Languages.Resources.AllFile);
                openFileDialog.Title = Languages.Resources.Import;
                openFileDialog.RestoreDirectory = true;

                string importStr = "";

                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        FileStream fs = (FileStream)openFileDialog.OpenFile();
                        using (fs)
                        {
                            StreamReader sr = new StreamReader(fs);
                            importStr = sr.ReadToEnd();
                            sr.Close();
                            fs.Close();
                        }

                        importedMsgContrat = JsonUtils.ParseFromJson<MessageContract>(importStr);
                        // A null parse result shows a failure message. A parse that throws ends in
                        // the inner catch instead.
                        if (importedMsgContrat == null)
                        {
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ImportMsgFail);
                        }
                        else
                        {
                            foreach (SMSEntry item in importedMsgContrat.SmsList)
                            {
                                // Each entry gets a fresh GUID so that UpdateImportedMsgId can
                                // match every device reply to its source entry.
                                item.guid = Utils.getGUID();
                            }

                            // The completion checks in OnCommandSuccess compare
                            // MessageCmdProcessor.rsvMsgCount against this total, and both are
                            // reset here for the new import.
                            MessageCmdProcessor.importedMsgCount = importedMsgContrat.SmsList.Count;
                            MessageCmdProcessor.rsvMsgCount = 0;

                            // The first batch is capped at 100. For example, 40 entries go out in
                            // one batch and BatchSendNum becomes 40.
                            if (importedMsgContrat.SmsList.Count > 100)
                            {
                                batchSend = 100;
                            }
                            else
                            {
                                batchSend = importedMsgContrat.SmsList.Count;
                            }
                            BatchSendNum = batchSend;

                            batchMsgContract.SmsList.Clear();

                            for (int i = 0; i < batchSend; i++)
                            {
                                SMSEntry entryAdd = importedMsgContrat.SmsList[i];
                                batchMsgContract.SmsList.Add(entryAdd);
                            }
                            // The Memo "importstart" makes OnTransferEvent open the two-step
                            // progress window.
                            TcpSendThread.SendCommand(new CommonContract
                            {
                                Cmd = Common.DeviceCmd.Message,
                                CmdParam = Common.CommandParams.Import,
                                Memo = "importstart",
                                Data = JsonUtils.GetJson<MessageContract>(batchMsgContract)
                            });
                        }
                        // The filter view is refreshed whether or not the file parsed.
                        SMSListBox_SelectionChanged(smsListBox, null);
                        smsListBox.SelectedIndex = 0;
                        AdjustAllCheckBox();
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine("ImportMsg_Click err:" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ImportMsg_Click 2 err:" + ex.Message);
            }
        }

        private void DeleteMsg_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }
            if (SmsdataGrid.SelectedItems.Count > 0)
            {
                String title = Languages.Resources.DeleteSMS;
                // Confirms, builds the delete queue from every cached message of the selected
                // threads, and sends the first batch.
                int countOfSelections = SmsdataGrid.SelectedItems.Count;

                int drawCount = 0;
                if (batchContact.SmsList == null)
                {
                    batchContact.SmsList = new List<SMSEntry>();
                }

                foreach (SMSGroup each in SmsdataGrid.SelectedItems)
                {
                    drawCount += each.SMSCount;
                }

                // delmsgTotal and currentIndex are set before the confirmation, so they change
                // even when the user cancels. delmsgTotal also caps the size of later batches.
                MessageCmdProcessor.delmsgTotal = drawCount;
                MessageCmdProcessor.currentIndex = 0;

                String Contents = String.Format(Languages.Resources.DeleteNSessionAreYouSure, countOfSelections, drawCount);
                MessageBoxResult result = MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Contents);
                if (result == MessageBoxResult.OK)
                {
                    if (msgsForDelete.SmsList == null)
                    {
                        msgsForDelete.SmsList = new List<SMSEntry>();
                    }

                    // The queue is built between BeginInit and EndInit on the grid.
                    SmsdataGrid.BeginInit();
                    foreach (SMSGroup each in SmsdataGrid.SelectedItems)
                    {
                        if (each!=null)
                        {
                            foreach (SMSEntry entry in mMessages.SmsList)
                            {
                                // A cached entry joins the queue when its realaddress equals the
                                // selected thread's last-message address.
                                if (entry.realaddress == each.LastSMS.realaddress)
                                {


                                    SMSEntry temp = new SMSEntry();
                                    temp.threadid = entry.threadid;
                                    temp.id = entry.id;
                                    msgsForDelete.SmsList.Add(entry);
                                }
                            }
                        }
                    }

                    if (batchContact.SmsList == null)
                    {
                        batchContact.SmsList = new List<SMSEntry>();
                    }

                    // More than 10 messages: only the first 10 are sent, and OnCommandSuccess
                    // sends the rest 10 at a time. Otherwise the whole queue goes in one command
                    // and is emptied at once, so the success handler resets and closes the window.
                    if (drawCount > 10)
                    {
                        batchContact.SmsList = msgsForDelete.SmsList.GetRange(0, 10);
                        TcpSendThread.SendCommand(new CommonContract
                        {
                            Cmd = Common.DeviceCmd.Message,
                            CmdParam = Common.CommandParams.Delete,
                            Data = JsonUtils.GetJson<MessageContract>(batchContact),
                            Memo = "delstart"
                        });
                        batchContact.SmsList.Clear();
                    }
                    else
                    {
                        TcpSendThread.SendCommand(new CommonContract
                        {
                            Cmd = Common.DeviceCmd.Message,
                            CmdParam = Common.CommandParams.Delete,
                            Data = JsonUtils.GetJson<MessageContract>(msgsForDelete),
                            Memo = "delstart"
                        });
                        msgsForDelete.SmsList.Clear();
                    }
                    SmsdataGrid.EndInit();


                    SMSListBox_SelectionChanged(smsListBox, null);
                    AdjustAllCheckBox();
                }

            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectDeleteMsg);
            }
            ChangeButtonsStatus();
        }

        private void SendMsg_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }

            // Both windows are modal. mSendRtWindow is kept so that Add replies can update it
            // while it stays open.
            MsgSendWindow window = new MsgSendWindow();
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
            if (window.DialogResult == true)
            {
                // The filter view is rebuilt before the result window opens.
                SMSListBox_SelectionChanged(smsListBox, null);
                sendMessages = window.sendMsgContacts;
                mSendRtWindow = new MessageSendResult();
                mSendRtWindow.SetSendMsg(sendMessages);
                mSendRtWindow.Owner = Application.Current.MainWindow;
                mSendRtWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mSendRtWindow.ShowDialog();
            }
        }

        public static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            // Decodes the bytes at 100 by 100 pixels. Any failure, including a null array, is
            // logged and returns null.
            BitmapImage bmp = null;
            try
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.DecodePixelHeight = 100;
                bmp.DecodePixelWidth = 100;
                bmp.StreamSource = new MemoryStream(byteArray);
                bmp.EndInit();
            }
            catch (Exception e)
            {
                bmp = null;
                MyDebug.WriteLine("ByteArrayToBitmapImage 3 err:" + e.Message);
            }

            return bmp;
        }

        private void smsListBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Makes the next Get reply reset the view to the first filter.
            isSmsbt = true;
            smsSp.Visibility = Visibility.Visible;
        }

        private void RefreshMsg_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }

            // Unlike the Loaded handler, a refresh is not limited by isGet and sends a Get on
            // every click.
            TcpSendThread.SendCommand(new CommonContract { Cmd = Common.DeviceCmd.Message, CmdParam = Common.CommandParams.Get });
        }

        private void MsgList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only on clicks that land on a Run in the message template. The Run's Tag
            // selects the action: "cop" copies, "tra" forwards, "del" deletes one message and
            // "ret" resends it.
            if (e.OriginalSource.GetType().Name== "Run")
            {
                var se = (e.OriginalSource as Run).DataContext as SMSEntry;
                switch ((e.OriginalSource as Run).Tag.ToString())
                {
                    case "cop":
                        // An empty body is not copied.
                        if (se.body!="")
                        {
                            try
                            {
                                Clipboard.SetText(se.body);
                                // A tooltip confirms the copy. The timer closes it after one
                                // second and stops itself on that first tick.
                                ToolTip tp = new System.Windows.Controls.ToolTip();
                                tp.Content = Languages.Resources.CopySuccess;
                                var rt = e.OriginalSource as Run;
                                rt.ToolTip = tp;
                                tp.IsOpen = true;
                                DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                                timer.Tick += (o, arg) =>
                                {
                                    timer.Stop();
                                    tp.IsOpen = false;
                                };
                                timer.Start();
                            }
                            catch (Exception ex)
                            {
                                MyDebug.WriteLine("Copy message content err:" + ex.Message);
                            }
                        }
                        break;
                    case "tra":
                        MsgSendWindow window = new MsgSendWindow();
                        // The forward dialog opens with the clicked message's body already filled
                        // in.
                        window.tbSendContent.Text = se.body;
                        window.Owner = Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.ShowDialog();
                        if (window.DialogResult == true)
                        {
                            sendMessages = window.sendMsgContacts;
                            mSendRtWindow = new MessageSendResult();
                            mSendRtWindow.SetSendMsg(sendMessages);
                            mSendRtWindow.Owner = Application.Current.MainWindow;
                            mSendRtWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            mSendRtWindow.ShowDialog();
                        }
                        break;
                    case "del":
                        String title = Languages.Resources.DeleteSMS;
                        String Contents = Languages.Resources.DeleteOneMsgPrompt;
                        // The thread address is kept so that the same conversation can be selected
                        // after the grid is rebuilt.
                        var addr = (SmsdataGrid.SelectedItem as SMSGroup).LastSMS.realaddress;
                        MessageBoxResult result = MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Contents);
                        if (result == MessageBoxResult.OK)
                        {
                            var SelectedSms = SmsdataGrid.SelectedValue as SMSGroup;
                            // Counts taken before the local delete are compared afterwards to see
                            // whether the conversation may have left the current filter.
                            int tfail = mMessages.FailedSMSCount;
                            int tunread = mMessages.UnreadedSMSCount;
                            var dgindex = smsListBox.SelectedIndex;
                            //更新前台，当会话减少短语数量减少
                            mMessages.DeleteMsg(se);
                            // Index 2 is checked against the failed count, MESSAGE_TYPE_INBOX
                            // against the unread count, and MESSAGE_TYPE_ALL only against an
                            // emptied thread. In each case the filter is re-run and its index
                            // restored. SelectedSms is the group taken before the delete, and an
                            // SMSCount of 0 on it is read as the thread having emptied.
                            if (smsListBox.SelectedIndex == 2)
                            {
                                if (mMessages.FailedSMSCount<tfail||SelectedSms.SMSCount==0)
                                {
                                    SMSListBox_SelectionChanged(smsListBox, null);
                                    smsListBox.SelectedIndex = dgindex; ;
                                }
                            }
                            if (smsListBox.SelectedIndex == MESSAGE_TYPE_INBOX)
                            {
                                if (mMessages.UnreadedSMSCount<tunread||SelectedSms.SMSCount==0)
                                {
                                    SMSListBox_SelectionChanged(smsListBox, null);
                                    smsListBox.SelectedIndex = dgindex;
                                }
                            }
                            if (smsListBox.SelectedIndex == MESSAGE_TYPE_ALL&&SelectedSms.SMSCount==0)
                            {
                                SMSListBox_SelectionChanged(smsListBox, null);
                                smsListBox.SelectedIndex = dgindex;
                            }
                            var gridtmp = SmsdataGrid.SelectedValue as SMSGroup;
                            // If a thread is still selected, its messages are reloaded; otherwise
                            // the grid is cleared and rebuilt.
                            if (gridtmp != null)
                            {
                                MsgList.ItemsSource = mMessages.SmsList.Where(message => message.realaddress == (SmsdataGrid.SelectedValue as SMSGroup).LastSMS.realaddress).OrderBy(message => message.longtime);
                                ScrollMsgListToBottom();
                            }
                            else
                            {
                                SmsdataGrid.ItemsSource = null;
                                SMSListBox_SelectionChanged(smsListBox, null);
                                smsListBox.SelectedIndex = dgindex;
                            }

                            SMSListBox_SelectionChanged(smsListBox, null);
                            SelectDgItem(addr);
                            AdjustAllCheckBox();

                            // Only id and threadid are sent. The Memo "del" does not match
                            // "delstart", so no progress window opens.
                            MessageContract messagestodelete = new MessageContract();
                            messagestodelete.SmsList = new List<SMSEntry>();
                            SMSEntry templist = new SMSEntry();
                            templist.id = se.id;
                            templist.threadid = se.threadid;
                            messagestodelete.SmsList.Add(templist);

                            TcpSendThread.SendCommand(new CommonContract
                            {
                                Cmd = Common.DeviceCmd.Message,
                                CmdParam = Common.CommandParams.Delete,
                                Data = JsonUtils.GetJson<MessageContract>(messagestodelete),
                                Memo = "del"
                            });
                        }
                        break;
                    case "ret":
                        // Resends as a new entry: the fields are copied from the clicked message,
                        // the type is set to QUEUED, and the entry is added to the cache before
                        // the Add command goes out, so it shows at once. The Add reply later
                        // updates the send state.
                        MessageContract contract = new MessageContract();
                        contract.SmsList = new List<SMSEntry>();
                        var updateentry = new SMSEntry();
                        updateentry.address = se.address;
                        updateentry.id = se.id;
                        updateentry.threadid = se.threadid;
                        updateentry.body = se.body;
                        updateentry.guid = se.guid;
                        updateentry.read = se.read;
                        updateentry.date = se.date;
                        updateentry.longtime = se.longtime;
                        updateentry.type = MsgBox.QUEUED;
                        mMessages.AddMsg(updateentry, "");
                        contract.SmsList.Add(updateentry);
                        TcpSendThread.SendCommand(new CommonContract
                        {
                            Cmd = Common.DeviceCmd.Message,
                            CmdParam = Common.CommandParams.Add,
                            Data = JsonUtils.GetJson<MessageContract>(contract)
                        });
                        MsgList.ItemsSource = mMessages.SmsList.Where(message => message.realaddress == se.realaddress).OrderBy(message => message.longtime);
                        break;
                    default:
                        break;
                }
            }
            ChangeButtonsStatus();
        }

        private void txt_SendMsg_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }
            // Expands the compose box only while a conversation is selected.
            if (SmsdataGrid.SelectedItem != null)
            {
                // Takes 70 from the list height only when the panel was hidden, to match the +70
                // when it collapses.
                if (sengMsgPanle.Visibility != Visibility.Visible)
                    MsgList.Height = MsgList.Height - 70;
                tbMessage.Height = 60;
                tbMessage.FontSize = 15;
                sengMsgPanle.Visibility = Visibility.Visible;
                ScrollMsgListToBottom();
            }
        }

        private void tbMessage_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Collapses the compose area only when there is no selection or no text, so a typed
            // draft stays open. SmsdataGrid_SelectionChanged also calls this directly with null
            // args.
            if (SmsdataGrid.SelectedItems.Count == 0 || tbMessage.Text == "")
            {
                if (sengMsgPanle.Visibility == Visibility.Visible)
                    MsgList.Height = MsgList.Height + 70;
                tbMessage.Height = 25;
                tbMessage.FontSize = 13;
                tbMessage.Text = "";
                sengMsgPanle.Visibility = Visibility.Collapsed;
            }
        }

        private void ReplyMsg_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected() == false)
            {
                return;
            }
            if (tbMessage.Text == "")
            {
                tbMessage.Text = null;
                return;
            }
            // A reply is built only when the message list shows at least one message.
            if (MsgList.Items.Count != 0)
            {
                MessageContract updatedContract = new MessageContract();

                updatedContract.SmsList = new List<SMSEntry>();


                // The address is taken from the detail panel's address box. longtime is the
                // current time converted by Utils.CSharpTimeToJavaTime, and the list orders
                // messages by that value.
                SMSEntry entry = new SMSEntry();
                entry.address = msgaddress.Text;
                entry.body = tbMessage.Text;
                entry.type = MsgBox.QUEUED;
                entry.guid = Utils.getGUID();
                entry.date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                entry.longtime = Utils.CSharpTimeToJavaTime(System.DateTime.Now);


                // The queued entry goes into the cache before the command is sent, so it appears
                // in the list before the device answers.
                mMessages.AddMsg(entry, "");

                updatedContract.SmsList.Add(entry);

                TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = Common.DeviceCmd.Message,
                    CmdParam = Common.CommandParams.Add,
                    Data = JsonUtils.GetJson<MessageContract>(updatedContract)
                });

                // Rebinds the list to the entries matching entry.realaddress and scrolls to the
                // newest one.
                MsgList.ItemsSource = mMessages.SmsList.Where(message => message.realaddress == entry.realaddress).OrderBy(message => message.longtime);
                MsgList.ScrollIntoView(MsgList.Items[MsgList.Items.Count - 1]);
                tbMessage.Clear();
                tbMessage.Focus();
            }
        }

        private void tbMessage_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // The counter shows the current text length.
            txtInputCount.Text = String.Format(Languages.Resources.InputedChar, tbMessage.Text.Length);
        }

        private void AdjustAllCheckBox()
        {
            smsSelectAllCB = UIHelper.TryFindChild<CheckBox>(SmsdataGrid);
            if (smsSelectAllCB != null)
            {
                // The box is checked only when every row is selected and at least one row exists.
                // An empty grid leaves it unchecked, even though 0 equals 0.
                if (SmsdataGrid.SelectedItems.Count == SmsdataGrid.Items.Count && (SmsdataGrid.Items.Count != 0))
                {
                    smsSelectAllCB.IsChecked = true;
                }
                else
                {
                    smsSelectAllCB.IsChecked = false;
                }
            }
        }
        private void UpdateImportedMsgId(MessageContract msgContract, SMSEntry stry)
        {
            // Every entry whose guid matches the reply receives the device's threadid, id and read
            // values and is added to updatedImportedMsg. Because imports assign unique GUIDs, each
            // reply adds one entry.
            var entrylist = msgContract.SmsList;
            foreach (SMSEntry item in entrylist)
            {
                if (item.guid == stry.guid)
                {
                    item.threadid = stry.threadid;
                    item.id = stry.id;
                    item.read = stry.read;
                    updatedImportedMsg.SmsList.Add(item);
                }
            }
        }

        private void ScrollMsgListToBottom()
        {
            // An empty list is not scrolled.
            if (MsgList.Items.Count > 0)
            {
                MsgList.ScrollIntoView(MsgList.Items[MsgList.Items.Count - 1]);
            }
        }

        private void SmsdataGrid_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        private void AddContact_Click(object sender, RoutedEventArgs e)
        {
            // The new-contact dialog opens with the conversation's address filled in.
            NewcontactPage newcontactpage = new NewcontactPage(CacheManager.Instance.Contacts.accounts, CacheManager.Instance.Contacts.groups, msgaddress.Text);
            newcontactpage.Tel.SelectedIndex = 1;
            newcontactpage.Owner = Application.Current.MainWindow;
            newcontactpage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            newcontactpage.ShowDialog();
            if (newcontactpage.DialogResult == true)
            {
                // Keeps the first new contact and its avatar bytes for the Contact Add reply
                // handled in OnCommandSuccess.
                imgBytes = newcontactpage.AddContact.localContacts[0].mAvatorInfo.IMAGE;
                uci = newcontactpage.AddContact.localContacts[0];
                // The contact contract is passed as an extra argument to SendCommand instead of in
                // Data.
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = Common.CommandParams.Add },false,null, newcontactpage.AddContact);
            }
        }





        /// <summary>
        /// 新增短信后，将短信对话定位到第一个
        /// </summary>
        void SelectDgItem(string address)
        {
            bool isfound = false;
            // Selects the first row whose last-message address matches. An empty address selects
            // row 0. If no row matches, the selection is left unchanged.
            if (address != "")
            {
                if (SmsdataGrid.Items != null)
                {
                    for (int i = 0; i < SmsdataGrid.Items.Count; i++)
                    {
                        var sms = SmsdataGrid.Items[i] as SMSGroup;
                        if (sms.LastSMS.realaddress == address)
                        {
                            isfound = true;
                            SmsdataGrid.SelectedIndex = i;
                            break;
                        }
                    }
                    if (!isfound)
                    {
                        return;
                    }
                }
            }
            else
            {
                if (SmsdataGrid.Items != null)
                    SmsdataGrid.SelectedIndex = 0;
            }
        }


        private void ChangeButtonsStatus()
        {
            // Export needs at least one row, and delete also needs a selection. While the grid is
            // null, only export is disabled.
            if (SmsdataGrid != null)
            {
                if (SmsdataGrid.Items.Count > 0)
                {
                    btExportMsg.IsEnabled = true;
                    if (SmsdataGrid.SelectedItems.Count > 0)
                    {
                        btDeleteMsg.IsEnabled = true;
                    }
                    else
                    {
                        btDeleteMsg.IsEnabled = false;
                    }
                }
                else
                {
                    btDeleteMsg.IsEnabled = false;
                    btExportMsg.IsEnabled = false;
                }
            }
            else
            {
                btExportMsg.IsEnabled = false;
            }
        }

        void SetMessagesHint()
        {
            MessageContract tempMsgContract = new MessageContract();
            tempMsgContract.SmsList = new List<SMSEntry>();
            for (int i = 0; i < mMessages.SmsList.Count; i++)
            {
                SMSEntry entryAdd = new SMSEntry();
                tempMsgContract.SmsList.Add(entryAdd);
            }
            string strjsonttext1 = JsonUtils.GetJson<MessageContract>(tempMsgContract);
            string strjsonttext2 = JsonUtils.GetJson<MessageContract>(mMessages);

            int n1= strjsonttext2.Length;
            int n2= strjsonttext1.Length;

            // The hint shows mMessages.AllSMSCount.
            mMessageHint.Text = String.Format(Languages.Resources.TotalMsgs, mMessages.AllSMSCount);
        }
        private void RefreshItemSource(Common.Contracts.GroupItem gi)
        {
                // Merges a returned group item into the cached groups by account name and type. If
                // no cached item has that account, the whole item is appended. Otherwise the first
                // entry of its group list is added to each matching cached item.
                var cur_cg = gi.mContactAccount;

                if (CacheManager.Instance.Contacts.groups.Where((gs) => { return gs.mContactAccount.ACCOUNT_NAME == gi.mContactAccount.ACCOUNT_NAME && gs.mContactAccount.ACCOUNT_TYPE == gi.mContactAccount.ACCOUNT_TYPE; }).Count() == 0)
                    CacheManager.Instance.Contacts.groups.Add(gi);
                else
                {
                    foreach (var var in CacheManager.Instance.Contacts.groups)
                    {
                        if (var.mContactAccount.ACCOUNT_NAME == cur_cg.ACCOUNT_NAME && var.mContactAccount.ACCOUNT_TYPE == cur_cg.ACCOUNT_TYPE)
                        {
                            var.mGroupList.Add(gi.mGroupList[0]);
                        }
                    }
                }
        }

    }
}
