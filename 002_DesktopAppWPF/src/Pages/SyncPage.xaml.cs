using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SQLite;
using System.IO;
using System.Data;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using UserOutlook;
using DesktopAppWPF.Languages;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for SyncPage.xaml
    /// </summary>
    public partial class SyncPage : Window
    {
        /// <summary>
        /// Device contacts for the chosen account; replaced wholesale by the object carried in the
        /// "getcon" reply.
        /// </summary>
        private UserOutlookContactList deviceContacts = new UserOutlookContactList();
        /// <summary>
        /// Helper for the PC contact store. It is recreated on "getcon" and used for the
        /// same-contact checks and for the PC add, edit and delete calls.
        /// </summary>
        private UserOutlook.OutlookUtil oUtil = new UserOutlook.OutlookUtil();
        /// <summary>
        /// Snapshot of PC contacts taken on "getcon". OutlookAddContact appends each newly imported
        /// contact, so later same-contact checks in the same run see it.
        /// </summary>
        private List<UserOutlookContact> outlookContacts = new List<UserOutlookContact>();

        /// <summary>
        /// "contacts" selects the contact path in confirm_Click; any other value selects the
        /// calendar path.
        /// </summary>
        private string syncObj;
        /// <summary>
        /// Cache table name, "ContactSync" or "CalendarSync". It is concatenated into every cache
        /// query, so no cache helper may run before confirm_Click sets it.
        /// </summary>
        private string tbname;
        /// <summary>
        /// Created in CreateDb and pointed at the per-device sync.db file.
        /// </summary>
        private SQLiteDBHelper mConfigDBHelper;
        /// <summary>
        /// Account chosen in the combo box for contact sync; it goes out with every "synccon"
        /// payload.
        /// </summary>
        private ContactAccount selaccount = new ContactAccount();

        /// <summary>
        /// Operation codes put on CalendarSyncEvent; the switch statements match the same letters
        /// as literals.
        /// </summary>
        private String INSERT = "I", UPDATE = "U", DELETE = "D";

        /// <summary>
        /// Its _id holds the selected account's ACCOUNT_DATA_SET. SetCalendarUserItem filters
        /// incoming device events by it, and confirm_Click sends it as Memo1.
        /// </summary>
        private CalendarSingleUserItem mCalendarSingleUserItem;

        /// <summary>
        /// Collects the device's events for the selected account across all "GetCalendars" chunks
        /// until the last chunk arrives.
        /// </summary>
        private CalendarUserItem mCalendarUserItem;

        /// <summary>
        /// Cached calendar events rebuilt from mDataTable by the non-first-time paths; the compare
        /// methods diff both sides against it.
        /// </summary>
        private List<CalendarItem> mCacheCalendars;

        /// <summary>
        /// Contact changes for the device (add, delete by RawID, edit). UnionSync fills them, the
        /// conflict steps prune or move entries, and SendSyncCmdToDevice ships them. The lists are
        /// never cleared.
        /// </summary>
        private UserOutlookContactList deviceAddList = new UserOutlookContactList();
        private RawidList deviceDeleteList = new RawidList();
        private UserOutlookContactList deviceEditList = new UserOutlookContactList();
        /// <summary>
        /// Contact changes for the PC side (add, delete by RawID, edit), filled from the device
        /// list during UnionSync step 2.
        /// </summary>
        private List<UserOutlookContact> pcAddList = new List<UserOutlookContact>();
        private List<int> pcDeleteList = new List<int>();
        private List<UserOutlookContact> pcEditList = new List<UserOutlookContact>();

        /// <summary>
        /// Contact conflicts from GetConflictList; conoperation 1, 2 or 3 tells which pair of lists
        /// the entry came from.
        /// </summary>
        private List<ConflictCon> conflictList = new List<ConflictCon>();

        /// <summary>
        /// Cache rows for the calendar account. SyncCalendar loads the rows that are not
        /// soft-deleted, and an empty table selects the first-time branch of each rule.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// PC calendar events exported when the last device chunk arrives;
        /// writeDeviceDataIntoOutlookAndCacheDB re-exports them after applying changes.
        /// </summary>
        private List<CalendarItem> mOutlookCalendars;

        /// <summary>
        /// RawIDs the device assigned to events it inserted, parsed from the "NewRawID" reply.
        /// </summary>
        private CalendarSyncIDs ids;
        /// <summary>
        /// sOCEvents holds PC-side changes to send to the device. sDCEvents holds device-side
        /// changes to apply on the PC.
        /// </summary>
        private CalendarSyncEvents sOCEvents;
        private CalendarSyncEvents sDCEvents;
        /// <summary>
        /// Calendar event pairs changed on both sides, built by setConflicts and drained by
        /// resolveConflict.
        /// </summary>
        List<ConflictCalendarSyncEvent> conflicts;
        /// <summary>
        /// Stamp taken once in confirm_Click, so every calendar cache write in one run gets the
        /// same LastUpdate.
        /// </summary>
        private DateTime CurrentTime;

        /// <summary>
        /// Accounts passed in by the caller. The calendar path reads entry 0 for the cache account
        /// and for calendar_id, whatever the combo box shows.
        /// </summary>
        List<ContactAccount> deviceAccounts;

        /// <summary>
        /// Set when the final calendar chunk is marked "IsRested". It makes CalendarSyncComplete
        /// send "IsRested" back once and then clears it.
        /// </summary>
        private bool ISREST;
        /// <summary>
        /// Rule index from the Syncrule combo box: 0 keeps the PC side, 1 keeps the device side and
        /// 2 is union (see SyncCalendar). It is static, is written into the Type column and is sent
        /// to the device.
        /// </summary>
        private static int SyncRuleType;
        /// <summary>
        /// Set when the "getcon" reply is marked "IsRested"; after the "synccon" reply it makes the
        /// page send "Done" to the device.
        /// </summary>
        private bool Con_ISREST;

        /// <summary>
        /// Subscribes to the static TcpSendThread.OnCommandSuccess event before any request goes
        /// out, so no reply is missed. SyncPage_Unloaded and both completion paths remove the
        /// handler again. The combo box shows ACCOUNT_NAME, its value is ACCOUNT_TYPE, and it
        /// starts on the first account.
        /// </summary>
        public SyncPage(List<ContactAccount> accounts, string str)
        {
            this.deviceAccounts = accounts;
            InitializeComponent();
            TcpSendThread.OnCommandSuccess += new TcpSendThread.ProcessCommandHandler(this.TcpSendThread_OnCommandSuccess);
            syncObj = str;
            this.SyncAccount.ItemsSource = accounts;
            this.SyncAccount.DisplayMemberPath = "ACCOUNT_NAME";
            this.SyncAccount.SelectedValuePath = "ACCOUNT_TYPE";
            this.SyncAccount.SelectedIndex = 0;
        }

        /// <summary>
        /// SyncAccounts row id from WriteAccountToDb. It is concatenated into every cache query to
        /// keep each account's rows apart.
        /// </summary>
        int mCurrentAccountID;
        /// <summary>
        /// Routes each device reply by Cmd and Memo to the next sync step. UI work in here goes
        /// through Dispatcher.Invoke. Any exception thrown by a step is only logged, so a failed
        /// step ends the handler without closing the page.
        /// </summary>
        private void TcpSendThread_OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                //receive information from Device
                if (args.Cmd.Cmd == DeviceCmd.Calendar)
                {
                    switch (args.Cmd.Memo)
                    {
                        // An intermediate chunk: keep its matching events and wait for the next
                        // one.
                        case "GetCalendars":
                            CalendarEventDataStepByStep cc = args.Obj as CalendarEventDataStepByStep;
                            if (cc != null)
                            {
                                SetCalendarUserItem(cc);
                            }
                            break;
                        // The final chunk: keep its events, take a fresh PC snapshot, then run the
                        // selected rule. The PC snapshot must exist before SyncCalendar, because
                        // every rule reads mOutlookCalendars.
                        case "GetCalendarsLast":
                            CalendarEventDataStepByStep cc_end = args.Obj as CalendarEventDataStepByStep;
                            if (cc_end != null)
                            {
                                SetCalendarUserItem(cc_end);
                            }

                            UserOutlook.OutlookUtil ololutil = new UserOutlook.OutlookUtil();
                            mOutlookCalendars = ololutil.ExportCalendar("", "");

                            // The device reports a reset. The whole cache table is emptied (there
                            // is no Account filter), so SyncCalendar finds zero rows and takes the
                            // first-time branch.
                            if (args.Cmd.Memo1 == "IsRested")
                            {
                                string delsql = "DELETE FROM " + tbname;
                                mConfigDBHelper.ExecuteDataTable(delsql);
                                ISREST = true;
                            }

                            SyncCalendar();
                            break;
                        // Order matters here. The RawIDs are patched into sOCEvents first, so the
                        // "I" rows written by UpdataCatchDBFileOneByOne carry them. Only then does
                        // CalendarSyncComplete close the window.
                        case "NewRawID":
                            ids = JsonUtils.ParseFromJson<CalendarSyncIDs>(args.Cmd.Data);
                            UpdateEntryIdForSync(ids);
                            UpdataCatchDBFileOneByOne(sOCEvents);
                            CalendarSyncComplete();
                            break;
                    }
                }

                if (args.Cmd.Cmd == DeviceCmd.Contact)
                {
                    // The device's contact list has arrived. On a reset the cache table is emptied
                    // first, which sends UnionSync into its first-sync branch.
                    if (args.Cmd.Memo == "getcon")
                    {
                        if (args.Cmd.Memo1 == "IsRested")
                        {
                            Con_ISREST = true;
                            string delsql = "DELETE FROM " + tbname;
                            mConfigDBHelper.ExecuteDataTable(delsql);
                        }
                        deviceContacts = args.Obj as UserOutlookContactList;

                        oUtil = new UserOutlook.OutlookUtil();
                        // PC contacts are read fresh here, so any edits made while the page was
                        // open are included.
                        outlookContacts = oUtil.ExportAllContactsItems();

                        UnionSync();
                    }
                    else if (args.Cmd.Memo == "synccon")
                    {
                        // The device echoes the batch back, with RawContactID filled in for the
                        // contacts it created.
                        SyncUserOutlookContactList list = JsonUtils.ParseFromJson<SyncUserOutlookContactList>(args.Cmd.Data);
                        if (list.addlist.addlist.contactList.Count > 0)
                        {
                            foreach (UserOutlookContact uoc in list.addlist.addlist.contactList)
                            {
                                // Each created contact gets a cache row linking its PC EntryID to
                                // the new device RawID, using the same fixed flag and type (true,
                                // 4) as the other contact writes.
                                WriteConSyncToDb(uoc.ENTRYID, JsonUtils.GetJson<UserOutlookContact>(uoc), Convert.ToInt32(uoc.RawContactID), DateTime.Now, true, 4);
                            }
                        }
                        if (Con_ISREST)
                        {
                            TcpSendThread.SendCommand(
                            new CommonContract()
                            {
                                Cmd = DeviceCmd.Contact,
                                CmdParam = CommandParams.Sync,
                                Memo = "Done"
                            });
                        }
                        // Hides progress and unsubscribes before asking the device for a fresh
                        // contact list, so the reply to that Get no longer reaches this handler.
                        // Then the window closes.
                        this.Dispatcher.Invoke(() =>
                        {
                            ProgressIndeterminate.HideProgress();
                            TcpSendThread.OnCommandSuccess -= new TcpSendThread.ProcessCommandHandler(TcpSendThread_OnCommandSuccess);
                            TcpSendThread.SendCommand(
                            new CommonContract()
                            {
                                Cmd = DeviceCmd.Contact,
                                CmdParam = CommandParams.Get
                            });
                            this.Close();
                        });
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("SyncPage-->TcpSendThread_OnCommandSuccess err, err info:" + e);
            }
        }

        /// <summary>
        /// Packs one "synccon" batch. The account is always set; a null argument leaves that part
        /// as the new SyncUserOutlookContactList has it. A cancelled conflict dialog calls this
        /// with all nulls, so only the account goes out.
        /// </summary>
        private void SendSyncCmdToDevice(UserOutlookContactList addlist, UserOutlookContactList editlist, RawidList deletelist)
        {
            SyncUserOutlookContactList list = new SyncUserOutlookContactList();

            list.addlist.account = this.selaccount;
            if (addlist != null)
            {
                list.addlist.addlist = addlist;
            }
            if (editlist != null)
            {
                list.editlist = editlist;
            }
            if (deletelist != null)
            {
                list.deletelist = deletelist;
            }

            TcpSendThread.SendCommand(
            new CommonContract()
            {
                Cmd = DeviceCmd.Contact,
                CmdParam = CommandParams.Sync,
                Memo = "synccon",
                Data = JsonUtils.GetJson<SyncUserOutlookContactList>(list)
            });
        }

        /// <summary>
        /// Contact union sync. With an empty cache, device contacts are imported into the PC first
        /// and then PC contacts are offered to the device. Otherwise step 1 diffs the PC against
        /// the cache by EntryID, step 2 diffs the device against the cache by RawID, step 3
        /// resolves conflicts and step 4 applies and sends. Any exception aborts the whole run and
        /// is only logged.
        /// </summary>
        private void UnionSync()
        {
            try
            {
                DataTable dt = GetAllDataFromDb();

                if (dt.Rows.Count == 0)
                {//將資料庫是空的，表示第一次同步，手機端與電腦端兩端所有資料都要取出做比對
                    // Order matters. Imports write cache rows and append to outlookContacts, so
                    // when the next call walks outlookContacts, DeviceAddContact finds each
                    // imported contact already on the device with a cache row and does not send it
                    // back.
                    FirstDeviceToOutlookSync();
                    FirstOutlookToDeviceSync();
                }
                //比較電腦與手機的聯絡人，step1:
                else
                {
                    List<string> eidlist = new List<string>();//同步資料庫的entryid
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        eidlist.Add(dt.Rows[i]["EntryID"].ToString());

                    }

                    // A PC contact whose EntryID is cached is compared with its cached JSON, not
                    // with the device copy. A difference means the PC side changed since the last
                    // sync.
                    foreach (UserOutlookContact outcon in outlookContacts)
                    {
                        if (eidlist.Contains(outcon.ENTRYID))//syncdb有這個entryid
                        {
                            DataTable dt1 = GetDataFromEntryID(outcon.ENTRYID);
                            string dbdata = dt1.Rows[0]["Data"].ToString();
                            List<UserOutlookContact> clist = new List<UserOutlookContact>();

                            UserOutlookContact dbcon = JsonUtils.ParseFromJson<UserOutlookContact>(dbdata);
                            clist.Add(dbcon);
                            if (!oUtil.outlookHasSameContact(clist, outcon))
                            {
                                deviceEditList.contactList.Add(outcon);
                                // The list holds the same object, so setting RawContactID after
                                // Add still tells the device which record to edit.
                                outcon.RawContactID = dt1.Rows[0]["RawID"].ToString();
                            }
                        }
                        else
                        {
                            // Not in the cache, so new on the PC. DeviceAddContact may link it to
                            // an identical unlinked device contact instead of sending it.
                            DeviceAddContact(deviceAddList, outcon);
                        }
                    }
                    // A cached EntryID missing from the PC snapshot counts as deleted on the PC,
                    // so its RawID is queued for deletion on the device. The cache row is always
                    // there, because the id came from dt.
                    foreach (string id in eidlist)
                    {
                        List<UserOutlookContact> clist = outlookContacts.Where(con => con.ENTRYID == id.ToString()).ToList();
                        if (clist.Count == 0)
                        {
                            DataTable dt1 = GetDataFromEntryID(id);
                            long rawid = Convert.ToInt64(dt1.Rows[0]["RawID"].ToString());
                            deviceDeleteList.rawIDs.Add(rawid);
                        }
                    }

                    //比較電腦與手機的聯絡人，step2:
                    List<int> rawidlist = new List<int>();//同步資料庫的rawid
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        int rid = -1;
                        // int.TryParse sets rid to 0 when parsing fails, overwriting the -1. An
                        // unparsable RawID is therefore listed as 0.
                        int.TryParse(dt.Rows[i]["RawID"].ToString(), out rid);
                        rawidlist.Add(rid);
                    }
                    foreach (UserOutlookContact outcon in deviceContacts.contactList)
                    {
                        // RawContactID must be numeric here; otherwise Convert.ToInt32 throws and
                        // the outer catch ends the whole sync.
                        if (rawidlist.Contains(Convert.ToInt32(outcon.RawContactID)))//rawidlist
                        {
                            DataTable dt1 = GetDataFromRawID(outcon.RawContactID);
                            // A cache row exists for this RawID. Its JSON is compared with the
                            // device copy, and a difference queues the device version for the PC.
                            if (dt1.Rows.Count > 0)//表示裝置端修改過
                            {
                                string dbdata = dt1.Rows[0]["Data"].ToString();
                                List<UserOutlookContact> clist = new List<UserOutlookContact>();

                                UserOutlookContact dbcon = JsonUtils.ParseFromJson<UserOutlookContact>(dbdata);
                                clist.Add(dbcon);
                                if (!oUtil.outlookHasSameContact(clist, outcon))//且修改過的該聯絡人在原outlook找不到
                                {
                                    pcEditList.Add(outcon);//加入需要修改的清單
                                }
                            }
                        }
                        else
                        {
                            // A device contact with no cached RawID is new on the device and will
                            // be imported into the PC.
                            pcAddList.Add(outcon);
                        }
                    }
                    // A cached RawID missing from the device list counts as deleted on the device,
                    // so the matching PC contact will be removed.
                    foreach (int id in rawidlist)
                    {
                        List<UserOutlookContact> clist = deviceContacts.contactList.Where(con => con.RawContactID == id.ToString()).ToList();
                        if (clist.Count == 0)
                        {
                            pcDeleteList.Add(id);
                        }
                    }
                    //step3:檢查衝突
                    GetConflictList();
                    if (conflictList.Count > 0)
                    {
                        // On cancel the device still gets an empty batch and nothing is applied to
                        // the PC. Cache rows already linked by DeviceAddContact during step 1
                        // stay.
                        bool iscancel = GetSyncRuleforConflict();
                        if (iscancel)
                        {
                            SendSyncCmdToDevice(null, null, null);
                            return;
                        }
                    }

                    //step4:執行
                    foreach (UserOutlookContact outcon in pcAddList)
                    {
                        OutlookAddContact(outcon);
                    }

                    // Order matters. Edit-vs-edit conflicts are settled and applied first. The two
                    // delete passes then remove losing deletions and move their contacts into the
                    // add lists. The device batch is sent last, so it carries those moves.
                    DoEditAndEidtConflict();
                    DoPC_DelAndEditConflict();
                    DoDevice_DelAndEditConflict();

                    SendSyncCmdToDevice(deviceAddList, deviceEditList, deviceDeleteList);
                }

            }
            catch (Exception exx)
            {
                MyDebug.WriteLine("Sync err:" + exx.Message);
            }


        }

        /// <summary>
        /// Builds conflictList from three overlaps. Type 1: the same contact is in pcEditList and
        /// deviceEditList. Type 2: a RawID in pcDeleteList (missing on the device) belongs to a
        /// contact in deviceEditList. Type 3: a RawID in deviceDeleteList (missing on the PC)
        /// belongs to a contact in pcEditList. For type 1, con is the device version and dcon is
        /// the PC version.
        /// </summary>
        private void GetConflictList()
        {
            for (int i = 0; i < pcEditList.Count; i++)
            {
                // Every pcEditList entry came from a cached RawID, so Rows[0] exists.
                DataTable dtd = GetDataFromRawID(pcEditList[i].RawContactID);
                string selEntryid = dtd.Rows[0]["EntryID"].ToString();
                if (deviceEditList.contactList.Where(con => con.ENTRYID == selEntryid).Count() > 0)
                {
                    List<UserOutlookContact> pc = pcEditList.Where(con => con.RawContactID == pcEditList[i].RawContactID).ToList();
                    List<UserOutlookContact> device = deviceEditList.contactList.Where(con => con.ENTRYID == selEntryid).ToList();
                    conflictList.Add(new ConflictCon(pc[0], 1, device[0]));
                }
            }
            for (int i = 0; i < pcDeleteList.Count; i++)
            {
                // deviceEditList entries have RawContactID set in UnionSync step 1, so matching
                // against the deleted RawIDs works.
                List<UserOutlookContact> device = deviceEditList.contactList.Where(con => con.RawContactID == pcDeleteList[i].ToString()).ToList();
                if (device.Count > 0)
                {
                    conflictList.Add(new ConflictCon(device[0], 2));//convert =2代表pc刪除且手機修改
                }
            }
            for (int i = 0; i < deviceDeleteList.rawIDs.Count; i++)
            {
                List<UserOutlookContact> pc = pcEditList.Where(con => con.RawContactID == deviceDeleteList.rawIDs[i].ToString()).ToList();
                if (pc.Count > 0)
                {
                    conflictList.Add(new ConflictCon(pc[0], 3));//convert =3代表手機刪除且pc修改
                }
            }
        }

        /// <summary>
        /// Shows one ConflictChoicePage per conflict on the UI thread and records each choice in
        /// synctype. If a dialog picks "same action", that choice is copied to every later conflict
        /// and the loop stops. Returns true only when a dialog's DialogResult is false.
        /// </summary>
        private bool GetSyncRuleforConflict()
        {
            bool isCancel = false;
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < conflictList.Count; i++)
                    {
                        // The count passed is how many conflicts remain after this one: with 3
                        // conflicts, the first dialog gets 2.
                        ConflictChoicePage newwindows = new ConflictChoicePage(conflictList[i].con.FirstName, conflictList.Count - i - 1, true);

                        newwindows.Owner = Application.Current.MainWindow;
                        newwindows.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        newwindows.ShowDialog();
                        // The ! applies to the nullable result first. false becomes true and
                        // cancels, while a null result turns into null, falls back to false and
                        // continues.
                        if (!newwindows.DialogResult ?? false)
                        {
                            isCancel = true;
                            return;
                        }
                        this.conflictList[i].synctype = newwindows.SyncRule_PCorDevice;
                        if (newwindows.isSameAction)
                        {
                            for (int j = i + 1; j < conflictList.Count; j++)
                            {
                                this.conflictList[j].synctype = newwindows.SyncRule_PCorDevice;
                            }
                            // This return leaves only the lambda; isCancel stays false.
                            return;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("SyncPage-->GetSyncRuleforConflict err, err info:" + ex);
            }
            return isCancel;
        }

        /// <summary>
        /// For each type 1 conflict, the losing side's entry is removed: PC chosen drops the device
        /// version from pcEditList, device chosen drops the PC version from deviceEditList. The
        /// remaining device edits are then written to the PC and to the cache. PC edits only update
        /// the cache here and reach the device later through SendSyncCmdToDevice.
        /// </summary>
        private void DoEditAndEidtConflict()
        {
            List<ConflictCon> ccooo = conflictList.Where(cl => cl.conoperation == 1).ToList();
            foreach (ConflictCon cc in ccooo)
            {
                if (cc.synctype)//true=遵從pc端動作
                {
                    pcEditList.Remove(cc.con);
                }
                else//遵從device端動作
                {
                    deviceEditList.contactList.Remove(cc.dcon);
                }
            }
            foreach (UserOutlookContact pcuc in pcEditList)
            {
                // Every pcEditList entry has a cached RawID, so the row and its EntryID exist.
                DataTable dt = GetDataFromRawID(pcuc.RawContactID);
                oUtil.EidtContactByItem(dt.Rows[0]["EntryID"].ToString(), pcuc);
                UpdateDatatoDb(dt.Rows[0]["EntryID"].ToString(), JsonUtils.GetJson<UserOutlookContact>(pcuc));
            }
            foreach (UserOutlookContact deviceuc in deviceEditList.contactList)
            {
                UpdateDatatoDb(deviceuc.ENTRYID, JsonUtils.GetJson<UserOutlookContact>(deviceuc));
            }
        }

        /// <summary>
        /// Handles contacts missing on the device. If the PC edited the same contact and the user
        /// kept the PC side, the contact is re-created on the device. Otherwise the PC contact and
        /// its cache row are deleted.
        /// </summary>
        private void DoPC_DelAndEditConflict()
        {
            for (int i = 0; i < pcDeleteList.Count; i++)
            {
                List<UserOutlookContact> clist = deviceEditList.contactList.Where(con => con.RawContactID == pcDeleteList[i].ToString()).ToList();
                List<ConflictCon> conflict = new List<ConflictCon>();
                if (clist.Count > 0)
                {
                    // Whenever clist is non-empty, GetConflictList added a type 2 conflict built
                    // from the same match, so conflict[0] exists.
                    conflict = conflictList.Where(cf => cf.con.ENTRYID == clist[0].ENTRYID).ToList();
                }
                if (clist.Count > 0 && conflict[0].synctype)//有同ENTRYID
                {
                    //遵從PC，由手機端新增
                    DeleteRowbyEntryID(clist[0].ENTRYID);
                    pcDeleteList.Remove(pcDeleteList[i]);
                    --i;
                    deviceEditList.contactList.Remove(clist[0]);

                    DeviceAddContact(deviceAddList, clist[0]);
                }
                else
                {
                    DataTable dt = GetDataFromRawID(pcDeleteList[i].ToString());
                    if (dt.Rows.Count > 0)
                    {
                        string selEntryid = dt.Rows[0]["EntryID"].ToString();
                        oUtil.DeleteContact(selEntryid);
                        DeleteRowbyEntryID(selEntryid);
                    }
                }
            }
        }
        /// <summary>
        /// Handles contacts missing on the PC. If the device edited the same contact and the user
        /// kept the device side, the contact is imported back into the PC. Otherwise only the cache
        /// row goes, and the device deletion travels in deviceDeleteList.
        /// </summary>
        private void DoDevice_DelAndEditConflict()
        {
            for (int i = 0; i < deviceDeleteList.rawIDs.Count; i++)
            {
                List<UserOutlookContact> clist = pcEditList.Where(con => con.RawContactID == deviceDeleteList.rawIDs[i].ToString()).ToList();
                List<ConflictCon> conflict = new List<ConflictCon>();
                if (clist.Count > 0)
                {
                    // A type 3 conflict exists for any match found here, so conflict[0] is
                    // available.
                    conflict = conflictList.Where(cf => cf.con.RawContactID == clist[0].RawContactID).ToList();
                }
                if (clist.Count > 0 && !conflict[0].synctype)//有同ENTRYID
                {
                    DataTable dt = GetDataFromRawID(deviceDeleteList.rawIDs[i].ToString());
                    string selEntryid = dt.Rows[0]["EntryID"].ToString();
                    // Dropping the row first lets OutlookAddContact find no cache entry for this
                    // RawID and import the contact.
                    DeleteRowbyEntryID(selEntryid);
                    deviceDeleteList.rawIDs.Remove(deviceDeleteList.rawIDs[i]);
                    --i;

                    pcEditList.Remove(clist[0]);
                    pcAddList.Add(clist[0]);
                    OutlookAddContact(clist[0]);
                }
                else
                {
                    DataTable dt = GetDataFromRawID(deviceDeleteList.rawIDs[i].ToString());
                    if (dt.Rows.Count > 0)
                    {
                        string selEntryid = dt.Rows[0]["EntryID"].ToString();
                        DeleteRowbyEntryID(selEntryid);
                    }
                }
            }
        }

        /// <summary>
        /// One-way PC-to-device pass. Unlike UnionSync, it compares each cached PC contact with the
        /// device's current copy. A cached contact gone from the device is re-added. A changed one
        /// is edited, and its cache JSON is refreshed. An uncached one is added. Cached EntryIDs
        /// missing on the PC are deleted from the device and from the cache.
        /// </summary>
        private void OutlookToDeviceSync()
        {
            //checking cache DB if it is empty(need to check account is already in it)
            //if it is FIRST SYNC:
            //          will check all outlook data to write device first
            //if it isn't
            //if cache is not empty :
            //          every data in Outlook must checking whether there is a same or not in the cache DB by the os_entryid as key in c#-DB
            //              if havSame:
            //                      (whether content is changed?)
            //                      if true -> update data in device 
            //                      if false -> nothing
            //              if not :
            //                      write data to device
            //          END and start to compare with Cache Data;
            //
            //          checking other device that is no in outlook
            //          some data by checking  is deleted by pc user

            DataTable dt = GetAllDataFromDb();
            if (dt.Rows.Count == 0)
            {//將資料庫是空的，表示第一次同步，手機端與電腦端兩端所有資料都要取出做比對
                FirstOutlookToDeviceSync();
                return;
            }
            UserOutlookContactList addlist = new UserOutlookContactList();
            RawidList deletelist = new RawidList();
            UserOutlookContactList editlist = new UserOutlookContactList();

            List<string> eidlist = new List<string>();//同步資料庫的entryid
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                eidlist.Add(dt.Rows[i]["EntryID"].ToString());

            }
            foreach (UserOutlookContact outcon in outlookContacts)
            {
                if (eidlist.Contains(outcon.ENTRYID))//syncdb有這個entryid
                {
                    DataTable dt1 = GetDataFromEntryID(outcon.ENTRYID);
                    // Counts device contacts that still hold the cached RawID; zero means the
                    // device removed this contact.
                    int rawcon = deviceContacts.contactList.Where(con => con.RawContactID == dt1.Rows[0]["RawID"].ToString()).Count();
                    if (rawcon == 0)//裝置端已刪除 以pc為基準->刪除db row 再新增到device
                    {
                        DeleteRowbyEntryID(outcon.ENTRYID);
                        DeviceAddContact(addlist, outcon);
                    }
                    else
                    {
                        string rawid = dt1.Rows[0]["RawID"].ToString();
                        List<UserOutlookContact> clist = deviceContacts.contactList.Where(con => con.RawContactID == rawid).ToList();
                        if (!oUtil.outlookHasSameContact(clist, outcon))
                        {
                            editlist.contactList.Add(outcon);
                            outcon.RawContactID = dt1.Rows[0]["RawID"].ToString();

                            UpdateDatatoDb(outcon.ENTRYID, JsonUtils.GetJson<UserOutlookContact>(outcon));
                        }
                    }
                }
                else
                {
                    DeviceAddContact(addlist, outcon);
                }
            }
            foreach (string id in eidlist)
            {
                List<UserOutlookContact> clist = outlookContacts.Where(con => con.ENTRYID == id.ToString()).ToList();
                if (clist.Count == 0)
                {
                    DataTable dt1 = GetDataFromEntryID(id);
                    long rawid = Convert.ToInt64(dt1.Rows[0]["RawID"].ToString());
                    deletelist.rawIDs.Add(rawid);
                    DeleteRowbyEntryID(id);
                }
            }
            SendSyncCmdToDevice(addlist, editlist, deletelist);
        }

        /// <summary>
        /// First sync: every PC contact is offered to the device, and DeviceAddContact links the
        /// ones the device already has.
        /// </summary>
        private void FirstOutlookToDeviceSync()
        {
            UserOutlookContactList addlist = new UserOutlookContactList();
            foreach (UserOutlookContact outcon in outlookContacts)
            {
                DeviceAddContact(addlist, outcon);
            }
            SendSyncCmdToDevice(addlist, null, null);
        }

        /// <summary>
        /// Decides whether PC contact uc must be sent to the device. With no identical device
        /// contact, it is queued. With an identical one but no cache row for its EntryID, the first
        /// matching device RawID not yet cached is linked by writing a row, and only if every match
        /// is taken is it queued. With both, nothing happens. Example: matches on RawIDs 12 and 15,
        /// 12 already cached, so a row for 15 is written and uc is not sent.
        /// </summary>
        private void DeviceAddContact(UserOutlookContactList addlist, UserOutlookContact uc)
        {
            bool hassame = oUtil.outlookHasSameContact(deviceContacts.contactList, uc);
            DataTable dt = GetDataFromEntryID(uc.ENTRYID);
            if (!hassame || dt.Rows.Count == 0)//要新增這筆
            {
                if (hassame)
                {
                    List<string> idlist = oUtil.getSameContactID(deviceContacts.contactList, uc,false);
                    bool hasids = false;
                    foreach (string id in idlist)
                    {
                        DataTable dt1 = GetDataFromRawID(id);
                        if (dt1.Rows.Count == 0)//表示這組id沒有被使用
                        {
                            WriteConSyncToDb(uc.ENTRYID, JsonUtils.GetJson<UserOutlookContact>(uc), Convert.ToInt32(id), DateTime.Now, true, 4);
                            hasids = true;
                            break;
                        }
                    }if (hasids)
                    {
                        return;
                    }
                }
                addlist.contactList.Add(uc);
            }
        }

        /// <summary>
        /// One-way device-to-PC pass. Each cached device contact is compared with the PC contact
        /// behind its cached EntryID. A missing PC contact is re-imported; a different one is
        /// overwritten on the PC, and its cache JSON is refreshed. Uncached device contacts are
        /// imported, and cached RawIDs missing on the device delete the PC contact and its row.
        /// </summary>
        private void DeviceToOutlookSync()
        {//用rawid找是否有被刪除過 沒有資料才是真正的空
            DataTable dt = GetAllDataFromDb();
            if (dt.Rows.Count == 0)
            {//將資料庫是空的，表示第一次同步，手機端與電腦端兩端所有資料都要取出做比對
                FirstDeviceToOutlookSync();
                return;
            }
            else
            {
                List<UserOutlookContact> clist = new List<UserOutlookContact>();
                List<int> deletelist = new List<int>();
                //if db is already has something data
                //check all outlook data is in the db data or not
                List <UserOutlookContact> editlist = new List<UserOutlookContact>();

                List<int> rawidlist = new List<int>();//同步資料庫的rawid
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int rid = -1;
                    int.TryParse(dt.Rows[i]["RawID"].ToString(), out rid);
                    
                    rawidlist.Add(rid);

                }
                foreach (UserOutlookContact dcon in deviceContacts.contactList)
                {
                    if (rawidlist.Contains(Convert.ToInt32(dcon.RawContactID)))//db有這個entryid
                    {
                        DataTable dt1 = GetDataFromRawID(dcon.RawContactID);
                        // Zero means the PC contact behind this cached EntryID is gone.
                        int rawcon = outlookContacts.Where(con => con.ENTRYID == dt1.Rows[0]["EntryID"].ToString()).Count();
                        if (rawcon == 0)
                        {//表示這筆是pc被刪除 需要先刪除sync db 再新增到outlook
                            DeleteRowbyEntryID(dt1.Rows[0]["EntryID"].ToString());
                            OutlookAddContact(dcon);
                        }
                        else
                        {
                            string geteid = dt1.Rows[0]["EntryID"].ToString();
                            List<UserOutlookContact> olutilcon = outlookContacts.Where(con => con.ENTRYID==geteid).ToList();
                            if (!oUtil.outlookHasSameContact(olutilcon, dcon))
                            {
                                editlist.Add(dcon);
                                oUtil.EidtContactByItem(dt1.Rows[0]["EntryID"].ToString(), dcon);
                                UpdateDatatoDb(dt1.Rows[0]["EntryID"].ToString(), JsonUtils.GetJson<UserOutlookContact>(dcon));

                            }
                        }
                    }
                    else
                    {
                        OutlookAddContact(dcon);
                    }
                }

                //裝置已刪除，需刪除outlook聯絡人
                foreach (int id in rawidlist)
                {
                    // The cache row exists because id came from it, so Rows[0] is available.
                    List<UserOutlookContact> clist1 = deviceContacts.contactList.Where(con => con.RawContactID == id.ToString()).ToList();
                    if (clist1.Count == 0)
                    {
                        deletelist.Add(id);
                        DataTable dt1 = GetDataFromRawID(id.ToString());
                        string eid = dt1.Rows[0]["EntryID"].ToString();
                        oUtil.DeleteContact(eid);
                        DeleteRowbyEntryID(eid);
                    }
                }
            }
        }
        /// <summary>
        /// First sync: every device contact goes through OutlookAddContact, which links identical
        /// PC contacts instead of duplicating them.
        /// </summary>
        private void FirstDeviceToOutlookSync()
        {
            //check whether outlook already have a same or not
            foreach (UserOutlookContact dcon in deviceContacts.contactList)
            {
                OutlookAddContact(dcon);
            }
        }

        /// <summary>
        /// PC-side mirror of DeviceAddContact. An identical PC contact without a cache row is
        /// linked to uc's RawID. Otherwise, unless uc is already linked, it is imported;
        /// ImportContactByItem2 returns the new EntryID, the contact joins outlookContacts, and a
        /// row is written for the first matching EntryID that is not yet cached.
        /// </summary>
        private void OutlookAddContact(UserOutlookContact uc)
        {
            bool hassame = oUtil.outlookHasSameContact(outlookContacts, uc);
            DataTable dt = GetDataFromRawID(uc.RawContactID);
            if (!hassame || dt.Rows.Count == 0)
            {
                if (hassame)
                {
                    List<string> idlist = oUtil.getSameContactID(outlookContacts, uc,true);
                    bool hasids = false;
                    foreach (string id in idlist)
                    {
                        DataTable dt1 = GetDataFromEntryID(id);
                        if (dt1.Rows.Count == 0)//表示這組id沒有被使用
                        {
                            WriteConSyncToDb(id, JsonUtils.GetJson<UserOutlookContact>(uc), Convert.ToInt32(uc.RawContactID), DateTime.Now, true, 4);
                            hasids = true;
                            break;
                        }
                    }
                    if (hasids)
                    {
                        return;
                    }
                }
                uc.ENTRYID = oUtil.ImportContactByItem2(uc);
                // Appending before getSameContactID makes the new contact one of the candidates,
                // so at least one uncached EntryID is normally found.
                outlookContacts.Add(uc);
                List<string> idlist1 = oUtil.getSameContactID(outlookContacts, uc,true);
                foreach (string id in idlist1)
                {
                    DataTable dt1 = GetDataFromEntryID(id);
                    if (dt1.Rows.Count<=0)
                    {
                        WriteConSyncToDb(id, JsonUtils.GetJson<UserOutlookContact>(uc), Convert.ToInt32(uc.RawContactID), DateTime.Now, true, 4);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removal matches a delegate by target and method, so this new delegate instance removes
        /// the one added in the constructor.
        /// </summary>
        private void SyncPage_Unloaded(object sender, RoutedEventArgs e)
        {
            TcpSendThread.OnCommandSuccess -= new TcpSendThread.ProcessCommandHandler(TcpSendThread_OnCommandSuccess);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the borderless window be dragged by its top 40 pixels.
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

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #region 資料庫處理

        /// <summary>
        /// Every row of the current account, soft-deleted ones included; UnionSync reads an empty
        /// result as a first sync.
        /// </summary>
        private DataTable GetAllDataFromDb()
        {
            string sql = "SELECT * FROM " + tbname + " WHERE Account=" + mCurrentAccountID;
            DataTable dt = mConfigDBHelper.ExecuteDataTable(sql);
            return dt;
        }

        /// <summary>
        /// EntryID is a bound parameter, while the account id is an int concatenated in.
        /// </summary>
        private DataTable GetDataFromEntryID(string entryid)
        {
            string sql = "SELECT * FROM " + tbname + " WHERE EntryID=@eid AND Account=" + mCurrentAccountID;
            return mConfigDBHelper.ExecuteDataTable(sql, new SQLiteParameter("@eid", entryid));
        }

        /// <summary>
        /// The RawID arrives as a string. SQLite applies the INTEGER column's affinity to the bound
        /// text, so "12" matches the stored 12.
        /// </summary>
        private DataTable GetDataFromRawID(string rawid)
        {
            string sql = "SELECT * FROM " + tbname + " WHERE RawID=@rid AND Account=" + mCurrentAccountID;
            return mConfigDBHelper.ExecuteDataTable(sql, new SQLiteParameter("@rid", rawid));
        }

        /// <summary>
        /// Always inserts a new row and never checks for an existing one. Callers look up the
        /// EntryID or RawID first to avoid duplicate mappings.
        /// </summary>
        private void WriteConSyncToDb(string entryid, string data, int rawid, DateTime lastupdate, bool isdeleted, int type)
        {
            string SyncSql = @"INSERT INTO "+tbname+"(EntryID,Data,RawID,LastUpdate,IsDeleted,Type,Account) VALUES(@eid, @data, @rid, @lu, @isde, @ty, @ac)";
            mConfigDBHelper.ExecuteNonQuery(SyncSql,
                            new SQLiteParameter("@eid", entryid),
                            new SQLiteParameter("@data", data),
                            new SQLiteParameter("@rid", rawid),
                            new SQLiteParameter("@lu", lastupdate),
                            new SQLiteParameter("@isde", isdeleted),
                            new SQLiteParameter("@ty", type),
                            new SQLiteParameter("@ac", mCurrentAccountID));
        }

        private void UpdateRawidtoDb(int rawid, string entryid)
        {
            string syncsql = "UPDATE " + tbname + " SET RawID=@id WHERE EntryID=@eid AND Account=" + mCurrentAccountID;
            mConfigDBHelper.ExecuteNonQuery(syncsql,
                                            new SQLiteParameter("@id", rawid),
                                            new SQLiteParameter("@eid", entryid));
        }

        /// <summary>
        /// Changes only the stored JSON, leaving RawID, LastUpdate and Type as they were.
        /// </summary>
        private void UpdateDatatoDb(string entryid, string data)
        {
            string syncsql = "UPDATE " + tbname + " SET Data=@data WHERE EntryID=@eid AND Account=" + mCurrentAccountID;
            mConfigDBHelper.ExecuteNonQuery(syncsql,
                                            new SQLiteParameter("@data", data),
                                            new SQLiteParameter("@eid", entryid));
        }

        /// <summary>
        /// Calendar version of the JSON update: also stamps LastUpdate with CurrentTime and stores
        /// the rule index in Type.
        /// </summary>
        private void UpdateDatatoDb2(string entryid, string data, int type)
        {
            string syncsql = "UPDATE " + tbname + " SET Data=@data, LastUpdate=@lu, Type=@ty WHERE EntryID=@eid AND Account=" + mCurrentAccountID;
            mConfigDBHelper.ExecuteNonQuery(syncsql,
                                            new SQLiteParameter("@data", data),
                                            new SQLiteParameter("@eid", entryid),
                                            new SQLiteParameter("@ty", type),
                                            new SQLiteParameter("@lu", CurrentTime));
        }

        /// <summary>
        /// Get-or-create for the account: inserts when no row has this name and type, then reads
        /// again to get the AUTOINCREMENT id. If duplicate rows exist, the first returned row's id
        /// is used.
        /// </summary>
        private int WriteAccountToDb(string aname, string atype)
        {
            string sql = "SELECT * FROM SyncAccounts WHERE account_name=@na and account_type=@ty";
            DataTable dt = mConfigDBHelper.ExecuteDataTable(sql,
                                new SQLiteParameter("@na", aname),
                                new SQLiteParameter("@ty", atype));
            if (dt.Rows.Count == 0)
            {
                string SyncSql = @"INSERT INTO SyncAccounts (account_name,account_type) VALUES(@na, @ty)";
                mConfigDBHelper.ExecuteNonQuery(SyncSql,
                                new SQLiteParameter("@na", aname),
                                new SQLiteParameter("@ty", atype));
            }
            DataTable dt1 = mConfigDBHelper.ExecuteDataTable(sql,
                                new SQLiteParameter("@na", aname),
                                new SQLiteParameter("@ty", atype));
            int aid = Convert.ToInt32(dt1.Rows[0]["id"].ToString());
            return aid;
        }

        /// <summary>
        /// Hard delete, used by the contact paths. The calendar paths use the soft deletes below.
        /// </summary>
        private void DeleteRowbyEntryID(string entryid)
        {
            string syncsql = "DELETE FROM " + tbname + " WHERE EntryID=@eid AND Account=" + mCurrentAccountID;
            mConfigDBHelper.ExecuteNonQuery(syncsql, new SQLiteParameter("@eid", entryid));
        }

        /// <summary>
        /// Soft delete: sets IsDeleted, so SyncCalendar's "IsDeleted is 0" filter hides the row on
        /// later runs.
        /// </summary>
        private void DeleteRowbyEntryID2(string entryid, int type)
        {
            string syncsql = "UPDATE " + tbname + " SET IsDeleted=@del, LastUpdate=@lu, Type=@ty WHERE EntryID=@eid AND Account=" + mCurrentAccountID;
            mConfigDBHelper.ExecuteNonQuery(syncsql,
                                            new SQLiteParameter("@eid", entryid),
                                            new SQLiteParameter("@del", true),
                                            new SQLiteParameter("@ty", type),
                                            new SQLiteParameter("@lu", CurrentTime));
        }

        /// <summary>
        /// Soft delete keyed by the device RawID, used when only the device-side id is known.
        /// </summary>
        private void DeleteRowbyRawID(long RawID, int type)
        {
            string syncsql = "UPDATE " + tbname + " SET IsDeleted=@del, LastUpdate=@lu, Type=@ty WHERE RawID=@rid AND Account=" + mCurrentAccountID;
            mConfigDBHelper.ExecuteNonQuery(syncsql,
                                            new SQLiteParameter("@rid", RawID),
                                            new SQLiteParameter("@del", true),
                                            new SQLiteParameter("@ty", type),
                                            new SQLiteParameter("@lu", CurrentTime));
        }

        /// <summary>
        /// Keeps one sync.db per device folder and creates all three tables only when the file does
        /// not exist yet. Both sync tables share one column layout.
        /// </summary>
        private void CreateDb()
        {
            Utils.CreateDir(Path.Combine(Constant.BRIVERIA_DIR_PATH, Utils.DeviceNameSerial), false);
            string dbpath = Path.Combine(Constant.BRIVERIA_DIR_PATH, Utils.DeviceNameSerial, "sync.db");
            if (!File.Exists(dbpath))
            {
                string[] sqls = new string[]
                    {
                        "CREATE TABLE ContactSync(EntryID TEXT,Data TEXT,RawID INTEGER,Account INTEGER,LastUpdate DATETIME,IsDeleted BOOLEAN,Type INTEGER)",
                        "CREATE TABLE CalendarSync(EntryID TEXT,Data TEXT,RawID INTEGER,Account INTEGER,LastUpdate DATETIME,IsDeleted BOOLEAN,Type INTEGER)",
                        "CREATE TABLE SyncAccounts(id INTEGER PRIMARY KEY AUTOINCREMENT,account_name VARCHAR,account_type VARCHAR,data_set VARCHAR)"
                    };
                SQLiteDBHelper.CreateDB(dbpath, sqls);

            }
            mConfigDBHelper = new SQLiteDBHelper(dbpath);
        }

        #endregion

        private void confirm_Click(object sender, RoutedEventArgs e)
        {
            // Both values are static, so they also carry into later instances of the page.
            SyncRuleType = Syncrule.SelectedIndex;
            SyncRuleTypeWithUnion = pc.IsChecked ?? false;

            CurrentTime = DateTime.Now;

            CreateDb();
            if (syncObj == "contacts")
            {
                tbname = "ContactSync";
                //read account
                selaccount = SyncAccount.SelectedItem as ContactAccount;
                // The account row must exist before any cache query, because its id scopes every
                // query.
                mCurrentAccountID = WriteAccountToDb(selaccount.ACCOUNT_NAME, selaccount.ACCOUNT_TYPE);

                TcpSendThread.SendCommand(
                    new CommonContract()
                    {
                        Cmd = DeviceCmd.Contact,
                        CmdParam = CommandParams.Sync,
                        Memo = "getcon",
                        Memo1 = SyncRuleType.ToString(),
                        Data = JsonUtils.GetJson<ContactAccount>(selaccount)
                    });
            }
            else
            {
                // The cache account comes from deviceAccounts[0], while the filter ids below come
                // from the combo box selection.
                mCurrentAccountID = WriteAccountToDb(deviceAccounts[0].ACCOUNT_NAME, deviceAccounts[0].ACCOUNT_TYPE);

                this.mCalendarSingleUserItem = new CalendarSingleUserItem();
                ContactAccount acc = SyncAccount.SelectedItem as ContactAccount;
                this.mCalendarSingleUserItem.name = acc.ACCOUNT_NAME;
                this.mCalendarSingleUserItem._id = acc.ACCOUNT_DATA_SET;

                this.mCalendarUserItem = new CalendarUserItem();
                mCalendarUserItem.name = acc.ACCOUNT_NAME;
                mCalendarUserItem._id = acc.ACCOUNT_TYPE;
                mCalendarUserItem.eventItemsList = new List<CalendarItem>();
                tbname = "CalendarSync";
                TcpSendThread.SendCommand(
                    new CommonContract()
                    {
                        Cmd = DeviceCmd.Calendar,
                        CmdParam = CommandParams.Sync,
                        Memo = "GetCalendars",
                        Memo1 = this.mCalendarSingleUserItem._id
                    });
            }
            // Progress stays up until a completion path hides it.
            ProgressIndeterminate.ShowProgress(Languages.Resources.Processing, Languages.Resources.Processing, false, true);
        }

        /// <summary>
        /// Loads this account's cache rows that are not soft-deleted and resets both event lists,
        /// then runs the rule for SyncRuleType. Any index other than 0, 1 or 2 does nothing
        /// further.
        /// </summary>
        private void SyncCalendar()
        {
            string sql = "SELECT * FROM " + tbname + " WHERE IsDeleted is 0 AND Account = " + mCurrentAccountID;
            mDataTable = mConfigDBHelper.ExecuteDataTable(sql);
            sDCEvents = new CalendarSyncEvents();
            sOCEvents = new CalendarSyncEvents();
            switch (SyncRuleType)
            {
                case 0:
                    SyncCalendarPCRule();
                    break;
                case 1:
                    SyncCalendarDeviceRule();
                    break;
                case 2:
                    SyncCalendarUnionRule();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// PC rule: builds sOCEvents for the device. With no events, CalendarSyncComplete closes
        /// the page right away, and the send below is skipped because it only sends a non-empty
        /// list. Otherwise the send goes out, and the "NewRawID" reply finishes the run.
        /// </summary>
        private void SyncCalendarPCRule()
        {
            sOCEvents = new CalendarSyncEvents();
            sOCEvents.calendar_id = deviceAccounts[0].ACCOUNT_DATA_SET;
            sOCEvents.ownerAccount = mCalendarUserItem.name;

            if (mDataTable == null || mDataTable.Rows.Count == 0)
            {
                CalendarSyncWithPCRuleFirstTime();
            }
            else
            {
                CalendarSyncWithPCRuleNonFirstTime();
            }

            if (sOCEvents.events.Count() == 0)
            {
                CalendarSyncComplete();
            }

            writeOutlookDataIntoDeviceAndCacheDB();
        }

        /// <summary>
        /// Device rule: builds sDCEvents, applies them to the PC and the cache, and completes at
        /// once without sending anything to the device.
        /// </summary>
        private void SyncCalendarDeviceRule()
        {
            sDCEvents = new CalendarSyncEvents();
            sDCEvents.calendar_id = deviceAccounts[0].ACCOUNT_DATA_SET;
            sDCEvents.ownerAccount = mCalendarUserItem.name;

            if (mDataTable == null || mDataTable.Rows.Count == 0)
            {
                CalendarSyncWithDeviceRuleFirstTime();
            }
            else
            {
                CalendarSyncWithDeviceRuleNonFirstTime();
            }

            writeDeviceDataIntoOutlookAndCacheDB(sDCEvents);
            CalendarSyncComplete();
        }

        /// <summary>
        /// Set from the "pc" checkbox. CalendarSyncWithUnionRuleNonFirstTime reads it to decide
        /// whether device events or PC events drive the merge.
        /// </summary>
        static bool SyncRuleTypeWithUnion = false;

        /// <summary>
        /// Union rule: builds both lists, with conflicts settled by dialog on later runs. Device
        /// changes are applied to the PC first. PC changes are then sent, with completion left to
        /// the "NewRawID" reply; with nothing to send, the page completes now.
        /// </summary>
        private void SyncCalendarUnionRule()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();

            sOCEvents = new CalendarSyncEvents();
            sOCEvents.calendar_id = deviceAccounts[0].ACCOUNT_DATA_SET;
            sOCEvents.ownerAccount = mCalendarUserItem.name;

            sDCEvents = new CalendarSyncEvents();
            sDCEvents.calendar_id = deviceAccounts[0].ACCOUNT_DATA_SET;
            sDCEvents.ownerAccount = mCalendarUserItem.name;

            if (mDataTable == null || mDataTable.Rows.Count == 0)
            {
                CalendarSyncWithUnionRuleFirstTime();
            }
            else
            {
                CalendarSyncWithUnionRuleNonFirstTime2();
            }

            #region test
            // A cancel in resolveConflict sets both lists to null. Both checks then fail and the
            // page completes without applying anything.
            if (sDCEvents.events != null && sDCEvents.events.Count > 0)
                writeDeviceDataIntoOutlookAndCacheDB(sDCEvents);//Device-->outlook
            if (sOCEvents.events != null && sOCEvents.events.Count > 0)
                writeOutlookDataIntoDeviceAndCacheDB();//outlook-->device
            else
                CalendarSyncComplete();
            #endregion

        }

        /// <summary>
        /// Keeps only chunk events whose calendar_id text equals the selected account's data set
        /// id. A NullReferenceException is logged, and the rest of that chunk is skipped.
        /// </summary>
        private void SetCalendarUserItem(CalendarEventDataStepByStep cc)
        {
            try
            {
                if (cc.eventItemsList != null)
                {
                    foreach (CalendarItem kind in cc.eventItemsList)
                    {
                        string aid = kind.calendar_id.ToString();
                        if (this.mCalendarSingleUserItem._id.Equals(aid))
                        {
                            mCalendarUserItem.eventItemsList.Add(kind);
                        }
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                MyDebug.WriteLine("SyncCalendar SetCalendarModel ex " + ex.Message);
            }
        }

        private void Syncrule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gives each event sent to the device the RawID the device assigned. Example: the pair
        /// (EntryID "E1", RawID 42) sets _id to 42 on the sOCEvents item with EntryID "E1". Every
        /// returned EntryID must match an event, or tmp[0] throws.
        /// </summary>
        private void UpdateEntryIdForSync(CalendarSyncIDs ids)
        {
            if (ids.list != null && ids.list.Count > 0)
            {
                foreach (CalendarSyncID sid in ids.list)
                {
                    List<CalendarSyncEvent> tmp = sOCEvents.events.Where(ev => ev.item.EntryID == sid.EntryID).ToList();
                    tmp[0].item._id = sid.RawID;
                }
            }
        }

        private void UpdataCatchDBFileOneByOne(CalendarSyncEvents calendarSyncEvents)
        {
            foreach (CalendarSyncEvent cse in calendarSyncEvents.events)
            {
                UpdateCacheDBFile(cse);
            }
        }

        /// <summary>
        /// Maps one event to a cache write. "I" inserts EntryID, JSON and RawID. "U" rewrites the
        /// JSON. "D" soft-deletes by EntryID, or by RawID when there is no EntryID and the RawID is
        /// positive. Other operations are ignored.
        /// </summary>
        private void UpdateCacheDBFile(CalendarSyncEvent cse)
        {
            switch (cse.operation)
            {
                case "I":
                    {
                        String eventEntryID = cse.item.EntryID;
                        String jsoncontent = JsonUtils.GetJson<CalendarItem>(cse.item);
                        int raw_id = Convert.ToInt32(cse.item._id);
                        this.WriteConSyncToDb(eventEntryID, jsoncontent, raw_id, CurrentTime, false, SyncRuleType);
                    }
                    break;
                case "U":
                    {
                        String eventEntryID = cse.item.EntryID;
                        String jsoncontent = JsonUtils.GetJson<CalendarItem>(cse.item);
                        this.UpdateDatatoDb2(eventEntryID, jsoncontent, SyncRuleType);

                    }
                    break;
                case "D":
                    {
                        String eventEntryID = cse.item.EntryID;
                        int raw_id = Convert.ToInt32(cse.item._id);
                        if (!string.IsNullOrEmpty(eventEntryID))
                        {
                            this.DeleteRowbyEntryID2(eventEntryID, SyncRuleType);
                        }
                        else
                        {
                            if (raw_id > 0)
                            {
                                this.DeleteRowbyRawID(raw_id, SyncRuleType);
                            }
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Fills sOCEvents with PC changes since the cache. A PC event with no cached match is an
        /// "I". A matched event whose content differs is a "U". A cached event with no PC match is
        /// a "D". Example: PC {A, B changed}, cache {A, B, C} gives a "U" for B and a "D" for C.
        /// </summary>
        private void ComaprePCDataWithCacheData()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();

            foreach (CalendarItem oe in mOutlookCalendars)
            {
                CalendarItem item = olu.hasSameID(this.mCacheCalendars, oe, true, false);
                if (item == null)
                {
                    CalendarSyncEvent sc = new CalendarSyncEvent();
                    sc.item = oe;
                    sc.operation = INSERT;
                    sOCEvents.events.Add(sc);
                    continue;
                }
                else
                {
                    // The cached device RawID is copied onto the PC item, so a "U" sent to the
                    // device names the right record.
                    oe._id = item._id;

                    CalendarSyncEvent sc = new CalendarSyncEvent();
                    sc.item = oe;
                    List<CalendarItem> compareItems = olu.outlookHasSameClendarForSync(mCacheCalendars, sc.item, true, true);
                    if (compareItems != null && compareItems.Count > 0)
                    {
                        continue;
                    }
                    else
                    {
                        sc.operation = UPDATE;
                        sOCEvents.events.Add(sc);
                    }
                }
            }

            foreach (CalendarItem ce in mCacheCalendars)
            {
                CalendarItem item = olu.hasSameID(this.mOutlookCalendars, ce, true, false);
                if (item == null)
                {
                    CalendarSyncEvent sc = new CalendarSyncEvent();
                    sc.item = ce;
                    sc.item._id = ce._id;
                    sc.operation = DELETE;
                    sOCEvents.events.Add(sc);
                    continue;
                }
            }
        }

        /// <summary>
        /// Device-side mirror of the PC compare, filling sDCEvents. Matched device items take the
        /// cached EntryID, so their "U" and "D" events name the PC record.
        /// </summary>
        private void ComapreDeviceDataWithCacheData()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();
            foreach (CalendarItem ce in mCalendarUserItem.eventItemsList)
            {
                CalendarItem item = olu.hasSameID(this.mCacheCalendars, ce, false, true);
                if (item == null)
                {
                    CalendarSyncEvent sc = new CalendarSyncEvent();
                    sc.item = ce;
                    sc.operation = INSERT;
                    sDCEvents.events.Add(sc);
                    continue;
                }
                else
                {
                    ce.EntryID = item.EntryID;
                    CalendarSyncEvent sc = new CalendarSyncEvent();
                    sc.item = ce;

                    List<CalendarItem> compareItems = olu.outlookHasSameClendarForSync(mCacheCalendars, sc.item, true, true);
                    if (compareItems != null && compareItems.Count > 0)
                    {
                        continue;
                    }
                    else
                    {
                        sc.operation = UPDATE;
                        sDCEvents.events.Add(sc);
                    }
                    
                }
            }

            foreach (CalendarItem item in mCacheCalendars)
            {
                CalendarItem tmp = olu.hasSameID(this.mCalendarUserItem.eventItemsList, item, false, true);
                if (tmp == null)
                {
                    CalendarSyncEvent sc = new CalendarSyncEvent();
                    sc.item = item;
                    sc.item._id = item._id;
                    sc.operation = DELETE;
                    sDCEvents.events.Add(sc);
                    continue;
                }
            }
        }

        /// <summary>
        /// PC rule with an empty cache. A PC event with no identical device event is queued as "I"
        /// for the device. Otherwise it links to the first identical device event without an
        /// EntryID and writes a cache row. Stamping EntryID on the device item keeps it from being
        /// linked twice in this run.
        /// </summary>
        private void CalendarSyncWithPCRuleFirstTime()
        {

            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();

            foreach (CalendarItem oe in mOutlookCalendars)
            {
                List<CalendarItem> tmpItems = olu.outlookHasSameClendarForSync(this.mCalendarUserItem.eventItemsList, oe, false, false);
                if (tmpItems == null || tmpItems.Count == 0)
                {
                    CalendarSyncEvent cse = new CalendarSyncEvent();
                    cse.item = oe;
                    cse.operation = INSERT;
                    sOCEvents.events.Add(cse);//eventsToDevice
                }
                else
                {
                    bool hasSame = false;
                    foreach (CalendarItem item in tmpItems)
                    {
                        if (string.IsNullOrEmpty(item.EntryID))
                        {
                            item.EntryID = oe.EntryID;
                            oe._id = item._id;

                            this.WriteConSyncToDb(item.EntryID, JsonUtils.GetJson<CalendarItem>(item), Convert.ToInt32(item._id), CurrentTime, false, SyncRuleType);
                            hasSame = true;
                            break;
                        }
                        else
                        {
                            // Each already-linked match checked before a free one queues the PC
                            // event into sDCEvents.
                            if (!hasSame)
                            {
                                CalendarSyncEvent cex = new CalendarSyncEvent();
                                cex.item = oe;
                                cex.operation = INSERT;
                                sDCEvents.events.Add(cex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PC rule after diffing both sides. Each device change is folded into sOCEvents so the
        /// device ends up matching the PC and the cache. dei advances only when the current event
        /// stays in the list; after a removal the same index already holds the next event.
        /// </summary>
        private void CalendarSyncWithPCRuleNonFirstTime()//outlook
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();
            this.mCacheCalendars = olu.getEventsFromCacheDB(mDataTable);

            ComaprePCDataWithCacheData();
            ComapreDeviceDataWithCacheData();

            bool hasRedunc = false;
            for (int dei = 0; dei < sDCEvents.events.Count; )
            {
                hasRedunc = false;
                CalendarSyncEvent ce = sDCEvents.events[dei];
                //check anyone is conflict or not

                CalendarSyncEvent ccItem = olu.hasSameIDForEvent(sOCEvents.events, ce.item, true, true);
                if (ccItem == null)
                {
                    #region GET PC SAME ID EVENT
                    switch (ce.operation)
                    {
                        case "I":
                            for (int pci = 0; pci < sOCEvents.events.Count; pci++)
                            {
                                CalendarSyncEvent pce = sOCEvents.events[pci];
                                // The same insert on both sides, with identical content: one cache
                                // row links the PC EntryID to the device RawID, and neither event
                                // is sent.
                                if (pce.operation.Equals(ce.operation) && olu.CalendarItemIsSame(ce.item, pce.item, false, false))
                                {
                                    this.WriteConSyncToDb(pce.item.EntryID, JsonUtils.GetJson<CalendarItem>(pce.item), Convert.ToInt32(ce.item._id), CurrentTime, false, SyncRuleType);
                                    sOCEvents.events.Remove(pce);
                                    sDCEvents.events.Remove(ce);
                                    hasRedunc = true;
                                    break;
                                }
                            }
                            if (hasRedunc)
                            {
                                continue;
                            }
                            else
                            {
                                ++dei;
                            }
                            continue;//next device
                        case "U":
                            // A device edit without a PC change is undone: the cached version goes
                            // to the device as a "U". If the cache has no item with that RawID,
                            // the device event stays.
                            foreach (CalendarItem cal in this.mCacheCalendars)
                            {
                                if (cal._id == ce.item._id)
                                {
                                    CalendarSyncEvent calen = new CalendarSyncEvent();
                                    calen.item = cal;
                                    calen.operation = UPDATE;
                                    this.sOCEvents.events.Add(calen);
                                    this.sDCEvents.events.Remove(ce);
                                    hasRedunc = true;
                                    break;
                                }
                            }
                            if (hasRedunc)
                            {
                                continue;
                            }
                            else
                            {
                                ++dei;
                            }
                            continue;
                        case "D":
                            // The row is soft-deleted first. A device insert with no EntryID whose
                            // content equals the deleted item is then given its EntryID and
                            // re-cached as a relink.
                            this.DeleteRowbyRawID(ce.item._id, SyncRuleType);
                            for (int pci = 0; pci < sDCEvents.events.Count; pci++)
                            {
                                if (sDCEvents.events[pci].operation == INSERT && string.IsNullOrEmpty(sDCEvents.events[pci].item.EntryID))
                                {
                                    if (olu.CalendarItemIsSame(sDCEvents.events[pci].item, ce.item, false, false))
                                    {
                                        sDCEvents.events[pci].item.EntryID = ce.item.EntryID;
                                        this.WriteConSyncToDb(sDCEvents.events[pci].item.EntryID, JsonUtils.GetJson<CalendarItem>(sDCEvents.events[pci].item), Convert.ToInt32(sDCEvents.events[pci].item._id), CurrentTime, false, SyncRuleType);
                                        sDCEvents.events.Remove(ce);
                                        hasRedunc = true;
                                        break;
                                    }
                                }
                            }
                            if (hasRedunc)
                            {
                                continue;
                            }
                            else
                            {
                                // No relink found: the deleted item is queued as "I" for the
                                // device, so under the PC rule the device deletion is undone.
                                CalendarSyncEvent calen = new CalendarSyncEvent();
                                calen.item = ce.item;
                                calen.operation = INSERT;
                                this.sOCEvents.events.Add(calen);
                                ++dei;
                            }
                            continue;//case "D":
                        default:
                            ++dei;
                            continue;
                    }
                    #endregion
                }
                else
                {
                    #region CONFLICT EVENT
                    switch (ce.operation)
                    {
                        case "I":
                            continue;//normal
                        case "U":
                            if (ccItem.operation == UPDATE)
                            {
                                if (olu.CalendarItemIsSame(ce.item, ccItem.item, false, false))
                                {
                                    // Both sides made the same edit, so only the cache is updated
                                    // and both events are dropped.
                                    this.UpdateDatatoDb2(ccItem.item.EntryID, JsonUtils.GetJson<CalendarItem>(ccItem.item), SyncRuleType);
                                    sOCEvents.events.Remove(ccItem);
                                    sDCEvents.events.Remove(ce);
                                }
                                else
                                {
                                    ++dei;
                                }
                            }
                            else
                            {
                                ++dei;
                            }

                            continue;//normal
                        case "D":
                            // The device deleted an event the PC edited: the PC version goes to
                            // the device as a fresh "I", and the row is soft-deleted. The PC "U"
                            // for it stays in the list too.
                            if (ccItem.operation == UPDATE)
                            {
                                CalendarSyncEvent sce = new CalendarSyncEvent();
                                sce.item = ccItem.item;
                                sce.operation = INSERT;
                                sOCEvents.events.Add(sce);
                                this.DeleteRowbyEntryID2(ccItem.item.EntryID, SyncRuleType);
                            }
                            else
                            {
                                // The device deleted, and the PC did something other than edit:
                                // only the row is soft-deleted, and the PC event is dropped.
                                this.DeleteRowbyEntryID2(ccItem.item.EntryID, SyncRuleType);
                                sOCEvents.events.Remove(ccItem);
                            }
                            ++dei;
                            continue;
                        default:
                            continue;
                    }
                    #endregion
                }
            }   //end of for loop

        }

        /// <summary>
        /// Device rule with an empty cache. A device event with no identical PC event is queued as
        /// "I" for the PC. Otherwise the first identical PC event whose _id is not positive is
        /// linked and cached. Setting _id on the PC item keeps it from being linked twice.
        /// </summary>
        private void CalendarSyncWithDeviceRuleFirstTime()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();

            foreach (CalendarItem ce in mCalendarUserItem.eventItemsList)
            {
                List<CalendarItem> tmpItems = olu.outlookHasSameClendarForSync(this.mOutlookCalendars, ce, false, false);
                if (tmpItems == null || tmpItems.Count == 0)
                {
                    CalendarSyncEvent cse = new CalendarSyncEvent();
                    cse.item = ce;
                    cse.operation = INSERT;
                    sDCEvents.events.Add(cse);
                }
                else
                {
                    bool hasSame = false;
                    foreach (CalendarItem item in tmpItems)
                    {
                        if (item._id <= 0)
                        {
                            item._id = ce._id;
                            ce.EntryID = item.EntryID;

                            this.WriteConSyncToDb(item.EntryID, JsonUtils.GetJson<CalendarItem>(item), Convert.ToInt32(item._id), CurrentTime, false, SyncRuleType);
                            hasSame = true;
                            break;
                        }
                        else
                        {
                            if (!hasSame)
                            {
                                CalendarSyncEvent cex = new CalendarSyncEvent();
                                cex.item = ce;
                                cex.operation = INSERT;
                                sDCEvents.events.Add(cex);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Device rule after diffing. Mirrors the PC rule, walking sOCEvents and folding each PC
        /// change into sDCEvents so the PC ends up matching the device and the cache.
        /// </summary>
        private void CalendarSyncWithDeviceRuleNonFirstTime()//device
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();
            this.mCacheCalendars = olu.getEventsFromCacheDB(mDataTable);

            ComaprePCDataWithCacheData();
            ComapreDeviceDataWithCacheData();

            bool hasRedunc = false;
            for (int dei = 0; dei < sOCEvents.events.Count; )
            {
                hasRedunc = false;
                CalendarSyncEvent ce = sOCEvents.events[dei];
                //check anyone is conflict or not

                CalendarSyncEvent ccItem = olu.hasSameIDForEvent(sDCEvents.events, ce.item, true, true);
                if (ccItem == null)
                {
                    switch (ce.operation)
                    {
                        case "I":

                            for (int pci = 0; pci < sDCEvents.events.Count; pci++)
                            {
                                CalendarSyncEvent pce = sDCEvents.events[pci];
                                if (ce.operation.Equals(pce.operation) && olu.CalendarItemIsSame(pce.item, ce.item, false, false))
                                {
                                    // Identical inserts on both sides: one cache row links them
                                    // and both events are dropped.
                                    this.WriteConSyncToDb(ce.item.EntryID, JsonUtils.GetJson<CalendarItem>(ce.item), Convert.ToInt32(pce.item._id), CurrentTime, false, SyncRuleType);
                                    sDCEvents.events.Remove(pce);
                                    sOCEvents.events.Remove(ce);
                                    hasRedunc = true;
                                    break;
                                }
                            }
                            if (hasRedunc)
                            {
                                continue;
                            }
                            else
                            {
                                ++dei;
                            }
                            continue;//next pc
                        case "U":
                            foreach (CalendarItem cal in this.mCacheCalendars)
                            {
                                // A PC edit without a device change is undone by queuing the
                                // cached version as "U" for the PC.
                                if (cal.EntryID == ce.item.EntryID)
                                {
                                    CalendarSyncEvent calen = new CalendarSyncEvent();
                                    calen.item = cal;
                                    calen.operation = UPDATE;
                                    this.sDCEvents.events.Add(calen);
                                    this.sOCEvents.events.Remove(ce);
                                    hasRedunc = true;
                                    break;
                                }
                            }
                            if (!hasRedunc)
                            {
                                ++dei;
                            }
                            continue;

                        case "D":

                            // The PC deleted the event. The row is soft-deleted, and an identical
                            // PC insert takes over the RawID and a new cache row; otherwise the
                            // item is queued as "I" so the PC re-creates it.
                            this.DeleteRowbyEntryID2(ce.item.EntryID, SyncRuleType);

                            for (int pci = 0; pci < sOCEvents.events.Count; pci++)
                            {
                                if (sOCEvents.events[pci].operation == INSERT)
                                {
                                    if (olu.CalendarItemIsSame(sOCEvents.events[pci].item, ce.item, false, false))
                                    {
                                        sOCEvents.events[pci].item._id = ce.item._id;
                                        this.WriteConSyncToDb(sOCEvents.events[pci].item.EntryID, JsonUtils.GetJson<CalendarItem>(sOCEvents.events[pci].item), Convert.ToInt32(sOCEvents.events[pci].item._id), CurrentTime, false, SyncRuleType);
                                        sOCEvents.events.Remove(ce);
                                        hasRedunc = true;
                                        break;
                                    }
                                }
                            }
                            if (!hasRedunc)
                            {
                                CalendarSyncEvent calen = new CalendarSyncEvent();
                                calen.item = ce.item;
                                calen.operation = INSERT;
                                this.sDCEvents.events.Add(calen);
                                ++dei;
                            }
                            continue;//case "D":
                        default:
                            continue;
                    }
                }
                else
                {
                    switch (ce.operation)
                    {
                        case "I":
                            continue;//normal
                        case "U":
                            if (ccItem.operation == UPDATE)
                            {
                                if (olu.CalendarItemIsSame(ce.item, ccItem.item, false, false))
                                {
                                    this.UpdateDatatoDb2(ccItem.item.EntryID, JsonUtils.GetJson<CalendarItem>(ccItem.item), SyncRuleType);
                                    sDCEvents.events.Remove(ccItem);
                                    sOCEvents.events.Remove(ce);
                                }
                                else
                                {
                                    ++dei;
                                    continue;
                                }
                            }
                            else
                            {
                                ++dei;
                                continue;
                            }
                            continue;//normal
                        case "D":
                            // The PC deleted an event the device edited: the device version is
                            // queued as "I" for the PC, and the row is soft-deleted by RawID.
                            if (ccItem.operation == UPDATE)
                            {
                                CalendarSyncEvent sce = new CalendarSyncEvent();
                                sce.item = ccItem.item;
                                sce.operation = INSERT;
                                sDCEvents.events.Add(sce);
                                this.DeleteRowbyRawID(ccItem.item._id, SyncRuleType);

                            }
                            else
                            {
                                this.DeleteRowbyRawID(ccItem.item._id, SyncRuleType);
                                sDCEvents.events.Remove(ccItem);
                            }
                            ++dei;
                            continue;
                        default:
                            continue;
                    }
                }
            }   //end of for loop
        }

        /// <summary>
        /// Union rule with an empty cache. Device events are linked to identical PC events whose
        /// _id is not positive, or queued as "I" for the PC when no match is free. PC events still
        /// without a positive _id afterwards are queued as "I" for the device. Linking writes the
        /// device _id onto the PC item, which keeps linked items out of the second loop.
        /// </summary>
        private void CalendarSyncWithUnionRuleFirstTime()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();

            foreach (CalendarItem ce in mCalendarUserItem.eventItemsList)
            {
                List<CalendarItem> tmpItems = olu.outlookHasSameClendarForSync(this.mOutlookCalendars, ce, false, false);
                if (tmpItems == null || tmpItems.Count == 0)
                {
                    CalendarSyncEvent cse = new CalendarSyncEvent();
                    cse.item = ce;
                    cse.operation = INSERT;
                    sDCEvents.events.Add(cse);
                }
                else
                {
                    for (int compareItemIndex = 0; compareItemIndex < tmpItems.Count; compareItemIndex++)
                    {
                        CalendarItem item = tmpItems[compareItemIndex];
                        if (item._id <= 0)
                        {
                            item._id = ce._id;
                            ce.EntryID = item.EntryID;

                            this.WriteConSyncToDb(item.EntryID, JsonUtils.GetJson<CalendarItem>(item), Convert.ToInt32(item._id), CurrentTime, false, SyncRuleType);
                            break;
                        }
                        else
                        {
                            // Only when the last candidate is also already linked does the device
                            // event go to the PC as new.
                            if (compareItemIndex == tmpItems.Count - 1)
                            {
                                CalendarSyncEvent cex = new CalendarSyncEvent();
                                cex.item = ce;
                                cex.operation = INSERT;
                                sDCEvents.events.Add(cex);
                            }
                        }
                    }
                }
            }

            foreach (CalendarItem oe in mOutlookCalendars)
            {
                if (oe._id <= 0)
                {
                    CalendarSyncEvent cse = new CalendarSyncEvent();
                    cse.item = oe;
                    cse.operation = INSERT;
                    sOCEvents.events.Add(cse);//eventsToDevice
                }
            }
        }

        /// <summary>
        /// Union merge driven by the checkbox. When it is set, device events are walked and a
        /// conflicting device edit or delete gives way to the PC side. Otherwise PC events are
        /// walked and the device side wins. Identical inserts are linked in both modes.
        /// </summary>
        private void CalendarSyncWithUnionRuleNonFirstTime()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();
            this.mCacheCalendars = olu.getEventsFromCacheDB(mDataTable);

            ComaprePCDataWithCacheData();
            ComapreDeviceDataWithCacheData();

            bool hasRedunc = false;
            if (SyncRuleTypeWithUnion)
            {
                for (int dei = 0; dei < sDCEvents.events.Count; )
                {
                    hasRedunc = false;
                    CalendarSyncEvent ce = sDCEvents.events[dei];
                    CalendarSyncEvent ccItem = olu.hasSameIDForEvent(sOCEvents.events, ce.item, true, true);
                    //pc and device
                    if (ccItem == null)
                    {
                        switch (ce.operation)
                        {
                            case "I":
                                for (int pci = 0; pci < sOCEvents.events.Count; pci++)
                                {
                                    CalendarSyncEvent pce = sOCEvents.events[pci];
                                    if (olu.CalendarItemIsSame(ce.item, pce.item, false, false) && pce.operation.Equals(ce.operation))
                                    {
                                        this.WriteConSyncToDb(pce.item.EntryID, JsonUtils.GetJson<CalendarItem>(pce.item), Convert.ToInt32(ce.item._id), CurrentTime, false, SyncRuleType);
                                        sOCEvents.events.Remove(pce);
                                        sDCEvents.events.Remove(ce);
                                        hasRedunc = true;
                                        break;
                                    }
                                }

                                if (hasRedunc)
                                {
                                    continue;
                                }
                                else
                                {
                                    ++dei;
                                    continue;
                                }
                            default:
                                ++dei;
                                continue;
                        }
                    }
                    else
                    {
                        switch (ce.operation)
                        {
                            case "I":
                                ++dei;
                                continue;
                            case "U":
                                if (ccItem.operation == UPDATE)
                                {
                                    if (olu.CalendarItemIsSame(ce.item, ccItem.item, false, false))
                                    {
                                        this.UpdateDatatoDb2(ccItem.item.EntryID, JsonUtils.GetJson<CalendarItem>(ccItem.item), SyncRuleType);
                                        sDCEvents.events.Remove(ce);
                                        sOCEvents.events.Remove(ccItem);
                                    }
                                    else
                                    {
                                        // Different edits on both sides: the device edit is
                                        // dropped, so the PC edit goes to the device alone.
                                        sDCEvents.events.Remove(ce);
                                        continue;
                                    }
                                }
                                else
                                {
                                    sDCEvents.events.Remove(ce);
                                    continue;
                                }
                                continue;
                            case "D":
                                if (ccItem.operation == UPDATE)
                                {
                                    this.DeleteRowbyRawID(ce.item._id, SyncRuleType);
                                    // The device deleted an event the PC edited: the PC event
                                    // turns into an "I", so the device re-creates it.
                                    ccItem.operation = INSERT;
                                    sDCEvents.events.Remove(ce);
                                    continue;
                                }
                                else
                                {
                                    this.DeleteRowbyRawID(ce.item._id, SyncRuleType);
                                    sDCEvents.events.Remove(ce);
                                    sOCEvents.events.Remove(ccItem);
                                }

                                continue;
                            default:
                                ++dei;
                                continue;
                        }
                    }
                }   //end of for loop
            }
            else
            {
                for (int i = 0; i < sOCEvents.events.Count; )
                {
                    hasRedunc = false;
                    CalendarSyncEvent ce = sOCEvents.events[i];
                    CalendarSyncEvent ccItem = olu.hasSameIDForEvent(sDCEvents.events, ce.item, true, true);

                    if (ccItem == null)
                    {
                        switch (ce.operation)
                        {
                            case "I":
                                for (int pci = 0; pci < sDCEvents.events.Count; pci++)
                                {
                                    CalendarSyncEvent pce = sDCEvents.events[pci];
                                    if (olu.CalendarItemIsSame(pce.item, ce.item, false, false) && ce.operation.Equals(pce.operation))
                                    {
                                        this.WriteConSyncToDb(ce.item.EntryID, JsonUtils.GetJson<CalendarItem>(ce.item), Convert.ToInt32(pce.item._id), CurrentTime, false, SyncRuleType);
                                        sDCEvents.events.Remove(pce);
                                        sOCEvents.events.Remove(ce);
                                        hasRedunc = true;
                                        break;
                                    }
                                }
                                if (!hasRedunc)
                                {
                                    ++i;
                                    continue;
                                }
                                else
                                {
                                    continue;
                                }
                            default:
                                ++i;
                                continue;
                        }
                    }
                    else
                    {
                        switch (ce.operation)
                        {
                            case "I":
                                ++i;
                                continue;//normal
                            case "U":
                                if (ccItem.operation == UPDATE)
                                {
                                    if (olu.CalendarItemIsSame(ce.item, ccItem.item, false, false))
                                    {
                                        this.UpdateDatatoDb2(ccItem.item.EntryID, JsonUtils.GetJson<CalendarItem>(ccItem.item), SyncRuleType);
                                        sDCEvents.events.Remove(ccItem);
                                        sOCEvents.events.Remove(ce);
                                        continue;
                                    }
                                    else
                                    {
                                        // Mirror case: the PC edit is dropped, so the device edit
                                        // is applied alone.
                                        sOCEvents.events.Remove(ce);
                                        continue;
                                    }
                                }
                                else
                                {
                                    sOCEvents.events.Remove(ce);
                                    continue;
                                }
                            case "D":
                                if (ccItem.operation == UPDATE)
                                {
                                    this.DeleteRowbyEntryID2(ccItem.item.EntryID, SyncRuleType);
                                    ccItem.operation = INSERT;
                                    sOCEvents.events.Remove(ce);
                                    continue;
                                }
                                else
                                {
                                    this.DeleteRowbyEntryID2(ccItem.item.EntryID, SyncRuleType);
                                    sDCEvents.events.Remove(ccItem);
                                    sOCEvents.events.Remove(ce);
                                }
                                continue;
                            default:
                                ++i;
                                continue;
                        }
                    }
                }   //end of for loop
            }

        }

        private void usingDeviceData(UserOutlook.OutlookUtil olu, CalendarSyncEvent ocse, CalendarSyncEvent dcse)
        {
            // This keeps the device side. Outlook update against device update stores the device
            // version in the cache and puts it into sDCEvents. Otherwise the device event goes back
            // into sDCEvents to be written into Outlook.
            switch (ocse.operation)
            {
                case "I":

                    break;
                case "U":

                        if (dcse.operation == UPDATE)
                        {
                            this.UpdateDatatoDb2(dcse.item.EntryID, JsonUtils.GetJson<CalendarItem>(dcse.item), SyncRuleType);
                            this.sDCEvents.events.Add(dcse);
                        }
                        else
                        {
                            this.sDCEvents.events.Add(dcse);
                        }
                    break;
                // A PC deletion against a device edit soft-deletes the row and re-queues the
                // device item as "I", so the PC re-creates it. Against any other device operation,
                // only the row is soft-deleted.
                case "D":

                        if (dcse.operation == UPDATE)
                        {
                            this.DeleteRowbyEntryID2(dcse.item.EntryID, SyncRuleType);
                            dcse.operation = INSERT;
                            this.sDCEvents.events.Add(dcse);
                        }
                        else
                        {
                            this.DeleteRowbyEntryID2(dcse.item.EntryID, SyncRuleType);
                        }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Keeps the PC side of a conflict, keyed on the device's operation. A device edit
        /// re-queues the PC event into sOCEvents, and the cache is refreshed when the PC event is
        /// also an edit. A device deletion soft-deletes the row by RawID; if the PC had edited, its
        /// event is re-queued as "I" so the device re-creates it.
        /// </summary>
        private void usingOutlookData(UserOutlook.OutlookUtil olu, CalendarSyncEvent ocse, CalendarSyncEvent dcse)
        {
            switch (dcse.operation)
            {
                case "I":

                    break;
                case "U":

                        if (ocse.operation == UPDATE)
                        {
                            this.UpdateDatatoDb2(ocse.item.EntryID, JsonUtils.GetJson<CalendarItem>(ocse.item), SyncRuleType);
                            this.sOCEvents.events.Add(ocse);
                        }
                        else
                        {
                            this.sOCEvents.events.Add(ocse);
                        }
                    break;
                case "D":

                        if (ocse.operation == UPDATE)
                        {
                            this.DeleteRowbyRawID(dcse.item._id, SyncRuleType);
                            ocse.operation = INSERT;
                            this.sOCEvents.events.Add(ocse);
                        }
                        else
                        {
                            this.DeleteRowbyRawID(dcse.item._id, SyncRuleType);
                        }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Union rule with a cache: diff both sides, move each pair edited or deleted on both sides
        /// into conflicts, then let the user pick a side per pair.
        /// </summary>
        private void CalendarSyncWithUnionRuleNonFirstTime2()
        {
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();
            this.mCacheCalendars = olu.getEventsFromCacheDB(mDataTable);

            ComaprePCDataWithCacheData();
            ComapreDeviceDataWithCacheData();

            this.setConflicts(olu);

            this.resolveConflict(olu);
        }

        /// <summary>
        /// A device "U" or "D" that has a PC event for the same record forms a conflict pair, and
        /// both events leave their lists. dei advances only when nothing was removed. Device
        /// inserts with a match stay where they are.
        /// </summary>
        private void setConflicts(UserOutlook.OutlookUtil olu)
        {
            conflicts = new List<ConflictCalendarSyncEvent>();
            bool hasConflict = false;
            //setConflict
            for (int dei = 0; dei < sDCEvents.events.Count; )
            {
                hasConflict = false;
                
                CalendarSyncEvent ce = sDCEvents.events[dei];
                //check anyone is conflict or not

                CalendarSyncEvent ccItem = olu.hasSameIDForEvent(sOCEvents.events, ce.item, true, true);
                if (ccItem != null)
                {
                    switch (ce.operation)
                    {
                        case "I":
                            break;
                        case "U":
                            ConflictCalendarSyncEvent conflictC = new ConflictCalendarSyncEvent();
                            hasConflict = true;
                            conflictC.dEvent = ce;
                            conflictC.oEvent = ccItem;
                            this.conflicts.Add(conflictC);
                            sDCEvents.events.Remove(ce);
                            sOCEvents.events.Remove(ccItem);
                            break;
                        case "D":
                            hasConflict = true;
                            ConflictCalendarSyncEvent conflictD = new ConflictCalendarSyncEvent();
                            conflictD.dEvent = ce;
                            conflictD.oEvent = ccItem;
                            this.conflicts.Add(conflictD);
                            sDCEvents.events.Remove(ce);
                            sOCEvents.events.Remove(ccItem);
                            break;
                        default:
                            break;
                    }
                }

                if (!hasConflict)
                {
                    ++dei;
                }
            }
        }

        /// <summary>
        /// Asks once per conflict until "same action" is chosen; after that, the last dialog's
        /// choice (newwindow is kept) applies to every remaining conflict. The lambda is built once
        /// but captures the loop variable i, so each Invoke reads the current index. Cancelling
        /// nulls both event lists, so SyncCalendarUnionRule completes without applying anything.
        /// </summary>
        private void resolveConflict(UserOutlook.OutlookUtil olu)
        {
            try
            {
                bool isBreak = false;
                ConflictChoicePage newwindow=null;
                bool isCancel = false;
                Action _action=null;
                for (int i = 0; i < conflicts.Count; i++)
                {
                    if (!isBreak)
                    {
                        if (_action == null)
                        {
                            _action = () =>
                            {
                                // The count includes the current conflict: with 3 conflicts, the
                                // first dialog shows 3.
                                newwindow = new ConflictChoicePage(conflicts[i].dEvent.item.title, conflicts.Count - i, false);
                                newwindow.Owner = Application.Current.MainWindow;
                                newwindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                newwindow.ShowDialog();
                                if (newwindow.DialogResult == false)
                                {
                                    isCancel = true;
                                }
                            };
                        }
                        this.Dispatcher.Invoke(_action);

                        if (isCancel)
                        {
                            sOCEvents.events = null;
                            sDCEvents.events = null;

                            break;
                        }
                    }
                    // false keeps the device side; true keeps the PC side.
                    if (!newwindow.SyncRule_PCorDevice)
                    {
                        this.usingDeviceData(olu, conflicts[i].oEvent, conflicts[i].dEvent);
                    }
                    else
                    {
                        this.usingOutlookData(olu, conflicts[i].oEvent, conflicts[i].dEvent);
                    }
                    if (newwindow.isSameAction)
                    {
                        isBreak = true;
                    }
                }
                conflicts.Clear();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("SyncPage-->resolveConflict err, err info:" + ex);
            }
        }

        /// <summary>
        /// Applies device changes to the PC, then records them in the cache. A "D" deletes the PC
        /// item, soft-deletes its row and leaves the list, so the later passes skip it. The PC
        /// calendars are then re-exported to find the EntryIDs of the items just saved, by content
        /// match, and those EntryIDs go into the "I" rows.
        /// </summary>
        private void writeDeviceDataIntoOutlookAndCacheDB(CalendarSyncEvents calendarSyncEvents)
        {//save to the outlook
            UserOutlook.OutlookUtil olu = new UserOutlook.OutlookUtil();
            if (calendarSyncEvents.events.Count() > 0)
            {
                for (int i = 0; i < calendarSyncEvents.events.Count; )
                {
                    CalendarSyncEvent d = calendarSyncEvents.events[i];
                    switch (d.operation)
                    {
                        case "I":
                            olu.saveOneCalendar(d.item);
                            ++i;
                            continue;
                        case "U":
                            olu.UpdateCalendar(d.item);
                            ++i;
                            continue;
                        case "D":
                            olu.DeleteCalendar(d.item.EntryID);
                            DeleteRowbyEntryID2(d.item.EntryID, SyncRuleType);
                            calendarSyncEvents.events.Remove(d);
                            continue;
                        default:
                            ++i;
                            continue;
                    }
                }
            }
            
            mOutlookCalendars = olu.ExportCalendar("", "");

            foreach (CalendarSyncEvent cse in calendarSyncEvents.events)
            {
                List<CalendarItem> itemsList = olu.outlookHasSameClendarForSync(mOutlookCalendars, cse.item,false,false);
                foreach (CalendarItem item in itemsList)
                {
                    string sql = "SELECT * FROM " + tbname + " WHERE IsDeleted is 0 AND Account = " + mCurrentAccountID + " AND EntryID = @eid";
                    try
                    {
                        mDataTable = mConfigDBHelper.ExecuteDataTable(sql, new SQLiteParameter("@eid", item.EntryID));
                    }
                    catch (SQLiteException ex)
                    {
                        MyDebug.WriteLine("SyncPage-->writeDeviceDataIntoOutlookAndCacheDB err, err info:" + ex);
                    }
                    // If several PC items match, the last one's EntryID is kept; each matched PC
                    // item also takes the device RawID.
                    cse.item.EntryID = item.EntryID;
                    item._id = cse.item._id;
                }
            }
            this.UpdataCatchDBFileOneByOne(calendarSyncEvents);
        }

        /// <summary>
        /// Sends sOCEvents with the rule index as Memo. The cache is written only when the
        /// "NewRawID" reply arrives, because "I" rows need the device RawIDs.
        /// </summary>
        private void writeOutlookDataIntoDeviceAndCacheDB()
        {
            if (sOCEvents.events.Count() > 0)
            {
                TcpSendThread.SendCommand(
                new CommonContract()
                {
                    Cmd = DeviceCmd.Calendar,
                    CmdParam = CommandParams.Sync,
                    Memo = SyncRuleType.ToString(),
                    Data = JsonUtils.GetJson<CalendarSyncEvents>(sOCEvents)
                }, false);
            }
        }

        /// <summary>
        /// Ends a calendar run. It acknowledges a reset once, then on the UI thread hides progress,
        /// unsubscribes, clears the calendar page's cached user items, asks the device for a fresh
        /// calendar list and closes. Clearing before the Get leaves that list empty for the reply
        /// to fill.
        /// </summary>
        private void CalendarSyncComplete()
        {
            try
            {
                if (ISREST)
                {
                    TcpSendThread.SendCommand(
                                new CommonContract()
                                {
                                    Cmd = DeviceCmd.Calendar,
                                    CmdParam = CommandParams.Sync,
                                    Memo = "IsRested"
                                }, false);
                    ISREST = false;
                }
                this.Dispatcher.Invoke(() =>
                {
                    ProgressIndeterminate.HideProgress();
                    TcpSendThread.OnCommandSuccess -= new TcpSendThread.ProcessCommandHandler(TcpSendThread_OnCommandSuccess);
                    CalendarPage.mCalendarModelTemp.UserItemsList.Clear();
                    TcpSendThread.SendCommand(
                                new CommonContract()
                                {
                                    Cmd = DeviceCmd.Calendar,
                                    CmdParam = CommandParams.Get
                                }, false);
                    this.Close();
                });
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("SyncPage-->CalendarSyncComplete err, err info:" + ex);
            }
        }
    }

}
