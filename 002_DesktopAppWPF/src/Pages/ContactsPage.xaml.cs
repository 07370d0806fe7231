/*
 * Shows and edits the contacts of a connected device in a WPF page. It requests contacts through
 * TcpSendThread. Replies arrive in the OnCommand* and OnTransferEvent overrides, which marshal
 * work onto the UI thread with Dispatcher.Invoke. GetContactsInfoDone turns the cached ContactData
 * into flat Contact rows in the static contactdatas list, and SetLeftTab builds a tree of counts
 * from those rows. That tree covers favorites, contacts with phones, all contacts, accounts,
 * groups, contacts of no known account and SIM accounts. Selecting a tree node swaps the grid's
 * DataContext to a filtered list. Selecting a row builds read-only and editable detail rows on the
 * fly. User actions (add, edit, delete in batches, favorites, group membership, import, export)
 * update the cached contacts and grid rows and send a matching command, and some replies trigger a
 * full Get to reload.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Languages;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Threading;
using GroupItem = DesktopAppWPF.Common.Contracts.GroupItem;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for ContactsPage.xaml
    /// </summary>
    public partial class ContactsPage : PageBase
    {
        /// <summary>
        /// Position in contacts.localContacts where the latest added contact was appended.
        /// Add_Contact and quickAddcon set it just before sending an Add command, and RefreshGrid
        /// reads it when the device replies with the new raw id. Only one position is kept, so a
        /// second add sent before the first reply replaces it.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Number of raw ids in the current export of type 1, set by ExportContacts.
        /// OnCommandSuccess uses it as the denominator of the progress it raises and as the target
        /// that closes the progress window.
        /// </summary>
        public int exportTooutlookCount = 0;
        /// <summary>
        /// Running total of contacts handed to ImportAllContactsByItems during a type 1 export. It
        /// is reset when a reply carries Memo1 "First" and is compared with exportTooutlookCount
        /// after every batch.
        /// </summary>
        public int haveExportCount = 0;
        /// <summary>
        /// When true at load time, ContactsPage_Loaded rebuilds the grid and tree even if the grid
        /// already has rows, then sets it back to false. Being static, it can be set before a page
        /// instance exists.
        /// </summary>
        public static bool isMsgAddContact = false;
        /// <summary>
        /// Ensures ContactsPage_Loaded sends the initial Get only once. It is set only after a
        /// request is actually sent, and ResetGet clears it so the next load asks again.
        /// </summary>
        private bool isGet = false;
        /// <summary>
        /// The select-all CheckBox of the grid, taken from the click sender or found again by
        /// ChangeAllCheckbox through UIHelper.TryFindChild.
        /// </summary>
        private CheckBox mSelectAllCB;
        /// <summary>
        /// Raw ids still waiting to be deleted. Delete_Contact fills it, and DelCon consumes up to
        /// ten ids on each call until the list is empty.
        /// </summary>
        public RawidList Rawids;
        /// <summary>
        /// Grid rows matching Rawids in the same order. DelCon removes a row from it for each id it
        /// takes off the front of Rawids.
        /// </summary>
        public List<Contact> delconlist;
        /// <summary>
        /// Deletion progress dialog. Its isClose flag decides whether a Delete reply in
        /// OnCommandSuccess sends the next batch, and DelCon reports remaining counts to it.
        /// </summary>
        public DelConProgress newwindow;
        /// <summary>
        /// True only while RefreshItemSource rebuilds the tree with the edit panel open. In that
        /// window treeview_SelectionChanged does nothing, so the grid keeps its list and selection.
        /// </summary>
        private bool isEditState = false;
        /// <summary>
        /// This and the next three items make up the row context menu and are replaced each time
        /// SetRightclick runs. Right_click and setMoveOutGroups change their enabled state.
        /// </summary>
        private MenuItem mAddAsFav = null;
        private MenuItem mCancelFav = null;
        private MenuItem toGroups = null;
        private MenuItem moveOutGroups = null;
        /// <summary>
        /// Single ContextMenu instance that contractDataGrid_LoadingRow assigns to every grid row
        /// as it is generated.
        /// </summary>
        private ContextMenu contextMenu;
        /// <summary>
        /// Next free row index in the DetailNum grid. StackpanelClear resets it to 0, and
        /// addcontrol and the note block each take one row and increment it.
        /// </summary>
        private int DetailNumCount;
        /// <summary>
        /// Increasing sequence for rows added by Listview_Mouseup. They are named "n1", "n2" and so
        /// on after the panel prefix, which keeps them apart from the numeric suffixes addcontrol
        /// derives from child counts.
        /// </summary>
        private int mMoRowSeq = 0;
        /// <summary>
        /// Gate between the first export batch and the later ones. The batch with Memo1 "First"
        /// resets it, runs OutlookUtil.getoutlooks, then sets it, and every batch waits on it
        /// before importing. Being static, it is shared by all page instances.
        /// </summary>
        private static ManualResetEvent mWaitGetOutlookCon = new ManualResetEvent(false);
        /// <summary>
        /// Full list of grid rows, one per local or SIM contact. It is the DataContext for the
        /// all-contacts view and the source every filtered view is built from. It is static, so
        /// every ContactsPage instance shares it.
        /// </summary>
        public static ContactDatas contactdatas = new ContactDatas();
        /// <summary>
        /// Reference to the cache held by CacheManager.Instance.Contacts, taken when the page is
        /// constructed. This page changes its localContacts, simContacts, accounts and groups lists
        /// directly to match each command it sends.
        /// </summary>
        private ContactData contacts = CacheManager.Instance.Contacts;
        /// <summary>
        /// Rows with favorite equal to 1, rebuilt from contactdatas by Getfavcon and used as the
        /// DataContext of the favorites node.
        /// </summary>
        private ContactDatas favcon = new ContactDatas();
        /// <summary>
        /// Phone type choices. Each Key is compared with PHONE_TYPE after Convert.ToInt32, and Key
        /// 0 is the custom entry. addcontrol leaves the label and value empty when a stored type
        /// matches no key.
        /// </summary>
        private List<ContactType> cTypes = new List<ContactType>()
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
            new ContactType(0, Languages.Resources.Custom)
        };

        /// <summary>
        /// Email type choices, keyed like cTypes with 0 as the custom entry. quickAddcon stores new
        /// emails as type "1", the first entry here.
        /// </summary>
        private List<ContactType> EmailTypes = new List<ContactType>()
        {
            new ContactType(1,Languages.Resources.FamilyMail),
            new ContactType(2,Languages.Resources.WorkMail),
            new ContactType(3,Languages.Resources.OtherMail),
            new ContactType(4,Languages.Resources.MobileMail),
            new ContactType(0,Languages.Resources.Custom)
        };

        /// <summary>
        /// IM protocol choices. Unlike the other lists, keys start at 0 and the custom entry uses
        /// -1, so PROTOCOL_TYPE values map directly to these keys.
        /// </summary>
        private List<ContactType> ImTypes = new List<ContactType>()
        {
            new ContactType(0,Languages.Resources.AIM),
            new ContactType(1,Languages.Resources.MSN),
            new ContactType(2,Languages.Resources.Yahoo),
            new ContactType(3,Languages.Resources.Skype),
            new ContactType(4,Languages.Resources.QQ),
            new ContactType(5,Languages.Resources.Hangouts),
            new ContactType(6,Languages.Resources.ICQ),
            new ContactType(7,Languages.Resources.Jabber),
            new ContactType(-1,Languages.Resources.Custom)
        };

        /// <summary>
        /// Postal address type choices matched against POSTAL_TYPE, with 0 as the custom entry.
        /// </summary>
        private List<ContactType> PostalTypes = new List<ContactType>()
        {
            new ContactType(1,Languages.Resources.HomeAddress),
            new ContactType(2,Languages.Resources.WorkAddress),
            new ContactType(3,Languages.Resources.OtherAddress),
            new ContactType(0,Languages.Resources.Custom)
        };

        /// <summary>
        /// Organization type choices matched against ORG_TYPE, with 0 as the custom entry.
        /// </summary>
        private List<ContactType> OrganizationTypes = new List<ContactType>()
        {
            new ContactType(1,Languages.Resources.Company),
            new ContactType(2,Languages.Resources.Other),
            new ContactType(0,Languages.Resources.Custom)
        };
        /// <summary>
        /// True when the selected row has no entry in contacts.localContacts, meaning it is a SIM
        /// contact or not found. It stops Button_Click_1 from opening the edit view.
        /// </summary>
        bool isSimContact = true;
        /// <summary>
        /// Group nodes offered for the selected contact's account.
        /// contractDataGrid_SelectionChanged rebuilds it, and RefreshItemSource appends to it when
        /// the device confirms a new group.
        /// </summary>
        public ObservableNodeList itemSource2 = new ObservableNodeList();
        /// <summary>
        /// Replaced in the constructor by the "cvsApks" resource declared for this page.
        /// </summary>
        private CollectionViewSource mCvsApks = new CollectionViewSource();
        /// <summary>
        /// Tree container the user last selected, recorded by treeviewSelected. It starts as an
        /// empty TreeViewItem whose Header is null, which SetLeftTab reads as "nothing selected
        /// yet" and answers by selecting the all-contacts node.
        /// </summary>
        public TreeViewItem selectedTv = new TreeViewItem();
        /// <summary>
        /// Accounts whose type equals Constant.SIMCARD, ignoring case. GetContactsInfoDone splits
        /// them out of contacts.accounts, so SetLeftTab lists them only as SIM entries under all
        /// contacts, without group subtrees.
        /// </summary>
        List<ContactAccount> simAccounts = new List<ContactAccount>();
        public ContactsPage()
        {
            InitializeComponent();
            this.mCvsApks = this.FindResource("cvsApks") as CollectionViewSource;
            this.Loaded += ContactsPage_Loaded;
            // The grid binds through DataContext, so the page starts on the shared full list.
            // treeview_SelectionChanged later swaps in filtered lists.
            this.DataContext = contactdatas;
            Utils.CreateTempDir();
            SyncBtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs on every load of the page. It sends one Get when the device is connected and the
        /// cache is empty; the reply is handled by OnCommandSuccess. If the cache already holds
        /// contacts, it fills an empty grid from it.
        /// </summary>
        private void ContactsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isGet)
            {
                if (TcpSendThread.IsConnected())
                {
                    if (!(CacheManager.Instance.Contacts.HasContacts))
                    {
                        TcpSendThread.SendCommand(new CommonContract()
                        {
                            Cmd = DeviceCmd.Contact,
                            CmdParam = CommandParams.Get,
                        });
                        // Set only after a command was actually sent, so a load while disconnected
                        // lets a later load try again.
                        isGet = true;
                    }
                }
            }

            if (CacheManager.Instance.Contacts.HasContacts)
            {
                // An already filled grid is left alone to keep its rows and selection, unless
                // isMsgAddContact asks for a rebuild. Passing true clears the rows first, so rows
                // are not added twice.
                if(contractDataGrid.Items.Count==0|| isMsgAddContact)
                {
                    GetContactsInfoDone(contacts, true);
                }
                if(isMsgAddContact)//SMS add contact
                {
                    isMsgAddContact = false;
                    // Rebuilds the tree once more after the flag is cleared, restoring the
                    // previously selected node from selectedTv.
                    SetLeftTab();
                }
            }          
        }

        /// <summary>
        /// Lets the next ContactsPage_Loaded send a fresh Get even though one was sent before.
        /// </summary>
        public void ResetGet()
        {
            isGet = false;
        }

        /// <summary>
        /// The base handling and an extra prompt run on the UI thread. The
        /// Languages.Resources.SDCardFullPrompt box appears only for a failed Import whose Memo is
        /// "nospace". Any exception, including one from Invoke, is logged instead of thrown.
        /// </summary>
        public override void OnCommandFail(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    base.OnCommandFail(args);
                    if (args.Cmd != null && "nospace".Equals(args.Cmd.Memo) && args.Cmd.CmdParam == CommandParams.Import)
                    {
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SDCardFullPrompt, true);
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ContactsPage-->OnCommandFail err, err info:" + ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread and copies the new progress into mProgress, the open progress
        /// window held by the base class, when there is one.
        /// </summary>
        public override void OnCommandProgressChanged(ProgressArg arg)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    base.OnCommandProgressChanged(arg);

                    if (mProgress != null)
                    {
                        mProgress.Copy(arg);
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ContactsPage-->OnCommandProgressChanged err, err info:" + ex);
            }
        }

        /// <summary>
        /// Handles replies in two stages. Contact and ContactGroup replies are processed inside
        /// Dispatcher.Invoke, on the UI thread. The export block after it runs on whichever thread
        /// raised the callback, so its OutlookUtil calls and its wait on mWaitGetOutlookCon do not
        /// block the UI; only the final close is marshalled.
        /// </summary>
        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    base.OnCommandSuccess(args);
                    if (args.Cmd.Cmd == DeviceCmd.Contact || args.Cmd.Cmd == DeviceCmd.ContactGroup)
                    {
                        switch (args.Cmd.CmdParam)
                        {
                            // Get replies can arrive in several pages. Memo "F" marks the first
                            // page and "L" the last, and "FL" is a single-page reply. For example,
                            // replies F, "", L clear the grid once, append the second and third
                            // pages, and close the indeterminate progress only after L.
                            case CommandParams.Get:
                                ContactData o = args.Obj as ContactData;
                                if (o != null)
                                {
                                    // A first page (F or FL) passes true, so GetContactsInfoDone
                                    // clears the grid before adding rows.
                                    GetContactsInfoDone(o, (args.Cmd.Memo == "F" || args.Cmd.Memo == "FL"));
                                }
                                if (args.Cmd.Memo == "L" || args.Cmd.Memo == "FL")
                                {
                                    CloseProgressWindow(ProgressType.Indeterminate);
                                }
                                break;
                            case CommandParams.Add:
                                if (args.Cmd.Cmd == DeviceCmd.Contact)
                                {
                                    // For a contact Add, Obj is a comma-separated string whose
                                    // second field is the new raw id. RefreshGrid parses it and
                                    // adds the row for the contact stored at index.
                                    string id = args.Obj.ToString();
                                    RefreshGrid(id);
                                }
                                else if (args.Cmd.Cmd == DeviceCmd.ContactGroup)
                                {
                                    GroupItem gi = args.Obj as GroupItem;
                                    // For a group Add, the reply carries a GroupItem whose first
                                    // GroupInfo is the new group.
                                    RefreshItemSource(gi);
                                }
                                CloseProgressWindow(ProgressType.Wait);
                                break;
                            case CommandParams.Import:
                                CloseProgressWindow(ProgressType.Wait);
                                // An import can add any number of contacts, so the whole list is
                                // requested again rather than patched.
                                ContactsRefresh(RefreshBtn, null);
                                break;
                            case CommandParams.Edit:
                                if (args.Cmd.Cmd == DeviceCmd.ContactGroup)
                                {
                                    // A group edit can rename or change groups, so the context
                                    // menu and tree are rebuilt from contacts.groups.
                                    SetRightclick();
                                    SetLeftTab();
                                }
                                CloseProgressWindow(ProgressType.Indeterminate);
                                break;

                            case CommandParams.Delete:
                                CloseProgressWindow(ProgressType.Two);
                                if (args.Cmd.Cmd == DeviceCmd.Contact)
                                {
                                    // Each contact Delete reply sends the next batch of at most
                                    // ten through DelCon, as long as the progress dialog is still
                                    // open. Closing the dialog stops the remaining batches.
                                    if (newwindow != null && !newwindow.isClose)
                                    {
                                        DelCon();
                                    }
                                }
                                else if (args.Cmd.Cmd == DeviceCmd.ContactGroup)
                                {
                                    // Deleting a group changes the group lists of many contacts,
                                    // so all contacts are requested again.
                                    TcpSendThread.SendCommand(new CommonContract
                                    {
                                        Cmd = DeviceCmd.Contact,
                                        CmdParam = CommandParams.Get
                                    });
                                }
                                break;

                            case CommandParams.RemoveDuplicate:
                                CloseProgressWindow(ProgressType.Wait);
                                // Removing duplicates on the device changes which contacts exist,
                                // so the list is reloaded with Get.
                                TcpSendThread.SendCommand(new CommonContract
                                {
                                    Cmd = DeviceCmd.Contact,
                                    CmdParam = CommandParams.Get
                                });
                                break;
                        }
                    }
                }));

                //special for export
                if (args.Cmd.CmdParam == CommandParams.Export)
                {
                    // Data holds the export type as a number. Type 1 is the UserOutlook path that
                    // imports each returned batch into OutlookUtil; any other type only raises
                    // progress from the current counters.
                    int currentType = Convert.ToInt32(args.Cmd.Data);
                    if (currentType == 1)
                    {
                        // Only the first batch loads the OutlookUtil handles and resets the
                        // counter. Later batches block on mWaitGetOutlookCon until that setup has
                        // finished.
                        if (args.Cmd.Memo1 == "First")
                        {
                            mWaitGetOutlookCon.Reset();
                            UserOutlook.OutlookUtil.getoutlooks();
                            mWaitGetOutlookCon.Set();
                            haveExportCount = 0;
                        }                      
                        UserOutlookContactList temcon = args.Obj as UserOutlookContactList;
                        UserOutlook.OutlookUtil outlook = new UserOutlook.OutlookUtil();
                        mWaitGetOutlookCon.WaitOne();
                        outlook.ImportAllContactsByItems(temcon.contactList);
                        haveExportCount += temcon.contactList.Count;
                    }
                    ProgressArg arg = new ProgressArg();
                    int total = exportTooutlookCount;
                    int current = haveExportCount;
                    // Progress is the share of contacts handled so far. With exportTooutlookCount
                    // 25 and two batches of 10 done, current is 20, the label reads "20/25" and
                    // both rates are 0.8.
                    double processrate = current * 1.00 / total;
                    arg.CurrentItemName = current.ToString() + "/" + total.ToString();
                    arg.TotalProgressRate = processrate;
                    arg.CurrentItemProgressRate = processrate;
                    TcpSendThread.RaiseCmdProgressChangedEvent(arg);
                    // The window closes only when the running count reaches the total exactly;
                    // until then each batch just raises progress.
                    if (haveExportCount == exportTooutlookCount)
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            CloseProgressWindow(ProgressType.Two);
                        }));                           
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ContactsPage-->OnCommandSuccess err, err info:" + ex);
            }
        }

        /// <summary>
        /// Reacts to transport events on the UI thread. When a Contact command has been sent, it
        /// opens the progress window style for that operation. A send error closes any open message
        /// box and shows the failure text from EventContent.
        /// </summary>
        public override void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    base.OnTransferEvent(args);

                    switch (args.EventType)
                    {
                        case TransferEventArgs.TransferEventType.SendCmdDone:
                            if (args.RefCmd != null && args.RefCmd.Cmd == DeviceCmd.Contact)
                            {
                                switch (args.RefCmd.CmdParam)
                                {
                                    // A delete opens no progress window here, because
                                    // Delete_Contact shows its own DelConProgress dialog.
                                    case CommandParams.Delete:
                                        break;
                                    case CommandParams.Add:
                                        // The last argument is a timeout passed to
                                        // ShowProgressWindow. Edit and Import use 600, the other
                                        // handled operations 3600.
                                        ShowProgressWindow(ProgressType.Wait, false, false, false, 3600);
                                        break;
                                    case CommandParams.Export:
                                        ShowProgressWindow(ProgressType.Two, true, false, false, 3600);
                                        break;
                                    case CommandParams.Get:
                                        ShowProgressWindow(ProgressType.Indeterminate, true, false, false, 3600);
                                        break;
                                    case CommandParams.Edit:
                                    case CommandParams.Import:
                                        ShowProgressWindow(ProgressType.Wait, false, false, false, 600);
                                        break;
                                    case CommandParams.RemoveDuplicate:
                                        ShowProgressWindow(ProgressType.Wait, false, false, false, 3600);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case TransferEventArgs.TransferEventType.SendCmdError:
                            MyMessageBox.CloseMsgBox();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent, true);
                            break;
                        default:
                            break;
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ContactsPage-->OnTransferEvent err, err info:" + ex);
            }
        }

        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();
        }

        /// <summary>
        /// Builds grid rows from a ContactData page on the UI thread. Local contacts get decoded
        /// avatars and comma-joined emails and numbers; SIM contacts get their single number and
        /// the default avatar. Afterwards it refreshes favorites, the account list, the tree and
        /// the quick-add account box, so later pages update counts as they arrive.
        /// </summary>
        private void GetContactsInfoDone(ContactData contactsinfo, bool isFirstPage)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (isFirstPage)
                    {
                        // On the first page the context menu is rebuilt from the current groups
                        // and old rows are dropped, so a reload does not keep stale rows.
                        SetRightclick();
                        contactdatas.ContactData.Clear();

                        // SIM accounts are copied into simAccounts and then removed from
                        // contacts.accounts. SetLeftTab then adds them only as SIM entries, and
                        // the quick-add box does not offer them.
                        simAccounts = contacts.accounts.Where((si) => { return si.ACCOUNT_TYPE != null && si.ACCOUNT_TYPE.Equals(Constant.SIMCARD, StringComparison.OrdinalIgnoreCase); }).ToList();
                        contacts.accounts.RemoveAll(simaccount => { return simaccount.ACCOUNT_TYPE != null && simaccount.ACCOUNT_TYPE.Equals(Constant.SIMCARD, StringComparison.OrdinalIgnoreCase); });
                    }

                    for (int i = 0; i < contactsinfo.localContacts.Count; i++)
                    {
                        if (contactsinfo.localContacts[i].mAvatorInfo != null && contactsinfo.localContacts[i].mAvatorInfo.IMAGE != null)
                        {
                            try
                            {
                                // The avatar bytes are decoded into a BitmapImage that is kept on
                                // the item as IMG. A decode failure is logged and the row falls
                                // back to the default small avatar below.
                                MemoryStream memoryStream = new MemoryStream(contactsinfo.localContacts[i].mAvatorInfo.IMAGE);
                                BitmapImage m = new BitmapImage();
                                m.BeginInit();
                                m.StreamSource = memoryStream;
                                m.EndInit();
                                contactsinfo.localContacts[i].mAvatorInfo.IMG = m;
                            }
                            catch (Exception ex)
                            {
                                MyDebug.WriteLine("GetContactsInfoDone err:" + ex.Message);
                            }
                        }

                        Contact contact = new Contact();
                        contact.name = contactsinfo.localContacts[i].mNameInfo.DISPLAY_NAME;
                        contact.rawid = contactsinfo.localContacts[i].raw_contact_id;
                        contact.favorite = contactsinfo.localContacts[i].favorite;
                        if (contactsinfo.localContacts[i].mContactAccount != null)
                        {
                            contact.account = contactsinfo.localContacts[i].mContactAccount.ACCOUNT_NAME;
                            contact.account_type = contactsinfo.localContacts[i].mContactAccount.ACCOUNT_TYPE;
                        }

                        if (contactsinfo.localContacts[i].mEmailList.Count > 0)
                        {
                            for (int ie = 0; ie < contactsinfo.localContacts[i].mEmailList.Count; ie++)
                            {
                                if (contactsinfo.localContacts[i].mEmailList[ie].EMAIL_ADDRESS != null)
                                {
                                    // Every non-null address is appended with a leading comma,
                                    // which the next step strips. For example, addresses "a@x",
                                    // null, "b@y" give ",a@x,b@y" and then "a@x,b@y". When every
                                    // address is null, email stays null.
                                    contact.email += "," + contactsinfo.localContacts[i].mEmailList[ie].EMAIL_ADDRESS;
                                }
                            }
                            if (!String.IsNullOrEmpty(contact.email))
                            {
                                contact.email = contact.email.Substring(1, contact.email.Length - 1);
                            }
                        }

                        if (contactsinfo.localContacts[i].mAvatorInfo != null && contactsinfo.localContacts[i].mAvatorInfo.IMG != null)
                        {
                            contact.pic = contactsinfo.localContacts[i].mAvatorInfo.IMG;
                        }
                        else
                        {
                            contact.pic = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_s_default.png"));
                        }

                        if (contactsinfo.localContacts[i].mPhoneList.Count > 0)
                        {
                            for (int j = 0; j < contactsinfo.localContacts[i].mPhoneList.Count; j++)
                            {
                                if (contactsinfo.localContacts[i].mPhoneList[j].PHONE_NUMBER != null)
                                {
                                    contact.num += "," + contactsinfo.localContacts[i].mPhoneList[j].PHONE_NUMBER;
                                }
                            }

                            if (!String.IsNullOrEmpty(contact.num))
                            {
                                contact.num = contact.num.Substring(1, contact.num.Length - 1);
                            }
                        }
                        contactdatas.ContactData.Add(contact);
                    }

                    if (contactsinfo.simContacts != null)
                    {
                        for (int i = 0; i < contactsinfo.simContacts.Count; i++)
                        {
                            Contact contact = new Contact();
                            contact.name = contactsinfo.simContacts[i].name;
                            contact.rawid = contactsinfo.simContacts[i].rawId;
                            contact.favorite = contactsinfo.simContacts[i].favorite;
                            contact.account = contactsinfo.simContacts[i].account_name;
                            contact.account_type = Constant.SIMCARD;
                            contact.pic = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_s_default.png"));

                            // SIM contacts carry one number string, so no joining is needed; a
                            // null number leaves num unset, and the row then does not count under
                            // the have-phone node.
                            if (contactsinfo.simContacts[i].num != null)
                            {
                                contact.num = contactsinfo.simContacts[i].num;
                            }

                            contactdatas.ContactData.Add(contact);
                        }
                    }
                    Getfavcon();
                    TraversalAccount(contactsinfo);
                    SetLeftTab();
                    // The quick-add account box lists the non-SIM accounts by ACCOUNT_NAME and
                    // preselects the first one.
                    fcAccount.ItemsSource = contacts.accounts;
                    fcAccount.DisplayMemberPath = "ACCOUNT_NAME";
                    fcAccount.SelectedValuePath = "ACCOUNT_TYPE";
                    fcAccount.SelectedIndex = 0;

                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ContactsPage-->GetContactsInfoDone err, err info:" + ex);
            }
        }

        /// <summary>
        /// Adds the account of each local contact to contacts.accounts unless one with the same
        /// ACCOUNT_NAME and ACCOUNT_TYPE is already there, so the tree gets a node for every
        /// account that owns a contact.
        /// </summary>
        private void TraversalAccount(ContactData getcons)
        {
            foreach (UserContactItems onecon in getcons.localContacts)
            {
                if (onecon.mContactAccount != null && contacts.accounts.Where(c => c.ACCOUNT_NAME == onecon.mContactAccount.ACCOUNT_NAME && c.ACCOUNT_TYPE == onecon.mContactAccount.ACCOUNT_TYPE).Count() == 0)
                {
                    contacts.accounts.Add(onecon.mContactAccount);
                }
            }
        }

        /// <summary>
        /// Rebuilds favcon from scratch by keeping the rows of contactdatas with favorite equal to
        /// 1. The same Contact objects are shared, not copies.
        /// </summary>
        private void Getfavcon()
        {
            favcon.ContactData.Clear();
            foreach (Contact contact in contactdatas.ContactData)
            {
                if (contact.favorite == 1)
                {
                    favcon.ContactData.Add(contact);
                }
            }
        }

        /// <summary>
        /// Rebuilds the left tree. The three top nodes come in a fixed order: favorites, contacts
        /// with a phone, then all contacts at index 2, which later code reaches through Allcon[2]
        /// and Items[2]. The all-contacts node holds a node for each non-SIM account with its group
        /// children, then an unknown-account node, then SIM account nodes. The earlier selection is
        /// then restored.
        /// </summary>
        private void SetLeftTab()
        {
            //All Contacts
            List<PhoneItemType> Allcon = new List<PhoneItemType>();
            PhoneItemType favitem = new PhoneItemType(favcon.ContactData.Count, Languages.Resources.FavoriteContacts, "1", null, null);
            Allcon.Add(favitem);

            int telcount = 0;
            foreach (Contact contact in contactdatas.ContactData)
            {
                if (!String.IsNullOrEmpty(contact.num))
                {
                    telcount++;
                }
            }
            PhoneItemType havetelitem = new PhoneItemType(telcount, Languages.Resources.Havetelcon, "1", null, null);
            Allcon.Add(havetelitem);
            PhoneItemType item = new PhoneItemType(contactdatas.ContactData.Count, Languages.Resources.AllContact, "1", null, null);
            Allcon.Add(item);

            foreach (ContactAccount account in contacts.accounts)
            {
                if (account.ACCOUNT_NAME != null && account.ACCOUNT_TYPE != null)
                {
                    int count = 0;
                    // SIM accounts are skipped here even if they reach contacts.accounts; the SIM
                    // block below counts them from simContacts.
                    if (!String.Equals(account.ACCOUNT_TYPE, Constant.SIMCARD, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (Contact conact in contactdatas.ContactData)
                        {
                            // Account counts come from grid rows by exact name and type. Group
                            // counts below come from contacts.localContacts.
                            if (conact.account == account.ACCOUNT_NAME && conact.account_type == account.ACCOUNT_TYPE)
                            {
                                count++;
                            }
                        }
                        PhoneItemType typeitem3 = new PhoneItemType(count, account.ACCOUNT_NAME, "2", account.ACCOUNT_NAME, account.ACCOUNT_TYPE);
                        item.Children.Add(typeitem3);

                        int nggroupitem = 0;
                        foreach (UserContactItems us in contacts.localContacts)
                        {
                            // A contact counts under the no-grouping node only if it belongs to
                            // this account and its mGroupList is empty.
                            if (us.mContactAccount != null && us.mContactAccount.ACCOUNT_NAME == account.ACCOUNT_NAME && us.mContactAccount.ACCOUNT_TYPE == account.ACCOUNT_TYPE && us.mGroupList.Count == 0)
                            {
                                nggroupitem++;
                            }
                        }

                        PhoneItemType nogroup = new PhoneItemType(nggroupitem, Languages.Resources.NoGrouping, "3", account.ACCOUNT_NAME, account.ACCOUNT_TYPE);
                        typeitem3.Children.Add(nogroup);
                        // Every group of every GroupItem tagged with this account becomes a node
                        // of type "3" that carries its GROUP_ID, so treeview_SelectionChanged can
                        // tell apart groups with the same title.
                        foreach (GroupItem gitem in contacts.groups)
                        {
                            if (gitem.mContactAccount.ACCOUNT_NAME == account.ACCOUNT_NAME && gitem.mContactAccount.ACCOUNT_TYPE == account.ACCOUNT_TYPE)
                            {
                                foreach (GroupInfo grinfo in gitem.mGroupList)
                                {
                                    int count2 = 0;
                                    foreach (UserContactItems us in contacts.localContacts)
                                    {
                                        if (us.mContactAccount != null && us.mContactAccount.ACCOUNT_NAME == account.ACCOUNT_NAME && us.mContactAccount.ACCOUNT_TYPE == account.ACCOUNT_TYPE)
                                        {
                                            foreach (GroupInfo eachus in us.mGroupList)
                                            {
                                                // The break counts a contact once per group even if
                                                // its list names the group twice. For example, three
                                                // contacts of the account, two of them in group 7,
                                                // give the group 7 node a count of 2.
                                                if (eachus.GROUP_ID == grinfo.GROUP_ID)
                                                {
                                                    count2++;
                                                    break;
                                                }
                                            }                                          
                                        }
                                    }
                                    PhoneItemType typeitemgroup = new PhoneItemType(count2, grinfo.TITLE, "3", account.ACCOUNT_NAME, account.ACCOUNT_TYPE,grinfo.GROUP_ID);
                                    typeitem3.Children.Add(typeitemgroup);
                                }
                            }
                        }

                    }
                }
            }

            // "UnKnown Account" item
            var snn_acount_con = contactdatas.ContactData.Where(con => String.IsNullOrEmpty(con.account)).Count();
            if (snn_acount_con > 0)
            {
                PhoneItemType typeitemNS = new PhoneItemType(snn_acount_con, Languages.Resources.UnknownAccount, "2", null, null);
                item.Children.Add(typeitemNS);
            }

            //SIM Items
            if (contacts.simContacts.Count > 0)
            {
                foreach(ContactAccount cta in simAccounts){
                    // SIM contacts are matched to each SIM account by account_name, ignoring case.
                    // A SIM account with no contacts gets no node.
                    var simcount = contacts.simContacts.Where(onesim => onesim.account_name.Equals(cta.ACCOUNT_NAME, StringComparison.OrdinalIgnoreCase)).Count();
                    if (simcount > 0) {
                        PhoneItemType simItem = new PhoneItemType(simcount, cta.ACCOUNT_NAME, "2", cta.ACCOUNT_NAME, cta.ACCOUNT_TYPE);
                        item.Children.Add(simItem);
                    }
                }
            }

            string lastname = null;
            string lastaccount = null;
            string lastaccounttype = null;

            // The old selection's name and account are read before ItemsSource is replaced,
            // because the new list drops the old containers.
            if (selectedTv.Header != null)
            {
                lastname = (selectedTv.Header as PhoneItemType).Pname;
                lastaccount = (selectedTv.Header as PhoneItemType).Paccount;
                lastaccounttype = (selectedTv.Header as PhoneItemType).Paccount_type;
            }

            tvProperties.ItemsSource = Allcon;
            // A new list gets its containers on the next layout pass; UpdateLayout builds them now.
            tvProperties.UpdateLayout();
            if (selectedTv.Header != null)
            {
                bool isfind = false;
                foreach (PhoneItemType pty in Allcon)
                {
                    TreeViewItem tv = new TreeViewItem();
                    // The old node is found again by matching name, account and account type. For
                    // group nodes only the title is compared, so the first node with that title
                    // under the same account is chosen.
                    if (pty.Pname == lastname && pty.Paccount == lastaccount && pty.Paccount_type == lastaccounttype)
                    {
                        tv = tvProperties.ItemContainerGenerator.ContainerFromItem(pty) as TreeViewItem;
                        tv.IsSelected = true;
                        isfind = true;
                        break;
                    }
                }

                if (!isfind)
                {
                    // When the old node was not at the top level, the all-contacts node is
                    // expanded, and its containers are generated right away so ContainerFromItem
                    // can return them.
                    TreeViewItem tvgroup = tvProperties.ItemContainerGenerator.ContainerFromItem(Allcon[2]) as TreeViewItem;
                    tvgroup.IsExpanded = true;
                    if (tvgroup.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        tvgroup.UpdateLayout();
                    }
                    foreach (PhoneItemType pty in Allcon[2].Children)
                    {
                        if (pty.Pname == lastname && pty.Paccount == lastaccount && pty.Paccount_type == lastaccounttype)
                        {
                            TreeViewItem tv = new TreeViewItem();
                            tv = tvgroup.ItemContainerGenerator.ContainerFromItem(pty) as TreeViewItem;
                            tv.IsSelected = true;
                            break;
                        }
                        else
                        {
                            // Each account node checked before the match is expanded so its group
                            // containers exist to be searched. Those nodes stay expanded
                            // afterwards.
                            TreeViewItem subtv = new TreeViewItem();
                            subtv = tvgroup.ItemContainerGenerator.ContainerFromItem(pty) as TreeViewItem;
                            subtv.IsExpanded = true;
                            if (subtv.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                            {
                                subtv.UpdateLayout();
                            }
                            foreach (PhoneItemType subpty in pty.Children)
                            {
                                if (subpty.Pname == lastname && subpty.Paccount == lastaccount && subpty.Paccount_type == lastaccounttype)
                                {
                                    TreeViewItem tv = new TreeViewItem();
                                    tv = subtv.ItemContainerGenerator.ContainerFromItem(subpty) as TreeViewItem;
                                    tv.IsSelected = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no earlier selection, the all-contacts node is selected and expanded, which
                // makes treeview_SelectionChanged show every row.
                TreeViewItem tv = (TreeViewItem)this.tvProperties.ItemContainerGenerator.ContainerFromItem(this.tvProperties.Items[2]);
                tv.IsSelected = true;
                tv.IsExpanded = true;
            }
        }

        /// <summary>
        /// Builds a new row context menu with favorite toggles and two group submenus. Each group
        /// of every account gets an entry in "add to" and one in "move out", named "_" plus its
        /// GROUP_ID. A WPF Name cannot start with a digit, so group 100 becomes "_100", and
        /// AddToGroup, OutGroup and setMoveOutGroups read the id back with Substring(1).
        /// </summary>
        private void SetRightclick()
        {
            mAddAsFav = new MenuItem();
            mCancelFav = new MenuItem();
            toGroups = new MenuItem();
            moveOutGroups = new MenuItem();
            contextMenu = new ContextMenu();
            contextMenu.Items.Add(mAddAsFav);
            contextMenu.Items.Add(mCancelFav);
            contextMenu.Items.Add(toGroups);
            contextMenu.Items.Add(moveOutGroups);
            mAddAsFav.Name = "mAddAsFav";
            mAddAsFav.Header = Languages.Resources.AddFav;
            mAddAsFav.Click += AddAsFav;
            mCancelFav.Name = "mCancelFav";
            mCancelFav.Header = Languages.Resources.CancelFav;
            mCancelFav.Click += CancelFav;
            toGroups.Name = "toGroups";
            toGroups.Header = Languages.Resources.AddToGroups;
            moveOutGroups.Name = "moveOutGroups";
            moveOutGroups.Header = Languages.Resources.MoveOutGroups;

            foreach (GroupItem groupItem in contacts.groups)
            {
                if (groupItem.mGroupList.Count != 0)
                {
                    foreach (GroupInfo Info in groupItem.mGroupList)
                    {
                        MenuItem menuItem = new MenuItem();
                        menuItem.Name = "_" + Info.GROUP_ID;
                        menuItem.Header = Info.TITLE;
                        // The Tag holds a copy of the group's account name and type. Right_click
                        // compares it with the selected contacts to enable only groups of their
                        // account.
                        ContactAccount anothercont = new ContactAccount();
                        anothercont.ACCOUNT_NAME = groupItem.mContactAccount.ACCOUNT_NAME;
                        anothercont.ACCOUNT_TYPE = groupItem.mContactAccount.ACCOUNT_TYPE;
                        menuItem.Tag = anothercont;
                        menuItem.Click += AddToGroup;
                        toGroups.Items.Add(menuItem);
                    }

                }

            }

            foreach (GroupItem groupItem in contacts.groups)
            {
                if (groupItem.mGroupList.Count != 0)
                {
                    foreach (GroupInfo Info in groupItem.mGroupList)
                    {
                        MenuItem menuItem = new MenuItem();
                        menuItem.Name = "_" + Info.GROUP_ID;
                        menuItem.Header = Info.TITLE;
                        ContactAccount anothercont = new ContactAccount();
                        anothercont.ACCOUNT_NAME = groupItem.mContactAccount.ACCOUNT_NAME;
                        anothercont.ACCOUNT_TYPE = groupItem.mContactAccount.ACCOUNT_TYPE;
                        menuItem.Tag = anothercont;
                        menuItem.Click += OutGroup;
                        moveOutGroups.Items.Add(menuItem);
                    }

                }

            }
        }

        /// <summary>
        /// Selects or clears every grid row to match the header checkbox. SelectionChanged then
        /// keeps the box in step through ChangeAllCheckbox.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {

            mSelectAllCB = (CheckBox)sender;
            if (mSelectAllCB != null && mSelectAllCB.IsChecked.Value == true)
            {
                contractDataGrid.SelectAll();
            }
            else if (mSelectAllCB != null && mSelectAllCB.IsChecked.Value == false)
            {
                contractDataGrid.UnselectAll();
            }
        }
        //Change Select ALL
        private void ChangeAllCheckbox()
        {
            // The helper returns the first CheckBox it finds inside the grid, taken to be the
            // header box.
            mSelectAllCB = UIHelper.TryFindChild<CheckBox>(contractDataGrid);

            if (mSelectAllCB.IsChecked == true)
            {
                if (contractDataGrid.SelectedItems.Count != contractDataGrid.Items.Count || contractDataGrid.Items.Count == 0)
                {
                    mSelectAllCB.IsChecked = false;
                }
            }
            else
            {
                if (contractDataGrid.SelectedItems.Count == contractDataGrid.Items.Count && contractDataGrid.SelectedItems.Count != 0)
                {
                    mSelectAllCB.IsChecked = true;
                }
            }

        }
        /// <summary>
        /// Shows the first selected row. It looks the row's raw id up in contacts.localContacts and
        /// builds the group choices, avatar, read-only rows and edit rows from that item; failing
        /// that, it looks in simContacts. Other handlers call it with null event args to redraw the
        /// current selection from the cache.
        /// </summary>
        private void contractDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeAllCheckbox();
            if (contractDataGrid.SelectedItems.Count > 0)
            {
                TotalContacts.Text = string.Format(Languages.Resources.TotalContactSelected, contractDataGrid.SelectedItems.Count);
                DeleteBtn.IsEnabled = true;
                // Refreshes which context-menu entries are enabled for the new selection; the same
                // handler also runs on right-click.
                Right_click(contractDataGrid, null);
                DetailShow.Visibility = Visibility.Visible;
                ModifyShow.Visibility = Visibility.Hidden;
                Detail_ScrollViewer.ScrollToTop();
                Modify_ScrollViewer.ScrollToTop();
                AddExpander.IsExpanded = false;
                EditBtn.IsEnabled = true;
                Contact contact = contractDataGrid.SelectedItem as Contact;
                long rawid = contact.rawid;
                // Assumed true until a local contact matches, so an unmatched row is handled as a
                // SIM contact below.
                isSimContact = true;
                foreach (UserContactItems us in contacts.localContacts)
                {
                    if (us.raw_contact_id == rawid)
                    {
                        isSimContact = false;
                        ObservableNodeList TempSource = new ObservableNodeList();
                        itemSource2.Clear();
                        StringBuilder selected = new StringBuilder();
                        // frmCheckedComboBox2 gets the contact's account and a default empty
                        // Groups list. The loop below replaces Groups with the group list of the
                        // GroupItem tagged with that account, the last such item winning.
                        frmCheckedComboBox2.contactAcc = us.mContactAccount;
                        frmCheckedComboBox2.Groups = new List<GroupInfo>();
                        for (int i = 0; i < contacts.groups.Count; i++)
                        {
                            if (us.mContactAccount != null && us.mContactAccount.ACCOUNT_NAME == contacts.groups[i].mContactAccount.ACCOUNT_NAME && us.mContactAccount.ACCOUNT_TYPE == contacts.groups[i].mContactAccount.ACCOUNT_TYPE)
                            {
                                foreach (GroupInfo grinfo in contacts.groups[i].mGroupList)
                                {
                                    Node node = new Node(grinfo.TITLE, grinfo.GROUP_ID, grinfo.SYSTEM_ID);

                                    foreach (GroupInfo coninfo in us.mGroupList)
                                    {
                                        // A group counts as selected only when both title and
                                        // GROUP_ID match, and its title is added to the summary
                                        // text.
                                        if (coninfo.TITLE == grinfo.TITLE && coninfo.GROUP_ID == grinfo.GROUP_ID)
                                        {
                                            selected.Append(coninfo.TITLE);
                                            selected.Append(",");
                                            node.IsSelected = true;
                                            break;
                                        }
                                    }
                                    TempSource.Add(node);
                                    itemSource2.Add(node);
                                }
                                frmCheckedComboBox2.Groups = contacts.groups[i].mGroupList;
                            }

                        }

                        // TrimEnd drops the trailing comma, so groups "Family" and "Work" display
                        // as "Family,Work".
                        GroupTb.Text = selected.ToString().TrimEnd(',');
                        frmCheckedComboBox2.ItemsSource = TempSource;

                        DetailName.Text = us.mNameInfo.DISPLAY_NAME;
                        MoDetailName.Text = us.mNameInfo.DISPLAY_NAME;
                        // The Tag keeps the raw id as a long. EditContactbtn unboxes it with a
                        // cast to long and uses it to find the cached item.
                        MoDetailName.Tag = us.raw_contact_id;
                        if (us.mAvatorInfo != null && us.mAvatorInfo.IMG != null)
                        {
                            DeletePicbtn.Visibility = Visibility.Visible;
                            ContactImage.Source = us.mAvatorInfo.IMG;
                            MoContactImage.Source = us.mAvatorInfo.IMG;
                        }
                        else
                        {
                            DeletePicbtn.Visibility = Visibility.Hidden;

                            ContactImage.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_b_default.png"));
                            MoContactImage.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_b_default.png"));
                        }
                        // Detail and edit rows from the previous contact are cleared and the row
                        // counter reset, so the following addcontrol calls start at row 0.
                        StackpanelClear();
                        // The calls run in a fixed order, so the read-only grid lists phones, then
                        // emails, IMs, addresses and companies, and the note last.
                        addcontrol(1, cTypes, us, us.mPhoneList.Count);
                        addcontrol(2, EmailTypes, us, us.mEmailList.Count);
                        addcontrol(3, ImTypes, us, us.mImList.Count);
                        addcontrol(4, PostalTypes, us, us.mPostalList.Count);
                        addcontrol(5, OrganizationTypes, us, us.mOrganizationList.Count);

                        // Without a note, no note row is added and MoNote is cleared, so the
                        // previous contact's note does not stay in the edit box.
                        if (!String.IsNullOrEmpty(us.mNoteInfo.NOTE))
                        {
                            TextBlock textb = new TextBlock();
                            TextBlock NotelTiB = new TextBlock();
                            NotelTiB.Margin = new Thickness(10, 5, 0, 0);
                            NotelTiB.TextAlignment = TextAlignment.Right;
                            NotelTiB.VerticalAlignment = VerticalAlignment.Top;
                            NotelTiB.FontSize = 13;
                            NotelTiB.Text = Languages.Resources.Comment2 + "：";
                            textb.FontSize = 13;
                            textb.MinHeight = 19;
                            textb.Margin = new Thickness(0, 5, 0, 0);
                            textb.TextWrapping = TextWrapping.Wrap;
                            textb.Text = us.mNoteInfo.NOTE.ToString();

                            // Inserting at DetailNumCount appends, because rows were cleared and
                            // every earlier row incremented the counter.
                            DetailNum.RowDefinitions.Insert(DetailNumCount, new RowDefinition());
                            textb.SetValue(Grid.ColumnProperty, 1);
                            textb.SetValue(Grid.RowProperty, DetailNumCount);
                            NotelTiB.SetValue(Grid.RowProperty, DetailNumCount);
                            DetailNum.Children.Add(textb);
                            DetailNum.Children.Add(NotelTiB);

                            DetailNumCount++;
                            MoNote.Text = us.mNoteInfo.NOTE.ToString();
                        }
                        else
                        {
                            MoNote.Text = null;
                        }

                        break;
                    }
                }
                if (isSimContact == true)
                {
                    foreach (SimContact sc in contacts.simContacts)
                    {
                        if (sc.rawId == rawid)
                        {
                            isSimContact = true;
                            GroupTb.Text = "";
                            ContactImage.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_b_default.png"));
                            MoContactImage.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_b_default.png"));
                            StackpanelClear();
                            MoNote.Text = null;
                            // A SIM contact is shown through a temporary item with one phone of
                            // type "0", the custom entry in cTypes, so addcontrol can draw it like
                            // a local phone.
                            UserContactItems tempcon = new UserContactItems();
                            tempcon.mPhoneList = new List<PhoneInfo>();
                            PhoneInfo adphone = new PhoneInfo();
                            adphone.PHONE_NUMBER = sc.num;
                            adphone.PHONE_TYPE = "0";
                            tempcon.mPhoneList.Add(adphone);
                            addcontrol(1, cTypes, tempcon, 1);
                            DetailName.Text = sc.name;
                            MoDetailName.Text = sc.name;
                            // Convert.ToInt64 stores the id as a long, matching the unboxing cast
                            // EditContactbtn applies to the Tag.
                            MoDetailName.Tag = System.Convert.ToInt64(sc.rawId);
                            // SIM contacts cannot be edited here, so the edit button is disabled.
                            // isSimContact also blocks Button_Click_1.
                            EditBtn.IsEnabled = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With nothing selected, the total shows the size of the list currently bound as
                // DataContext, not the full contact count.
                TotalContacts.Text = string.Format(Languages.Resources.TotalContacts, (this.DataContext as ContactDatas).ContactData.Count);
                DeleteBtn.IsEnabled = false;
                DetailShow.Visibility = Visibility.Hidden;
                ModifyShow.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Empties the read-only detail grid and the five edit panels and resets the row counter.
        /// Names registered for the removed panels stay registered; ResetStack unregisters a name
        /// before it registers it again.
        /// </summary>
        private void StackpanelClear()
        {
            DetailNumCount = 0;
            DetailNum.Children.Clear();
            DetailNum.RowDefinitions.Clear();
            MoTelphone.Children.Clear();
            MoMail.Children.Clear();
            MoIM.Children.Clear();
            MoPostal.Children.Clear();
            MoOrganization.Children.Clear();
        }

        /// <summary>
        /// Adds totalnum rows for one kind of field. Each one gets a read-only label and value in
        /// DetailNum and an editable row (type box, text box, delete image) in the kind's edit
        /// panel. Stored types are matched against the field lists through Convert.ToInt32; the
        /// type parameter only fills the type box. An exception ends the loop for the rest of this
        /// kind and is logged, keeping the rows already added.
        /// </summary>
        private void addcontrol(int controltype, List<ContactType> type, UserContactItems data, int totalnum)
        {
            try
            {
                for (int i = 0; i < totalnum; i++)
                {
                    TextBlock DetailTb = new TextBlock();
                    TextBlock DetailTbChild = new TextBlock();
                    StackPanel Detailsp = new StackPanel();

                    // The value goes in column 1 and the label in column 0 of the same new row.
                    DetailNum.RowDefinitions.Insert(DetailNumCount, new RowDefinition());
                    DetailTbChild.SetValue(Grid.ColumnProperty, 1);
                    DetailTbChild.SetValue(Grid.RowProperty, DetailNumCount);
                    DetailTb.SetValue(Grid.RowProperty, DetailNumCount);
                    DetailNumCount++;

                    DetailNum.Children.Add(DetailTbChild);
                    DetailNum.Children.Add(DetailTb);

                    TextBox textb = new TextBox();
                    ComboBox combox = new ComboBox();
                    StackPanel panel = new StackPanel();
                    panel.Margin = new Thickness(5, 10, 0, 0);

                    Image hypertb = new Image();
                    hypertb.Height = 23;
                    hypertb.Width = 31;
                    hypertb.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_deletebtn_n.png"));
                    hypertb.MouseUp += new MouseButtonEventHandler(this.delsp);

                    panel.Orientation = Orientation.Horizontal;
                    combox.ItemsSource = type;
                    combox.Width = 120;
                    combox.Height = 26;
                    combox.Margin = new Thickness(5, 0, 0, 0);
                    combox.DisplayMemberPath = "Value";
                    combox.SelectedValuePath = "Key";
                    DetailTb.Margin = new Thickness(10, 5, 0, 0);
                    DetailTb.TextAlignment = TextAlignment.Right;
                    DetailTb.VerticalAlignment = VerticalAlignment.Top;
                    DetailTb.FontSize = 13;
                    DetailTbChild.FontSize = 13;
                    DetailTbChild.MinHeight = 19;
                    DetailTbChild.Margin = new Thickness(0, 5, 0, 0);
                    DetailTbChild.TextWrapping = TextWrapping.Wrap;
                    textb.VerticalContentAlignment = VerticalAlignment.Center;
                    textb.FontSize = 15;
                    textb.Height = 26;
                    textb.Width = 180;
                    textb.Margin = new Thickness(5, 0, 0, 0);

                    switch (controltype)
                    {
                        case 1://phone
                            foreach (ContactType ct in cTypes)
                            {
                                // If no key matches, the label, value and text stay empty and the
                                // type box has no selection. EditContactbtn then fails when it
                                // reads that box's SelectedValue.
                                if (ct.Key == Convert.ToInt32(data.mPhoneList[i].PHONE_TYPE))
                                {
                                    DetailTb.Text = ct.Value + "：";
                                    DetailTbChild.Text = data.mPhoneList[i].PHONE_NUMBER.ToString();
                                    textb.Text = data.mPhoneList[i].PHONE_NUMBER.ToString();
                                    combox.SelectedValue = Convert.ToInt32(data.mPhoneList[i].PHONE_TYPE);
                                    break;
                                }
                            }
                            // Phone boxes get the key filter and the letter filter, and input
                            // methods are turned off so composed text cannot bypass them.
                            textb.KeyDown += KeyDown;
                            textb.TextChanged += TextBox_TextChanged;
                            InputMethod.SetIsInputMethodEnabled(textb, false);
                            // The name is the panel prefix plus the current child count, so the
                            // third phone becomes "MoTelphone_2". The delete image shares the name
                            // so delsp can find the panel from it.
                            panel.Name = "MoTelphone_" + MoTelphone.Children.Count.ToString();
                            hypertb.Name = "MoTelphone_" + MoTelphone.Children.Count.ToString();
                            ResetStack(panel, combox, textb, hypertb);
                            MoTelphone.Children.Add(panel);
                            break;

                        case 2://email
                            foreach (ContactType ct in EmailTypes)
                            {
                                if (ct.Key == Convert.ToInt32(data.mEmailList[i].EMAIL_TYPE))
                                {
                                    DetailTb.Text = ct.Value + "：";
                                    DetailTbChild.Text = data.mEmailList[i].EMAIL_ADDRESS.ToString();
                                    textb.Text = data.mEmailList[i].EMAIL_ADDRESS.ToString();
                                    combox.SelectedValue = Convert.ToInt32(data.mEmailList[i].EMAIL_TYPE);
                                    break;
                                }
                            }
                            panel.Name = "MoMail_" + MoMail.Children.Count.ToString();
                            hypertb.Name = "MoMail_" + MoMail.Children.Count.ToString();
                            ResetStack(panel, combox, textb, hypertb);
                            MoMail.Children.Add(panel);
                            break;

                        case 3://im
                            foreach (ContactType ct in ImTypes)
                            {
                                if (ct.Key == Convert.ToInt32(data.mImList[i].PROTOCOL_TYPE))
                                {
                                    DetailTb.Text = ct.Value + "：";
                                    DetailTbChild.Text = data.mImList[i].PROTOCOL.ToString();
                                    textb.Text = data.mImList[i].PROTOCOL.ToString();
                                    combox.SelectedValue = Convert.ToInt32(data.mImList[i].PROTOCOL_TYPE);
                                    break;
                                }
                            }
                            panel.Name = "MoIM_" + MoIM.Children.Count.ToString();
                            hypertb.Name = "MoIM_" + MoIM.Children.Count.ToString();
                            ResetStack(panel, combox, textb, hypertb);
                            MoIM.Children.Add(panel);
                            break;

                        case 4://address
                            foreach (ContactType ct in PostalTypes)
                            {
                                if (ct.Key == Convert.ToInt32(data.mPostalList[i].POSTAL_TYPE))
                                {
                                    DetailTb.Text = ct.Value + "：";
                                    DetailTbChild.Text = data.mPostalList[i].FORMATTED_ADDRESSED.ToString();
                                    textb.Text = data.mPostalList[i].FORMATTED_ADDRESSED.ToString();
                                    combox.SelectedValue = Convert.ToInt32(data.mPostalList[i].POSTAL_TYPE);
                                    break;
                                }
                            }
                            panel.Name = "MoPostal_" + MoPostal.Children.Count.ToString();
                            hypertb.Name = "MoPostal_" + MoPostal.Children.Count.ToString();
                            ResetStack(panel, combox, textb, hypertb);
                            MoPostal.Children.Add(panel);
                            break;

                        case 5://company
                            foreach (ContactType ct in OrganizationTypes)
                            {
                                if (ct.Key == Convert.ToInt32(data.mOrganizationList[i].ORG_TYPE))
                                {
                                    DetailTb.Text = ct.Value + "：";
                                    DetailTbChild.Text = data.mOrganizationList[i].COMPANY.ToString();
                                    textb.Text = data.mOrganizationList[i].COMPANY.ToString();
                                    combox.SelectedValue = Convert.ToInt32(data.mOrganizationList[i].ORG_TYPE);
                                    break;
                                }
                            }
                            panel.Name = "MoOrganization_" + MoOrganization.Children.Count.ToString();
                            hypertb.Name = "MoOrganization_" + MoOrganization.Children.Count.ToString();
                            ResetStack(panel, combox, textb, hypertb);
                            MoOrganization.Children.Add(panel);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("addcotrol err" + ex.Message);
            }
        }

        /// <summary>
        /// Registers the row panel under its name in the page's name scope so delsp can find it,
        /// then adds the combo, text box and image in that order. EditContactbtn reads the row's
        /// controls by type, not position.
        /// </summary>
        private void ResetStack(StackPanel sp, ComboBox comb, TextBox tx, Image hypertb)
        {
            try
            {
                // A panel with the same name may still be registered from an earlier contact or
                // row. UnregisterName throws when the name is not registered, which is caught and
                // logged, so the following RegisterName does not hit a duplicate.
                this.UnregisterName(sp.Name);
            }
            catch(Exception ex)
            {
                MyDebug.WriteLine("ResetStack err:" + ex.Message);
            }
            this.RegisterName(sp.Name, sp);
            sp.Children.Add(comb);
            sp.Children.Add(tx);
            sp.Children.Add(hypertb);
        }

        /// <summary>
        /// Removes the edit row whose delete image was clicked. The image carries the row's name,
        /// so splitting "MoMail_n3" at '_' gives "MoMail", the panel that holds the row.
        /// </summary>
        private void delsp(object sender, MouseButtonEventArgs e)
        {
            Image st = (Image)sender;
            string[] st1 = st.Name.ToString().Split('_');
            StackPanel panel1 = MoDetailNum.FindName(st1[0]) as StackPanel;
            // FindName resolves through the page's name scope, where ResetStack registered the row
            // panel under this name.
            StackPanel panel = panel1.FindName(st.Name) as StackPanel;
            panel1.Children.Remove(panel);
            // Unregistering frees the name, so a later row can reuse it.
            this.UnregisterName(panel.Name);
        }

        /// <summary>
        /// Switches to the edit view, but only for local contacts; SIM contacts stay in the
        /// read-only view.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (!isSimContact)
            {
                DetailShow.Visibility = Visibility.Hidden;
                ModifyShow.Visibility = Visibility.Visible;
            }

        }

        private void CancelBtn(object sender, RoutedEventArgs e)
        {
            // Rebuilds both views from the cache, dropping unsaved edits. The temporary picture is
            // deleted so a later save does not upload it.
            contractDataGrid_SelectionChanged(contractDataGrid, null);
            if (File.Exists(Constant.TEMPPIC_FILE_PATH))
            {
                File.Delete(Constant.TEMPPIC_FILE_PATH);
            }
            DetailShow.Visibility = Visibility.Visible;
            ModifyShow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The default image is loaded from a pack URI, so its StreamSource is null. EditContactbtn
        /// reads that as "avatar removed". Deleting the temp file cancels any picture chosen
        /// earlier.
        /// </summary>
        private void DeletePicbtn_Click(object sender, RoutedEventArgs e)
        {
            MoContactImage.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_b_default.png"));
            DeletePicbtn.Visibility = Visibility.Hidden;
            if (File.Exists(Constant.TEMPPIC_FILE_PATH))
            {
                File.Delete(Constant.TEMPPIC_FILE_PATH);
            }
        }

        /// <summary>
        /// Decodes the chosen picture at 72 by 72 and shows it, then saves it as JPEG to
        /// Constant.TEMPPIC_FILE_PATH. EditContactbtn takes the presence of that file as a new
        /// avatar to send. Only FileName, the first chosen file, is used. Errors are logged.
        /// </summary>
        private void ChangePicbtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = true;
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDialog.Filter = Languages.Resources.ImgFile + "(*.jpg,*.png)|*.jpg;*.png";
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;
                bool? dialogResult = openFileDialog.ShowDialog();
                if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                {
                    byte[] temImg = GetPictureData(openFileDialog.FileName);
                    BitmapImage e1 = ByteArrayToBitmapImage(temImg);
                    if (e1 != null)
                    {
                        MoContactImage.Source = e1;
                        JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                        jpgEncoder.Frames.Add(BitmapFrame.Create(e1));
                        System.IO.FileStream fs = new System.IO.FileStream(Constant.TEMPPIC_FILE_PATH, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                        jpgEncoder.Save(fs);
                        fs.Close();
                        DeletePicbtn.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ChangePicbtn_Click err:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole file into an array sized to its length. Exceptions such as a missing
        /// file go to the caller.
        /// </summary>
        public byte[] GetPictureData(string imagepath)
        {
            FileStream fs = new FileStream(imagepath, FileMode.Open);
            byte[] byData = new byte[fs.Length];
            fs.Read(byData, 0, byData.Length);
            fs.Close();
            return byData;
        }

        /// <summary>
        /// Decodes bytes into a BitmapImage with both decode sizes set to 72, so every picture
        /// comes out 72 by 72 whatever its aspect. An undecodable picture shows a prompt to pick
        /// another and returns null.
        /// </summary>
        public BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;
            try
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.DecodePixelHeight = 72;
                bmp.DecodePixelWidth = 72;
                bmp.StreamSource = new MemoryStream(byteArray);
                bmp.EndInit();
            }
            catch (Exception ex)
            {
                bmp = null;
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SelectOtherPic, true);

                MyDebug.WriteLine("ByteArrayToBitmapImage 2 err:" + ex.Message);
            }
            return bmp;
        }

        /// <summary>
        /// Copies the bytes behind a stream-backed BitmapImage, reading from position 0. Images
        /// loaded from a URI have no StreamSource and give null. Disposing the BinaryReader also
        /// closes the image's stream.
        /// </summary>
        public byte[] bitmapimagetobytearray(BitmapImage bmp)
        {
            byte[] result = null;
            try
            {
                Stream stream = bmp.StreamSource;
                if (stream != null && stream.Length > 0)
                {
                    stream.Position = 0;
                    using (BinaryReader br = new BinaryReader(stream))
                    {
                        result = br.ReadBytes((int)stream.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("bitmapimagetobytearray 2 err:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Adds an empty edit row of the kind picked in the list: index 0 phone, 1 email, 2 IM, 3
        /// address, 4 company. Other indexes add nothing. The local index hides the field of the
        /// same name and does not touch it.
        /// </summary>
        private void Listview_Mouseup(object sender, MouseButtonEventArgs e)
        {
            ListView lview = (ListView)sender;
            int index = lview.SelectedIndex;
            ComboBox combox = new ComboBox();
            StackPanel panel = new StackPanel();
            TextBox texbox = new TextBox();
            Image deletetb = new Image();
            deletetb.Height = 23;
            deletetb.Width = 31;
            deletetb.Source = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_deletebtn_n.png"));
            deletetb.MouseUp += new MouseButtonEventHandler(this.delsp);

            panel.Orientation = Orientation.Horizontal;
            panel.Margin = new Thickness(5, 10, 0, 0);
            combox.Width = 120;
            combox.Height = 26;
            combox.DisplayMemberPath = "Value";
            combox.SelectedValuePath = "Key";
            combox.Margin = new Thickness(5, 0, 0, 0);
            texbox.VerticalContentAlignment = VerticalAlignment.Center;
            texbox.FontSize = 15;
            texbox.Height = 31;
            texbox.Width = 180;
            texbox.Height = 26;
            texbox.Margin = new Thickness(5, 0, 0, 0);
            combox.SelectedValue = 1;
            // The name counter only grows, so rows added this way get names such as "MoMail_n4"
            // that never repeat.
            string rowName = "n" + (++mMoRowSeq).ToString();
            switch (index)
            {
                case 0:
                    combox.ItemsSource = cTypes;
                    // New phone rows get the same key filter, letter filter and disabled input
                    // method as phone rows built by addcontrol.
                    texbox.KeyDown += KeyDown;
                    texbox.TextChanged += TextBox_TextChanged;
                    InputMethod.SetIsInputMethodEnabled(texbox, false);
                    panel.Name = "MoTelphone_" + rowName;
                    deletetb.Name = "MoTelphone_" + rowName;
                    ResetStack(panel, combox, texbox, deletetb);
                    MoTelphone.Children.Add(panel);
                    AddExpander.IsExpanded = false;
                    break;

                case 1:
                    combox.ItemsSource = EmailTypes;
                    panel.Name = "MoMail_" + rowName;
                    deletetb.Name = "MoMail_" + rowName;
                    ResetStack(panel, combox, texbox, deletetb);
                    MoMail.Children.Add(panel);
                    AddExpander.IsExpanded = false;
                    break;

                case 2:
                    combox.ItemsSource = ImTypes;
                    panel.Name = "MoIM_" + rowName;
                    deletetb.Name = "MoIM_" + rowName;
                    ResetStack(panel, combox, texbox, deletetb);
                    MoIM.Children.Add(panel);
                    AddExpander.IsExpanded = false;
                    break;

                case 3:
                    combox.ItemsSource = PostalTypes;
                    panel.Name = "MoPostal_" + rowName;
                    deletetb.Name = "MoPostal_" + rowName;
                    ResetStack(panel, combox, texbox, deletetb);
                    MoPostal.Children.Add(panel);
                    AddExpander.IsExpanded = false;
                    break;

                case 4:
                    combox.ItemsSource = OrganizationTypes;
                    panel.Name = "MoOrganization_" + rowName;
                    deletetb.Name = "MoOrganization_" + rowName;
                    ResetStack(panel, combox, texbox, deletetb);
                    MoOrganization.Children.Add(panel);
                    AddExpander.IsExpanded = false;
                    break;

            }
        }

        /// <summary>
        /// Opens the new-contact dialog with the known accounts and groups. On OK it appends the
        /// new local contact to the cache, records its position in index, and sends Add with the
        /// whole ContactData as payload. The grid row is added later by RefreshGrid.
        /// </summary>
        private void Add_Contact(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                NewcontactPage newcontact = new NewcontactPage(contacts.accounts, contacts.groups,"");
                newcontact.Owner = Application.Current.MainWindow;
                newcontact.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                newcontact.ShowDialog();

                // GetValueOrDefault is true only when DialogResult is true, so cancelling or
                // closing the dialog sends nothing.
                if (newcontact.DialogResult.GetValueOrDefault() && newcontact.DialogResult.HasValue)
                {
                    index = contacts.localContacts.Count;
                    contacts.localContacts.Add(newcontact.AddContact.localContacts[0]);
                    TcpSendThread.SendCommand(new CommonContract()
                    {
                        Cmd = DeviceCmd.Contact,
                        CmdParam = CommandParams.Add,
                    }, false, null, newcontact.AddContact);
                }
            }
        }

        /// <summary>
        /// Creates a contact from the quick-add name, phone and email boxes, skipped when all three
        /// are blank after trimming. Phone type "2" is the mobile entry of cTypes and email type
        /// "1" the first entry of EmailTypes. The contact is cached at index, sent as Add, and the
        /// boxes are cleared.
        /// </summary>
        private void quickAddcon(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(fcName.Text.Trim()) && String.IsNullOrEmpty(fcPhone.Text.Trim()) && String.IsNullOrEmpty(fcEmail.Text.Trim()))
            {
                return;
            }
            UserContactItems contact = new UserContactItems();
            ContactAccount acc = fcAccount.SelectedItem as ContactAccount;
            contact.mContactAccount = acc;
            // For an account of type Constant.GOOGLEACCOUNT, the contact is put in the first group
            // of that account whose SYSTEM_ID equals Constant.SYSTEMIDCONTACTS, ignoring case.
            // Only the first GroupItem tagged with the account is searched.
            if (acc!=null&& String.Equals(acc.ACCOUNT_TYPE, Constant.GOOGLEACCOUNT, StringComparison.OrdinalIgnoreCase))
            {
              foreach(GroupItem gi in contacts.groups)
              {
                if (gi.mContactAccount.ACCOUNT_NAME == acc.ACCOUNT_NAME && gi.mContactAccount.ACCOUNT_TYPE == acc.ACCOUNT_TYPE)
                {
                  foreach (GroupInfo info in gi.mGroupList) 
                  {                     
                      if (String.Equals(info.SYSTEM_ID, Constant.SYSTEMIDCONTACTS, StringComparison.OrdinalIgnoreCase)) {
                        contact.mGroupList = new List<GroupInfo>() { info };
                        break;
                      }
                  }
                  break;
                }
              }
            }
          
            NameInfo NI = new NameInfo();
            NI.DISPLAY_NAME = fcName.Text.Trim();
            contact.mNameInfo = NI;

            if (!String.IsNullOrEmpty(fcPhone.Text))
            {
                PhoneInfo pi = new PhoneInfo();
                pi.PHONE_TYPE = "2";
                pi.PHONE_NUMBER = fcPhone.Text.Trim();
                contact.mPhoneList.Add(pi);
            }
            if (!String.IsNullOrEmpty(fcEmail.Text))
            {
                EmailInfo ei = new EmailInfo();
                ei.EMAIL_TYPE = "1";
                ei.EMAIL_ADDRESS = fcEmail.Text.Trim();
                contact.mEmailList.Add(ei);
            }
            ContactData data = new ContactData();
            data.localContacts.Add(contact);
            index = contacts.localContacts.Count;
            contacts.localContacts.Add(contact);
            TcpSendThread.SendCommand(new CommonContract()
            {
                Cmd = DeviceCmd.Contact,
                CmdParam = CommandParams.Add,
            }, false, null, data);
            ResetFc();
        }

        private void ResetFc() 
        {
            fcName.Text = "";
            fcPhone.Text = "";
            fcEmail.Text = "";
        }

        /// <summary>
        /// Applies a group the device confirmed as added. If no GroupItem exists for the account,
        /// the reply's item is added whole; otherwise its first GroupInfo is appended to every item
        /// tagged with the account. The group is also offered, unselected, in the edit panel's
        /// group box, and the menu and tree are rebuilt.
        /// </summary>
        private void RefreshItemSource(GroupItem gi)
        {
            ContactAccount account = gi.mContactAccount;
            if (contacts.groups.Where(gs => { return gs.mContactAccount.ACCOUNT_NAME == gi.mContactAccount.ACCOUNT_NAME && gs.mContactAccount.ACCOUNT_TYPE == gi.mContactAccount.ACCOUNT_TYPE; }).Count() == 0)
            {
                contacts.groups.Add(gi);
            }
            else
            {
                foreach (GroupItem gitem in contacts.groups)
                {
                    if (gitem.mContactAccount.ACCOUNT_NAME == account.ACCOUNT_NAME && gitem.mContactAccount.ACCOUNT_TYPE == account.ACCOUNT_TYPE)
                    {
                        gitem.mGroupList.Add(gi.mGroupList[0]);
                    }
                }
            }
            Node node = new Node(gi.mGroupList[0].TITLE, gi.mGroupList[0].GROUP_ID, gi.mGroupList[0].SYSTEM_ID);
            node.IsSelected = false;
            itemSource2.Add(node);
            frmCheckedComboBox2.ItemsSource = itemSource2;

            SetRightclick();
            // While the edit panel is open, isEditState makes the tree rebuild skip its selection
            // handler, so the grid keeps its list and the edit panel stays on the same contact.
            if (ModifyShow.Visibility == Visibility.Visible)
            {
                isEditState = true;//this is for not setting left tab to the first item when you add group in modifyshow in  person's information            
            }
            SetLeftTab();
            isEditState = false;
        }

        /// <summary>
        /// Adds the grid row for the contact at index once the device has returned its id. The
        /// reply is comma-separated and its second field is the raw id, so "x,1234" gives 1234,
        /// stored on both the row and the cached item. Phones and emails are joined as in
        /// GetContactsInfoDone.
        /// </summary>
        private void RefreshGrid(string id)
        {
            try
            {
                UserContactItems contact = contacts.localContacts[index];
                Contact con = new Contact();
                string[] temStr = id.Split(new char[] { ',' });
                con.rawid = System.Convert.ToInt64(temStr[1]);
                contacts.localContacts[index].raw_contact_id = System.Convert.ToInt64(temStr[1]);
                con.name = contact.mNameInfo.DISPLAY_NAME;
                if (contact.mContactAccount != null)
                {
                    con.account = contact.mContactAccount.ACCOUNT_NAME;
                    con.account_type = contact.mContactAccount.ACCOUNT_TYPE;
                }
                if (contact.mAvatorInfo.IMG != null)
                {
                    con.pic = contact.mAvatorInfo.IMG;
                }
                else
                {
                    // This runs inside OnCommandSuccess's Dispatcher.Invoke. A nested Invoke from
                    // the dispatcher thread runs directly, so these blocks run in place.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        con.pic = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_s_default.png"));

                    }));
                }

                if (contact.mPhoneList.Count > 0)
                {
                    for (int i = 0; i < contact.mPhoneList.Count; i++)
                    {
                        if (contact.mPhoneList[i].PHONE_NUMBER != null)
                        {
                            con.num += "," + contact.mPhoneList[i].PHONE_NUMBER;
                        }
                    }
                    if (!String.IsNullOrEmpty(con.num))
                    {
                        con.num = con.num.Substring(1, con.num.Length - 1);
                    }
                }

                if (contact.mEmailList.Count > 0)
                {
                    for (int i = 0; i < contact.mEmailList.Count; i++)
                    {
                        if (contact.mEmailList[i].EMAIL_ADDRESS != null)
                        {
                            con.email += "," + contact.mEmailList[i].EMAIL_ADDRESS;
                        }
                    }
                    if (!String.IsNullOrEmpty(con.email))
                    {
                        con.email = con.email.Substring(1, con.email.Length - 1);
                    }
                }
               this.Dispatcher.Invoke((Action)(() =>
               {
                   contactdatas.ContactData.Add(con);
                   // Selecting the new row fires SelectionChanged, which shows its details.
                   // SetLeftTab then updates the counts.
                   contractDataGrid.SelectedItem = con;
                   SetLeftTab();
               }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ContactsPage-->RefreshGrid err, err info:" + ex);
            }
        }

        /// <summary>
        /// Requests all contacts again. The reply pages replace the grid because the first carries
        /// Memo "F" or "FL".
        /// </summary>
        private void ContactsRefresh(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.Contact,
                    CmdParam = CommandParams.Get
                });
            }
        }

        /// <summary>
        /// Collects the selected rows and their raw ids in selection order, asks for confirmation
        /// with the count, and on OK opens the progress dialog. The first batch is sent before the
        /// modal dialog is shown; later batches are sent from OnCommandSuccess while the dialog
        /// stays open.
        /// </summary>
        private void Delete_Contact(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                try
                {
                    int count = contractDataGrid.SelectedItems.Count;
                    if (count > 0)
                    {
                        delconlist = new List<Contact>();
                        Rawids = new RawidList();
                        for (int i = 0; i < count; i++)
                        {
                            Contact contact =
                                    contractDataGrid.SelectedItems[i] as
                                            Contact;
                            Rawids.rawIDs.Add(contact.rawid);
                            delconlist.Add(contact);
                        }
                        MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, String.Format(Languages.Resources.DeleteContactAreYouSure, Rawids.rawIDs.Count), true);

                        // The answer is read from MyMessageBox.mbr after the box returns; any
                        // result other than OK deletes nothing.
                        if (MyMessageBox.mbr == System.Windows.MessageBoxResult.OK)
                        {
                            newwindow = new DelConProgress(Rawids.rawIDs.Count,Rawids.rawIDs.Count);
                            newwindow.totalNum = Rawids.rawIDs.Count;
                            newwindow.Owner = Application.Current.MainWindow;
                            newwindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            DelCon();
                            newwindow.ShowDialog();                               
                        }                            
                    }
                    else
                    {
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectDeleteContact, true);
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("Delete_Contact err:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends one delete batch of at most ten ids and removes those contacts from the grid,
        /// favorites and cache. With 23 ids, the first call sends 10 and leaves 13, the next sends
        /// 10 and leaves 3, and the third sends the last 3, leaving 0. An empty list sends nothing
        /// and just reports 0 remaining.
        /// </summary>
        private void DelCon()
        {
            if (Rawids.rawIDs.Count <= 10 && Rawids.rawIDs.Count > 0)
            {
                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.Contact,
                    CmdParam = CommandParams.Delete,
                    Data = JsonUtils.GetJson<RawidList>(Rawids)
                });
                // Favorites share their Contact objects with the full list, so a favorite row must
                // be removed from both.
                foreach (Contact c in delconlist)
                {
                    contactdatas.ContactData.Remove(c);
                    if (c.favorite == 1)
                    {
                        favcon.ContactData.Remove(c);
                    }
                }
                for (int i = 0; i < Rawids.rawIDs.Count; i++)
                {
                    foreach (UserContactItems c in contacts.localContacts)
                    {
                        if (c.raw_contact_id == Rawids.rawIDs[i])
                        {
                            // Removing inside the foreach is allowed only because the break
                            // follows at once; another MoveNext on the changed list would throw.
                            contacts.localContacts.Remove(c);
                            break;
                        }
                    }
                    foreach (SimContact c in contacts.simContacts)
                    {
                        if (c.rawId == Rawids.rawIDs[i])
                        {
                            contacts.simContacts.Remove(c);
                            break;
                        }
                    }
                }
                Rawids.rawIDs.Clear();
            }
            else if (Rawids.rawIDs.Count != 0)
            {
                // The first ten ids are moved into their own list, and the row at the front of
                // delconlist is removed with each one. This relies on delconlist and Rawids
                // keeping the same order.
                RawidList del = new RawidList();
                for (int i = 0; i < 10; i++)
                {
                    del.rawIDs.Add(Rawids.rawIDs[0]);
                    Rawids.rawIDs.RemoveAt(0);
                    Contact c = delconlist[0];
                    contactdatas.ContactData.Remove(c);
                    delconlist.Remove(c);
                    if (c.favorite == 1)
                    {
                        favcon.ContactData.Remove(c);
                    }
                }
                for (int i = 0; i < del.rawIDs.Count; i++)
                {
                    foreach (UserContactItems c in contacts.localContacts)
                    {
                        if (c.raw_contact_id == del.rawIDs[i])
                        {
                            contacts.localContacts.Remove(c);
                            break;
                        }
                    }
                    foreach (SimContact c in contacts.simContacts)
                    {
                        if (c.rawId == del.rawIDs[i])
                        {
                            contacts.simContacts.Remove(c);
                            break;
                        }
                    }
                }
                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.Contact,
                    CmdParam = CommandParams.Delete,
                    Data = JsonUtils.GetJson<RawidList>(del)
                });
            }
            // The dialog is told how many ids are left, so it can show progress or finish at zero.
            newwindow.remainNum = Rawids.rawIDs.Count;
            newwindow.change();
            
            // Clearing the selection empties the detail view of contacts that no longer exist, and
            // the tree counts are rebuilt.
            contractDataGrid.SelectedIndex = -1;
            SetLeftTab();

        }

        /// <summary>
        /// Saves the edit panel. It builds the item sent to the device and a new grid row. The raw
        /// id comes from MoDetailName.Tag, and the favorite flag and account from the cached item.
        /// Groups, avatar, fields and note come from the panel, with blank rows dropped. A fully
        /// empty contact is refused with a prompt. Otherwise the cached item and the grid row are
        /// replaced and Edit is sent. Any exception is logged and nothing is sent.
        /// </summary>
        private void EditContactbtn(object sender, RoutedEventArgs e)
        {
            try
            {
                UserContactItems con = new UserContactItems();
                Contact conlist = new Contact();
                Contact curcon = contractDataGrid.SelectedValue as Contact;
                BitmapImage pic = MoContactImage.Source as BitmapImage;
                con.raw_contact_id = (long)MoDetailName.Tag;
                conlist.rawid = (long)MoDetailName.Tag;
                // If no cached item has this raw id, the contact keeps this empty account and its
                // name and type stay null.
                ContactAccount selacc = new ContactAccount();
                foreach (UserContactItems each in contacts.localContacts)
                {
                    if (each.raw_contact_id == con.raw_contact_id)
                    {
                        con.favorite = each.favorite;
                        conlist.favorite = each.favorite;
                        selacc = each.mContactAccount;
                        break;
                    }
                }
                con.mContactAccount = selacc;
                conlist.account = con.mContactAccount.ACCOUNT_NAME;
                conlist.account_type = con.mContactAccount.ACCOUNT_TYPE;
                List<GroupInfo> groupInfolist = new List<GroupInfo>();
                bool includegroup = false;
                for (int i = 0; i < contacts.groups.Count; i++)
                {
                    // Group lists are matched by account type only, and a group is taken when both
                    // title and GROUP_ID equal a selected node in the edit panel's group box.
                    if (contacts.groups[i].mContactAccount.ACCOUNT_TYPE == selacc.ACCOUNT_TYPE)
                    {
                        foreach (Node grouptitle in (ObservableNodeList)frmCheckedComboBox2.ItemsSource)
                        {
                            if (grouptitle.IsSelected == true)
                            {
                                foreach (GroupInfo groupinfo in contacts.groups[i].mGroupList)
                                {
                                    if (groupinfo.TITLE == grouptitle.Title && groupinfo.GROUP_ID == grouptitle.GROUP_ID)
                                    {
                                        groupInfolist.Add(groupinfo);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (groupInfolist.Count > 0)
                {
                    includegroup = true;
                }

                // For an account of type Constant.GOOGLEACCOUNT, the group whose SYSTEM_ID is
                // Constant.SYSTEMIDCONTACTS is added when missing. This happens after includegroup
                // is set, so adding it alone does not stop the empty-contact check.
                if (String.Equals(selacc.ACCOUNT_TYPE, Constant.GOOGLEACCOUNT, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (GroupItem gi in contacts.groups) {
                      if (gi.mContactAccount.ACCOUNT_NAME == selacc.ACCOUNT_NAME && gi.mContactAccount.ACCOUNT_TYPE == selacc.ACCOUNT_TYPE) {
                        foreach (GroupInfo info in gi.mGroupList) {
                          if (String.Equals(info.SYSTEM_ID, Constant.SYSTEMIDCONTACTS, StringComparison.OrdinalIgnoreCase)) {
                            if (groupInfolist.Contains(info)) {
                                break;
                            }
                            else {                              
                                groupInfolist.Add(info);
                                break;
                            }                               
                          }
                        }
                        break;
                      }
                    }
                   
                }
                con.mGroupList = groupInfolist;
                AvatorInfo ai = new AvatorInfo();
                // A temp picture means a new avatar: its bytes are sent, the file is deleted, and
                // the shown image becomes the row picture.
                if (File.Exists(Constant.TEMPPIC_FILE_PATH))
                {
                    ai.IMAGE_URI = Constant.TEMPPIC_FILE_PATH;
                    ai.IMAGE = GetPictureData(Constant.TEMPPIC_FILE_PATH);
                    ai.IMG = pic;
                    File.Delete(Constant.TEMPPIC_FILE_PATH);
                    conlist.pic = pic;
                }
                else
                {
                    // A stream-backed image means the stored avatar is unchanged, so the cached
                    // avatar info is reused. A URI-loaded image means the avatar was removed, so
                    // none is sent and the row shows the default small avatar.
                    if (pic.StreamSource != null)
                    {
                        foreach (UserContactItems eachcon in contacts.localContacts)
                        {
                            if (eachcon.raw_contact_id == con.raw_contact_id)
                            {
                                ai = eachcon.mAvatorInfo;
                                break;
                            }
                        }
                        conlist.pic = pic;
                    }
                    else
                    {
                        ai = null;
                        conlist.pic = new BitmapImage(new Uri("pack://application:,,,/resources/melritec_avatar_s_default.png"));
                    }
                }
                con.mAvatorInfo = ai;

                NameInfo name = new NameInfo();
                name.DISPLAY_NAME = MoDetailName.Text.Trim();
                con.mNameInfo = name;
                conlist.name = MoDetailName.Text;

                List<PhoneInfo> Pinfo = new List<PhoneInfo>();
                foreach (StackPanel panel in MoTelphone.Children)
                {
                    PhoneInfo pinfo = new PhoneInfo();
                    foreach (UIElement em in panel.Children)
                    {
                        if (em is ComboBox)
                        {
                            ComboBox combox = em as ComboBox;
                            // A row whose type box has no selection gives a null SelectedValue.
                            // The ToString call then throws, the catch logs it, and no edit is
                            // sent.
                            pinfo.PHONE_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (em is TextBox)
                        {
                            TextBox tbox = em as TextBox;
                            pinfo.PHONE_NUMBER = tbox.Text.Trim();
                        }
                    }
                    // Rows with a blank number after trimming are left out, and so are blank rows
                    // of the other kinds below.
                    if (!String.IsNullOrEmpty(pinfo.PHONE_NUMBER))
                    {
                        Pinfo.Add(pinfo);
                    }
                }
                con.mPhoneList = Pinfo;

                if (Pinfo.Count > 0)
                {
                    for (int i = 0; i < Pinfo.Count; i++)
                    {
                        if (Pinfo[i].PHONE_NUMBER != null)
                        {
                            conlist.num += "," + Pinfo[i].PHONE_NUMBER;
                        }
                    }

                    if (!String.IsNullOrEmpty(conlist.num))
                    {
                        conlist.num = conlist.num.Substring(1, conlist.num.Length - 1);
                    }
                }

                List<EmailInfo> Einfo = new List<EmailInfo>();
                foreach (StackPanel panel in MoMail.Children)
                {
                    EmailInfo ei = new EmailInfo();
                    foreach (UIElement em in panel.Children)
                    {
                        if (em is ComboBox)
                        {
                            ComboBox combox = em as ComboBox;
                            ei.EMAIL_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (em is TextBox)
                        {
                            TextBox tbox = em as TextBox;
                            ei.EMAIL_ADDRESS = tbox.Text.Trim().ToString();
                        }
                    }
                    if (!String.IsNullOrEmpty(ei.EMAIL_ADDRESS))
                    {
                        Einfo.Add(ei);
                    }
                }
                con.mEmailList = Einfo;

                List<ImInfo> IMinfo = new List<ImInfo>();
                foreach (StackPanel panel in MoIM.Children)
                {
                    ImInfo Ii = new ImInfo();
                    foreach (UIElement em in panel.Children)
                    {
                        if (em is ComboBox)
                        {
                            ComboBox combox = em as ComboBox;
                            Ii.PROTOCOL_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (em is TextBox)
                        {
                            TextBox tbox = em as TextBox;
                            Ii.PROTOCOL = tbox.Text.Trim();
                        }
                    }
                    if (!String.IsNullOrEmpty(Ii.PROTOCOL))
                    {
                        IMinfo.Add(Ii);
                    }
                }
                con.mImList = IMinfo;

                List<PostalInfo> Postinfo = new List<PostalInfo>();
                foreach (StackPanel panel in MoPostal.Children)
                {
                    PostalInfo postinfo = new PostalInfo();
                    foreach (UIElement em in panel.Children)
                    {
                        if (em is ComboBox)
                        {
                            ComboBox combox = em as ComboBox;
                            postinfo.POSTAL_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (em is TextBox)
                        {
                            TextBox tbox = em as TextBox;
                            postinfo.FORMATTED_ADDRESSED = tbox.Text.Trim();
                        }
                    }
                    if (!String.IsNullOrEmpty(postinfo.FORMATTED_ADDRESSED))
                    {
                        Postinfo.Add(postinfo);
                    }
                }
                con.mPostalList = Postinfo;

                List<OrganizationInfo> Orginfo = new List<OrganizationInfo>();
                foreach (StackPanel panel in MoOrganization.Children)
                {
                    OrganizationInfo orinfo = new OrganizationInfo();
                    foreach (UIElement em in panel.Children)
                    {
                        if (em is ComboBox)
                        {
                            ComboBox combox = em as ComboBox;
                            orinfo.ORG_TYPE = combox.SelectedValue.ToString();
                        }
                        else if (em is TextBox)
                        {
                            TextBox tbox = em as TextBox;
                            orinfo.COMPANY = tbox.Text.Trim();
                        }
                    }
                    if (!String.IsNullOrEmpty(orinfo.COMPANY))
                    {
                        Orginfo.Add(orinfo);
                    }
                }
                con.mOrganizationList = Orginfo;

                NoteInfo noteinfo = new NoteInfo();
                noteinfo.NOTE = MoNote.Text.Trim();
                con.mNoteInfo = noteinfo;

                // All parts are checked after trimming, so a contact with nothing but spaces
                // counts as empty, gets the Languages.Resources.Nodata prompt, and the cache is
                // left unchanged.
                if (con.mAvatorInfo == null && (con.mEmailList.Count == 0) && (!includegroup)
                    && (con.mImList.Count == 0) && con.mNameInfo.DISPLAY_NAME == "" && con.mNoteInfo.NOTE == "" && (con.mOrganizationList.Count == 0) && (con.mPhoneList.Count == 0) && (con.mPostalList.Count == 0))
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.Nodata, true);
                    return;
                }

                foreach (UserContactItems c in contacts.localContacts)
                {
                    if (c.raw_contact_id == con.raw_contact_id)
                    {
                        // The edited item goes to the end of localContacts rather than its old
                        // position. The break right after the Remove keeps the foreach from
                        // continuing over the changed list.
                        contacts.localContacts.Remove(c);
                        contacts.localContacts.Add(con);
                        break;
                    }
                }

                if (Einfo.Count > 0)
                {
                    for (int i = 0; i < Einfo.Count; i++)
                    {
                        if (Einfo[i].EMAIL_ADDRESS != null)
                        {
                            conlist.email += "," + Einfo[i].EMAIL_ADDRESS;
                        }
                    }
                    if (!String.IsNullOrEmpty(conlist.email))
                    {
                        conlist.email = conlist.email.Substring(1, conlist.email.Length - 1);
                    }
                }

                // The row is matched by the selected row's raw id and replaced by a new Contact
                // object, so the grid shows the new values.
                for (int i = 0; i < contactdatas.ContactData.Count; i++)
                {
                    if (contactdatas.ContactData[i].rawid == curcon.rawid)
                    {
                        contactdatas.ContactData[i] = conlist;
                        break;
                    }
                }

                if (conlist.favorite == 1)
                {
                    // Only a favorite row needs the favorites list rebuilt, because favcon holds
                    // the old row object.
                    Getfavcon();
                }
                SetLeftTab();
                contractDataGrid.SelectedItem = conlist;

                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.Contact,
                    CmdParam = CommandParams.Edit,
                }, false, null, con);

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("EditContactbtn err:" + ex.Message);
            }
        }

        /// <summary>
        /// Imports contacts into the account picked in the ImportConway dialog. From a file, a
        /// non-empty .vcf path is sent with Import, the account as JSON in Data and Memo "". From
        /// the UserOutlook source, OutlookUtil first writes its contacts to
        /// Constant.OUTLOOK_CONTACT_EXPORT_FILE_PATH, and that file is sent with Memo "Outlook".
        /// The reply reloads the list; a "nospace" failure shows a prompt.
        /// </summary>
        private void ImportContacts(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                ImportConway importconway = new ImportConway(contacts.accounts);
                importconway.Owner = Application.Current.MainWindow;
                importconway.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                importconway.ShowDialog();
                if (importconway.DialogResult.GetValueOrDefault() && importconway.DialogResult.HasValue)
                {
                    if (!importconway.isFromOutlook)
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Multiselect = true;
                        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        openFileDialog.Filter = Languages.Resources.VCardFile + "(*.vcf)|*.vcf";
                        openFileDialog.FilterIndex = 2;
                        openFileDialog.RestoreDirectory = true;
                        bool? dialogResult = openFileDialog.ShowDialog();
                        if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                        {
                            FileInfo fi = new FileInfo(openFileDialog.FileName);
                            // An empty file is not sent. FileInfo.Length throws when the file does
                            // not exist, which this handler does not catch.
                            if (fi.Length != 0)
                            {
                                TcpSendThread.SendCommand(new CommonContract()
                                {
                                    Cmd = DeviceCmd.Contact,
                                    CmdParam = CommandParams.Import,
                                    Data = JsonUtils.GetJson<ContactAccount>(importconway.SelAccount),
                                    Memo = ""
                                }, false, null, openFileDialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        UserOutlook.OutlookUtil outlook = new UserOutlook.OutlookUtil();
                        UserOutlook.OutlookStatus os = outlook.ExportAllContacts();
                        FileInfo fi = new FileInfo(Constant.OUTLOOK_CONTACT_EXPORT_FILE_PATH);
                        // Because && short-circuits, the file length is read only after the
                        // OutlookUtil export reported SUCCESS.
                        if (os == UserOutlook.OutlookStatus.SUCCESS && fi.Length != 0)
                        {
                            TcpSendThread.SendCommand(new CommonContract()
                            {
                                Cmd = DeviceCmd.Contact,
                                CmdParam = CommandParams.Import,
                                Data = JsonUtils.GetJson<ContactAccount>(importconway.SelAccount),
                                Memo = "Outlook"
                            }, false, null, Constant.OUTLOOK_CONTACT_EXPORT_FILE_PATH);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the selected rows or every row in the grid's current view, as chosen in the
        /// ExportContacts dialog. expType 0 sends the vCard path the user picked, with a default
        /// name such as "vCard-(20240131154500)" built from the current time. expType 1 uses
        /// Constant.TEMPVCF_FILE_PATH and records the id count, so OnCommandSuccess can track the
        /// batches that come back.
        /// </summary>
        private void ExportContacts(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                if (contractDataGrid.Items.Count > 0)
                {
                    int selcount = contractDataGrid.SelectedItems.Count;
                    int itemscount = contractDataGrid.Items.Count;
                    ExportContacts exportC = new ExportContacts(selcount, itemscount);
                    exportC.Owner = Application.Current.MainWindow;
                    exportC.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    exportC.ShowDialog();

                    if (exportC.DialogResult.GetValueOrDefault() && exportC.DialogResult.HasValue)
                    {
                        bool exportway = exportC.exportway;
                        bool isoutlook = exportC.isOutlook;
                        RawidList ids = new RawidList();
                        if (exportway == true)
                        {
                            for (int i = 0; i < selcount; i++)
                            {
                                Contact contact =
                                        contractDataGrid.SelectedItems[i] as
                                                Contact;
                                ids.rawIDs.Add(contact.rawid);
                            }
                        }
                        else
                        {
                            // Items holds the rows of whatever list the tree bound, so "all" means
                            // all rows in the current view, not every contact.
                            for (int i = 0; i < itemscount; i++)
                            {
                                Contact contact =
                                        contractDataGrid.Items[i] as
                                                Contact;
                                ids.rawIDs.Add(contact.rawid);
                            }
                        }
                        ExpInfo expin = new ExpInfo();
                        expin.rawcontactIDs = ids;
                        if (isoutlook == false)
                        {
                            SaveFileDialog vcfdialog = new SaveFileDialog();
                            vcfdialog.Filter = Languages.Resources.VCardFile + "(*.vcf)|*.vcf";
                            vcfdialog.Title = Languages.Resources.SaveAs;
                            vcfdialog.RestoreDirectory = true;
                            vcfdialog.FileName = "vCard-(" + DateTime.Now.ToString("yyyyMMddHHmmss") + ")";

                            bool? dialogResult = vcfdialog.ShowDialog();
                            if (dialogResult.GetValueOrDefault() &&
                                dialogResult.HasValue)
                            {
                                String selPath = vcfdialog.FileName.ToString();
                                expin.filename = selPath;
                                expin.expType = 0;
                                TcpSendThread.SendCommand(new CommonContract()
                                {
                                    Cmd = DeviceCmd.Contact,
                                    CmdParam = CommandParams.Export,
                                 }, false, null, expin);                            
                            }
                        }
                        else
                        {
                            expin.expType = 1;
                            expin.filename = Constant.TEMPVCF_FILE_PATH;
                            // The count must be set before sending, because the batch replies
                            // compare their running total against it to raise progress and close
                            // the window.
                            exportTooutlookCount = expin.rawcontactIDs.rawIDs.Count;
                            TcpSendThread.SendCommand(new CommonContract()
                            {
                                Cmd = DeviceCmd.Contact,
                                CmdParam = CommandParams.Export,
                            }, false, null, expin);
                        }
                    }

                }
                else
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.HaveNoContactToExport, true);
                }
            }
        }

        /// <summary>
        /// The favorite toggle follows the first selected row. If it is not a favorite, every
        /// selected row is added; otherwise every selected row is removed.
        /// </summary>
        private void ChangeFav(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Contact contact = contractDataGrid.SelectedItem as Contact;
                if (contact.favorite == 0)
                {
                    AddAsFav(sender, null);
                }
                else
                {
                    CancelFav(sender, null);
                }

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ChangeFav err:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the group manager on the shared cache. Group changes it sends come back as
        /// ContactGroup replies, which OnCommandSuccess applies.
        /// </summary>
        private void ManageGroup_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                ManageContactGroupPage mcgp = new ManageContactGroupPage(contacts);
                mcgp.Owner = Application.Current.MainWindow;
                mcgp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mcgp.ShowDialog();
            }

        }

        /// <summary>
        /// Lets digits from both the main row and the numeric keypad through, along with the keypad
        /// operator keys and the OEM punctuation keys from OemSemicolon through OemBackslash. Every
        /// other key is marked handled.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.Divide) || (e.Key >= Key.OemSemicolon && e.Key <= Key.OemBackslash))
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Undoes an insertion when the resulting text contains an ASCII letter or any character
        /// above 255. Only the first change in the event is checked, but the whole text is scanned.
        /// For example, typing "a" into "123" gives "123a"; the scan reaches 'a', wrongtxt ends
        /// false, and the "a" is removed with the caret put back. Typing "4" leaves only
        /// non-letters, so wrongtxt ends true and the text stays.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            Regex r = new Regex("[a-zA-Z]");
            int startposition = change[0].Offset;
            if (change[0].AddedLength > 0)
            {
                bool wrongtxt = false;
                for (int i = 0; i < txt.Text.Length; i++)
                {
                    // Characters in the range 0 to 255 that are not letters keep the scan going
                    // with wrongtxt true. A letter or a wider character stops the scan with
                    // wrongtxt false.
                    if (txt.Text[i] >= 0 && txt.Text[i] <= 255)
                    {
                        if (!r.Match(txt.Text[i].ToString()).Success)
                        {
                            wrongtxt = true;
                            continue;
                        }
                    }
                    wrongtxt = false;
                    break;
                }
                if (!wrongtxt)
                {
                    txt.Text = txt.Text.Remove(startposition, change[0].AddedLength);
                    txt.Select(startposition, 0);
                }
            }

        }

        /// <summary>
        /// Marks as favorite only the selected rows that are not favorites yet, in both the rows
        /// and the cached items. ContactFav Add is sent only when at least one row changed; the
        /// favorites list and tree counts are rebuilt then too.
        /// </summary>
        private void AddAsFav(object sender, RoutedEventArgs e)
        {
            int selectcount = contractDataGrid.SelectedItems.Count;
            RawidList ids = new RawidList();
            for (int i = 0; i < selectcount; i++)
            {
                Contact con = contractDataGrid.SelectedItems[i] as Contact;
                if (con.favorite == 0)
                {
                    con.favorite = 1;
                    ids.rawIDs.Add(Convert.ToInt64(con.rawid));
                }
            }
            for (int i = 0; i < ids.rawIDs.Count; i++)
            {
                foreach (UserContactItems eachitem in contacts.localContacts)
                {
                    if (eachitem.raw_contact_id == ids.rawIDs[i])
                    {
                        eachitem.favorite = 1;
                        break;
                    }
                }
            }
            if (ids.rawIDs.Count != 0)
            {
                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.ContactFav,
                    CmdParam = CommandParams.Add,
                    Data = JsonUtils.GetJson<RawidList>(ids)
                });
                Getfavcon();
                SetLeftTab();
            }
        }

        /// <summary>
        /// Clears the favorite flag on every selected row and its cached item, whatever its state,
        /// and sends ContactFav Delete with all their ids. Rebuilding the tree can rebind the grid,
        /// so the rows are selected again by raw id afterwards.
        /// </summary>
        private void CancelFav(object sender, RoutedEventArgs e)
        {
            int selectcount = contractDataGrid.SelectedItems.Count;
            RawidList ids = new RawidList();

            for (int i = 0; i < selectcount; i++)
            {
                Contact con = contractDataGrid.SelectedItems[i] as Contact;
                con.favorite = 0;
                ids.rawIDs.Add(Convert.ToInt64(con.rawid));
            }
            for (int i = 0; i < selectcount; i++)
            {
                foreach (UserContactItems eachitem in contacts.localContacts)
                {
                    if (eachitem.raw_contact_id == ids.rawIDs[i])
                    {
                        eachitem.favorite = 0;
                        break;
                    }
                }
            }
            TcpSendThread.SendCommand(new CommonContract()
            {
                Cmd = DeviceCmd.ContactFav,
                CmdParam = CommandParams.Delete,
                Data = JsonUtils.GetJson<RawidList>(ids)
            });
            Getfavcon();
            SetLeftTab();
            SelectContacts(ids);
        }

        /// <summary>
        /// Adds every grid row whose raw id is in the list to the selection, without clearing what
        /// is already selected.
        /// </summary>
        private void SelectContacts(RawidList selids)
        {
            for (int i = 0; i < contractDataGrid.Items.Count; i++)
            {
                Contact con = (Contact)contractDataGrid.Items[i];
                if (selids.rawIDs.Contains(con.rawid))
                {
                    contractDataGrid.SelectedItems.Add(con);
                }
            }
        }

        /// <summary>
        /// Removes the selected contacts from the group named by the menu item, "_100" giving group
        /// id "100". For each contact, the first matching GroupInfo is removed from its cached
        /// group list. The views and tree are refreshed, the rows reselected, and AddToGroup Delete
        /// is sent with the id in Memo and the raw ids as JSON.
        /// </summary>
        private void OutGroup(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                string groupid = menuItem.Name.Substring(1, menuItem.Name.Length - 1);//_100
                int selectcount = contractDataGrid.SelectedItems.Count;
                RawidList ids = new RawidList();
                for (int i = 0; i < selectcount; i++)
                {
                    Contact con = contractDataGrid.SelectedItems[i] as Contact;
                    ids.rawIDs.Add(Convert.ToInt64(con.rawid));
                }
                foreach (long a in ids.rawIDs)
                {
                    foreach (UserContactItems u in contacts.localContacts)
                    {
                        if (u.raw_contact_id == a)
                        {
                            foreach (GroupInfo groupinfo in u.mGroupList)
                            {
                                if (groupinfo.GROUP_ID == Convert.ToInt64(groupid))
                                {
                                    // Removing inside the foreach is allowed only because the
                                    // break follows at once.
                                    u.mGroupList.Remove(groupinfo);
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
                contractDataGrid_SelectionChanged(contractDataGrid, null);
                SetLeftTab();
                SelectContacts(ids);
                TcpSendThread.SendCommand(new CommonContract()
                {
                    Cmd = DeviceCmd.AddToGroup,
                    CmdParam = CommandParams.Delete,
                    Memo = groupid,
                    Data = JsonUtils.GetJson<RawidList>(ids),
                }, false);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("outgroup err" + ex.Message);
            }
        }

        /// <summary>
        /// Adds the selected contacts to the menu's group. The GroupInfo is found by id across all
        /// accounts, the last match winning. Cached contacts already in the group are set aside.
        /// For example, three selected contacts with one already a member send two ids. When all
        /// are already members, nothing is refreshed or sent.
        /// </summary>
        private void AddToGroup(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                string groupid = menuItem.Name.Substring(1, menuItem.Name.Length - 1);//_100
                int selectcount = contractDataGrid.SelectedItems.Count;
                RawidList ids = new RawidList();
                for (int i = 0; i < selectcount; i++)
                {
                    Contact con = contractDataGrid.SelectedItems[i] as Contact;
                    ids.rawIDs.Add(Convert.ToInt64(con.rawid));
                }
                GroupInfo selectg = null;
                foreach (GroupItem gitem in contacts.groups)
                {
                    foreach (GroupInfo groupinfo in gitem.mGroupList)
                    {
                        if (groupinfo.GROUP_ID.ToString() == groupid)
                        {
                            selectg = groupinfo;
                        }
                    }
                }
                // Ids of contacts already in the group are collected here and later taken out of
                // the list sent. They are still reselected after the refresh.
                RawidList delids = new RawidList();
                foreach (long a in ids.rawIDs)
                {
                    foreach (UserContactItems u in contacts.localContacts)
                    {
                        if (u.raw_contact_id == a)
                        {
                            bool exist = false;
                            foreach (GroupInfo groupinfo in u.mGroupList)
                            {
                                if (groupinfo.GROUP_ID == selectg.GROUP_ID)
                                {
                                    exist = true;
                                    delids.rawIDs.Add(a);
                                    break;
                                }
                            }
                            if (!exist)
                            {
                                u.mGroupList.Add(selectg);
                                break;
                            }
                        }
                    }
                }
                foreach (long b in delids.rawIDs)
                {
                    ids.rawIDs.Remove(b);
                }
                if (ids.rawIDs.Count != 0)
                {
                    contractDataGrid_SelectionChanged(contractDataGrid, null);
                    SetLeftTab();
                    SelectContacts(ids);
                    SelectContacts(delids);
                    TcpSendThread.SendCommand(new CommonContract()
                    {
                        Cmd = DeviceCmd.AddToGroup,
                        CmdParam = CommandParams.Add,
                        Memo = groupid,
                        Data = JsonUtils.GetJson<RawidList>(ids),
                    }, false);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("AddToGroup err" + ex.Message);
            }
        }

        /// <summary>
        /// Sets which context-menu entries are enabled for the current selection. With no rows
        /// selected every entry is disabled. Group submenus need at least one group and, when
        /// several rows are selected, the same account name on all of them. Each group entry is
        /// then checked against the first row's account. Finally setMoveOutGroups narrows the "move
        /// out" entries.
        /// </summary>
        private void Right_click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int count = contractDataGrid.SelectedItems.Count;
                bool onlyone = true;
                moveOutGroups.IsEnabled = true;
                toGroups.IsEnabled = true;
                mAddAsFav.IsEnabled = true;
                mCancelFav.IsEnabled = true;
                if (toGroups.Items.Count == 0)
                {
                    toGroups.IsEnabled = false;
                    moveOutGroups.IsEnabled = false;
                }

                if (count > 1)
                {
                    // Several rows count as one account only when every row's account string
                    // equals the first row's; account types are not compared here.
                    string temname = (contractDataGrid.SelectedItems[0] as Contact).account;
                    for (int i = 1; i < count; i++)
                    {
                        Contact contact = contractDataGrid.SelectedItems[i] as Contact;
                        if (contact.account != temname)
                        {
                            onlyone = false;
                            break;
                        }
                    }
                }
                else if (count == 0)
                {
                    onlyone = false;
                    mAddAsFav.IsEnabled = false;
                    mCancelFav.IsEnabled = false;
                }

                if (!onlyone)
                {
                    toGroups.IsEnabled = false;
                    moveOutGroups.IsEnabled = false;
                }
                else
                {
                    string tem = (contractDataGrid.SelectedItems[0] as Contact).account;
                    string tem2 = (contractDataGrid.SelectedItems[0] as Contact).account_type;
                    foreach (MenuItem item in toGroups.Items)
                    {
                        item.IsEnabled = true;
                        // A group tagged with an account is enabled only for contacts of exactly
                        // that account name and type. A group without an account is enabled only
                        // when the account text equals Languages.Resources.UnknownAccount.
                        if ((item.Tag as ContactAccount).ACCOUNT_NAME != null && (item.Tag as ContactAccount).ACCOUNT_TYPE != null)
                        {
                            if ((item.Tag as ContactAccount).ACCOUNT_NAME != tem || (item.Tag as ContactAccount).ACCOUNT_TYPE != tem2)
                            {
                                item.IsEnabled = false;
                            }
                        }
                        else if (tem != Languages.Resources.UnknownAccount)
                        {
                            item.IsEnabled = false;
                        }
                    }
                    foreach (MenuItem item in moveOutGroups.Items)
                    {
                        item.IsEnabled = true;
                        if ((item.Tag as ContactAccount).ACCOUNT_NAME != null && (item.Tag as ContactAccount).ACCOUNT_TYPE != null)
                        {
                            if ((item.Tag as ContactAccount).ACCOUNT_NAME != tem || (item.Tag as ContactAccount).ACCOUNT_TYPE != tem2)
                            {
                                item.IsEnabled = false;
                            }
                        }
                        else if (tem != Languages.Resources.UnknownAccount)
                        {
                            item.IsEnabled = false;
                        }
                    }
                }
                setMoveOutGroups();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Right_click err:" + ex.Message);
            }
        }

        /// <summary>
        /// Keeps an enabled "move out" entry only when every selected row is in that group in the
        /// cache. With three rows selected and two in group 100, the count is 2, not 3, so "_100"
        /// is disabled. Rows missing from localContacts, such as SIM contacts, never count.
        /// </summary>
        private void setMoveOutGroups()
        {
            try
            {
                foreach (MenuItem items in moveOutGroups.Items)
                {
                    if (items.IsEnabled)
                    {
                        int count = 0;
                        string groupid = items.Name.Substring(1);
                        for (int i = 0; i < contractDataGrid.SelectedItems.Count; i++)
                        {
                            Contact con = contractDataGrid.SelectedItems[i] as Contact;
                            foreach (UserContactItems uitems in contacts.localContacts)
                            {
                                if (uitems.raw_contact_id == con.rawid)
                                {
                                    foreach (GroupInfo groupinfo in uitems.mGroupList)
                                    {
                                        if (groupinfo.GROUP_ID == Convert.ToInt64(groupid))
                                        {
                                            count++;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        if (count != contractDataGrid.SelectedItems.Count)
                        {
                            items.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("setMoveOutGroups err" + ex.Message);
            }

        }

        /// <summary>
        /// OriginalSource is the container that was actually selected, even though the event
        /// bubbles up from nested items. It is recorded for SetLeftTab and expanded.
        /// </summary>
        private void treeviewSelected(object sender, RoutedEventArgs e)
        {
            selectedTv = e.OriginalSource as TreeViewItem;
            (e.OriginalSource as TreeViewItem).IsExpanded = true;
        }

        /// <summary>
        /// Binds the grid to the list for the selected node. Type "1" nodes are told apart by
        /// display name. Type "2" nodes pick rows by account name and type, or those with no
        /// account. Type "3" nodes pick cached contacts of the account that are in the group (title
        /// and GROUP_ID) or in no group. Favorites and all contacts use the shared lists; every
        /// other view gets a new ContactDatas. Buttons and the total are updated to match.
        /// </summary>
        private void treeview_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (!isEditState)//isEditState is for not setting left item tab to the first item when you add group in modifyshow in  person's information
                {
                    conAccount.Visibility = Visibility.Visible;
                    DeleteBtn.IsEnabled = true;
                    ExportBtn.IsEnabled = true;
                    PhoneItemType temp = (sender as TreeView).SelectedItem as PhoneItemType;

                    if (temp == null)
                    {
                        return;
                    }

                    ContactDatas conlist = new ContactDatas();
                    switch (temp.Ptype)
                    {
                        case "1":
                            // Top-level nodes are recognised by their localized names, so these
                            // comparisons must use the same resource strings SetLeftTab gave them.
                            if (temp.Pname == Languages.Resources.FavoriteContacts)
                            {
                                this.DataContext = favcon;
                            }
                            else if (temp.Pname == Languages.Resources.AllContact)
                            {
                                this.DataContext = contactdatas;
                            }
                            else if (temp.Pname == Languages.Resources.Havetelcon)
                            {
                                foreach (Contact tc in contactdatas.ContactData)
                                {
                                    if (!String.IsNullOrEmpty(tc.num))
                                    {
                                        conlist.ContactData.Add(tc);
                                    }
                                }

                                this.DataContext = conlist;
                            }
                            break;

                        case "2":
                            conAccount.Visibility = Visibility.Hidden;
                            if (temp.Pname == Languages.Resources.UnknownAccount)
                            {
                                foreach (Contact con in contactdatas.ContactData)
                                {
                                    if (String.IsNullOrEmpty(con.account))
                                    {
                                        conlist.ContactData.Add(con);
                                    }
                                }

                                this.DataContext = conlist;
                            }
                            else
                            {
                                foreach (Contact contact in contactdatas.ContactData)
                                {
                                    // An account node's name is the account name, so rows match on
                                    // both name and type. SIM nodes match rows whose account type
                                    // was set to Constant.SIMCARD.
                                    if (contact.account == temp.Pname && contact.account_type == temp.Paccount_type)
                                    {
                                        conlist.ContactData.Add(contact);
                                    }
                                }

                                this.DataContext = conlist;
                            }
                            break;

                        case "3":
                            conAccount.Visibility = Visibility.Hidden;
                            if (temp.Pname != Languages.Resources.NoGrouping)
                            {
                                foreach (UserContactItems u in contacts.localContacts)
                                {
                                    if (u.mContactAccount.ACCOUNT_NAME == temp.Paccount && u.mContactAccount.ACCOUNT_TYPE == temp.Paccount_type)
                                    {
                                        foreach (GroupInfo groupinfo in u.mGroupList)
                                        {
                                            if (groupinfo.TITLE == temp.Pname && groupinfo.GROUP_ID == temp.GID)
                                            {
                                                foreach (Contact c in contactdatas.ContactData)
                                                {
                                                    if (c.rawid == u.raw_contact_id)
                                                    {
                                                        conlist.ContactData.Add(c);
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (UserContactItems each in contacts.localContacts)
                                {
                                    if (each.mContactAccount.ACCOUNT_NAME == temp.Paccount && each.mContactAccount.ACCOUNT_TYPE == temp.Paccount_type)
                                    {
                                        if (each.mGroupList.Count == 0)
                                        {
                                            foreach (Contact c in contactdatas.ContactData)
                                            {
                                                if (c.rawid == each.raw_contact_id)
                                                {
                                                    conlist.ContactData.Add(c);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            this.DataContext = conlist;
                            break;
                    }
                    // Delete needs a selected row and a non-empty view; export needs a non-empty
                    // view.
                    DeleteBtn.IsEnabled = true;
                    if (contractDataGrid.SelectedItems.Count == 0)
                    {
                        DeleteBtn.IsEnabled = false;
                    }
                    if ((this.DataContext as ContactDatas).ContactData.Count == 0)
                    {
                        DeleteBtn.IsEnabled = false;
                        ExportBtn.IsEnabled = false;
                    }
                    TotalContacts.Text = string.Format(Languages.Resources.TotalContacts, (this.DataContext as ContactDatas).ContactData.Count);
                    ChangeAllCheckbox();
                }
            }
            catch (Exception exp)
            {
                MyDebug.WriteLine(exp.Message);
            }
        }

        private void AddExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Modify_ScrollViewer.ScrollToBottom();
        }

        /// <summary>
        /// Each generated row gets the current shared context menu.
        /// </summary>
        private void contractDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow r = e.Row;
            r.SetValue(ContextMenuService.ContextMenuProperty, contextMenu);
        }

        /// <summary>
        /// Asks the device to remove duplicate contacts. The reply reloads the list with a Get.
        /// </summary>
        private void ContactRemoveDuplicate(object sender, RoutedEventArgs e)
        {
            TcpSendThread.SendCommand(new CommonContract()
            {
                Cmd = DeviceCmd.Contact,
                CmdParam = CommandParams.RemoveDuplicate,
            });
        }

        /// <summary>
        /// Opens the sync dialog for the known accounts with the "contacts" mode string. SyncBtn is
        /// hidden in the constructor.
        /// </summary>
        private void Sync_Contact(object sender, RoutedEventArgs e)
        {
            SyncPage sp = new SyncPage(contacts.accounts, "contacts");
            sp.Owner = Application.Current.MainWindow;
            sp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            sp.ShowDialog();

        }
    }
}
