/*
 * Copies calendar events and contacts between the local Outlook profile, through the Outlook COM
 * object model, and the app's CalendarItem, CalendarBindItem and UserOutlookContact models, and
 * decides when two records describe the same event or contact. Calendar export turns each
 * appointment's recurrence pattern into RRULE-style text such as "FREQ=WEEKLY;WKST=SU;BYDAY=MO"
 * and its length into strings such as "P3600S". Import, save and update run the reverse mapping
 * and write appointments back. Each instance owns one Outlook Application, made in the
 * constructor, and caches the default contacts and calendar folders on first use. Contacts move
 * either as vCard files through a working directory or field by field, with phone numbers packed
 * into Outlook's fixed phone slots. Static state holds a stop flag that ImportCalendar reads and a
 * contact snapshot that ImportAllContactsByItems compares against, so getoutlooks has to fill that
 * snapshot first.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DesktopAppWPF.Common;
using System.IO;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Model;
using DesktopAppWPF;
using Exception = System.Exception;
using Languages = DesktopAppWPF.Languages;


namespace UserOutlook
{
    public class OutlookUtil
    {
        /// <summary>
        /// FREQ parts of a rule are found with Contains, and the parsers test them in the order
        /// daily, weekly, monthly, yearly, so the first one present decides the type.
        /// </summary>
        public const string FREQ_DAILY = "FREQ=DAILY";
        public const string FREQ_WEEKLY = "FREQ=WEEKLY";
        public const string FREQ_MONTHLY= "FREQ=MONTHLY";
        public const string FREQ_YEARLY = "FREQ=YEARLY";
        /// <summary>
        /// convertToGoogleCalendarRule appends this after every FREQ part it writes, so each
        /// non-empty exported rule begins with "FREQ=...;WKST=SU".
        /// </summary>
        public const string WKST= ";WKST=SU";
        public const string INTERVAL = ";INTERVAL";
        /// <summary>
        /// ";BYDAY=" is 7 characters long, which is why the parsers below skip IndexOf(BYDAY) + 7
        /// to land on the first character of the day list.
        /// </summary>
        public const string BYDAY = ";BYDAY=";
        /// <summary>
        /// ";BYMONTHDAY=" is 12 characters long; the parsers add 1 + 11 to its index to land on the
        /// day number.
        /// </summary>
        public const string BYMONTHDAY = ";BYMONTHDAY=";
        /// <summary>
        /// Day codes carry a trailing comma so that several can be appended in a row; the final
        /// comma is trimmed off after the last one.
        /// </summary>
        public const string MO_DAY = "MO,";
        public const string TU_DAY = "TU,";
        public const string WE_DAY = "WE,";
        public const string TH_DAY = "TH,";
        public const string FR_DAY = "FR,";
        public const string SA_DAY = "SA,";
        public const string SU_DAY = "SU,";
        /// <summary>
        /// Localized ordinal labels indexed by week number minus one, so a BYDAY value that starts
        /// with 1 to 4 picks the first to fourth label; any other week number gets no label.
        /// </summary>
        public static string[] MONTHWEEKSTR = new string[]{Languages.Resources.CalendarRuleMonthFirst, Languages.Resources.CalendarRuleMonthSecond, 
                                                           Languages.Resources.CalendarRuleMonthThird ,Languages.Resources.CalendarRuleMonthFouth   };

        /// <summary>
        /// Localized weekday names in Sunday-first order, parallel to DAYS and OutlookWeekDays, so
        /// one index names the same day in all three arrays.
        /// </summary>
        public static string[] DAYSSTR = new string[] { Languages.Resources.CalendarRuleWeekSun, Languages.Resources.CalendarRuleWeekMon,Languages.Resources.CalendarRuleWeekTue,
                                                                Languages.Resources.CalendarRuleWeekWed, Languages.Resources.CalendarRuleWeekThu, Languages.Resources.CalendarRuleWeekFri,
                                                                Languages.Resources.CalendarRuleWeekSat};

        /// <summary>
        /// Sunday-first, so index i matches bit i of an OlDaysOfWeek mask: olSunday is 1 (bit 0),
        /// olMonday 2 (bit 1), up to olSaturday 64 (bit 6).
        /// </summary>
        public static string[] DAYS = new string[] { "SU,", "MO,", "TU,", "WE,", "TH,", "FR,", "SA," };

        /// <summary>
        /// Static, so a stop requested through StopCalendarExportToOutlook reaches every instance;
        /// ImportCalendar reads it before each item and does not reset it.
        /// </summary>
        private static bool sIsCalendarExportToOutlookStop = false;

        /// <summary>
        /// Trimmed only from the end of each phone number when phones are normalized for
        /// comparison, so "12-34 -" becomes "12-34" while inner dashes stay.
        /// </summary>
        public char[] OUTLOOK_INVALID_STR = new char[] { '-', ' ' };
        /// <summary>
        /// Characters that IsSameNumIncludeWhiteSpaceCompare strips from anywhere in a number,
        /// unlike OUTLOOK_INVALID_STR, which only trims the end.
        /// </summary>
        public string[] OUTLOOK_COMPARE_INVALID_STR = new string[] { "-", " " };
        public DateTime CALENDAR_END_TIME = new DateTime(2036, 12, 30);
        /// <summary>
        /// Outlook weekday flags in Sunday-first order, parallel to DAYS; adding up the entries for
        /// the matched days builds a DayOfWeekMask.
        /// </summary>
        public OlDaysOfWeek[] OutlookWeekDays = new OlDaysOfWeek[] {OlDaysOfWeek.olSunday, OlDaysOfWeek.olMonday,OlDaysOfWeek.olTuesday,
                                                                    OlDaysOfWeek.olWednesday, OlDaysOfWeek.olThursday,OlDaysOfWeek.olFriday,
                                                                    OlDaysOfWeek.olSaturday};

        /// <summary>
        /// Created once per instance and shared by every Outlook call; it stays null if Outlook
        /// could not be started, and each method that uses it then throws inside its own try block.
        /// </summary>
        private Application mOutlookAp;
        /// <summary>
        /// Filled on first need by the init methods below and reused afterwards; null until then,
        /// or after a failed lookup.
        /// </summary>
        private Folder mContactFolder;
        private Folder mCalendarFolder;
   
        /// <summary>
        /// Starting Outlook here means every later call on this instance goes through one
        /// Application; a failure is only logged and leaves mOutlookAp null.
        /// </summary>
        public OutlookUtil()
        {
            initOutlookAP();
        }
 

        private void initOutlookAP()
        {
            try
            {
                mOutlookAp = new Application();
            }
            catch(Exception ex)
            {
                MyDebug.WriteLine("initOutlookAP ex: "+ex.Message);
            }
        }

        private void initOutlookContactFolder()
        {
            try
            {
                // The lookup runs only once per instance; a field still null after an earlier
                // failure is looked up again on the next call.
                if (mContactFolder != null)
                {
                    return;
                }
                // The as cast leaves the field null instead of throwing when the returned folder
                // is not a Folder.
                mContactFolder = mOutlookAp.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("initOutlookContactFolder ex: " + ex.Message);
            }
        }

        private void initOutlookCalendarFolder()
        {
            try
            {
                if (mCalendarFolder != null)
                {
                    return;
                }
                // Same lazy, once-only lookup as the contacts folder, for the default calendar.
                mCalendarFolder = mOutlookAp.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("initOutlookCalendarFolder ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads every item of the default calendar into a CalendarItem stamped with calid and
        /// calaccount. ImportCalendar calls it with the defaults to get a snapshot for its
        /// duplicate check. An exception on any item ends the loop and the items read before it are
        /// returned, so a failure yields a shorter list instead of an error.
        /// </summary>
        public List<CalendarItem> ExportCalendar(string calid = "",string calaccount="")
        {
            List<CalendarItem> list = new List<CalendarItem>();
            try
            {
                initOutlookCalendarFolder();

                Items calItems = mCalendarFolder.Items;
                foreach (var item in calItems)
                {
                    AppointmentItem ap = item as AppointmentItem;
                    CalendarItem ci = new CalendarItem();
                    ci.calendar_id = calid;
                    ci.ownerAccount = calaccount;
                    ci.title = ap.Subject;
                    ci.eventLocation = ap.Location;
                    ci.EntryID = ap.EntryID;
                    // Convert.ToInt32 on the bool gives 1 for an all-day event and 0 otherwise,
                    // the integer form that CalendarItem uses.
                    ci.allDay = Convert.ToInt32(ap.AllDayEvent);

                    // All-day starts put the same local value in both fields, so the UTC field is
                    // not shifted; ImportCalendar mirrors this by parsing such values with
                    // DateTime.Parse instead of a UTC conversion.
                    if (ap.AllDayEvent)
                    {
                        ci.dtstartStr = Utils.convertToDateTimeStr(ap.Start);
                        ci.dtstartUtcStr = ci.dtstartStr;
                    }
                    else
                    {
                        ci.dtstartStr = Utils.convertToDateTimeStr(ap.Start);
                        ci.dtstartUtcStr = Utils.convertLocalTimeToUtcTimeStr(ap.Start);
                    }
                    // Only the start time zone is read; the end zone is not exported.
                    ci.eventTimezone = convertOutlookTimeZoneToAndroid(ap.StartTimeZone.Name);

                    ci.description = ap.Body;
                    // Four Outlook sensitivities collapse to three levels: personal and any other
                    // value become DEFAULT, so a round trip turns personal into normal.
                    switch (ap.Sensitivity)
                    {
                        case OlSensitivity.olNormal:
                            ci.accessLevel = (int)CalendarAccessLevel.PUBLIC;
                            break;
                        case OlSensitivity.olPrivate:
                            ci.accessLevel = (int)CalendarAccessLevel.PRIVATE;
                            break;
                        case OlSensitivity.olPersonal:
                        default:
                            ci.accessLevel = (int)CalendarAccessLevel.DEFAULT;
                            break;

                    }
                    // Only olFree becomes FREE; tentative, out-of-office and any other status are
                    // exported as BUSY.
                    switch (ap.BusyStatus)
                    {
                        case OlBusyStatus.olFree:
                            ci.availability = (int)CalendarAvailability.FREE;
                            break;
                        case OlBusyStatus.olBusy:
                            ci.availability = (int)CalendarAvailability.BUSY;
                            break;
                        case OlBusyStatus.olTentative:
                        default:
                            ci.availability = (int)CalendarAvailability.BUSY;
                            break;
                    }

                    // Recurring items carry rrule and duration instead of an end; a timed
                    // recurring item gets no dtendUtcStr at all, while a pattern that can't be
                    // read leaves both rule and duration unset.
                    if (ap.IsRecurring)
                    {
                        RecurrencePattern rrp = ap.GetRecurrencePattern();
                        if (rrp != null)
                        {
                            ci.rrule = convertToGoogleCalendarRule(rrp);
                            ci.duration = convertToGoogleDuration(rrp);
                        }
                    }
                    else
                    {
                        if (!ap.AllDayEvent)
                        {
                            ci.dtendUtcStr = Utils.convertLocalTimeToUtcTimeStr(ap.End);
                        }
                    }
                    // Runs for recurring and single all-day events alike, so every all-day item
                    // has an end string, in the same local form as its start.
                    if (ap.AllDayEvent)
                    {
                        ci.dtendUtcStr = Utils.convertToDateTimeStr(ap.End);
                    }

                    // A received meeting becomes tentative and a cancelled one cancelled;
                    // received-and-cancelled, plain appointments and any other status become
                    // confirmed.
                    switch (ap.MeetingStatus)
                    {
                        case OlMeetingStatus.olMeetingCanceled:
                            ci.eventStatus = (int)CalendarEvent.STATUS_CANCELLED;
                            break;
                        case OlMeetingStatus.olMeetingReceived:
                            ci.eventStatus = (int)CalendarEvent.STATUS_TENTATIVE;
                            break;
                        case OlMeetingStatus.olMeetingReceivedAndCanceled:
                        case OlMeetingStatus.olNonMeeting:
                        default:
                            ci.eventStatus = (int)CalendarEvent.STATUS_CONFIRMED;
                            break;
                    }
                    ci.hasAlarm = Convert.ToInt32(ap.ReminderSet);
                    ci.organizer = ap.Organizer;

                    // An Outlook appointment holds one reminder, so the list gets at most one
                    // entry, always of the alert method.
                    if (ap.ReminderSet)
                    {
                        ci.reminderList = new List<CalendarReminderItem>();
                        CalendarReminderItem calminder = new CalendarReminderItem();
                        calminder.minutes = ap.ReminderMinutesBeforeStart;
                        calminder.method = CalendarReminder.METHOD_ALERT;
                        ci.reminderList.Add(calminder);
                    }

                    Recipients reRecipients = ap.Recipients;
                    if (reRecipients.Count > 0)
                    {
                        ci.attendeeList = new List<CalendarAttendeeItem>();
                        foreach (Recipient re in reRecipients)
                        {
                            CalendarAttendeeItem attendee = new CalendarAttendeeItem();
                            attendee.attendeeName = re.Name;
                            attendee.attendeeEmail = re.Address;
                            attendee.attendeeType = re.Type;
                            // Recipients are matched to the organizer by display name; a match is
                            // left out, so a meeting whose only recipient is the organizer ends
                            // with an empty but non-null attendeeList.
                            if (!re.Name.Equals(ap.Organizer))
                            {
                                ci.attendeeList.Add(attendee);
                            }

                        }
                    }

                    list.Add(ci);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportCalendar ex : " + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// A null or empty name gives "UTC". Otherwise the text inside the leading parentheses is
        /// returned, so a name that begins "(UTC+08:00)" gives "UTC+08:00" and "(UTC)" gives
        /// "UTC". A name without them also gives "UTC".
        /// </summary>
        private string convertOutlookTimeZoneToAndroid(string tz)
        {
            if (string.IsNullOrEmpty(tz))
            {
                return "UTC";
            }
            int end = tz.IndexOf(')');
            return end > 1 ? tz.Substring(1, end - 1) : "UTC";
        }

        /// <summary>
        /// Adds each CalendarBindItem to the default calendar unless an equal event is already
        /// there, reporting progress and the outcome through TcpSendThread events tied to cc. It
        /// returns WARNING for a null or empty list, after still raising the success event,
        /// EXCEPTION if anything throws, and SUCCESS otherwise, including when the stop flag ends
        /// the loop early.
        /// </summary>
        public OutlookStatus ImportCalendar(List<CalendarBindItem> list,CommonContract cc)
        {
            OutlookStatus ims = OutlookStatus.SUCCESS;
            if (list == null || list.Count < 1)
            {
                TcpSendThread.RaiseCmdSucessEvent(cc, null);
                return OutlookStatus.WARNING;
            }

            try
            {
                initOutlookCalendarFolder();
                Items calItems = mCalendarFolder.Items;

                int currentI = 1;
                int maxI = list.Count();
                // Existing events are read once before the loop, so an appointment added in this
                // run is not in the snapshot, and a later identical entry in list is added too.
                List<CalendarItem> outLookItemList = ExportCalendar();
                foreach (var item in list)
                {
                    // The flag is static and not reset here; after
                    // StopCalendarExportToOutlook(true), every later run breaks at its first item
                    // until the method is called with false.
                    if (sIsCalendarExportToOutlookStop)
                    {
                        break;
                    }
                    if (!outlookHasSameClendar(outLookItemList, item))
                    {
                        // CreateItem makes an unsaved appointment; nothing reaches the calendar
                        // until ap.Save below.
                        AppointmentItem ap = (AppointmentItem)mOutlookAp.CreateItem(OlItemType.olAppointmentItem);
                        ap.Subject = item.title;
                        ap.Location = item.eventLocation;
                        // CalendarBindItem.allDay is a bool here, unlike the int on CalendarItem,
                        // so it is assigned directly.
                        ap.AllDayEvent = item.allDay;
                        // All-day starts are parsed as written, since ExportCalendar stores local
                        // time in dtstartUtcStr for such events; timed starts are converted from
                        // UTC to local time.
                        if (ap.AllDayEvent)
                        {
                            ap.Start = DateTime.Parse(item.dtstartUtcStr);
                        }
                        else
                        {
                            ap.Start = Utils.convertUtcTimeToLocalTime(item.dtstartUtcStr);
                        }
                        ap.Body = item.description;
                        if (item.accessLevel == (int)CalendarAccessLevel.PRIVATE)
                        {
                            ap.Sensitivity = OlSensitivity.olPrivate;
                        }
                        else
                        {
                            ap.Sensitivity = OlSensitivity.olNormal;
                        }
                        if (item.availability == (int)CalendarAvailability.FREE)
                        {
                            ap.BusyStatus = OlBusyStatus.olFree;
                        }
                        else
                        {
                            ap.BusyStatus = OlBusyStatus.olBusy;
                        }

                        // A non-null rrule, even an empty one, takes the recurring path, where the
                        // end comes from the duration and dtendUtcStr is not read.
                        if (item.rrule != null)
                        {
                            // The type and days are set first, then PatternStartDate is copied
                            // from the start already assigned above, so the start must be set
                            // before this block; NoEndDate makes the series open-ended.
                            RecurrencePattern rrp = ap.GetRecurrencePattern();
                            convertToOutlookCalendarRule(rrp, item.rrule);
                            rrp.PatternStartDate = ap.Start;
                            rrp.NoEndDate = true;

                            convertToOutlookDuration(rrp, item.duration);
                            // A duration of "P3600S" adds 3600 seconds, so a 09:00 start ends at
                            // 10:00; null or "+P0S" adds nothing and the end equals the start.
                            ap.End =  ap.Start.AddSeconds(convertGoogleDurationToInt(item.duration));
                        }
                        else if (!ap.AllDayEvent)
                        {
                            DateTime endt = Utils.convertUtcTimeToLocalTime(item.dtendUtcStr);
                            // An end earlier than the start is clamped to the start, giving a
                            // zero-length event instead of an inverted range.
                            if (endt < ap.Start)
                            {
                                ap.End = ap.Start;
                            }
                            else
                            {
                                ap.End = endt;
                            }
                        }
                        else
                        {
                            // All-day ends are parsed like all-day starts, with no UTC conversion.
                            ap.End = DateTime.Parse(item.dtendUtcStr);
                        }

                        // Only the first reminder is used, because an appointment holds one; its
                        // minutes are cast to int for Outlook.
                        if (item.reminderList != null && item.reminderList.Count > 0)
                        {
                            ap.ReminderSet = true;
                            ap.ReminderMinutesBeforeStart = (int)item.reminderList.First().minutes;
                        }
                        else
                        {
                            ap.ReminderSet = false;
                        }
                        // Each attendee is added by name, else by email, else as a single space,
                        // and every one is marked as a required attendee.
                        if (item.attendeeList != null && item.attendeeList.Count > 0)
                        {
                            Recipient reEvent;
                            foreach (CalendarAttendeeItem attendeeitem in item.attendeeList)
                            {
                                if (string.IsNullOrEmpty(attendeeitem.attendeeName))
                                {
                                    if (string.IsNullOrEmpty(attendeeitem.attendeeEmail))
                                    {
                                        reEvent = ap.Recipients.Add(" ");
                                    }
                                    else
                                    {
                                        reEvent = ap.Recipients.Add(attendeeitem.attendeeEmail);
                                    }
                                }
                                else
                                {
                                    reEvent = ap.Recipients.Add(attendeeitem.attendeeName);
                                }
                                reEvent.Type = (int)OlMeetingRecipientType.olRequired;
                            }
                            ap.Send();
                        }
                        // Send, for an item with attendees, runs before Save. An exception from
                        // either ends the whole loop through the outer catch. Appointments saved
                        // before that point stay in Outlook, and the call returns EXCEPTION.
                        ap.Save();
                        // currentI counts only created appointments while maxI counts all input,
                        // so with 4 items of which 1 already exists the last report is 3 / 4 =
                        // 0.75.
                        TcpSendThread.RaiseCmdProgressChangedEvent(new ProgressArg { CurrentItemProgressRate = currentI * 1.00 / maxI, CurrentItemName = Languages.Resources.ExportToOutlook });
                        currentI++;
                    }
                }
                // Also raised when the loop ended early on the stop flag.
                TcpSendThread.RaiseCmdSucessEvent(cc, null);
            }
            catch (Exception ex)
            {
                ims = OutlookStatus.EXCEPTION;
                // The failure event carries only the exception message; appointments saved before
                // the failure stay in Outlook.
                TcpSendThread.RaiseCmdFailEvent(cc, ex.Message);
                MyDebug.WriteLine("ImportCalendar err:" + ex.Message);
            }
            return ims;
        }

        /// <summary>
        /// Creates one appointment from a CalendarItem with the same field mapping as
        /// ImportCalendar, but without a duplicate check, progress or events; any failure is only
        /// logged, so the caller can't tell whether the item was saved.
        /// </summary>
        public void saveOneCalendar(CalendarItem item)
        {
            try
            {
                initOutlookCalendarFolder();
                Items calItems = mCalendarFolder.Items;

                AppointmentItem ap = (AppointmentItem)mOutlookAp.CreateItem(OlItemType.olAppointmentItem);
                ap.Subject = item.title;
                ap.Location = item.eventLocation;
                // CalendarItem.allDay is an int, so only the value CommonContract.YES makes the
                // event all-day; every other value gives a timed event.
                if (item.allDay == CommonContract.YES)
                {
                    ap.AllDayEvent = true;
                }
                else
                {
                    ap.AllDayEvent = false;
                }
                if (ap.AllDayEvent)
                {
                    // All-day values are taken as local time, timed ones converted from UTC, the
                    // same rule ImportCalendar follows.
                    ap.Start = DateTime.Parse(item.dtstartUtcStr);
                }
                else
                {
                    ap.Start = Utils.convertUtcTimeToLocalTime(item.dtstartUtcStr);
                }
                ap.Body = item.description;
                if (item.accessLevel == (int)CalendarAccessLevel.PRIVATE)
                {
                    ap.Sensitivity = OlSensitivity.olPrivate;
                }
                else
                {
                    ap.Sensitivity = OlSensitivity.olNormal;
                }
                if (item.availability == (int)CalendarAvailability.FREE)
                {
                    ap.BusyStatus = OlBusyStatus.olFree;
                }
                else
                {
                    ap.BusyStatus = OlBusyStatus.olBusy;
                }

                // Same recurrence order as in ImportCalendar: type and days, then PatternStartDate
                // from the start set above, then NoEndDate, then Duration.
                if (item.rrule != null)
                {
                    RecurrencePattern rrp = ap.GetRecurrencePattern();

                    convertToOutlookCalendarRule(rrp, item.rrule);

                    rrp.PatternStartDate = ap.Start;
                    rrp.NoEndDate = true;
                    convertToOutlookDuration(rrp, item.duration);
                    // The end is start plus the duration in seconds; a null duration gives a
                    // zero-length event.
                    ap.End = ap.Start.AddSeconds(convertGoogleDurationToInt(item.duration));
                }
                else if (!ap.AllDayEvent)
                {
                    // A timed single event's end is converted from UTC and clamped so it is never
                    // before the start.
                    DateTime endt = Utils.convertUtcTimeToLocalTime(item.dtendUtcStr);
                    if (endt < ap.Start)
                    {
                        ap.End = ap.Start;
                    }
                    else
                    {
                        ap.End = endt;
                    }
                }
                else
                {
                    ap.End = DateTime.Parse(item.dtendUtcStr);
                }
                if (item.reminderList != null && item.reminderList.Count > 0)
                {
                    ap.ReminderSet = true;
                    // Only the first reminder's minutes are applied.
                    ap.ReminderMinutesBeforeStart = (int)item.reminderList.First().minutes;
                }
                else
                {
                    ap.ReminderSet = false;
                }
                if (item.attendeeList != null && item.attendeeList.Count > 0)
                {
                    foreach (CalendarAttendeeItem attendeeitem in item.attendeeList)
                    {
                        Recipient reEvent;
                        if (string.IsNullOrEmpty(attendeeitem.attendeeName))
                        {
                            if (string.IsNullOrEmpty(attendeeitem.attendeeEmail))
                            {
                                reEvent = ap.Recipients.Add(" ");
                            }
                            else
                            {
                                reEvent = ap.Recipients.Add(attendeeitem.attendeeEmail);
                            }
                        }
                        else
                        {
                            reEvent = ap.Recipients.Add(attendeeitem.attendeeName);
                        }
                        reEvent.Type = (int)OlMeetingRecipientType.olRequired;
                    }
                    // Send runs before Save for items with attendees, so an exception from Send
                    // skips Save and is only logged.
                    ap.Send();
                }

                ap.Save();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("saveOneCalendar err:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks the item up by EntryID across the whole session, not just the default calendar; an
        /// unknown ID, or an item that is not an appointment, throws inside the try and is only
        /// logged.
        /// </summary>
        public void DeleteCalendar(string entryid)
        {
            try
            {
                AppointmentItem item = (AppointmentItem)mOutlookAp.Session.GetItemFromID(entryid);
                item.Delete();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("DeleteCalendar err:" + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites an existing appointment, found by item.EntryID, with the same mapping
        /// saveOneCalendar uses. Attendees from item are added to the item's recipients, and this
        /// method removes none of those it already has. Failures are only logged.
        /// </summary>
        public void UpdateCalendar(CalendarItem item)
        {
            try
            {
                initOutlookCalendarFolder();
                Items calItems = mCalendarFolder.Items;
                // GetItemFromID searches the whole session, so the appointment need not be in the
                // default calendar.
                AppointmentItem ap = (AppointmentItem)mOutlookAp.Session.GetItemFromID(item.EntryID);
                ap.Subject = item.title;
                ap.Location = item.eventLocation;
                if (item.allDay == CommonContract.YES)
                {
                    ap.AllDayEvent = true;
                }
                else
                {
                    ap.AllDayEvent = false;
                }
                if (ap.AllDayEvent)
                {
                    // As in saveOneCalendar, all-day values are parsed as local time and timed
                    // values converted from UTC.
                    ap.Start = DateTime.Parse(item.dtstartUtcStr);
                }
                else
                {
                    ap.Start = Utils.convertUtcTimeToLocalTime(item.dtstartUtcStr);
                }

                ap.Body = item.description;
                if (item.accessLevel == (int)CalendarAccessLevel.PRIVATE)
                {
                    ap.Sensitivity = OlSensitivity.olPrivate;
                }
                else
                {
                    ap.Sensitivity = OlSensitivity.olNormal;
                }
                if (item.availability == (int)CalendarAvailability.FREE)
                {
                    ap.BusyStatus = OlBusyStatus.olFree;
                }
                else
                {
                    ap.BusyStatus = OlBusyStatus.olBusy;
                }
                // With a null rrule this method does not touch any recurrence the appointment
                // already has; only the end time is set below.
                if (item.rrule != null)
                {
                    RecurrencePattern rrp = ap.GetRecurrencePattern();

                    convertToOutlookCalendarRule(rrp, item.rrule);
                    rrp.PatternStartDate = ap.Start;
                    rrp.NoEndDate = true;

                    convertToOutlookDuration(rrp, item.duration);
                    // The end is derived from the new start plus the duration in seconds.
                    ap.End = ap.Start.AddSeconds(convertGoogleDurationToInt(item.duration));

                }
                else if (!ap.AllDayEvent)
                {
                    // The end of a timed single event is converted from UTC and clamped to the
                    // start.
                    DateTime endt = Utils.convertUtcTimeToLocalTime(item.dtendUtcStr);
                    if (endt < ap.Start)
                    {
                        ap.End = ap.Start;
                    }
                    else
                    {
                        ap.End = endt;
                    }
                }
                else
                {
                    ap.End = DateTime.Parse(item.dtendUtcStr);
                }

                if (item.reminderList != null && item.reminderList.Count > 0)
                {
                    ap.ReminderSet = true;
                    // Only the first reminder's minutes are applied.
                    ap.ReminderMinutesBeforeStart = (int)item.reminderList.First().minutes;
                }
                else
                {
                    ap.ReminderSet = false;
                }
                if (item.attendeeList != null && item.attendeeList.Count > 0)
                {
                    foreach (CalendarAttendeeItem attendeeitem in item.attendeeList)
                    {
                        Recipient reEvent;
                        if (string.IsNullOrEmpty(attendeeitem.attendeeName))
                        {
                            if (string.IsNullOrEmpty(attendeeitem.attendeeEmail))
                            {
                                reEvent = ap.Recipients.Add(" ");
                            }
                            else
                            {
                                reEvent = ap.Recipients.Add(attendeeitem.attendeeEmail);
                            }
                        }
                        else
                        {
                            reEvent = ap.Recipients.Add(attendeeitem.attendeeName);
                        }
                        reEvent.Type = (int)OlMeetingRecipientType.olRequired;
                    }
                    // Send before Save: if sending throws, the edits are not saved and the error
                    // is only logged.
                    ap.Send();
                }

                ap.Save();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("UpdateCalendat err:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns true at the first Outlook event that matches target on title, location, all-day
        /// flag and rule; for single events also on start, end and duration strings; then on
        /// description, availability, attendee text and first reminder. Access level, status and
        /// IDs are not compared.
        /// </summary>
        private bool outlookHasSameClendar(List<CalendarItem> list,CalendarBindItem target)
        {
            bool result = false;
            foreach (var item in list)
            {
                if (IsSameStrCompare(item.title, target.title)
                    && IsSameStrCompare(item.eventLocation, target.eventLocation)
                    && item.allDay == Convert.ToInt32(target.allDay)
                    && IsSameRruleCompare(item.rrule, target.rrule)
              )
                {
                    // Times count only for single events, so two recurring events with the same
                    // rule match whatever their start dates.
                    if (string.IsNullOrEmpty(item.rrule))
                    {
                        if (!IsSameStrCompare(item.dtstartUtcStr, target.dtstartUtcStr)||
                            !IsSameStrCompare(item.dtendUtcStr, target.dtendUtcStr)||
                            !IsSameStrCompare(item.duration, target.duration))
                        {
                            continue;
                        }
                    }
                    if (IsSameStrCompare(item.description, target.description)
                        && item.availability == target.availability
                        )
                    {
                        // Attendees are compared as joined text, so the same people in a different
                        // order don't match.
                        string outlookAttendeeStr = convertToOutlookCalendarAttendeeStr(item.attendeeList, item.organizer);
                        string targetAttendeeStr = convertToOutlookCalendarAttendeeStr(target.attendeeList, target.organizer);
                        if (IsSameStrCompare(outlookAttendeeStr, targetAttendeeStr))
                        {
                            if (IsSameReminder(item.reminderList, target.reminderList))
                            {
                                result = true;
                                break;
                            }                          
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both EntryID, with null and empty treated as equal, and _id must match.
        /// </summary>
        private bool eventsHasSameID(CalendarItem outLookItem, CalendarItem deviceItem)
        {
            if (!IsSameStrCompare(outLookItem.EntryID,deviceItem.EntryID))
            { 
                return false;
            }
            if (outLookItem._id != deviceItem._id)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Links a fresh pair in place: when the IDs differ, the Outlook copy has no raw ID yet
        /// (_id below 1) and the device copy has no EntryID, so each side takes the other's ID. Any
        /// other mismatch leaves both unchanged.
        /// </summary>
        public void compareEventIDForSync(CalendarItem outLookItem,CalendarItem deviceItem)
        {
            if (!eventsHasSameID(outLookItem, deviceItem))
            {
                if (outLookItem._id < 1&& string.IsNullOrEmpty(deviceItem.EntryID))
                {
                    deviceItem.EntryID = outLookItem.EntryID;
                    outLookItem._id = deviceItem._id;
                }
            }
        }

        /// <summary>
        /// Applies the same tests as outlookHasSameClendar but returns every match. withEntryID
        /// adds an EntryID check and takes precedence over withRawID; withRawID alone adds an _id
        /// check; with both false, content alone decides.
        /// </summary>
        public List<CalendarItem> outlookHasSameClendarForSync(List<CalendarItem> list, CalendarItem target,bool withEntryID,bool withRawID)
        {
            List<CalendarItem> result = new List<CalendarItem>();
            foreach (var item in list)
            {
                if (IsSameStrCompare(item.title, target.title)
                    && IsSameStrCompare(item.eventLocation, target.eventLocation)
                    && item.allDay == Convert.ToInt32(target.allDay)
                    && IsSameRruleCompare(item.rrule, target.rrule)
              )
                {
                    if (string.IsNullOrEmpty(item.rrule))
                    {
                        if (!IsSameStrCompare(item.dtstartUtcStr, target.dtstartUtcStr) ||
                            !IsSameStrCompare(item.dtendUtcStr, target.dtendUtcStr) ||
                            !IsSameStrCompare(item.duration, target.duration))
                        {
                            continue;
                        }
                    }
                    if (IsSameStrCompare(item.description, target.description)
                        && item.availability == target.availability
                        )
                    {
                        string outlookAttendeeStr = convertToOutlookCalendarAttendeeStr(item.attendeeList, item.organizer);
                        string targetAttendeeStr = convertToOutlookCalendarAttendeeStr(target.attendeeList, target.organizer);
                        if (IsSameStrCompare(outlookAttendeeStr, targetAttendeeStr))
                        {
                            if (IsSameReminder(item.reminderList, target.reminderList))
                            {
                                // When both flags are true only EntryID is checked here, because
                                // the else-if skips the _id test.
                                if (withEntryID)
                                {
                                    if(!IsSameStrCompare(item.EntryID, target.EntryID))
                                    {
                                        continue;
                                    }
                                }
                                else if (withRawID)
                                {
                                    if(item._id!=target._id)
                                    {
                                        continue;
                                    }
                                }
                                result.Add(item);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks a single pair with early returns, in the same order and with the same ID rule as
        /// outlookHasSameClendarForSync.
        /// </summary>
        public bool CalendarItemIsSame(CalendarItem ci,CalendarItem target , bool withEntryID, bool withRawID)
        {
            if (!IsSameStrCompare(ci.title, target.title))
            {
                return false;
            }
            if (!IsSameStrCompare(ci.eventLocation, target.eventLocation))
            {
                return false;
            }
            // target.allDay is already an int here, so Convert.ToInt32 returns it unchanged.
            if (ci.allDay != Convert.ToInt32(target.allDay))
            {
                return false;
            }
            // IsSameRruleCompare is one-sided, so swapping ci and target can change the result: ci
            // "FREQ=WEEKLY;WKST=SU" matches target "FREQ=WEEKLY;WKST=SU;BYDAY=MO", but not the
            // other way round.
            if(!IsSameRruleCompare(ci.rrule, target.rrule))
            {
                return false;
            }
            // Start, end and duration strings are compared only for single events.
            if (string.IsNullOrEmpty(ci.rrule))
            {
                if (!IsSameStrCompare(ci.dtstartUtcStr, target.dtstartUtcStr))
                {
                    return false;
                }
                if (!IsSameStrCompare(ci.dtendUtcStr, target.dtendUtcStr))
                {
                    return false;
                }
                if (!IsSameStrCompare(ci.duration, target.duration))
                {
                    return false;
                }
            }
            if (!IsSameStrCompare(ci.description, target.description))
            {
                return false;
            }
            if (ci.availability !=  target.availability)
            {
                return false;
            }
            string outlookAttendeeStr = convertToOutlookCalendarAttendeeStr(ci.attendeeList, ci.organizer);
            string targetAttendeeStr = convertToOutlookCalendarAttendeeStr(target.attendeeList, target.organizer);
            if (!IsSameStrCompare(outlookAttendeeStr, targetAttendeeStr))
            {
                return false;
            }
            if (!IsSameReminder(ci.reminderList, target.reminderList))
            {
                return false;
            }
            // withEntryID takes precedence: with both flags true, only EntryID is compared.
            if (withEntryID)
            {
                if (!IsSameStrCompare(ci.EntryID, target.EntryID))
                {
                    return false;
                }
            }
            else if (withRawID)
            {
                if (ci._id!=target._id)
                {
                    return false;
                }
            }
            return true;
        }

        

        /// <summary>
        /// Finds the first item whose IDs match target: EntryID only, _id only, or both, as the two
        /// flags choose. With both flags false no branch runs, and null is returned.
        /// </summary>
        public CalendarItem hasSameID(List<CalendarItem> list, CalendarItem target, bool withEntryID, bool withRawID)
        {
            CalendarItem ci = null;
            foreach (var item in list)
            {
                // The flag test sits inside the loop, but the flags never change, so each call
                // effectively uses one branch for the whole list.
                if (withEntryID && !withRawID)
                {
                    if (!IsSameStrCompare(item.EntryID, target.EntryID))
                    {
                        continue;
                    }
                    ci = item;
                    break;
                }
                else if (!withEntryID && withRawID == true)
                {
                    if (item._id != target._id)
                    {
                        continue;
                    }
                    ci = item;
                    break;
                }
                else if (withEntryID)
                {
                    if (withRawID)
                    {
                        if (IsSameStrCompare(item.EntryID, target.EntryID) && item._id == target._id)
                        {
                            ci = item;
                            break;
                        }
                    }
                }
            }
            return ci;
        }

        /// <summary>
        /// Same lookup as hasSameID, applied to the CalendarItem held inside each
        /// CalendarSyncEvent.
        /// </summary>
        public CalendarSyncEvent hasSameIDForEvent(List<CalendarSyncEvent> list, CalendarItem target, bool withEntryID, bool withRawID)
        {
            CalendarSyncEvent ci = null;
            foreach (var item in list)
            {
                if (withEntryID && !withRawID)
                {
                    if (!IsSameStrCompare(item.item.EntryID, target.EntryID))
                    {
                        continue;
                    }
                    ci = item;
                    break;
                }
                else if (!withEntryID && withRawID == true)
                {
                    if (item.item._id != target._id)
                    {
                        continue;
                    }
                    ci = item;
                    break;
                }
                else if (withEntryID)
                {
                    if (withRawID)
                    {
                        if (IsSameStrCompare(item.item.EntryID, target.EntryID) && item.item._id == target._id)
                        {
                            ci = item;
                            break;
                        }
                    }
                }
            }
            return ci;
        }


        /// <summary>
        /// Unlike hasSameID, both flags false means no ID check at all, and the result is true.
        /// </summary>
        public bool hasSameIDReturnBool(CalendarItem ci, CalendarItem target, bool withEntryID, bool withRawID)
        {
   
            if (withEntryID && !withRawID)
            {
                if (!IsSameStrCompare(ci.EntryID, target.EntryID))
                {
                    return false;
                }
            }
            else if (!withEntryID && withRawID == true)
            {
                if (ci._id != target._id)
                {
                    return false;
                }
            }
            else if (withEntryID)
            {
                if (withRawID)
                {
                    if (!IsSameStrCompare( ci.EntryID, target.EntryID))
                    {
                        return false;
                    }
                    if (ci._id != target._id)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds CalendarItems from cache rows: rows flagged IsDeleted are skipped, the Data
        /// column holds the item as JSON, and the EntryID and RawID columns override the IDs stored
        /// inside it. Rows whose JSON parses to null are dropped.
        /// </summary>
        public List<CalendarItem> getEventsFromCacheDB(DataTable data)
        {
            List<CalendarItem> list = new List<CalendarItem>();
             for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (!(bool)data.Rows[i]["IsDeleted"])
                    {
                        string ss = data.Rows[i]["Data"].ToString();
                        CalendarItem item = JsonUtils.ParseFromJson<CalendarItem>(ss);
                        if (item != null)
                        {
                            // The EntryID column always wins over any EntryID stored in the JSON;
                            // a DBNull cell becomes an empty string through ToString.
                            item.EntryID = data.Rows[i]["EntryID"].ToString();
                            try
                            {
                                // A RawID that can't be converted, such as DBNull or non-numeric
                                // text, is ignored and _id keeps the value from the JSON.
                                item._id = Convert.ToInt64( data.Rows[i]["RawID"]);
                            }
                            catch (System.Exception)
                            {
                            }
                               
                            list.Add(item);
                        }
                    }
                }
            
            return list;
        }

        /// <summary>
        /// Null and empty count as equal. Otherwise each ';'-separated part of A must occur
        /// somewhere in B as a substring, so B may carry extra parts, and "BYDAY=MO" is found
        /// inside "BYDAY=MO,WE".
        /// </summary>
        private bool IsSameRruleCompare(string A,string B)
        {
            bool result = false;
            if (string.IsNullOrEmpty(A) && string.IsNullOrEmpty(B))
            {
                return true;
            }
            if (string.IsNullOrEmpty(A) || string.IsNullOrEmpty(B))
            {
                return false;
            }
            char[] c = new char[] { ';' };
            string[] strings = A.Split(c);
            foreach (string s in strings)
            {
                if (!B.Contains(s))
                {
                    return false;
                }
            }
            result = true;
            return result;
        }
        /// <summary>
        /// Null and empty are treated as the same value; otherwise string.CompareTo decides, which
        /// compares under the current culture's rules instead of ordinally.
        /// </summary>
        private bool IsSameStrCompare(string A, string B)
        {
            bool result = false;
            if (string.IsNullOrEmpty(A) && string.IsNullOrEmpty(B))
            {
                return true;
            }
            if (string.IsNullOrEmpty(A) || string.IsNullOrEmpty(B))
            {
                return false;
            }
            if (A.CompareTo(B) == 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// A missing or empty list on either side counts as a match; otherwise only the first
        /// reminders' minutes are compared, so first entries of 10 and 10 match even if later
        /// entries differ.
        /// </summary>
        private bool IsSameReminder(List<CalendarReminderItem> listA, List<CalendarReminderItem> listB)
        {
            bool result = false;
            if (listA == null || listB == null||listA.Count==0||listB.Count==0)
            {
                return true;
            }
            if ( listA.First().minutes==listB.First().minutes)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds rule text from an Outlook pattern. Daily gives "FREQ=DAILY;WKST=SU"; weekly on
        /// Monday and Wednesday gives "FREQ=WEEKLY;WKST=SU;BYDAY=MO,WE"; monthly on day 15 gives
        /// "FREQ=MONTHLY;WKST=SU;BYMONTHDAY=15"; the second Tuesday gives
        /// "FREQ=MONTHLY;WKST=SU;BYDAY=2TU". Interval and end date are not written, and any other
        /// type gives an empty string.
        /// </summary>
        private string convertToGoogleCalendarRule(RecurrencePattern rrp)
        { 
            string rrule = "";
            switch (rrp.RecurrenceType)
            { 
                case OlRecurrenceType.olRecursDaily:
                    rrule = FREQ_DAILY;
                    rrule += WKST;
                    break;
                case OlRecurrenceType.olRecursWeekly:
                    rrule = FREQ_WEEKLY + WKST;
                    rrule = rrule + BYDAY + convertToGoogleCalendarWeekRrule(rrp.DayOfWeekMask);
                    break;
                case OlRecurrenceType.olRecursMonthly:
                    rrule = FREQ_MONTHLY + WKST;
                    rrule = rrule + BYMONTHDAY + rrp.DayOfMonth;
                    break;
                case OlRecurrenceType.olRecursMonthNth:
                    rrule = FREQ_MONTHLY + WKST;
                    // The instance number goes straight before the day codes, so Instance 2 with
                    // Tuesday gives "2TU", and Instance 2 with Monday and Wednesday gives
                    // "2MO,WE".
                    rrule = rrule + BYDAY + rrp.Instance + convertToGoogleCalendarWeekRrule(rrp.DayOfWeekMask);
                    break;
                case OlRecurrenceType.olRecursYearly:
                // Both yearly forms get only the frequency; no month or day parts are written.
                case OlRecurrenceType.olRecursYearNth:
                    rrule = FREQ_YEARLY + WKST;
                    break;
                default: break;
            }
            return rrule;
        }

        /// <summary>
        /// Walks the mask bit by bit, with bit i naming DAYS[i]. Monday (2) plus Wednesday (8)
        /// gives 10: bit 1 adds "MO," and 10 &gt;&gt; 1 = 5 shows more bits remain; bit 3 adds
        /// "WE," and 10 &gt;&gt; 3 = 1 shows none remain, so it trims and returns "MO,WE". A zero
        /// mask gives an empty string.
        /// </summary>
        private string convertToGoogleCalendarWeekRrule(OlDaysOfWeek olw)
        {
            string rrule = "";
            int d = (int)olw;
            for (int i = 0; i < 7; i++)
            {
                // (d >> i) % 2 is the value of bit i, which is 0 or 1 for a non-negative mask.
                int leave=(d>>i)%2;
                if (leave == 1)
                {
                    rrule += DAYS[i];
                    // Stops early once the bit just handled is the highest one set.
                    if ((d >> i)<=1)
                    {
                        rrule = rrule.TrimEnd(',');
                        return rrule;
                    }
                }
            }
            rrule = rrule.TrimEnd(',');
            return rrule;
        }

        /// <summary>
        /// Turns the BYDAY list into a DayOfWeekMask: "FREQ=WEEKLY;WKST=SU;BYDAY=MO,WE" gives
        /// "MO,WE" after skipping the 7 characters of ";BYDAY=" and cutting at the next ';', then 2
        /// + 8 = 10. The caller has to check that BYDAY is present, since IndexOf's -1 would make
        /// the skip start at index 6.
        /// </summary>
        private OlDaysOfWeek convertToOutlookCalendarWeekRrule(string rrule)
        {
            int outlookWeekDaysNum = 0;
            string weeks = rrule;
            weeks = rrule.Substring(rrule.IndexOf(BYDAY) + 7);
            int ei = weeks.IndexOf(';');
            if (ei != -1)
            {
                weeks = weeks.Substring(0, ei);
            }
            for (int i = 0; i < DAYS.Length; i++)
            {
                // Each two-letter code is tested with Contains, so order and separators don't
                // matter, and a code listed twice still counts once.
                if (weeks.Contains(DAYS[i].TrimEnd(',')))
                {
                    outlookWeekDaysNum += (int)OutlookWeekDays[i];
                }
            }
            return (OlDaysOfWeek)outlookWeekDaysNum; 
        }

        /// <summary>
        /// For a monthly Nth rule such as "...;BYDAY=2TU", sets DayOfWeekMask to 4 (Tuesday) and
        /// Instance to 2. Instance comes from the first character alone, so it must be a single
        /// digit; anything else makes int.Parse throw into the caller's catch.
        /// </summary>
        private void convertToOutlookCalendarMonthWeekRrule(RecurrencePattern rrp,string rrule)
        {
            int outlookWeekDaysNum = 0;
            string weeks = rrule;
            weeks = rrule.Substring(rrule.IndexOf(BYDAY) + 7);
            int ei = weeks.IndexOf(';');
            if (ei != -1)
            {
                weeks = weeks.Substring(0, ei);
            }
            for (int i = 0; i < DAYS.Length; i++)
            {
                if (weeks.Contains(DAYS[i].TrimEnd(',')))
                {
                    outlookWeekDaysNum += (int)OutlookWeekDays[i];
                }
            }
            rrp.DayOfWeekMask= (OlDaysOfWeek)outlookWeekDaysNum;
            rrp.Instance = int.Parse(weeks.ElementAt(0).ToString());
        }

        /// <summary>
        /// Lists the localized names of the BYDAY days, joined by commas in Sunday-first order
        /// whatever their order in the rule, so "BYDAY=WE,MO" lists Monday before Wednesday. A rule
        /// without BYDAY gives an empty string, and a null rule throws inside the try, which also
        /// yields an empty string.
        /// </summary>
        public static string convertToOutlookCalendarWeekRruleStr(string rrule)
        {
            string result = "";
            string resultt = "";
            try
            {
                if (!rrule.Contains(BYDAY))
                {
                    return result;
                }
                string weeks = rrule.Substring(rrule.IndexOf(BYDAY) + 7);
                int ei = weeks.IndexOf(';');
                if (ei != -1)
                {
                    weeks = weeks.Substring(0, ei);
                }
                result = weeks;
                for (int i = 0; i < DAYS.Length; i++)
                {
                    // result does not change inside the loop, so this only skips the search when
                    // the BYDAY list is empty.
                    if (string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                    if (result.Contains(DAYS[i].TrimEnd(',')))
                    {
                        resultt = resultt + DAYSSTR[i]+',';
                    }
                }
            }
            catch( System.Exception ex )
            {
                MyDebug.WriteLine("convertToOutlookCalendarWeekRruleStr" + rrule + " ex " + ex.Message);
            }
            return resultt.TrimEnd(',');
        }

        /// <summary>
        /// Like the weekly form, but the first character of the list is read as the week number, so
        /// "2TU" gives the second-week label followed by the Tuesday name. Week numbers outside 1
        /// to 4 add no label, and a non-digit or missing first character throws, is logged, and
        /// yields an empty string.
        /// </summary>
        public static string convertToOutlookCalendarMonthWeekRruleStr(string rrule)
        {
            string result = "";
            string resultt = "";
            try
            {
                if (!rrule.Contains(BYDAY))
                {
                    return result;
                }
                string weeks = rrule.Substring(rrule.IndexOf(BYDAY) + 7);
                int ei = weeks.IndexOf(';');
                if (ei != -1)
                {
                    weeks = weeks.Substring(0, ei);
                }
                result = weeks;
               
                int week = int.Parse(result.Substring(0, 1));
                if (week > 0 && week < 5)
                {
                    resultt = resultt + MONTHWEEKSTR[week - 1];
                }
                // The week digit is removed before the day search, so only the day codes remain to
                // be matched.
                result = result.Remove(0, 1);

                for (int i = 0; i < DAYS.Length; i++)
                {
                    if (string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                    if (result.Contains(DAYS[i].TrimEnd(',')))
                    {
                        resultt = resultt + DAYSSTR[i] + ',';
                    }
                }
            }
            catch (System.Exception ex)
            {
                MyDebug.WriteLine("convertToOutlookCalendarMonthWeekRruleStr" + rrule + " ex " + ex.Message);
            }

            return resultt.TrimEnd(',');
          
        }

        /// <summary>
        /// Applies rule text to an Outlook pattern, testing frequencies with Contains in the order
        /// daily, weekly, monthly, yearly, so the first found wins. A weekly rule without BYDAY
        /// leaves DayOfWeekMask unset, and a monthly rule with neither BYMONTHDAY nor BYDAY sets no
        /// type. Interval, count and until parts are not read.
        /// </summary>
        private void convertToOutlookCalendarRule(RecurrencePattern rrp, string rrule)
        {
            if (rrule.Contains(FREQ_DAILY))
            {
                rrp.RecurrenceType = OlRecurrenceType.olRecursDaily;
            }
            else if (rrule.Contains(FREQ_WEEKLY))
            {
                rrp.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                if (rrule.Contains(BYDAY))
                {
                    rrp.DayOfWeekMask = convertToOutlookCalendarWeekRrule(rrule);
                }
            }
            else if (rrule.Contains(FREQ_MONTHLY))
            {
                // BYMONTHDAY is tested before BYDAY, so a rule holding both is treated as a
                // day-of-month rule.
                if (rrule.Contains(BYMONTHDAY))
                {
                    rrp.RecurrenceType = OlRecurrenceType.olRecursMonthly;
                    // Skips the 12 characters of ";BYMONTHDAY=" (1 + 11) and parses everything
                    // after it, so BYMONTHDAY must be the last part: "...;BYMONTHDAY=15" gives 15,
                    // while a following ";..." makes int.Parse throw.
                    rrp.DayOfMonth = int.Parse(rrule.Substring((rrule.IndexOf(BYMONTHDAY) + 1+11)));
                }
                else if (rrule.Contains(BYDAY))
                {
                    rrp.RecurrenceType = OlRecurrenceType.olRecursMonthNth;
                    convertToOutlookCalendarMonthWeekRrule(rrp, rrule);
                }
            }
            else if (rrule.Contains(FREQ_YEARLY))
            {
                rrp.RecurrenceType = OlRecurrenceType.olRecursYearly;
            }
        }

        /// <summary>
        /// A pattern whose end date equals its start date gives "+P0S"; otherwise Outlook's
        /// Duration, in minutes, becomes seconds, so 90 minutes gives "P5400S".
        /// </summary>
        private string convertToGoogleDuration(RecurrencePattern rrp)
        {
            if (rrp.PatternEndDate == rrp.PatternStartDate)
            {
                return "+P0S";
            }
            else
            {
                long m = rrp.Duration * 60;
                return "P" + m + "S";
            }
        }

        /// <summary>
        /// Reads the number between the first and last characters: "P5400S" gives 5400, divided by
        /// ConvertDataKeys.HOUR_MINUTE_COUNT to get minutes, and "P2D" gives 2 scaled by
        /// HOUR_MINUTE_COUNT and DAY_HOUR_COUNT. Null and "+P0S" leave Duration as it was.
        /// </summary>
        private void convertToOutlookDuration(RecurrencePattern rrp, string duration)
        {
            if (duration == null||duration.Equals("+P0S"))
            {
                return;
            }
            int d;
            // Expects a one-letter prefix and a one-letter unit around the digits; a form such as
            // "PT1H" leaves "T1" to parse, and int.Parse throws.
            d = int.Parse(duration.Substring(1, duration.Length - 2));
            if (duration.EndsWith("D",StringComparison.CurrentCultureIgnoreCase))
            {
                rrp.Duration = d * ConvertDataKeys.HOUR_MINUTE_COUNT * ConvertDataKeys.DAY_HOUR_COUNT;
            }
            else
            {
                // Integer division, so seconds that are not a whole number of minutes are rounded
                // down.
                rrp.Duration = d / ConvertDataKeys.HOUR_MINUTE_COUNT;
            }
        }

        /// <summary>
        /// Returns seconds: "P5400S" gives 5400, "P1D" gives 1 × DAY_HOUR_COUNT × HOUR_MINUTE_COUNT
        /// × 60, and null, "+P0S" or a string with neither 'S' nor 'D' gives 0. The 'S' test runs
        /// first, so any string containing S is read as seconds. Parse errors are not caught here.
        /// </summary>
        public static int convertGoogleDurationToInt(string duration)
        {
            if (duration == null || duration.Equals("+P0S"))
            {
                return 0;
            }
            else if (duration.Contains("S"))
            {
                return int.Parse(duration.Substring(1, duration.Length - 2));
            }
            else if (duration.Contains("D"))
            {
                return int.Parse(duration.Substring(1, duration.Length - 2)) * ConvertDataKeys.DAY_HOUR_COUNT * ConvertDataKeys.HOUR_MINUTE_COUNT * 60;
            }
            return 0;
        }

        /// <summary>
        /// Turns a rule into localized display text: no rule, daily, weekly with day names, monthly
        /// with either the day number or the week-and-day text, or yearly with month and day taken
        /// from dt. Unknown frequencies and any exception give the no-rule text.
        /// </summary>
        public static string convertToOutlookCalendarRuleStr(string rrule,DateTime dt)
        {
            try
            {
                if (string.IsNullOrEmpty(rrule))
                {
                    return Languages.Resources.CalendarNoRule;
                }
                else if (rrule.Contains(FREQ_DAILY))
                {
                    return Languages.Resources.CalendarRuleDay;
                }
                else if (rrule.Contains(FREQ_WEEKLY))
                {
                    return Languages.Resources.CalendarRuleWeek + "(" + convertToOutlookCalendarWeekRruleStr(rrule) + ")";
                }
                else if (rrule.Contains(FREQ_MONTHLY))
                {
                    string result = Languages.Resources.CalendarRuleMonth;

                    if (rrule.Contains(BYMONTHDAY))
                    {
                        // Uses the same 12-character skip as convertToOutlookCalendarRule, so
                        // "...;BYMONTHDAY=15" shows 15 followed by the day suffix.
                        result = result + "(" + int.Parse(rrule.Substring((rrule.IndexOf(BYMONTHDAY) + 1 + 11))) + Languages.Resources.CalendarRuleMonthRi + ")";
                    }
                    else if (rrule.Contains(BYDAY))
                    {
                        result = result + "(" + convertToOutlookCalendarMonthWeekRruleStr(rrule) + ")";
                    }

                    return result;
                }
                else if (rrule.Contains(FREQ_YEARLY))
                {
                    string result = Languages.Resources.CalendarRuleYear+ "(" ;
                    // Yearly rules carry no month or day, so the event date dt supplies both.
                    result = result + dt.Month + Languages.Resources.CalendarRuleYearYue + dt.Day + Languages.Resources.CalendarRuleMonthRi+ ")";

                    return result;
                }               
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("convertToOutlookCalendarRuleStr ex " + ex.Message);
            }
            return Languages.Resources.CalendarNoRule;
        }

        public static string convertToOutlookCalendarAvailabilityStr(int availability)
        {
            // Every value other than FREE, including unknown ones, shows as busy.
            if (availability==(int)CalendarAvailability.FREE)
            {
                return Languages.Resources.CalendarFree;
            }
            return Languages.Resources.CalendarBusy;
        }

        public static string convertToOutlookCalendarAccessLevelStr(int accessLevel)
        {
            // Values other than PUBLIC and PRIVATE show as the default level.
            if (accessLevel == (int)CalendarAccessLevel.PUBLIC)
            {
                return Languages.Resources.CalendarPrivacyPublic;
            }
            if (accessLevel == (int)CalendarAccessLevel.PRIVATE)
            {
                return Languages.Resources.CalendarPrivacyPrivate;
            }
            return Languages.Resources.CalendarPrivacyDefault;
        }

        /// <summary>
        /// Joins attendee names, or the email when the name is empty, with ';' in list order;
        /// entries with neither are skipped. Two lists give equal strings only if they name the
        /// same people in the same order, which the duplicate checks above rely on.
        /// </summary>
        public static string convertToOutlookCalendarAttendeeStr(List<CalendarAttendeeItem> list,string organizer)
        {
            if (list == null || list.Count < 1)
            {
                return "";
            }
            string result="";
            foreach (var item in list)
            {
                 if (string.IsNullOrEmpty(item.attendeeName) )
                 {
                     if (!string.IsNullOrEmpty(item.attendeeEmail))
                     {
                         result = result + item.attendeeEmail + ";";
                     }
                     
                 }
                 else
                 {
                    result = result + item.attendeeName + ";";
                 }
                
            }
            // Only the trailing separator is trimmed, so "Ann;Bob;" becomes "Ann;Bob".
            result=result.TrimEnd(';');
            if (!string.IsNullOrEmpty(result)&&organizer!=null)
            {
                result.Replace(organizer, "");
            }
            return result;
        }

        /// <summary>
        /// Picks a unit per reminder with integer division: 45 gives 45 minutes, 90 gives 1 hour
        /// (90 / 60), 1440 gives 24 hours because the hour branch includes 1440, larger values
        /// below Constant.MIN_WEEK_MINUTE_COUNT give days, and the rest weeks. Parts are joined by
        /// ';'.
        /// </summary>
        public static string convertToOutlookCalendarReminderStr(List<CalendarReminderItem> list)
        {
            if (list == null || list.Count < 1)
            {
                return "";
            }
            string result = "";
            foreach (var item in list)
            {
                if (item.minutes < 60L)
                {
                    result = result + item.minutes + Languages.Resources.CalendarMinute+";";
                }
                else if (item.minutes <= 1440L)
                {
                    result = result + item.minutes / 60L + Languages.Resources.CalendarHour + ";";
                }
                else if (item.minutes < Constant.MIN_WEEK_MINUTE_COUNT)
                {
                    result = result + item.minutes / Constant.MIN_DAY_MINUTE_COUNT + Languages.Resources.CalendarDay + ";";
                }
                else
                {
                    result = result + item.minutes / Constant.MIN_WEEK_MINUTE_COUNT + Languages.Resources.CalendarWeek + ";";
                }
            }
            result = result.TrimEnd(';');
            return result;
        }

        /// <summary>
        /// Static, so it affects ImportCalendar on every instance; pass false to let a later import
        /// run.
        /// </summary>
        public static void StopCalendarExportToOutlook(bool stop = true)
        {
            sIsCalendarExportToOutlookStop = stop;
        }


        /// <summary>
        /// Splits a multi-card vCard file into one numbered .vcf per card in the import directory,
        /// imports that directory through ImportContacts, then clears it. Returns PATH_INVALID for
        /// a missing file and EXCEPTION if reading or writing throws.
        /// </summary>
        public OutlookStatus ImportAllContacts(string path)
        {
            if (!File.Exists(path))
            {
                return OutlookStatus.PATH_INVALID;
            }
            OutlookStatus ims = OutlookStatus.SUCCESS;
            try
            {
                // The directory is cleared first because files are opened below with OpenOrCreate,
                // which does not truncate, so an older and longer file with the same number would
                // keep its tail.
                Utils.ClearOutlookContactImportDir();
                Utils.CreateOutlookContactDir();
                StreamReader sr = new StreamReader(path, System.Text.Encoding.Default); string line;
                // Stays null until the first BEGIN line, so END lines seen before it write
                // nothing.
                StreamWriter sw = null;
                line = "";
                int step = 0;
                string contact = "";
                int linenum = 1;
                while ((line = sr.ReadLine()) != null)
                {
                    // Every line, including any text before BEGIN, collects into contact, which is
                    // emptied only after an END line is written out, so stray lines between cards
                    // join the next card.
                    contact = contact + line + Constant.RETURN;
                    MyDebug.WriteLine(line);
                    // Matches by exact length: an 11-character line starting with "BEGIN:", as in
                    // "BEGIN:VCARD", opens a new numbered file, and the 9-character test below
                    // catches "END:VCARD". Lines of other lengths, such as ones with trailing
                    // spaces, pass through as card content.
                    if (line.Length == 11)
                    {
                        if (line.Substring(0, 6).Equals("BEGIN:"))
                        {
                            // linenum counts cards, not lines, so files are named 1.vcf, 2.vcf,
                            // 3.vcf and so on in card order after the import path prefix.
                            string name = Constant.OUTLOOK_CONTACT_IMPORT_FILE_PATH +linenum+ ".vcf";
                            FileStream fs = new FileStream(name, FileMode.OpenOrCreate);
                            sw = new StreamWriter(fs, System.Text.Encoding.Default);
                            linenum++;
                        }
                    }
                    else if (line.Length == 9)
                    {
                        if (line.Substring(0, 4).Equals("END:"))
                        {
                            if (sw != null)
                            {
                                // The text written includes the BEGIN and END lines, so each file
                                // holds one complete card.
                                sw.Write(contact);
                                contact = "";
                                sw.Flush();
                                sw.Close();
                            }
                         }
                    }
                    step = step + line.Length;

                }
                // The status ImportContacts returns is not checked here.
                ImportContacts(Constant.OUTLOOK_CONTACT_IMPORT_DIR_PATH);
                Utils.ClearOutlookContactImportDir();
                sr.Close();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ImportAllContacts ex ; " + ex.Message);
                ims = OutlookStatus.EXCEPTION;
            }
            return ims;
        }

        /// <summary>
        /// Saves every contact as a .vcf in the contact directory through ExportContacts, appends
        /// them all to one export file, each followed by a line break, and deletes the single
        /// files. A non-SUCCESS result from ExportContacts is returned at once, before the export
        /// file is opened.
        /// </summary>
        public OutlookStatus ExportAllContacts()
        {
            OutlookStatus ims = OutlookStatus.SUCCESS;
            try
            {
                Utils.ClearOutlookContactExportDir();
                Utils.CreateOutlookContactDir();
                OutlookStatus ret = ExportContacts(Constant.OUTLOOK_CONTACT_DIR_PATH);
                if (ret != OutlookStatus.SUCCESS)
                {
                    return ret;
                }
                // false overwrites any earlier export file instead of appending to it.
                StreamWriter des = new StreamWriter(Constant.OUTLOOK_CONTACT_EXPORT_FILE_PATH, false, System.Text.Encoding.Default);
                // Directory.GetFiles returns names in no guaranteed order, so the order of cards
                // in the export file is not fixed.
                string[] files = Directory.GetFiles(Constant.OUTLOOK_CONTACT_DIR_PATH, "*.vcf");
                foreach (string f in files)
                {
                    StreamReader source = new StreamReader(f, System.Text.Encoding.Default);
                    des.WriteLine(source.ReadToEnd());
                    source.Close();
                }
                des.Close();
                Utils.DeleteSpecialFiles(Constant.OUTLOOK_CONTACT_DIR_PATH, "*.vcf");
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportAllContacts ex : " + ex.Message);
                ims = OutlookStatus.EXCEPTION;
            }
            return ims;
        }

        /// <summary>
        /// Maps each ContactItem in the default contacts folder to a UserOutlookContact; other item
        /// types are skipped by the as cast. Business address fields go to the unprefixed members,
        /// home fields to H and other fields to O. An exception outside the email block stops the
        /// loop and returns the contacts mapped so far.
        /// </summary>
        public List<UserOutlookContact> ExportAllContactsItems()
        {
            List<UserOutlookContact> list = new List<UserOutlookContact>();
            try
            {
                initOutlookContactFolder();
                Items oItems = mContactFolder.Items;
                foreach (var item in oItems)
                {
                    ContactItem contact = item as ContactItem;
                    if (contact != null)
                    {
                        UserOutlookContact uoc = new UserOutlookContact();
                        uoc.ENTRYID = contact.EntryID;
                        uoc.FirstName = contact.FirstName;
                        uoc.MiddleName = contact.MiddleName;
                        uoc.LastName = contact.LastName;
                        uoc.JobTitle = contact.JobTitle;
                        uoc.CompanyName = contact.CompanyName;
                        uoc.EmailAddr = new List<string>();
                        // Email addresses that resolve to an Exchange user are replaced by that
                        // user's primary SMTP address; others are kept as stored. If a lookup
                        // throws, for instance when GetAddressEntry returns null for an address
                        // that does not resolve, the remaining emails of this contact are skipped,
                        // but the contact is still added.
                        try
                        {
                            if (!string.IsNullOrEmpty(contact.Email1Address))
                            {
                                AddressEntry sender = GetAddressEntry(contact.Email1Address);
                                ExchangeUser exchUser = sender.GetExchangeUser();
                                if (exchUser == null)
                                {
                                    uoc.EmailAddr.Add(contact.Email1Address);
                                }
                                else
                                {
                                    uoc.EmailAddr.Add(exchUser.PrimarySmtpAddress);
                                }
                            }
                            if (!string.IsNullOrEmpty(contact.Email2Address))
                            {
                                AddressEntry sender2 = GetAddressEntry(contact.Email2Address);
                                ExchangeUser exchUser2 = sender2.GetExchangeUser();
                                if (exchUser2 == null)
                                {
                                    uoc.EmailAddr.Add(contact.Email2Address);
                                }
                                else
                                {
                                    uoc.EmailAddr.Add(exchUser2.PrimarySmtpAddress);
                                }
                            }
                            if (!string.IsNullOrEmpty(contact.Email3Address))
                            {
                                AddressEntry sender3 = GetAddressEntry(contact.Email3Address);
                                ExchangeUser exchUser3 = sender3.GetExchangeUser();
                                if (exchUser3 == null)
                                {
                                    uoc.EmailAddr.Add(contact.Email3Address);
                                }
                                else
                                {
                                    uoc.EmailAddr.Add(exchUser3.PrimarySmtpAddress);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine("Getoutlook email err:" + ex.Message);
                        }
                        uoc.WebPage = contact.WebPage;
                        uoc.IMAddress = contact.IMAddress;

                        uoc.PhoneList = new List<string>();
                        uoc.PhoneTypeList = new List<OutlookPhoneType>();
                        // At most four numbers are taken, in the fixed slot order of
                        // exportOutlookPhones.
                        exportOutlookPhones(uoc.PhoneList, uoc.PhoneTypeList, contact);


                        uoc.FORMATTED_ADDRESS = contact.BusinessAddress;
                        uoc.STREET = contact.BusinessAddressStreet;
                        uoc.POBOX = contact.BusinessAddressPostOfficeBox;
                        uoc.CITY = contact.BusinessAddressCity;
                        uoc.REGION = contact.BusinessAddressState;
                        uoc.POSTCODE = contact.BusinessAddressPostalCode;
                        uoc.COUNTRY = contact.BusinessAddressCountry;

                        uoc.HFORMATTED_ADDRESS = contact.HomeAddress;
                        uoc.HSTREET = contact.HomeAddressStreet;
                        uoc.HPOBOX = contact.HomeAddressPostOfficeBox;
                        uoc.HCITY = contact.HomeAddressCity;
                        uoc.HREGION = contact.HomeAddressState;
                        uoc.HPOSTCODE = contact.HomeAddressPostalCode;
                        uoc.HCOUNTRY = contact.HomeAddressCountry;

                        uoc.OFORMATTED_ADDRESS = contact.OtherAddress;
                        uoc.OSTREET = contact.OtherAddressStreet;
                        uoc.OPOBOX = contact.OtherAddressPostOfficeBox;
                        uoc.OCITY = contact.OtherAddressCity;
                        uoc.OREGION = contact.OtherAddressState;
                        uoc.OPOSTCODE = contact.OtherAddressPostalCode;
                        uoc.OCOUNTRY = contact.OtherAddressCountry;
                        uoc.Body = contact.Body;
                        list.Add(uoc);
                    }                  
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportAllContactsItems ex : " + ex.Message);
            }
          
            return list;
           
        }

        /// <summary>
        /// Resolves an address through a new Outlook Application's MAPI namespace, not through
        /// mOutlookAp. Returns the resolved entry, or null when it does not resolve. The recipient
        /// and namespace COM objects are released in finally blocks, which run after the return
        /// value has been read.
        /// </summary>
        public AddressEntry GetAddressEntry(string exchangeAddress)
        {
           Application oApp = new Microsoft.Office.Interop.Outlook.Application();
           NameSpace ns = oApp.GetNamespace("MAPI");
           if (ns != null)
            {
                try
                {
                    Recipient recipient = ns.CreateRecipient(exchangeAddress);
                    if (recipient != null)
                    {
                        try
                        {
                            if (recipient.Resolve())
                            {
                                return recipient.AddressEntry;
                            }
                        }
                        finally
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
                        }
                    }
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ns);
                }
            }
            return null;
        }
        /// <summary>
        /// Call order sets priority: home, home 2, mobile, business, business 2, then the faxes and
        /// the rest; exprotOutlookPhoneItem stops taking numbers once four are stored.
        /// </summary>
        private void exportOutlookPhones(List<string> phones, List<OutlookPhoneType> types, ContactItem item)
        {
            exprotOutlookPhoneItem(phones, types, item.HomeTelephoneNumber, OutlookPhoneType.HOME);
            exprotOutlookPhoneItem(phones, types, item.Home2TelephoneNumber, OutlookPhoneType.HOME);
            exprotOutlookPhoneItem(phones, types, item.MobileTelephoneNumber, OutlookPhoneType.MOBILE);
            exprotOutlookPhoneItem(phones, types, item.BusinessTelephoneNumber, OutlookPhoneType.WORK);
            exprotOutlookPhoneItem(phones, types, item.Business2TelephoneNumber, OutlookPhoneType.WORK);
            exprotOutlookPhoneItem(phones, types, item.BusinessFaxNumber, OutlookPhoneType.FAX_WORK);
            exprotOutlookPhoneItem(phones, types, item.HomeFaxNumber, OutlookPhoneType.FAX_HOME);
            exprotOutlookPhoneItem(phones, types, item.PagerNumber, OutlookPhoneType.PAGER);
            exprotOutlookPhoneItem(phones, types, item.OtherTelephoneNumber, OutlookPhoneType.OTHER);

            exprotOutlookPhoneItem(phones, types, item.CallbackTelephoneNumber, OutlookPhoneType.CALLBACK);
            exprotOutlookPhoneItem(phones, types, item.CarTelephoneNumber, OutlookPhoneType.CAR);
            exprotOutlookPhoneItem(phones, types, item.CompanyMainTelephoneNumber, OutlookPhoneType.COMPANY_MAIN);
            exprotOutlookPhoneItem(phones, types, item.ISDNNumber, OutlookPhoneType.ISDN);
            exprotOutlookPhoneItem(phones, types, item.OtherFaxNumber, OutlookPhoneType.OTHER_TAX);
            exprotOutlookPhoneItem(phones, types, item.RadioTelephoneNumber, OutlookPhoneType.RADIO);
            exprotOutlookPhoneItem(phones, types, item.TelexNumber, OutlookPhoneType.TELEX);
            exprotOutlookPhoneItem(phones, types, item.TTYTDDTelephoneNumber, OutlookPhoneType.TTY_TDD);
            exprotOutlookPhoneItem(phones, types, item.AssistantTelephoneNumber, OutlookPhoneType.ASSISTANT);
        }

        /// <summary>
        /// Empty numbers are skipped, and once four are stored every later one is ignored; with
        /// home, mobile, business and business fax filled, pager and the rest are dropped.
        /// </summary>
        private void exprotOutlookPhoneItem(List<string> phones, List<OutlookPhoneType> types, string phone, OutlookPhoneType type)
        {
            if (phones.Count != 4)
            {
                if (!string.IsNullOrEmpty(phone))
                {
                    phones.Add(phone);
                    types.Add(type);
                }
            }
        }


        /// <summary>
        /// Snapshot of Outlook contacts that ImportAllContactsByItems checks for duplicates; only
        /// getoutlooks fills it, so it is empty until that runs.
        /// </summary>
        public static List<UserOutlookContact> contactlist = new List<UserOutlookContact>();
        /// <summary>
        /// Uses a new instance, which starts its own Outlook Application, and replaces the shared
        /// list as a whole.
        /// </summary>
        public static void getoutlooks()
        {
            OutlookUtil ou = new OutlookUtil();
            contactlist = ou.ExportAllContactsItems();
        }

        /// <summary>
        /// Adds each contact not already in contactlist through ImportContactByItem. getoutlooks
        /// must have run first: with an empty snapshot nothing counts as a duplicate and every item
        /// is added. contactlist is not refreshed during the loop, so two identical input items are
        /// both added.
        /// </summary>
        public OutlookStatus ImportAllContactsByItems(List<UserOutlookContact> outlooklist)
        {

            if (outlooklist == null || outlooklist.Count < 1)
            {
                MyDebug.WriteLine("ExportAllContactsByItems warning : input is not invalid");
                return OutlookStatus.WARNING;
            }

            try
            {
                Utils.ClearOutlookContactImportDir();
                Utils.CreateOutlookContactDir();
                foreach (var item in outlooklist)
                {
                    if (!outlookHasSameContact(contactlist, item))
                    {
                        ImportContactByItem(item);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ImportAllContactsByItems ex: " + ex.Message);
            }
            return OutlookStatus.SUCCESS;
        }

        /// <summary>
        /// True at the first contact whose compared fields all match target; street and note fields
        /// ignore line breaks, phones are compared after normalizing, and emails by position.
        /// Formatted addresses, ENTRYID and the picture are not compared. A non-match is logged
        /// with the target's name.
        /// </summary>
        public bool outlookHasSameContact(List<UserOutlookContact> list, UserOutlookContact target)
        {
            bool result = false;
            
            foreach (var item in list)
            {
                if (IsSameStrCompare(item.FirstName, target.FirstName)
                    && IsSameStrCompare(item.MiddleName, target.MiddleName)
                    && IsSameStrCompare(item.LastName, target.LastName)
                    && IsSameStrCompare(item.JobTitle, target.JobTitle)
                    && IsSameStrCompare(item.CompanyName, target.CompanyName)
                    && IsSameEamilAddr(item.EmailAddr, target.EmailAddr)
                    && IsSameStrCompare(item.WebPage, target.WebPage)
                    && IsSameStrCompare(item.IMAddress, target.IMAddress)
                    && IsSamePhones(item.PhoneList,item.PhoneTypeList, target.PhoneList, target.PhoneTypeList)
                    && IsSameStrIncludeEnterCompare(item.STREET, target.STREET)
                    && IsSameStrCompare(item.POBOX, target.POBOX)
                    && IsSameStrCompare(item.CITY, target.CITY)
                    && IsSameStrCompare(item.REGION, target.REGION)
                    && IsSameStrCompare(item.POSTCODE, target.POSTCODE)
                    && IsSameStrCompare(item.COUNTRY, target.COUNTRY)
                    && IsSameStrIncludeEnterCompare(item.HSTREET, target.HSTREET)
                    && IsSameStrCompare(item.HPOBOX, target.HPOBOX)
                    && IsSameStrCompare(item.HCITY, target.HCITY)
                    && IsSameStrCompare(item.HREGION, target.HREGION)
                    && IsSameStrCompare(item.HPOSTCODE, target.HPOSTCODE)
                    && IsSameStrCompare(item.HCOUNTRY, target.HCOUNTRY)
                    && IsSameStrIncludeEnterCompare(item.OSTREET, target.OSTREET)
                    && IsSameStrCompare(item.OPOBOX, target.OPOBOX)
                    && IsSameStrCompare(item.OCITY, target.OCITY)
                    && IsSameStrCompare(item.OREGION, target.OREGION)
                    && IsSameStrCompare(item.OPOSTCODE, target.OPOSTCODE)
                    && IsSameStrCompare(item.OCOUNTRY, target.OCOUNTRY)
                    && IsSameStrIncludeEnterCompare(item.Body,target.Body))
                {
                    result = true;
                    break;
                }
            }
            if (!result)
            {
                MyDebug.WriteLine(target.FirstName + target.LastName + " " + result);
            }
            return result;
        }


        /// <summary>
        /// Uses the same field tests as outlookHasSameContact but collects every match, returning
        /// ENTRYID values, or RawContactID values when isreturneid is false. An empty list means no
        /// match.
        /// </summary>
        public List<string> getSameContactID(List<UserOutlookContact> list, UserOutlookContact target,bool isreturneid=true)
        {
            bool result = false;
            List<string> uclist = new List<string>();
            foreach (var item in list)
            {
                if (IsSameStrCompare(item.FirstName, target.FirstName)
                    && IsSameStrCompare(item.MiddleName, target.MiddleName)
                    && IsSameStrCompare(item.LastName, target.LastName)
                    && IsSameStrCompare(item.JobTitle, target.JobTitle)
                    && IsSameStrCompare(item.CompanyName, target.CompanyName)
                    && IsSameEamilAddr(item.EmailAddr, target.EmailAddr)
                    && IsSameStrCompare(item.WebPage, target.WebPage)
                    && IsSameStrCompare(item.IMAddress, target.IMAddress)
                    && IsSamePhones(item.PhoneList, item.PhoneTypeList, target.PhoneList, target.PhoneTypeList)
                    && IsSameStrIncludeEnterCompare(item.STREET, target.STREET)
                    && IsSameStrCompare(item.POBOX, target.POBOX)
                    && IsSameStrCompare(item.CITY, target.CITY)
                    && IsSameStrCompare(item.REGION, target.REGION)
                    && IsSameStrCompare(item.POSTCODE, target.POSTCODE)
                    && IsSameStrCompare(item.COUNTRY, target.COUNTRY)
                    && IsSameStrIncludeEnterCompare(item.HSTREET, target.HSTREET)
                    && IsSameStrCompare(item.HPOBOX, target.HPOBOX)
                    && IsSameStrCompare(item.HCITY, target.HCITY)
                    && IsSameStrCompare(item.HREGION, target.HREGION)
                    && IsSameStrCompare(item.HPOSTCODE, target.HPOSTCODE)
                    && IsSameStrCompare(item.HCOUNTRY, target.HCOUNTRY)
                    && IsSameStrIncludeEnterCompare(item.OSTREET, target.OSTREET)
                    && IsSameStrCompare(item.OPOBOX, target.OPOBOX)
                    && IsSameStrCompare(item.OCITY, target.OCITY)
                    && IsSameStrCompare(item.OREGION, target.OREGION)
                    && IsSameStrCompare(item.OPOSTCODE, target.OPOSTCODE)
                    && IsSameStrCompare(item.OCOUNTRY, target.OCOUNTRY)
                    && IsSameStrIncludeEnterCompare(item.Body, target.Body))
                {
                    if (isreturneid)
                    {
                        uclist.Add(item.ENTRYID);
                    }
                    else
                    {
                        uclist.Add(item.RawContactID);
                    }
                    result = true;
                }
            }
            if (!result)
            {
                MyDebug.WriteLine(target.FirstName + target.LastName + " " + result);
            }
            return uclist;
        }

        /// <summary>
        /// Null and empty match each other; otherwise every '-' and ' ' is removed from both before
        /// comparing, so "12-34 5" equals "12345".
        /// </summary>
        private bool IsSameNumIncludeWhiteSpaceCompare(string A,string B)
        {
            bool result = false;
            if (string.IsNullOrEmpty(A) && string.IsNullOrEmpty(B))
            {
                return true;
            }
            if (string.IsNullOrEmpty(A) || string.IsNullOrEmpty(B))
            {
                return false;
            }
            foreach (string s in OUTLOOK_COMPARE_INVALID_STR)
            {
                A = A.Replace(s, "");
                B = B.Replace(s, "");
            }
            if (A.CompareTo(B) == 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Null and empty match each other; otherwise Constant.RETURN and then any bare "\n" are
        /// removed from both, so differences in line breaks don't affect the result.
        /// </summary>
        private bool IsSameStrIncludeEnterCompare(string A, string B)
        {
            bool result = false;
            if (string.IsNullOrEmpty(A)&& string.IsNullOrEmpty(B))
	        {
                return true;
	        }
            if (string.IsNullOrEmpty(A) || string.IsNullOrEmpty(B))
            {
                return false;
            }
            A = A.Replace(Constant.RETURN, "");
            A = A.Replace("\n", "");
            B = B.Replace(Constant.RETURN, "");
            B = B.Replace("\n", "");
            if(A.CompareTo(B) == 0)
            {
                result = true;
            }
            return result;          
        }

        /// <summary>
        /// The lists must have the same length and equal entries in the same order, so ["a","b"]
        /// and ["b","a"] differ. Neither list may be null, because Count is read directly.
        /// </summary>
        private bool IsSameEamilAddr(List<string> origin, List<string> target)
        {
            bool result = true;
            if (origin.Count != target.Count)
            {
                result = false;
                return result;
            }
            for (int i = 0; i < origin.Count; i++)
            {
                if (origin[i].CompareTo(target[i]) != 0)
                {
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Both sides are first reduced to Outlook's slots by convertToOutlookFormatPhone, so
        /// numbers beyond a slot's capacity are ignored on both sides. Numbers and types are then
        /// sorted as two separate lists and compared position by position, with numbers ignoring
        /// '-' and spaces.
        /// </summary>
        private bool IsSamePhones(List<string> orgphones, List<OutlookPhoneType> orgtypes, List<string> tgphones, List<OutlookPhoneType> tgtypes)
        {
            bool result = true;
            if ((orgphones == null || orgphones.Count == 0)
                && (tgphones == null || tgphones.Count == 0))
            {
                return true;
            }
            // At this point one side is null and the other non-empty, so they can't match.
            if (orgphones == null || tgphones == null)
            {
                return false;
            }
            List<string> newtgphones = new List<string>();
            List<OutlookPhoneType> newtgtypes = new List<OutlookPhoneType>();
            List<string> neworgphones = new List<string>();
            List<OutlookPhoneType> neworgtypes = new List<OutlookPhoneType>();
            convertToOutlookFormatPhone(tgphones, tgtypes, newtgphones, newtgtypes);
            convertToOutlookFormatPhone(orgphones, orgtypes, neworgphones, neworgtypes);
            if (neworgphones.Count != newtgphones.Count)
            {
                result = false;
                return result;
            }

            // Sorting makes the comparison independent of the order in which numbers were listed.
            neworgphones.Sort();
            newtgphones.Sort();
            neworgtypes.Sort();
            newtgtypes.Sort();
            
            for (int i = 0; i < neworgphones.Count; i++)
            {
                if (!(IsSameNumIncludeWhiteSpaceCompare(neworgphones[i], newtgphones[i]))
                    || neworgtypes[i] != newtgtypes[i])
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies phones into phones2 and types2 the way Outlook's slots would hold them: two HOME,
        /// two WORK and one of every other type, with the first number of a type winning. Trailing
        /// '-' and ' ' are trimmed. HOME, HOME, HOME keeps the first two. Unknown types share the
        /// OTHER slot with OTHER. types must be at least as long as phones.
        /// </summary>
        private void convertToOutlookFormatPhone(List<string> phones, List<OutlookPhoneType> types, List<string> phones2, List<OutlookPhoneType> types2)
        {
            string hp1 = "";
            string hp2 = "";
            string mobile = "";
            string bp1 = "";
            string bp2 = "";
            string bfax = "";
            string hfax = "";
            string pager = "";
            string other = "";
            string callback = "";
            string car = "";
            string companymain = "";
            string isdn = "";
            string otherfax = "";
            string radio = "";
            string telex = "";
            string tty_tdd = "";
            string assistant = "";

            for (int i = 0; i < phones.Count; i++)
            {
                switch(types[i])
                {
                        case OutlookPhoneType.HOME:
                            if (string.IsNullOrEmpty(hp1))
                            {
                                hp1 = phones[i];
                                phones2.Add(hp1.TrimEnd(OUTLOOK_INVALID_STR));
                                types2.Add(OutlookPhoneType.HOME);
                            }
                            else if (string.IsNullOrEmpty(hp2))
                            {
                                hp2 = phones[i];
                                phones2.Add(hp2.TrimEnd(OUTLOOK_INVALID_STR));
                                types2.Add(OutlookPhoneType.HOME);
                            }
                            break;
                        case OutlookPhoneType.MOBILE:
                            CheckPhoneField(phones[i], phones2, ref mobile,types2,types[i]);
                            break;
                        case OutlookPhoneType.WORK:
                            if (string.IsNullOrEmpty(bp1))
                            {
                                bp1 = phones[i];
                                phones2.Add(bp1.TrimEnd(OUTLOOK_INVALID_STR));
                                types2.Add(OutlookPhoneType.WORK);
                            }
                            else if (string.IsNullOrEmpty(bp2))
                            {
                                bp2 = phones[i]; 
                                phones2.Add(bp2.TrimEnd(OUTLOOK_INVALID_STR));
                                types2.Add(OutlookPhoneType.WORK);
                            }
                            break;
                        case OutlookPhoneType.FAX_WORK:
                            CheckPhoneField(phones[i], phones2, ref bfax,types2,types[i]);
                            break;
                        case OutlookPhoneType.FAX_HOME:
                            CheckPhoneField(phones[i], phones2, ref hfax, types2, types[i]);
                            break;
                        case OutlookPhoneType.PAGER:
                            CheckPhoneField(phones[i], phones2, ref pager, types2, types[i]);
                            break;
                        case OutlookPhoneType.OTHER:
                            CheckPhoneField(phones[i], phones2, ref other, types2, types[i]);
                            break;

                        case OutlookPhoneType.CALLBACK:
                            CheckPhoneField(phones[i], phones2, ref callback, types2, types[i]);
                            break;
                        case OutlookPhoneType.CAR:
                            CheckPhoneField(phones[i], phones2, ref car, types2, types[i]);
                            break;
                        case OutlookPhoneType.COMPANY_MAIN:
                            CheckPhoneField(phones[i], phones2, ref companymain, types2, types[i]);
                            break;
                        case OutlookPhoneType.ISDN:
                            CheckPhoneField(phones[i], phones2, ref isdn, types2, types[i]);
                            break;
                        case OutlookPhoneType.OTHER_TAX:
                            CheckPhoneField(phones[i], phones2, ref otherfax, types2, types[i]);
                            break;
                        case OutlookPhoneType.RADIO:
                            CheckPhoneField(phones[i], phones2, ref radio, types2, types[i]);
                            break;
                        case OutlookPhoneType.TELEX:
                            CheckPhoneField(phones[i], phones2, ref telex, types2, types[i]);
                            break;
                        case OutlookPhoneType.TTY_TDD:
                            CheckPhoneField(phones[i], phones2, ref tty_tdd, types2, types[i]);
                            break;
                        case OutlookPhoneType.ASSISTANT:
                            CheckPhoneField(phones[i], phones2, ref assistant, types2, types[i]);
                            break;
                        default:
                            // Unknown types use the same slot variable as OTHER, so only the first
                            // of them is kept.
                            CheckPhoneField(phones[i], phones2, ref other, types2, types[i]);
                            break;
                }
            }
        }

        /// <summary>
        /// Fills a single-number slot: the first phone for val is kept and added trimmed, and later
        /// ones are dropped. val is passed by ref so the slot stays taken across calls.
        /// </summary>
        private void CheckPhoneField(string phone, List<string> phones2,ref string val, List<OutlookPhoneType> types2,OutlookPhoneType type)
        {
            if (string.IsNullOrEmpty(val))
            {
                val = phone;
                phones2.Add(val.TrimEnd(OUTLOOK_INVALID_STR));
                types2.Add(type);
            }
        }


        /// <summary>
        /// Byte-by-byte equality: two nulls match, one null doesn't, and different lengths fail
        /// before the loop.
        /// </summary>
        private bool IsSameImage(byte[] origin, byte[] target)
        {
            bool result = true;
            if (origin==null&&target==null)
            {
                return true;
            }
            if (origin == null || target==null )
            {
                return false;
            }
            if (origin.Length != target.Length)
            {
                return false;
            }
            for (int i = 0; i < origin.Length; i++)
            {
                if (origin[i] != target[i])
                {
                    return false;
                }
            }
            return result;
        }


        /// <summary>
        /// Creates and saves a new Outlook contact from item without a duplicate check. Returns
        /// WARNING for null input, EXCEPTION if any step throws, and SUCCESS otherwise.
        /// </summary>
        public OutlookStatus ImportContactByItem(UserOutlookContact item)
        {
            OutlookStatus ims = OutlookStatus.SUCCESS;
            if (item == null)
            {
                MyDebug.WriteLine("ExportContactByItem warning : input is null");
                return OutlookStatus.WARNING;
            }
            try
            {
                ContactItem contact = mOutlookAp.CreateItem(OlItemType.olContactItem) as ContactItem;

                contact.FirstName = item.FirstName;
                contact.MiddleName = item.MiddleName;
                contact.LastName = item.LastName;
                contact.JobTitle = item.JobTitle;
                contact.CompanyName = item.CompanyName;

                // Only the first three addresses fit Outlook's email slots; later ones fall
                // through the switch unused. Each is stored as SMTP, with the address as its
                // display name.
                if (item.EmailAddr != null && item.EmailAddr.Count > 0)
                {
                    for (int i = 0; i < item.EmailAddr.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                contact.Email1Address = item.EmailAddr[i];
                                contact.Email1AddressType = "SMTP";
                                contact.Email1DisplayName = item.EmailAddr[i];
                                break;
                            case 1:
                                contact.Email2Address = item.EmailAddr[i];
                                contact.Email2AddressType = "SMTP";
                                contact.Email2DisplayName = item.EmailAddr[i];
                                break;
                            case 2:
                                contact.Email3Address = item.EmailAddr[i];
                                contact.Email3AddressType = "SMTP";
                                contact.Email3DisplayName = item.EmailAddr[i];
                                break;
                        }
                    }
                }

                contact.WebPage = item.WebPage;

                contact.IMAddress = item.IMAddress;

                // PhoneTypeList is read at the same index, so it needs at least as many entries as
                // PhoneList; a shorter list throws and the method returns EXCEPTION. HOME and WORK
                // fill a first and then a second slot, every other type one slot, later duplicates
                // are dropped, and unknown types go to the other-phone slot.
                if (item.PhoneList != null && item.PhoneList.Count > 0)
                {
                    for (int i = 0; i < item.PhoneList.Count; i++)
                    {
                        switch(item.PhoneTypeList[i])
                        {
                                case OutlookPhoneType.HOME:
                                if (string.IsNullOrEmpty(contact.HomeTelephoneNumber))
                                {
                                    contact.HomeTelephoneNumber = item.PhoneList[i];
                                }
                                else if (string.IsNullOrEmpty(contact.Home2TelephoneNumber))
                                {
                                    contact.Home2TelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.MOBILE:
                                if (string.IsNullOrEmpty(contact.MobileTelephoneNumber))
                                {
                                    contact.MobileTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.WORK:
                                if (string.IsNullOrEmpty(contact.BusinessTelephoneNumber))
                                {
                                    contact.BusinessTelephoneNumber = item.PhoneList[i];
                                }
                                else if (string.IsNullOrEmpty(contact.Business2TelephoneNumber))
                                {
                                    contact.Business2TelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.FAX_WORK:
                                if (string.IsNullOrEmpty(contact.BusinessFaxNumber))
                                {
                                    contact.BusinessFaxNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.FAX_HOME:
                                if (string.IsNullOrEmpty(contact.HomeFaxNumber))
                                {
                                    contact.HomeFaxNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.PAGER:
                                if (string.IsNullOrEmpty(contact.PagerNumber))
                                {
                                    contact.PagerNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.OTHER:
                                if (string.IsNullOrEmpty(contact.OtherTelephoneNumber))
                                {
                                    contact.OtherTelephoneNumber = item.PhoneList[i];
                                }
                                break;

                                case OutlookPhoneType.CALLBACK:
                                if (string.IsNullOrEmpty(contact.CallbackTelephoneNumber))
                                {
                                    contact.CallbackTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.CAR:
                                if (string.IsNullOrEmpty(contact.CarTelephoneNumber))
                                {
                                    contact.CarTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.COMPANY_MAIN:
                                if (string.IsNullOrEmpty(contact.CompanyMainTelephoneNumber))
                                {
                                    contact.CompanyMainTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.ISDN:
                                if (string.IsNullOrEmpty(contact.ISDNNumber))
                                {
                                    contact.ISDNNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.OTHER_TAX:
                                if (string.IsNullOrEmpty(contact.OtherFaxNumber))
                                {
                                    contact.OtherFaxNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.RADIO:
                                if (string.IsNullOrEmpty(contact.RadioTelephoneNumber))
                                {
                                    contact.RadioTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.TELEX:
                                if (string.IsNullOrEmpty(contact.TelexNumber))
                                {
                                    contact.TelexNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.TTY_TDD:
                                if (string.IsNullOrEmpty(contact.TTYTDDTelephoneNumber))
                                {
                                    contact.TTYTDDTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.ASSISTANT:
                                if (string.IsNullOrEmpty(contact.AssistantTelephoneNumber))
                                {
                                    contact.AssistantTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                default:
                                if (string.IsNullOrEmpty(contact.OtherTelephoneNumber))
                                {
                                    contact.OtherTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                        }
                    }
                }
                contact.BusinessAddress = item.FORMATTED_ADDRESS;
                contact.BusinessAddressStreet = item.STREET;
                contact.BusinessAddressPostOfficeBox = item.POBOX;
                contact.BusinessAddressCity = item.CITY;
                contact.BusinessAddressState = item.REGION;
                contact.BusinessAddressPostalCode = item.POSTCODE;
                contact.BusinessAddressCountry = item.COUNTRY;

                contact.HomeAddress = item.HFORMATTED_ADDRESS;
                contact.HomeAddressStreet = item.HSTREET;
                contact.HomeAddressPostOfficeBox = item.HPOBOX;
                contact.HomeAddressCity = item.HCITY;
                contact.HomeAddressState = item.HREGION;
                contact.HomeAddressPostalCode = item.HPOSTCODE;
                contact.HomeAddressCountry = item.HCOUNTRY;

                contact.OtherAddress = item.OFORMATTED_ADDRESS;
                contact.OtherAddressStreet = item.OSTREET;
                contact.OtherAddressPostOfficeBox = item.OPOBOX;
                contact.OtherAddressCity = item.OCITY;
                contact.OtherAddressState = item.OREGION;
                contact.OtherAddressPostalCode = item.OPOSTCODE;
                contact.OtherAddressCountry = item.OCOUNTRY;

                contact.Body = item.Body;

                // The picture goes through a file because AddPicture takes a path; IMAGE is
                // written to the import image path, attached, and the contact is then saved.
                if (item.IMAGE != null)
                {
                    FileStream fs = new FileStream(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH, FileMode.Create, FileAccess.Write);
                    fs.Write(item.IMAGE, 0, item.IMAGE.Length);
                    fs.Close();
                    if (File.Exists(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH))
                    {
                        contact.AddPicture(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH);
                        Utils.DeleteFile(Constant.OUTLOOK_CONTACT_DIR_PATH);
                    }
                }
                contact.Save();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportContactByItem ex : " + ex.Message);
                ims = OutlookStatus.EXCEPTION;
            }

            return ims;
        }

        /// <summary>
        /// Same mapping as ImportContactByItem, but it returns the new contact's EntryID, or null
        /// for null input or any failure.
        /// </summary>
        public string ImportContactByItem2(UserOutlookContact item)
        {
            string entryid = null;
            if (item == null)
            {
                MyDebug.WriteLine("ExportContactByItem warning : input is null");
                return entryid;
            }
            try
            {
                ContactItem contact = mOutlookAp.CreateItem(OlItemType.olContactItem) as ContactItem;
                contact.FirstName = item.FirstName;
                contact.MiddleName = item.MiddleName;
                contact.LastName = item.LastName;
                contact.JobTitle = item.JobTitle;
                contact.CompanyName = item.CompanyName;

                // Up to three addresses fill the email slots in order, as in ImportContactByItem.
                if (item.EmailAddr != null && item.EmailAddr.Count > 0)
                {
                    for (int i = 0; i < item.EmailAddr.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                contact.Email1Address = item.EmailAddr[i];
                                contact.Email1AddressType = "SMTP";
                                contact.Email1DisplayName = item.EmailAddr[i];
                                break;
                            case 1:
                                contact.Email2Address = item.EmailAddr[i];
                                contact.Email2AddressType = "SMTP";
                                contact.Email2DisplayName = item.EmailAddr[i];
                                break;
                            case 2:
                                contact.Email3Address = item.EmailAddr[i];
                                contact.Email3AddressType = "SMTP";
                                contact.Email3DisplayName = item.EmailAddr[i];
                                break;
                        }
                    }
                }

                contact.WebPage = item.WebPage;

                contact.IMAddress = item.IMAddress;

                // Phones fill Outlook's slots by type, first number per slot winning, with the
                // same index rule on PhoneTypeList as ImportContactByItem.
                if (item.PhoneList != null && item.PhoneList.Count > 0)
                {
                    for (int i = 0; i < item.PhoneList.Count; i++)
                    {
                        switch(item.PhoneTypeList[i])
                        {
                                case OutlookPhoneType.HOME:
                                if (string.IsNullOrEmpty(contact.HomeTelephoneNumber))
                                {
                                    contact.HomeTelephoneNumber = item.PhoneList[i];
                                }
                                else if (string.IsNullOrEmpty(contact.Home2TelephoneNumber))
                                {
                                    contact.Home2TelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.MOBILE:
                                if (string.IsNullOrEmpty(contact.MobileTelephoneNumber))
                                {
                                    contact.MobileTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.WORK:
                                if (string.IsNullOrEmpty(contact.BusinessTelephoneNumber))
                                {
                                    contact.BusinessTelephoneNumber = item.PhoneList[i];
                                }
                                else if (string.IsNullOrEmpty(contact.Business2TelephoneNumber))
                                {
                                    contact.Business2TelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.FAX_WORK:
                                if (string.IsNullOrEmpty(contact.BusinessFaxNumber))
                                {
                                    contact.BusinessFaxNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.FAX_HOME:
                                if (string.IsNullOrEmpty(contact.HomeFaxNumber))
                                {
                                    contact.HomeFaxNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.PAGER:
                                if (string.IsNullOrEmpty(contact.PagerNumber))
                                {
                                    contact.PagerNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.OTHER:
                                if (string.IsNullOrEmpty(contact.OtherTelephoneNumber))
                                {
                                    contact.OtherTelephoneNumber = item.PhoneList[i];
                                }
                                break;

                                case OutlookPhoneType.CALLBACK:
                                if (string.IsNullOrEmpty(contact.CallbackTelephoneNumber))
                                {
                                    contact.CallbackTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.CAR:
                                if (string.IsNullOrEmpty(contact.CarTelephoneNumber))
                                {
                                    contact.CarTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.COMPANY_MAIN:
                                if (string.IsNullOrEmpty(contact.CompanyMainTelephoneNumber))
                                {
                                    contact.CompanyMainTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.ISDN:
                                if (string.IsNullOrEmpty(contact.ISDNNumber))
                                {
                                    contact.ISDNNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.OTHER_TAX:
                                if (string.IsNullOrEmpty(contact.OtherFaxNumber))
                                {
                                    contact.OtherFaxNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.RADIO:
                                if (string.IsNullOrEmpty(contact.RadioTelephoneNumber))
                                {
                                    contact.RadioTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.TELEX:
                                if (string.IsNullOrEmpty(contact.TelexNumber))
                                {
                                    contact.TelexNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.TTY_TDD:
                                if (string.IsNullOrEmpty(contact.TTYTDDTelephoneNumber))
                                {
                                    contact.TTYTDDTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                case OutlookPhoneType.ASSISTANT:
                                if (string.IsNullOrEmpty(contact.AssistantTelephoneNumber))
                                {
                                    contact.AssistantTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                                default:
                                if (string.IsNullOrEmpty(contact.OtherTelephoneNumber))
                                {
                                    contact.OtherTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                        }
                    }
                }
                contact.BusinessAddress = item.FORMATTED_ADDRESS;
                contact.BusinessAddressStreet = item.STREET;
                contact.BusinessAddressPostOfficeBox = item.POBOX;
                contact.BusinessAddressCity = item.CITY;
                contact.BusinessAddressState = item.REGION;
                contact.BusinessAddressPostalCode = item.POSTCODE;
                contact.BusinessAddressCountry = item.COUNTRY;

                contact.HomeAddress = item.HFORMATTED_ADDRESS;
                contact.HomeAddressStreet = item.HSTREET;
                contact.HomeAddressPostOfficeBox = item.HPOBOX;
                contact.HomeAddressCity = item.HCITY;
                contact.HomeAddressState = item.HREGION;
                contact.HomeAddressPostalCode = item.HPOSTCODE;
                contact.HomeAddressCountry = item.HCOUNTRY;

                contact.OtherAddress = item.OFORMATTED_ADDRESS;
                contact.OtherAddressStreet = item.OSTREET;
                contact.OtherAddressPostOfficeBox = item.OPOBOX;
                contact.OtherAddressCity = item.OCITY;
                contact.OtherAddressState = item.OREGION;
                contact.OtherAddressPostalCode = item.OPOSTCODE;
                contact.OtherAddressCountry = item.OCOUNTRY;

                contact.Body = item.Body;

                if (item.IMAGE != null)
                {
                    FileStream fs = new FileStream(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH, FileMode.Create, FileAccess.Write);
                    fs.Write(item.IMAGE, 0, item.IMAGE.Length);
                    fs.Close();
                    if (File.Exists(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH))
                    {
                        contact.AddPicture(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH);
                        Utils.DeleteFile(Constant.OUTLOOK_CONTACT_DIR_PATH);
                    }
                }
                contact.Save();
                // EntryID is read after Save, because Outlook assigns it when the item is first
                // saved.
                entryid = contact.EntryID;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportContactByItem ex : " + ex.Message);

            }
            return entryid;
        }

        /// <summary>
        /// Opens every .vcf in path as a shared item and saves it as a contact. A file that does
        /// not open as a contact stops the loop at that point, and the files imported before it
        /// stay in Outlook.
        /// </summary>
        private OutlookStatus ImportContacts(string path)
        {
            if (!Directory.Exists(path))
            {
                return OutlookStatus.PATH_INVALID;
            }
            try
            {
                ContactItem contact;
                string[] files = Directory.GetFiles(path, "*.vcf");
                foreach (string f in files)
                {
                   contact = mOutlookAp.Session.OpenSharedItem(f) as ContactItem;
                    contact.Save();
                }
                return OutlookStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ImportContacts err:" + ex.Message);
               
            }
            return OutlookStatus.SUCCESS;
        }

        /// <summary>
        /// Overwrites the contact with this EntryID from item. Names, web page, IM address and
        /// every address field are assigned even when item's values are null; all phone fields are
        /// cleared first; email slots past item's count keep their old values.
        /// </summary>
        public OutlookStatus EidtContactByItem(string entryid, UserOutlookContact item)
        {
            OutlookStatus ims = OutlookStatus.SUCCESS;
            if (item == null)
            {
                MyDebug.WriteLine("EidtContactByItem warning : input is null");
                return OutlookStatus.WARNING;
            }
            try
            {
                // GetItemFromID searches the whole session; an unknown ID, or an item that is not
                // a contact, throws and the method returns EXCEPTION.
                ContactItem contact = (ContactItem)mOutlookAp.Session.GetItemFromID(entryid);

                contact.FirstName = item.FirstName;
                contact.MiddleName = item.MiddleName;
                contact.LastName = item.LastName;
                contact.JobTitle = item.JobTitle;
                contact.CompanyName = item.CompanyName;

                if (item.EmailAddr != null && item.EmailAddr.Count > 0)
                {
                    for (int i = 0; i < item.EmailAddr.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                contact.Email1Address = item.EmailAddr[i];
                                contact.Email1AddressType = "SMTP";
                                contact.Email1DisplayName = item.EmailAddr[i];
                                break;
                            case 1:
                                contact.Email2Address = item.EmailAddr[i];
                                contact.Email2AddressType = "SMTP";
                                contact.Email2DisplayName = item.EmailAddr[i];
                                break;
                            case 2:
                                contact.Email3Address = item.EmailAddr[i];
                                contact.Email3AddressType = "SMTP";
                                contact.Email3DisplayName = item.EmailAddr[i];
                                break;
                        }
                    }
                }

                contact.WebPage = item.WebPage;

                contact.IMAddress = item.IMAddress;

                // Clearing every phone slot first means numbers missing from item disappear, and
                // the empty checks below start from empty slots, so the first HOME number lands in
                // the first home slot.
                contact.HomeTelephoneNumber = null;
                contact.Home2TelephoneNumber = null;
                contact.BusinessTelephoneNumber = null;
                contact.Business2TelephoneNumber = null;
                contact.MobileTelephoneNumber = null;
                contact.BusinessFaxNumber = null;
                contact.HomeFaxNumber = null;
                contact.PagerNumber = null;
                contact.OtherTelephoneNumber = null;
                contact.CallbackTelephoneNumber = null;
                contact.CarTelephoneNumber = null;
                contact.CompanyMainTelephoneNumber = null;
                contact.ISDNNumber = null;
                contact.OtherFaxNumber = null;
                contact.RadioTelephoneNumber = null;
                contact.TelexNumber = null;
                contact.TTYTDDTelephoneNumber = null;
                contact.AssistantTelephoneNumber = null;
                contact.OtherTelephoneNumber = null;

                if (item.PhoneList != null && item.PhoneList.Count > 0)
                {
                    for (int i = 0; i < item.PhoneList.Count; i++)
                    {
                        switch (item.PhoneTypeList[i])
                        {
                            case OutlookPhoneType.HOME:
                                if (string.IsNullOrEmpty(contact.HomeTelephoneNumber))
                                {
                                    contact.HomeTelephoneNumber = item.PhoneList[i];
                                }
                                else if (string.IsNullOrEmpty(contact.Home2TelephoneNumber))
                                {
                                    contact.Home2TelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.MOBILE:
                                if (string.IsNullOrEmpty(contact.MobileTelephoneNumber))
                                {
                                    contact.MobileTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.WORK:
                                if (string.IsNullOrEmpty(contact.BusinessTelephoneNumber))
                                {
                                    contact.BusinessTelephoneNumber = item.PhoneList[i];
                                }
                                else if (string.IsNullOrEmpty(contact.Business2TelephoneNumber))
                                {
                                    contact.Business2TelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.FAX_WORK:
                                if (string.IsNullOrEmpty(contact.BusinessFaxNumber))
                                {
                                    contact.BusinessFaxNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.FAX_HOME:
                                if (string.IsNullOrEmpty(contact.HomeFaxNumber))
                                {
                                    contact.HomeFaxNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.PAGER:
                                if (string.IsNullOrEmpty(contact.PagerNumber))
                                {
                                    contact.PagerNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.OTHER:
                                if (string.IsNullOrEmpty(contact.OtherTelephoneNumber))
                                {
                                    contact.OtherTelephoneNumber = item.PhoneList[i];
                                }
                                break;

                            case OutlookPhoneType.CALLBACK:
                                if (string.IsNullOrEmpty(contact.CallbackTelephoneNumber))
                                {
                                    contact.CallbackTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.CAR:
                                if (string.IsNullOrEmpty(contact.CarTelephoneNumber))
                                {
                                    contact.CarTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.COMPANY_MAIN:
                                if (string.IsNullOrEmpty(contact.CompanyMainTelephoneNumber))
                                {
                                    contact.CompanyMainTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.ISDN:
                                if (string.IsNullOrEmpty(contact.ISDNNumber))
                                {
                                    contact.ISDNNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.OTHER_TAX:
                                if (string.IsNullOrEmpty(contact.OtherFaxNumber))
                                {
                                    contact.OtherFaxNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.RADIO:
                                if (string.IsNullOrEmpty(contact.RadioTelephoneNumber))
                                {
                                    contact.RadioTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.TELEX:
                                if (string.IsNullOrEmpty(contact.TelexNumber))
                                {
                                    contact.TelexNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.TTY_TDD:
                                if (string.IsNullOrEmpty(contact.TTYTDDTelephoneNumber))
                                {
                                    contact.TTYTDDTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            case OutlookPhoneType.ASSISTANT:
                                if (string.IsNullOrEmpty(contact.AssistantTelephoneNumber))
                                {
                                    contact.AssistantTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                            default:
                                if (string.IsNullOrEmpty(contact.OtherTelephoneNumber))
                                {
                                    contact.OtherTelephoneNumber = item.PhoneList[i];
                                }
                                break;
                        }
                    }
                }
                contact.BusinessAddress = item.FORMATTED_ADDRESS;
                contact.BusinessAddressStreet = item.STREET;
                contact.BusinessAddressPostOfficeBox = item.POBOX;
                contact.BusinessAddressCity = item.CITY;
                contact.BusinessAddressState = item.REGION;
                contact.BusinessAddressPostalCode = item.POSTCODE;
                contact.BusinessAddressCountry = item.COUNTRY;

                contact.HomeAddress = item.HFORMATTED_ADDRESS;
                contact.HomeAddressStreet = item.HSTREET;
                contact.HomeAddressPostOfficeBox = item.HPOBOX;
                contact.HomeAddressCity = item.HCITY;
                contact.HomeAddressState = item.HREGION;
                contact.HomeAddressPostalCode = item.HPOSTCODE;
                contact.HomeAddressCountry = item.HCOUNTRY;

                contact.OtherAddress = item.OFORMATTED_ADDRESS;
                contact.OtherAddressStreet = item.OSTREET;
                contact.OtherAddressPostOfficeBox = item.OPOBOX;
                contact.OtherAddressCity = item.OCITY;
                contact.OtherAddressState = item.OREGION;
                contact.OtherAddressPostalCode = item.OPOSTCODE;
                contact.OtherAddressCountry = item.OCOUNTRY;

                contact.Body = item.Body;

                if (item.IMAGE != null)
                {
                    FileStream fs = new FileStream(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH, FileMode.Create, FileAccess.Write);
                    fs.Write(item.IMAGE, 0, item.IMAGE.Length);
                    fs.Close();
                    if (File.Exists(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH))
                    {
                        contact.AddPicture(Constant.OUTLOOK_CONTACT_IMPORT_IMAGE_PATH);
                        Utils.DeleteFile(Constant.OUTLOOK_CONTACT_DIR_PATH);
                    }
                }
                contact.Save();

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportContactByItem ex : " + ex.Message);
                ims = OutlookStatus.EXCEPTION;
            }

            return ims;
        }

        /// <summary>
        /// Looks the contact up by EntryID across the session; an unknown ID, or an item that is
        /// not a contact, is only logged.
        /// </summary>
        public void DeleteContact(string entryid)
        {
            try
            {
                ContactItem item = (ContactItem)mOutlookAp.Session.GetItemFromID(entryid);
                item.Delete();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("DeleteContact err:" + ex.Message);
            }
        }

        /// <summary>
        /// Writes each contact as "&lt;FullName&gt;.vcf" in path, with characters that a file name
        /// can't hold replaced by '_'. Contacts with the same full name overwrite one another,
        /// leaving one file per name. Any failure stops the rest, is logged and returns EXCEPTION.
        /// </summary>
        private OutlookStatus ExportContacts(string path)
        {
            if (!Directory.Exists(path))
            {
                return OutlookStatus.PATH_INVALID;
            }
            initOutlookContactFolder();
            // initOutlookContactFolder swallows its own errors, so the folder is checked here
            // before use.
            if (mContactFolder == null || mContactFolder.Items == null)
            {
                MyDebug.WriteLine("outlook mContactFolder is null or items is null");
                return OutlookStatus.EXCEPTION;
            }
            try
            {
                ContactItem item;
                string name;
                foreach (var i in mContactFolder.Items)
                {
                    item = i as ContactItem;
                    if (item != null)
                    {
                        name = path + "\\" + string.Join("_", item.FullName.Split(Path.GetInvalidFileNameChars())) + ".vcf";
                        item.SaveAs(name, OlSaveAsType.olVCard);
                    }
                }
                return OutlookStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ExportContacts err:" + ex.Message);
            }
            return OutlookStatus.EXCEPTION;
        }

    }
}
