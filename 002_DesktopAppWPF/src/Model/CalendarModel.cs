/*
 * Binding models for calendar data. CalendarModel holds a collection of CalendarBindUserItem
 * entries. Each entry owns a full list of CalendarBindItem events and three derived lists (this
 * month, unexpired, expired) that are rebuilt by filtering that list against the current time each
 * time they are read. refreshNum reads all of them to fill the count properties, so it must be
 * called after CalendarList changes for the counts to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Model
{
    public class CalendarModel : BindableBase
    {
        /// <summary>
        /// Only a getter over one fixed instance, so bindings stay attached while items are added
        /// or removed.
        /// </summary>
        public ObservableCollection<CalendarBindUserItem> UserItemsList { get { return _userItemsList;} }
        private ObservableCollection<CalendarBindUserItem> _userItemsList = new ObservableCollection<CalendarBindUserItem>();
    }

    public class CalendarBindUserItem : BindableBase
    {
        /// <summary>
        /// Plain auto-properties that raise no change notification, unlike the properties below.
        /// </summary>
        public string accountName { get; set; }
        public string accountType { get; set; }
            
        private string _name = null;
        public string name { get { return _name; } set { this.SetProperty(ref _name, value); } }
        private string _id = null;
        public string id { get { return _id; } set { this.SetProperty(ref _id, value); } }
        
        private int _allNum;
        public int AllNum { get { return _allNum; } set { this.SetProperty(ref _allNum, value); } }

        private int _thisMonthNum;
        public int ThisMonthNum { get { return _thisMonthNum; } set { this.SetProperty(ref _thisMonthNum, value); } }

        private int _expiredNum;
        public int ExpiredNum { get { return _expiredNum; } set { this.SetProperty(ref _expiredNum, value); } }

        private int _unexpiredNum;
        public int UnexpiredNum { get { return _unexpiredNum; } set { this.SetProperty(ref _unexpiredNum, value); } }

        public void refreshNum()
        {
            // Each list getter reruns its filter when read here. AllNum equals ExpiredNum plus
            // UnexpiredNum, because those two filters split every event between them; ThisMonthNum
            // overlaps both.
            AllNum = CalendarList == null ? 0 : CalendarList.Count;
            ThisMonthNum = ThisMonthCalendarList == null ? 0 : ThisMonthCalendarList.Count;
            ExpiredNum = ExpiredCalendarList == null ? 0 : ExpiredCalendarList.Count;
            UnexpiredNum = UnExpiredCalendarList == null ? 0 : UnExpiredCalendarList.Count;
        }

        /// <summary>
        /// Today at midnight, fixed when the item is created: formatting the current time as a date
        /// string and parsing it back drops the time of day. All-day events are compared against
        /// this value, and timed events against DateTime.Now at each read.
        /// </summary>
        private DateTime nowAllday = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd"));
        private ObservableCollection<CalendarBindItem> _calendarList = new ObservableCollection<CalendarBindItem>();
        public ObservableCollection<CalendarBindItem> CalendarList
        {
            get
            {
                return _calendarList;
            }
        }
        private ObservableCollection<CalendarBindItem> _thisMonthcalendarList = new ObservableCollection<CalendarBindItem>();
        public ObservableCollection<CalendarBindItem> ThisMonthCalendarList
        {
            get {
                // Each read clears and refills the same backing collection. A timed event counts
                // if it overlaps the span from now to one month ahead: it ends no earlier than now
                // and starts no later than now plus a month. An all-day event counts if its end
                // date falls from today through today plus a month. A timed event that began last
                // week and ends tomorrow is included; an all-day event that ended yesterday is
                // not.
                IEnumerable<CalendarBindItem> tmp = (from ci in CalendarList where (!ci.allDay && ci.dtendDt >= DateTime.Now && ci.dtstartDt <= DateTime.Now.AddMonths(1)) || (ci.allDay && ci.dtendDt >= nowAllday && ci.dtendDt <= nowAllday.AddMonths(1)) select ci);
                _thisMonthcalendarList.Clear();
                foreach (CalendarBindItem tmpItem in tmp)
                {
                    _thisMonthcalendarList.Add(tmpItem);
                }
                return _thisMonthcalendarList;
            }
        }
        private ObservableCollection<CalendarBindItem> _unExpiredcalendarList = new ObservableCollection<CalendarBindItem>();
        public ObservableCollection<CalendarBindItem> UnExpiredCalendarList  /* include recurring */
        {
            get
            {
                // Any event with a non-empty rrule counts whatever its end. Because && binds
                // tighter than ||, the rest count when a timed event ends now or later, or an
                // all-day event ends today or later.
                IEnumerable<CalendarBindItem> tmp = (from ci in CalendarList where (!String.IsNullOrEmpty(ci.rrule) || (!ci.allDay && ci.dtendDt >= DateTime.Now || ci.allDay && ci.dtendDt >= nowAllday)) select ci);
                _unExpiredcalendarList.Clear();
                foreach(CalendarBindItem tmpItem in tmp)
                {
                    _unExpiredcalendarList.Add(tmpItem);
                }
                return _unExpiredcalendarList;
            }
        }
        private ObservableCollection<CalendarBindItem> _expiredcalendarList = new ObservableCollection<CalendarBindItem>();
        public ObservableCollection<CalendarBindItem> ExpiredCalendarList
        {
            get
            {
                // The negation of the UnExpiredCalendarList filter, so each event falls into
                // exactly one of the two lists, apart from DateTime.Now being read separately by
                // each getter.
                IEnumerable<CalendarBindItem> tmp = (from ci in CalendarList where String.IsNullOrEmpty(ci.rrule) && (!ci.allDay && ci.dtendDt < DateTime.Now || ci.allDay && ci.dtendDt < nowAllday) select ci);
                _expiredcalendarList.Clear();
                foreach(CalendarBindItem tmpItem in tmp)
                {
                    _expiredcalendarList.Add(tmpItem);
                }
                return _expiredcalendarList;
            }
        }
    }


    /// <summary>
    /// One event. Raw values are public fields, which raise no notifications and cannot be WPF
    /// binding targets; the values shown in the UI are notifying properties.
    /// </summary>
    public class CalendarBindItem : BindableBase
    {
        public string calendar_id { get; set; }

        public long _id { get; set; }

        private int _index;
        public int index { get { return _index; } set { this.SetProperty(ref _index, value); } }

        private string _title;
        public string title { get { return _title; } set { this.SetProperty(ref _title, value); } }

        private string _eventLocation;
        public string eventLocation { get { return _eventLocation; } set { this.SetProperty(ref _eventLocation, value); } }

        public long dtstart;
        /// <summary>
        /// dtstartDt and dtendDt are the values the filters in CalendarBindUserItem compare, so
        /// they must be filled for an event to be classified; the long dtstart and dtend are not
        /// read there.
        /// </summary>
        public DateTime dtstartDt;
        public string dtstartUtcStr;
        private string _dtstartStr;
        public string dtstartStr { get { return _dtstartStr; } set { this.SetProperty(ref _dtstartStr, value); } }        

        public long dtend;
        public DateTime dtendDt;
        public string dtendUtcStr;
        private string _dtendStr;
        public string dtendStr { get { return _dtendStr; } set { this.SetProperty(ref _dtendStr, value); } }

        private DateTime _dtendshow;
        public DateTime dtendshow { get { return _dtendshow; } set { this.SetProperty(ref _dtendshow, value); } }

        private string _duration;
        public string duration { get { return _duration; } set { this.SetProperty(ref _duration, value); } }

        private bool _allDay;
        public bool allDay { get { return _allDay; } set { this.SetProperty(ref _allDay, value); } }

        private string _allDayStr;
        public string allDayStr { get { return _allDayStr; } set { this.SetProperty(ref _allDayStr, value); } }

        public string eventTimezone;

        private string _eventTimezoneUI;
        public string eventTimezoneUI { get { return _eventTimezoneUI; } set { this.SetProperty(ref _eventTimezoneUI, value); } }

        private string _description;
        public string description { get { return _description; } set { this.SetProperty(ref _description, value); } }

        public int eventStatus { get; set; }

        public int availability;
        private string _availabilityStr;
        public string availabilityStr { get { return _availabilityStr; } set { this.SetProperty(ref _availabilityStr, value); } }

        public int accessLevel;
        private string _accessLevelStr;
        public string accessLevelStr { get { return _accessLevelStr; } set { this.SetProperty(ref _accessLevelStr, value); } }

        public int selfAttendeeStatus { get; set; }

        private bool _hasAlarm;
        public bool hasAlarm { get { return _hasAlarm; } set { this.SetProperty(ref _hasAlarm, value); } }

        private string _organizer;
        public string organizer { get { return _organizer; } set { this.SetProperty(ref _organizer, value); } }

        private string _rrule;
        public string rrule { get { return _rrule; } set { this.SetProperty(ref _rrule, value); } }

        private string _rruleStr;
        public string rruleStr { get { return _rruleStr; } set { this.SetProperty(ref _rruleStr, value); } }

        private string _attendee;
        public string attendee { get { return _attendee; } set { this.SetProperty(ref _attendee, value); } }

        private string _reminders;
        public string reminders { get { return _reminders; } set { this.SetProperty(ref _reminders, value); } }

        /// <summary>
        /// Structured attendees and reminders are kept in plain list fields beside the attendee and
        /// reminders strings, and raise no change notifications.
        /// </summary>
        public List<CalendarAttendeeItem> attendeeList;
        public List<CalendarReminderItem> reminderList;

    }
}
