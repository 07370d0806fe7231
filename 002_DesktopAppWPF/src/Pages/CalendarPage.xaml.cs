/*
 * Shows calendar events read from a connected device, grouped per account, and sends calendar
 * commands (get, import, export, delete, remove duplicates) through TcpSendThread. Replies arrive
 * through the overridden PageBase callbacks, which run their work on the UI thread. Get, Import
 * and RemoveDuplicate payloads are merged into the static temp model, and a payload with no users
 * or no events copies that temp model into the visible model and rebuilds the controls. The
 * selected account and the selected filter in the left list decide which list the grid shows,
 * which counts are displayed and which ids Delete sends. Commands that reload data clear the temp
 * model before sending, so each reply starts from an empty model.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Controls;
using DesktopAppWPF.Languages;
using DesktopAppWPF.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserControls;
using UserOutlook;

namespace DesktopAppWPF.Pages
{
    public partial class CalendarPage : PageBase
    {
        /// <summary>
        /// Model bound to the account combo box; it only receives users once a reply sequence has
        /// finished in the temp model.
        /// </summary>
        private CalendarModel mCalendarModel = null;
        /// <summary>
        /// Account whose events the grid and counters show; it is set from userCB's selection and
        /// read by Import, Delete, RemoveDuplicate and SyncCalendar.
        /// </summary>
        private CalendarBindUserItem mCurrentUser = null;
        private ObservableCollection<CalendarBindItem> mCurrentCalendarList;
        /// <summary>
        /// Combo index saved before a reload so SetCalendarUserUI can select the same account again
        /// afterwards.
        /// </summary>
        private int selectedUserIndex = 0;
        /// <summary>
        /// Set once the initial Get has been sent, so later Loaded events (for example after
        /// navigating back) do not request the data again until ResetGet clears it.
        /// </summary>
        private bool isGet = false;
        /// <summary>
        /// Index of the left filter list: 0 all, 1 this month, 2 unexpired, 3 expired, matching the
        /// cases in ClearDataGrid.
        /// </summary>
        private int leftCalendarSelected = 0;
        /// <summary>
        /// Header "select all" check box of the grid; Delete reads it to decide between deleting
        /// the whole filtered list and only the selected rows.
        /// </summary>
        private CheckBox mSelectAllCB;

        /// <summary>
        /// Holds the most recently constructed page so code outside the page can call its public
        /// members such as ResetGet and HideImportProgress.
        /// </summary>
        public static CalendarPage calendarPage;

        /// <summary>
        /// Accumulates users and events while replies arrive; it is replaced in every constructor
        /// call, so only the latest page's data lives here.
        /// </summary>
        public static CalendarModel mCalendarModelTemp = new CalendarModel();

        public CalendarPage()
        {
            InitializeComponent();
            mCalendarModel = new CalendarModel();
            mCalendarModelTemp = new CalendarModel();
            // The combo box binds to the visible model, which stays empty until
            // SetCalendarUserData copies users into it.
            userCB.DataContext = mCalendarModel;
            ClearTempCalendarUserData();
            ClearCalendarUserData();
            this.Loaded += CalendarPage_Loaded;
            calendarPage = this;
            // The sync button starts hidden; SetCalendarUserUI only changes its enabled state,
            // never its visibility.
            syncCalendarBtn.Visibility = Visibility.Collapsed;

        }

        private void CalendarPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The Get is sent only once per page while connected; if the device is not connected
            // the request waits for a later Loaded event.
            if (isGet == false && TcpSendThread.IsConnected())
            {
                // Reset the temp model before the request so the reply does not merge into users
                // from an earlier load.
                ClearTempCalendarUserData();
                CommonContract cc = new CommonContract();
                cc.Cmd = DeviceCmd.Calendar;
                cc.CmdParam = CommandParams.Get;
                TcpSendThread.SendCommand(cc);
                isGet = true;
            }
        }

        /// <summary>
        /// Allows the next Loaded event to send a fresh Get.
        /// </summary>
        public void ResetGet()
        {
            isGet = false;
        }

        public override void OnCommandFail(CommandProcessArgs args)
        {
            try
            {
                // Dispatcher.Invoke runs the base handling on the page's UI thread and blocks the
                // calling thread until it finishes; any exception is only logged.
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    base.OnCommandFail(args);
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->OnCommandFail err, err info:" + e);
            }
        }

        public override void OnCommandProgressChanged(ProgressArg arg)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandProgressChanged(arg);
                    // mProgress is the progress state kept by the base page; it is only updated
                    // when a progress window exists.
                    if (mProgress != null)
                        mProgress.Copy(arg);
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->OnCommandProgressChanged err, err info:" + e);
            }
        }

        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    base.OnCommandSuccess(args);
                    // Replies for other device commands are handled only by the base page.
                    if (args.Cmd.Cmd != DeviceCmd.Calendar)
                        return;
                    switch (args.Cmd.CmdParam)
                    {
                        case CommandParams.Get:
                            // A Get reply is merged into the temp model; the visible model is only
                            // rebuilt and the wait window closed when the payload carries no users
                            // or no events, so non-empty payloads keep accumulating until such a
                            // payload arrives.
                            CalendarEventDataStepByStep cedsbs = args.Obj as CalendarEventDataStepByStep;
                            if (cedsbs != null)
                            {
                                GetCalendarDone(cedsbs);
                                // For example, a payload with two users and zero events counts as
                                // empty: its users are still merged first, then the UI is rebuilt
                                // from the temp model.
                                bool isEmpty = (cedsbs.eventItemsList == null || cedsbs.singleUserList == null || cedsbs.singleUserList.Count == 0 || cedsbs.eventItemsList.Count == 0);
                                if (isEmpty)
                                {
                                    SetCalendarUIData();
                                    CloseProgressWindow(ProgressType.Wait);
                                }
                            }
                            break;
                        // RemoveDuplicate replies are handled exactly like Get, because the
                        // command's reply carries the reloaded calendar data.
                        case CommandParams.RemoveDuplicate:
                            CalendarEventDataStepByStep cedsbs1 = args.Obj as CalendarEventDataStepByStep;
                            if (cedsbs1 != null)
                            {
                                GetCalendarDone(cedsbs1);
                                bool isEmpty = (cedsbs1.eventItemsList == null || cedsbs1.singleUserList == null || cedsbs1.singleUserList.Count == 0 || cedsbs1.eventItemsList.Count == 0);
                                if (isEmpty)
                                {
                                    SetCalendarUIData();
                                    CloseProgressWindow(ProgressType.Wait);
                                }
                            }
                            break;
                        case CommandParams.Import:
                            // Import replies follow the Get path, and the completion message is
                            // shown only when the closing empty payload arrives.
                            CalendarEventDataStepByStep cedsbs2 = args.Obj as CalendarEventDataStepByStep;

                            if (cedsbs2 != null)
                            {
                                GetCalendarDone(cedsbs2);
                                bool isEmpty = (cedsbs2.eventItemsList == null || cedsbs2.singleUserList == null || cedsbs2.singleUserList.Count == 0 || cedsbs2.eventItemsList.Count == 0);
                                if (isEmpty)
                                {
                                    SetCalendarUIData();
                                    CloseProgressWindow(ProgressType.Wait);
                                    MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, Languages.Resources.ImportFromOutlookFinish);
                                }
                            }
                            break;
                        case CommandParams.Delete:
                            // Delete changes nothing here; the rows were already removed locally
                            // before the command was sent.
                            CloseProgressWindow(ProgressType.Delete);
                            break;
                        case CommandParams.Export:
                            CloseProgressWindow(ProgressType.OnlyOne);
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, Languages.Resources.ExportToOutlookFinish);
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->OnCommandSuccess err, err info:" + e);
            }
        }

        public override void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnTransferEvent(args);
                    switch (args.EventType)
                    {
                        // SendCmdDone opens the progress window that matches the command; the
                        // success handler closes that same window type later (Wait for Get, Import
                        // and RemoveDuplicate, Delete for Delete, OnlyOne for Export).
                        case TransferEventArgs.TransferEventType.SendCmdDone:
                            if (args.RefCmd != null)
                            {
                                if (args.RefCmd.Cmd != DeviceCmd.Calendar)
                                    break;
                                switch (args.RefCmd.CmdParam)
                                {
                                    // Add and Edit need no progress window on this page.
                                    case CommandParams.Add:
                                    case CommandParams.Edit:
                                        break;
                                    case CommandParams.Import:
                                        ShowProgressWindow(ProgressType.Wait, false, false);
                                        break;
                                    case CommandParams.Export:
                                        // Export first calls
                                        // OutlookUtil.StopCalendarExportToOutlook with false, then
                                        // shows the single-step progress window that
                                        // OnCommandSuccess closes.
                                        OutlookUtil.StopCalendarExportToOutlook(false);
                                        ShowProgressWindow(ProgressType.OnlyOne, false, false);
                                        break;
                                    case CommandParams.Get:
                                        ShowProgressWindow(ProgressType.Wait, false, false);
                                        break;
                                    case CommandParams.RemoveDuplicate:
                                        ShowProgressWindow(ProgressType.Wait, false, false);
                                        break;
                                    case CommandParams.Delete:
                                        ShowProgressWindow(ProgressType.Delete, false, false);
                                        break;
                                }
                            }
                            break;
                        case TransferEventArgs.TransferEventType.SendCmdError:
                            // Any open message box is closed first so the failure message, which
                            // appends the transport's event text, is the one the user sees.
                            MyMessageBox.CloseMsgBox();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent);
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->OnTransferEvent err, err info:" + e);
            }
        }

        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();
        }
        #region receive

        /// <summary>
        /// Called from inside OnCommandSuccess's Invoke, so it is already on the UI thread and the
        /// Invoke body runs directly.
        /// </summary>
        private void GetCalendarDone(CalendarEventDataStepByStep cc)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    SetCalendarUserDataToTemp(cc);
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->GetCalendarDone err, err info:" + e);
            }
        }
        #endregion

        #region data

        private void ClearTempCalendarUserData()
        {
            mCalendarModelTemp.UserItemsList.Clear();
        }

        /// <summary>
        /// Merges one reply payload into the temp model: new users are added by id, then each temp
        /// user gets the payload's events whose calendar_id equals the user's id, converted to
        /// display items with parsed dates and Outlook-style text fields. Any exception stops the
        /// merge and is only logged, so users handled before it keep their events.
        /// </summary>
        private void SetCalendarUserDataToTemp(CalendarEventDataStepByStep cc)
        {
            try
            {
                CalendarBindUserItem item;
                if (cc.singleUserList != null)
                {
                    foreach (CalendarSingleUserItem sul in cc.singleUserList)
                    {
                        // A user already present with the same id is skipped, so a user repeated
                        // across payloads keeps one entry and collects events from each.
                        if (mCalendarModelTemp.UserItemsList.Where(ul => ul.id.Equals(sul._id)).Count() == 0)
                        {
                            item = new CalendarBindUserItem();
                            item.id = sul._id;
                            item.name = sul.name;
                            item.accountName = sul.accountName;
                            item.accountType = sul.accountType;
                            mCalendarModelTemp.UserItemsList.Add(item);
                        }
                    }
                }
                // Events are distributed over every user in the temp model, including users added
                // by earlier payloads, not only those in this payload.
                if (cc.singleUserList != null && mCalendarModelTemp.UserItemsList.Count > 0)
                {
                    foreach (CalendarBindUserItem sul in mCalendarModelTemp.UserItemsList)
                    {
                        // For example, events with calendar_id "3", "3" and "7" put two items on
                        // user "3" and one on user "7"; an event whose calendar_id matches no user
                        // is dropped.
                        List<CalendarItem> calendarListTemp = cc.eventItemsList.Where(en => en.calendar_id.Equals(sul.id)).ToList();
                        // The row number restarts at 1 for each user within each call, so a second
                        // payload for the same user numbers its rows from 1 again.
                        int index = 1;
                        foreach (CalendarItem ci in calendarListTemp)
                        {
                            CalendarBindItem cal = new CalendarBindItem();
                            {
                                cal.index = index;
                                index += 1;
                            }
                            cal._id = ci._id;
                            cal.calendar_id = ci.calendar_id;
                            cal.title = ci.title;
                            cal.eventLocation = ci.eventLocation;
                            cal.dtstart = ci.dtstart;
                            cal.dtstartUtcStr = ci.dtstartUtcStr;
                            cal.dtstartStr = ci.dtstartStr;
                            // DateTime.Parse uses the current culture, so the device's start and
                            // end strings must be in a format that culture accepts or the merge
                            // stops here.
                            cal.dtstartDt = DateTime.Parse(cal.dtstartStr);
                            cal.dtend = ci.dtend;
                            cal.dtendUtcStr = ci.dtendUtcStr;
                            cal.dtendStr = ci.dtendStr;
                            cal.dtendDt = DateTime.Parse(cal.dtendStr);
                            cal.duration = ci.duration;
                            // Convert.ToBoolean on a string accepts only "True"/"False" in any
                            // case and throws on other text; on a number, any nonzero value is
                            // true.
                            cal.allDay = Convert.ToBoolean(ci.allDay);
                            cal.allDayStr = Languages.Resources.CalendarNotAllDay;
                            if (cal.allDay)
                            {
                                cal.allDayStr = Languages.Resources.CalendarIsAllDay;
                            }
                            cal.eventTimezone = ci.eventTimezone;
                            cal.eventTimezoneUI = ci.eventTimezoneUI;
                            cal.description = ci.description;
                            cal.eventStatus = ci.eventStatus;
                            cal.selfAttendeeStatus = ci.selfAttendeeStatus;
                            cal.availability = ci.availability;
                            cal.availabilityStr = UserOutlook.OutlookUtil.convertToOutlookCalendarAvailabilityStr(ci.availability);
                            cal.accessLevel = ci.accessLevel;
                            cal.accessLevelStr = UserOutlook.OutlookUtil.convertToOutlookCalendarAccessLevelStr(ci.accessLevel);
                            cal.rrule = ci.rrule;
                            cal.rruleStr = UserOutlook.OutlookUtil.convertToOutlookCalendarRuleStr(cal.rrule, cal.dtstartDt);
                            // For recurring timed events the end is rebuilt as start plus
                            // duration: a start of 09:00 and a duration worth 3600 seconds gives
                            // an end string ending in 10:00, which is parsed back into dtendDt.
                            if (cal.rrule != null && cal.allDay == false)
                            {
                                cal.dtendStr = cal.dtstartDt.AddSeconds(UserOutlook.OutlookUtil.convertGoogleDurationToInt(cal.duration)).ToString("yyyy/MM/dd HH:mm");
                                cal.dtendDt = DateTime.Parse(cal.dtendStr);
                            }
                            // For recurring all-day events only the date is kept in the end
                            // string, and dtendDt stays as parsed from the device's original end
                            // string.
                            if (cal.rrule != null && cal.allDay == true)
                            {
                                cal.dtendStr = cal.dtstartDt.AddSeconds(UserOutlook.OutlookUtil.convertGoogleDurationToInt(cal.duration)).ToString("yyyy/MM/dd");
                            }

                            // Attendee and reminder lists are copied into new lists only when
                            // non-empty; otherwise the item keeps whatever default
                            // CalendarBindItem gives, and that value is passed to the converters.
                            if (ci.attendeeList != null && ci.attendeeList.Count > 0)
                                cal.attendeeList = new List<CalendarAttendeeItem>(ci.attendeeList.ToArray());
                            cal.attendee = UserOutlook.OutlookUtil.convertToOutlookCalendarAttendeeStr(cal.attendeeList, null);
                            if (ci.reminderList != null && ci.reminderList.Count > 0)
                                cal.reminderList = new List<CalendarReminderItem>(ci.reminderList.ToArray());
                            cal.reminders = UserOutlook.OutlookUtil.convertToOutlookCalendarReminderStr(cal.reminderList);
                            sul.CalendarList.Add(cal);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Calendar GetCalendarDone ex " + e.Message);
            }
        }

        /// <summary>
        /// Marshals the rebuild to the UI thread; when called from the success handler it is
        /// already there.
        /// </summary>
        private void SetCalendarUIData()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    SetCalendarUserData();
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->SetCalendarUIData err, err info:" + e);
            }
        }

        /// <summary>
        /// Empties the visible model, then adds the same user objects held by the temp model, so
        /// both models share these items until the next ClearTempCalendarUserData.
        /// </summary>
        private void SetCalendarUserData()
        {
            // Clears the previous current user's lists and counters before the new users are
            // shown.
            ClearCalendarUserData();
            foreach (CalendarBindUserItem sul in mCalendarModelTemp.UserItemsList)
            {
                mCalendarModel.UserItemsList.Add(sul);
            }
            SetCalendarUserUI();
        }
        private void SetCalendarUserUI()
        {
            // With at least one account, loading and import controls are enabled while Delete and
            // Export stay disabled until grid rows are selected.
            if (mCalendarModel.UserItemsList.Count > 0)
            {
                NoAccountTB.Visibility = Visibility.Collapsed;
                userCB.Visibility = Visibility.Visible;
                importBtn.IsEnabled = true;
                syncCalendarBtn.IsEnabled = true;
                deleteBtn.IsEnabled = false;
                exportBtn.IsEnabled = false;
                removeDuplicateBtn.IsEnabled = true;
                // Restores the account chosen before a reload when that index still exists;
                // changing the selection raises userCB_SelectionChanged, which re-reads
                // mCurrentUser.
                if (userCB.Items.Count > selectedUserIndex)
                {
                    userCB.SelectedIndex = selectedUserIndex;
                }
                calendarLB.SelectedIndex = leftCalendarSelected;
                // When no account had been chosen yet, the first one becomes current so the
                // counters below have a source.
                if (mCurrentUser == null)
                {
                    mCurrentUser = (userCB.Items[0] as CalendarBindUserItem);
                    userCB.SelectedIndex = 0;
                }
                // The counter text blocks also feed TotalCalendarItemsChanged, which formats the
                // total from this text.
                allMonthNum.Text = mCurrentUser.AllNum.ToString();
                thisMonthNum.Text = mCurrentUser.ThisMonthNum.ToString();
                unExpiredMonthNum.Text = mCurrentUser.UnexpiredNum.ToString();
                expiredMonthNum.Text = mCurrentUser.ExpiredNum.ToString();
            }
            else
            {
                // With no accounts every counter reads zero, the filter returns to the first entry
                // and all command buttons are disabled.
                allMonthNum.Text = "0";
                thisMonthNum.Text = "0";
                unExpiredMonthNum.Text = "0";
                expiredMonthNum.Text = "0";
                calendarLB.SelectedIndex = 0;
                NoAccountTB.Visibility = Visibility.Visible;
                userCB.Visibility = Visibility.Collapsed;
                deleteBtn.IsEnabled = false;
                importBtn.IsEnabled = false;
                exportBtn.IsEnabled = false;
                syncCalendarBtn.IsEnabled = false;
                removeDuplicateBtn.IsEnabled = false;
            }
            TotalCalendarItemsChanged();
        }

        /// <summary>
        /// Clears only the current user's lists and the visible model; the temp model keeps its
        /// data.
        /// </summary>
        private void ClearCalendarUserData()
        {
            if (mCurrentUser != null && mCurrentUser.CalendarList != null)
            {
                mCurrentUser.CalendarList.Clear();
                mCurrentUser.ExpiredCalendarList.Clear();
                mCurrentUser.UnExpiredCalendarList.Clear();
                mCurrentUser.ThisMonthCalendarList.Clear();
                mCurrentUser.AllNum = 0;
                mCurrentUser.ThisMonthNum = 0;
                mCurrentUser.UnexpiredNum = 0;
                mCurrentUser.ExpiredNum = 0;
            }
            mCalendarModel.UserItemsList.Clear();
        }
        #endregion



        #region command


        /// <summary>
        /// Sends the rows currently selected in the grid, copied in selection order, as the export
        /// payload.
        /// </summary>
        private void Export(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (calendarDGrid == null || calendarDGrid.SelectedItems == null)
                return;
            CalendarBindItem[] cbi = new CalendarBindItem[calendarDGrid.SelectedItems.Count];
            calendarDGrid.SelectedItems.CopyTo(cbi, 0);
            CommonContract cc = new CommonContract();	
            cc.Cmd = DeviceCmd.Calendar;
            cc.CmdParam = CommandParams.Export;
            TcpSendThread.SendCommand(cc, false, null, cbi.ToList());
        }

        /// <summary>
        /// Public entry for code outside the page; it hides the indeterminate progress and shows
        /// the import-complete message on the UI thread.
        /// </summary>
        public void HideImportProgress()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressIndeterminate.HideProgress();
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, Languages.Resources.ImportFromOutlookFinish, true);
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("CalendarPage-->HideImportProgress err, err info:" + e);
            }
        }
        /// <summary>
        /// Requires a current account because the account object itself is the import payload; the
        /// reply then reloads data through the Get path.
        /// </summary>
        private void Import(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (mCurrentUser == null)
                return;
            ClearTempCalendarUserData();
            CommonContract cc = new CommonContract();
            cc.Cmd = DeviceCmd.Calendar;
            cc.CmdParam = CommandParams.Import;

            TcpSendThread.SendCommand(cc, false, null, mCurrentUser);
        }

        private void Delete(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            // The count is taken before the dialog so the array below matches the selection when
            // the user confirms.
            int seletedContactsCount = calendarDGrid.SelectedItems.Count;
            MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.AreYouSureDeleteThem);
            // The dialog's result is read from MyMessageBox.mbr after the call returns; any other
            // result cancels the delete.
            if (MyMessageBox.mbr == MessageBoxResult.OK)
            {
                try
                {
                    CalendarDeleteContract cdc = new CalendarDeleteContract();
                    cdc._id = mCurrentUser.id;
                    cdc.idList = new List<string>();
                    // With "select all" checked, ids come from the whole list of the current
                    // filter; otherwise only from the selected rows.
                    if (this.mSelectAllCB != null && this.mSelectAllCB.IsChecked.Value)
                    {
                        ClearDataGrid(ref cdc);
                    }
                    else
                    {
                        CalendarBindItem[] cbi = new CalendarBindItem[seletedContactsCount];
                        calendarDGrid.SelectedItems.CopyTo(cbi, 0);
                        // Ids are joined with commas and the trailing comma trimmed: rows with ids
                        // 5, 9 and 12 give "5,9,12".
                        cdc.idListStr = "";
                        foreach (CalendarBindItem cal in cbi)
                        {
                            cdc.idListStr += cal._id.ToString() + ",";
                        }
                        cdc.idListStr = cdc.idListStr.TrimEnd(',');

                        // Rows are removed from the local list before the command is sent, so the
                        // grid and counters change without waiting for the device.
                        foreach (CalendarBindItem cbitem in cbi)
                        {
                            mCurrentUser.CalendarList.Remove(cbitem);
                        }
                    }
                    // Recomputes the counters after the local removal.
                    refreshLeftNum();
                    CommonContract cc = new CommonContract();
                    cc.Cmd = DeviceCmd.Calendar;
                    cc.CmdParam = CommandParams.Delete;
                    TcpSendThread.SendCommand(cc, false, null, cdc);
                }
                catch (Exception e1)
                {
                    MyDebug.WriteLine("Delete Calendar ex : " + e1.Message);
                }

            }
        }

        /// <summary>
        /// Builds the id list from the list behind the current filter and removes those items from
        /// the user's full list. Only the "all" case sets isAll and clears the full list at once;
        /// an index outside 0 to 3 leaves idListStr empty.
        /// </summary>
        private void ClearDataGrid(ref CalendarDeleteContract cdc)
        {
            cdc.idListStr = "";
            switch (leftCalendarSelected)
            {
                case 0:
                    foreach (CalendarBindItem cbitem in mCurrentUser.CalendarList)
                    {
                        cdc.idListStr += cbitem._id.ToString() + ",";
                    }
                    cdc.idListStr = cdc.idListStr.TrimEnd(',');
                    cdc.isAll = true;
                    mCurrentUser.CalendarList.Clear();
                    break;
                case 1:
                    foreach (CalendarBindItem cbitem in mCurrentUser.ThisMonthCalendarList)
                    {
                        mCurrentUser.CalendarList.Remove(cbitem);
                        cdc.idListStr += cbitem._id + ",";
                    }
                    cdc.idListStr = cdc.idListStr.TrimEnd(',');
                    break;
                case 2:
                    foreach (CalendarBindItem cbitem in mCurrentUser.UnExpiredCalendarList)
                    {
                        mCurrentUser.CalendarList.Remove(cbitem);
                        cdc.idListStr += cbitem._id + ",";
                    }
                    cdc.idListStr = cdc.idListStr.TrimEnd(',');
                    break;
                case 3:
                    foreach (CalendarBindItem cbitem in mCurrentUser.ExpiredCalendarList)
                    {
                        mCurrentUser.CalendarList.Remove(cbitem);
                        cdc.idListStr += cbitem._id + ",";
                    }
                    cdc.idListStr = cdc.idListStr.TrimEnd(',');
                    break;
            }
        }

        /// <summary>
        /// Saves the current account and filter indexes so SetCalendarUserUI can restore them when
        /// the reload finishes.
        /// </summary>
        private void Refresh(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            ClearTempCalendarUserData();
            selectedUserIndex = userCB.SelectedIndex;
            leftCalendarSelected = calendarLB.SelectedIndex;
            CommonContract cc = new CommonContract();
            cc.Cmd = DeviceCmd.Calendar;
            cc.CmdParam = CommandParams.Get;
            TcpSendThread.SendCommand(cc);
        }

        #endregion

        #region event
        private void calendarLeftListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until an account with a list is loaded, which also covers selection changes
            // raised while the page is being built.
            if (mCurrentUser == null || mCurrentUser.CalendarList == null || mCalendarModel == null)
                return;
            leftCalendarSelected = calendarLB.SelectedIndex;
            resetLeftListBinding();
            RefreshSelctAllCB();
            TotalCalendarItemsChanged();
        }

        /// <summary>
        /// Points the grid at the list that matches the selected filter, chosen by the
        /// ListBoxItem's Name; an unmatched name leaves the grid's source unchanged.
        /// </summary>
        private void resetLeftListBinding()
        {
            CalendarBindUserItem cbui = (CalendarBindUserItem)userCB.SelectedItem;
            ListBoxItem lbi = (ListBoxItem)calendarLB.SelectedItem;
            if (lbi == null || cbui == null)
                return;
            switch (lbi.Name)
            {


                case "thisMonthTB":
                    calendarDGrid.ItemsSource = cbui.ThisMonthCalendarList;
                    mCurrentCalendarList = cbui.ThisMonthCalendarList;
                    break;
                case "unExpiredMonthTB":
                    calendarDGrid.ItemsSource = cbui.UnExpiredCalendarList;
                    mCurrentCalendarList = cbui.UnExpiredCalendarList;
                    break;
                case "expiredMonthTB":
                    calendarDGrid.ItemsSource = cbui.ExpiredCalendarList;
                    mCurrentCalendarList = cbui.ExpiredCalendarList;
                    break;
                case "allMonthTB":
                    calendarDGrid.ItemsSource = cbui.CalendarList;
                    mCurrentCalendarList = cbui.CalendarList;
                    break;
            }
        }

        /// <summary>
        /// Keeps a reference to the header check box for Delete, then selects or clears every grid
        /// row; an indeterminate state changes nothing.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            mSelectAllCB = ((CheckBox)sender);
            if (mSelectAllCB != null && mSelectAllCB.IsChecked == true)
            {
                calendarDGrid.SelectAll();
            }
            else if (mSelectAllCB != null && mSelectAllCB.IsChecked == false)
            {
                calendarDGrid.UnselectAll();
            }
        }

        /// <summary>
        /// Runs when the account changes, including when SetCalendarUserUI sets SelectedIndex.
        /// </summary>
        private void userCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshLeftListUI();
            TotalCalendarItemsChanged();
        }

        /// <summary>
        /// Formats the total from the counter TextBlocks rather than from the model, so callers
        /// update those texts before calling this.
        /// </summary>
        private void TotalCalendarItemsChanged()
        {
            ListBoxItem lbi = (ListBoxItem)calendarLB.SelectedItem;
            if (lbi == null)
                return;
            switch (lbi.Name)
            {
                case "thisMonthTB":
                    TotalItemsLabel.Text = String.Format(Languages.Resources.TotalCalenderItems, thisMonthNum.Text);
                    break;
                case "unExpiredMonthTB":
                    TotalItemsLabel.Text = String.Format(Languages.Resources.TotalCalenderItems, unExpiredMonthNum.Text);
                    break;
                case "expiredMonthTB":
                    TotalItemsLabel.Text = String.Format(Languages.Resources.TotalCalenderItems, expiredMonthNum.Text);
                    break;
                case "allMonthTB":
                    TotalItemsLabel.Text = String.Format(Languages.Resources.TotalCalenderItems, allMonthNum.Text);
                    break;
            }
        }

        /// <summary>
        /// Rebinds the grid and counters to the newly selected account, re-applies the saved filter
        /// index and records the account index for the next reload.
        /// </summary>
        private void refreshLeftListUI()
        {
            mCurrentUser = (userCB.SelectedItem as CalendarBindUserItem);
            if (mCurrentUser != null)
            {
                resetLeftListBinding();
                refreshLeftNum();
                RefreshSelctAllCB();
                calendarLB.SelectedIndex = leftCalendarSelected;
                selectedUserIndex = userCB.SelectedIndex;
            }
        }

        /// <summary>
        /// refreshNum on the user recomputes the counters that are then copied into the four text
        /// blocks.
        /// </summary>
        private void refreshLeftNum()
        {
            if (mCurrentUser != null)
            {
                mCurrentUser.refreshNum();
                allMonthNum.Text = mCurrentUser.AllNum.ToString();
                thisMonthNum.Text = mCurrentUser.ThisMonthNum.ToString();
                unExpiredMonthNum.Text = mCurrentUser.UnexpiredNum.ToString();
                expiredMonthNum.Text = mCurrentUser.ExpiredNum.ToString();
                TotalCalendarItemsChanged();
            }
        }

        private void calendarDGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshSelctAllCB();
            ReSetDelAndExBtnStatus();
        }

        /// <summary>
        /// Delete and Export are enabled only while the grid has rows and at least one is selected.
        /// </summary>
        private void ReSetDelAndExBtnStatus()
        {
            deleteBtn.IsEnabled = false;
            exportBtn.IsEnabled = false;
            if (calendarDGrid.Items.Count > 0 && calendarDGrid.SelectedItems.Count > 0)
            {
                deleteBtn.IsEnabled = true;
                exportBtn.IsEnabled = true;
            }
            TotalCalendarItemsChanged();
        }

        /// <summary>
        /// Keeps the header check box in step with the selection: with 10 rows and 10 selected it
        /// becomes checked; deselecting one leaves 9 of 10 and clears it; an empty grid never
        /// counts as all selected.
        /// </summary>
        private void RefreshSelctAllCB()
        {
            mSelectAllCB = UIHelper.TryFindChild<CheckBox>(calendarDGrid);
            if (mSelectAllCB.IsChecked.Value)
            {
                if (calendarDGrid.SelectedItems.Count != calendarDGrid.Items.Count || calendarDGrid.Items.Count == 0)
                {
                    mSelectAllCB.IsChecked = false;
                }
            }
            else
            {
                if (calendarDGrid.SelectedItems.Count == calendarDGrid.Items.Count && calendarDGrid.SelectedItems.Count != 0)
                {
                    mSelectAllCB.IsChecked = true;
                }
            }
        }

        private void calendarDGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (calendarDGrid.SelectedIndex == -1)
                return;
            // Double-clicks at or above 38 units from the grid's top are ignored.
            if (e.GetPosition(calendarDGrid).Y <= 38)
            {
                return;
            }
            CalendarItemDetailWindow cidw = new CalendarItemDetailWindow();
            // The detail window gets every row of the current grid list plus the selected index.
            CalendarBindItem[] cbi = new CalendarBindItem[calendarDGrid.Items.Count];
            calendarDGrid.Items.CopyTo(cbi, 0);
            cidw.ShowDlg(cbi.ToList(), calendarDGrid.SelectedIndex);
        }

        /// <summary>
        /// Saves the account and filter indexes like Refresh, because the reply reloads the whole
        /// data set through the Get path.
        /// </summary>
        private void RemoveDuplicate(object sender, RoutedEventArgs e)
        {

            if (!IsDeviceConnected())
                return;
            ClearTempCalendarUserData();
            selectedUserIndex = userCB.SelectedIndex;
            leftCalendarSelected = calendarLB.SelectedIndex;
            CalendarRemoveDuplicateContract crdc = new CalendarRemoveDuplicateContract();
            crdc.calId = mCurrentUser.id;
            CommonContract cc = new CommonContract();
            cc.Cmd = DeviceCmd.Calendar;
            cc.CmdParam = CommandParams.RemoveDuplicate;
            TcpSendThread.SendCommand(cc, false, null, crdc);
        }

        private void SyncCalendar(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            // The sync page receives the current account as a ContactAccount, with the account's
            // calendar id carried in ACCOUNT_DATA_SET.
            ContactAccount ca = new ContactAccount();
            ca.ACCOUNT_NAME = mCurrentUser.accountName;
            ca.ACCOUNT_TYPE = mCurrentUser.accountType;
            ca.ACCOUNT_DATA_SET = mCurrentUser.id;
            List<ContactAccount> cal = new List<ContactAccount>();
            cal.Add(ca);
            SyncPage sp = new SyncPage(cal, "calendar");
            sp.Owner = Application.Current.MainWindow;
            sp.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Opens modally, centred on the main window; this handler returns only after the sync
            // page closes.
            sp.ShowDialog();
        }
        #endregion
    }
}
