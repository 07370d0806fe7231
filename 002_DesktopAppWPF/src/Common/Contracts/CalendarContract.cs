using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DesktopAppWPF.Common.Contracts
{
    /*
     * Calendar contract
     * 日历数据契约。成员名即 JSON 键名，与 Android CalendarContract 的列名一致。
     */
    #region calendar
    /// <summary>
    /// One reply chunk of a calendar Get, RemoveDuplicate or Import, and the payload of an
    /// Import sent to the phone. A chunk with an empty list ends the transfer.
    /// </summary>
    [DataContract]
    public class CalendarEventDataStepByStep
    {
        [DataMember]
        public List<CalendarSingleUserItem> singleUserList { get; set; }

        [DataMember]
        public List<CalendarItem> eventItemsList { get; set; }
    }

    /// <summary>
    /// One phone calendar; _id is the calendar id.
    /// </summary>
    [DataContract]
    public class CalendarSingleUserItem
    {
        [DataMember]
        public string _id { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string accountName { get; set; }

        [DataMember]
        public string accountType { get; set; }
    }

    /// <summary>
    /// One event. Times are "yyyy/MM/dd HH:mm": the *Str members are local, the *UtcStr members
    /// UTC (all-day events keep the local date there). allDay and hasAlarm are 0 or 1.
    /// EntryID is the Outlook id of the same event.
    /// </summary>
    [DataContract]
    public class CalendarItem
    {
        [DataMember]
        public long _id { get; set; }

        [DataMember]
        public string calendar_id { get; set; }

        [DataMember]
        public string ownerAccount { get; set; }

        [DataMember]
        public string EntryID { get; set; }

        [DataMember]
        public string title { get; set; }

        [DataMember]
        public string eventLocation { get; set; }

        [DataMember]
        public long dtstart { get; set; }

        [DataMember]
        public string dtstartStr { get; set; }

        [DataMember]
        public string dtstartUtcStr { get; set; }

        [DataMember]
        public long dtend { get; set; }

        [DataMember]
        public string dtendStr { get; set; }

        [DataMember]
        public string dtendUtcStr { get; set; }

        [DataMember]
        public string duration { get; set; }

        [DataMember]
        public int allDay { get; set; }

        [DataMember]
        public string eventTimezone { get; set; }

        [DataMember]
        public string eventTimezoneUI { get; set; }

        [DataMember]
        public string description { get; set; }

        [DataMember]
        public int eventStatus { get; set; }

        [DataMember]
        public int availability { get; set; }

        [DataMember]
        public int accessLevel { get; set; }

        [DataMember]
        public int selfAttendeeStatus { get; set; }

        [DataMember]
        public int hasAlarm { get; set; }

        [DataMember]
        public string organizer { get; set; }

        [DataMember]
        public string rrule { get; set; }

        [DataMember]
        public List<CalendarAttendeeItem> attendeeList { get; set; }

        [DataMember]
        public List<CalendarReminderItem> reminderList { get; set; }
    }

    /// <summary>
    /// attendeeType is the Outlook recipient type (1 required).
    /// </summary>
    [DataContract]
    public class CalendarAttendeeItem
    {
        [DataMember]
        public string attendeeName { get; set; }

        [DataMember]
        public string attendeeEmail { get; set; }

        [DataMember]
        public int attendeeType { get; set; }
    }

    [DataContract]
    public class CalendarReminderItem
    {
        [DataMember]
        public long minutes { get; set; }

        [DataMember]
        public CalendarReminder method { get; set; }
    }

    /// <summary>
    /// _id is the calendar id; the event ids travel comma-separated in idListStr. isAll deletes
    /// every event of the calendar.
    /// </summary>
    [DataContract]
    public class CalendarDeleteContract
    {
        [DataMember]
        public string _id { get; set; }

        [DataMember]
        public List<string> idList { get; set; }

        [DataMember]
        public string idListStr { get; set; }

        [DataMember]
        public bool isAll { get; set; }
    }

    [DataContract]
    public class CalendarRemoveDuplicateContract
    {
        [DataMember]
        public string calId { get; set; }
    }

    /// <summary>
    /// A phone calendar with its events, as the sync page holds it.
    /// </summary>
    public class CalendarUserItem
    {
        public string _id { get; set; }
        public string name { get; set; }
        public List<CalendarItem> eventItemsList { get; set; }
    }

    /// <summary>
    /// One change for the other side; operation is "I", "U" or "D".
    /// </summary>
    [DataContract]
    public class CalendarSyncEvent
    {
        [DataMember]
        public CalendarItem item { get; set; }

        [DataMember]
        public string operation { get; set; }
    }

    [DataContract]
    public class CalendarSyncEvents
    {
        [DataMember]
        public string calendar_id { get; set; }

        [DataMember]
        public string ownerAccount { get; set; }

        [DataMember]
        public List<CalendarSyncEvent> events { get; set; }

        public CalendarSyncEvents()
        {
            events = new List<CalendarSyncEvent>();
        }
    }

    /// <summary>
    /// The phone's "NewRawID" answer: the raw id given to each inserted Outlook event.
    /// </summary>
    [DataContract]
    public class CalendarSyncIDs
    {
        [DataMember]
        public List<CalendarSyncID> list { get; set; }
    }

    [DataContract]
    public class CalendarSyncID
    {
        [DataMember]
        public string EntryID { get; set; }

        [DataMember]
        public long RawID { get; set; }
    }

    /// <summary>
    /// The same event changed on the phone (dEvent) and in Outlook (oEvent).
    /// </summary>
    public class ConflictCalendarSyncEvent
    {
        public CalendarSyncEvent dEvent { get; set; }
        public CalendarSyncEvent oEvent { get; set; }
    }

    /// <summary>
    /// The values below are Android's CalendarContract constants.
    /// </summary>
    public enum CalendarAccessLevel
    {
        DEFAULT = 0,
        CONFIDENTIAL = 1,
        PRIVATE = 2,
        PUBLIC = 3
    }

    public enum CalendarAvailability
    {
        BUSY = 0,
        FREE = 1,
        TENTATIVE = 2
    }

    public enum CalendarEvent
    {
        STATUS_TENTATIVE = 0,
        STATUS_CONFIRMED = 1,
        STATUS_CANCELLED = 2
    }

    public enum CalendarReminder
    {
        METHOD_DEFAULT = 0,
        METHOD_ALERT = 1
    }

    public static class ConvertDataKeys
    {
        public const int HOUR_MINUTE_COUNT = 60;
        public const int DAY_HOUR_COUNT = 24;
    }
    #endregion
}
