// Stand-in for Microsoft Outlook's COM interop (Outlook is a host program not available here): appointments, their recurrence and their recipients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class AppointmentItem : IStoredItem
    {
        private RecurrencePattern pattern;

        /// <summary>
        /// Given at the first Save.
        /// </summary>
        public string EntryID { get; private set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// No user is signed in here, so no one organizes the appointment.
        /// </summary>
        public string Organizer { get; }
        public bool AllDayEvent { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeZone StartTimeZone { get; } = TimeZone.Local();
        public OlSensitivity Sensitivity { get; set; }
        public OlBusyStatus BusyStatus { get; set; }
        /// <summary>
        /// No meeting request ever arrives here, so every item is a plain appointment.
        /// </summary>
        public OlMeetingStatus MeetingStatus { get; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public Recipients Recipients { get; private set; } = new Recipients();

        public bool IsRecurring
        {
            get { return pattern != null; }
        }

        /// <summary>
        /// Makes the appointment recurring, with an empty pattern, the first time it is called.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (pattern == null)
            {
                pattern = new RecurrencePattern();
            }
            return pattern;
        }

        /// <summary>
        /// There is no mail transport here, so no invitation leaves; the recipients stay on the item.
        /// An appointment without recipients is no meeting and can't be sent.
        /// </summary>
        public void Send()
        {
            if (Recipients.Count == 0)
            {
                throw new InvalidOperationException("This item is not a meeting and can't be sent.");
            }
        }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Store.NewEntryID();
            }
            Store.Put(this);
        }

        public void Delete()
        {
            Store.Remove(EntryID);
        }

        IStoredItem IStoredItem.Copy()
        {
            AppointmentItem copy = (AppointmentItem)MemberwiseClone();
            copy.Recipients = Recipients.Copy();
            copy.pattern = pattern == null ? null : pattern.Copy();
            return copy;
        }
    }

    public class TimeZone
    {
        private TimeZone(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Display name in the form "(UTC+08:00) China Standard Time", or "(UTC) Coordinated
        /// Universal Time" for the UTC zone, as Windows names them.
        /// </summary>
        public string Name { get; }

        internal static TimeZone Local()
        {
            if (TimeZoneInfo.Local.StandardName == TimeZoneInfo.Utc.StandardName)
            {
                return new TimeZone("(UTC) Coordinated Universal Time");
            }
            TimeSpan offset = TimeZoneInfo.Local.BaseUtcOffset;
            return new TimeZone("(UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh\\:mm") + ") " + TimeZoneInfo.Local.StandardName);
        }
    }

    public class RecurrencePattern
    {
        public OlRecurrenceType RecurrenceType { get; set; }
        public OlDaysOfWeek DayOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        public int Instance { get; set; }
        /// <summary>
        /// Minutes.
        /// </summary>
        public int Duration { get; set; }
        public DateTime PatternStartDate { get; set; }
        public DateTime PatternEndDate { get; set; }
        public bool NoEndDate { get; set; }

        internal RecurrencePattern Copy()
        {
            return (RecurrencePattern)MemberwiseClone();
        }
    }

    public class Recipients : IEnumerable
    {
        private List<Recipient> list = new List<Recipient>();

        public int Count
        {
            get { return list.Count; }
        }

        public Recipient Add(string name)
        {
            Recipient recipient = new Recipient(name);
            list.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        internal Recipients Copy()
        {
            return new Recipients { list = list.Select(r => r.Copy()).ToList() };
        }
    }

    public class Recipient
    {
        /// <summary>
        /// There is no address book: an SMTP address stands for itself as a one-off entry, and a
        /// bare display name has no address and does not resolve.
        /// </summary>
        internal Recipient(string name)
        {
            Name = name;
            if (name.Contains("@"))
            {
                Address = name;
                AddressEntry = new AddressEntry();
            }
        }

        public string Name { get; }
        public string Address { get; }
        public int Type { get; set; }
        public AddressEntry AddressEntry { get; }

        public bool Resolve()
        {
            return AddressEntry != null;
        }

        internal Recipient Copy()
        {
            return (Recipient)MemberwiseClone();
        }
    }

    public class AddressEntry
    {
        internal AddressEntry()
        {
        }

        /// <summary>
        /// There is no Exchange server here.
        /// </summary>
        public ExchangeUser GetExchangeUser()
        {
            return null;
        }
    }

    public class ExchangeUser
    {
        private ExchangeUser()
        {
        }

        public string PrimarySmtpAddress { get; }
    }
}
