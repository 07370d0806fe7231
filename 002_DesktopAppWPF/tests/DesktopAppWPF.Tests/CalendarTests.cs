using System;
using System.Collections.Generic;
using System.Linq;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Model;
using Microsoft.Office.Interop.Outlook;
using UserOutlook;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The calendar jobs with the phone played on loopback, and Outlook's side through
    /// OutlookUtil (Outlook itself is the stand-in in stubs/OutlookInterop).
    /// </summary>
    public class CalendarTests
    {
        /// <summary>
        /// The phone answers the request with success and data as JSON; the app receives it.
        /// </summary>
        private static void Reply<T>(PhoneAgent phone, CommonContract request, T data) where T : class
        {
            phone.SendCommand(new CommonContract
            {
                Cmd = request.Cmd,
                CmdParam = request.CmdParam,
                CmdStatus = CommandStatus.Success,
                GUID = request.GUID,
                Data = data == null ? null : JsonUtils.GetJson(data)
            });
            phone.Receive();
        }

        private static CalendarEventDataStepByStep Chunk(params CalendarItem[] events)
        {
            return new CalendarEventDataStepByStep
            {
                singleUserList = new List<CalendarSingleUserItem> { new CalendarSingleUserItem { _id = "3", name = "Phone", accountName = "me@example.com", accountType = "com.google" } },
                eventItemsList = events.ToList()
            };
        }

        /// <summary>
        /// Listing: Get goes to the phone, and each chunk of its answer comes back parsed, the last
        /// one with no events.
        /// </summary>
        [Fact]
        public void GetListsCalendarsAndEventsInChunks()
        {
            using (PhoneAgent phone = PhoneAgent.Connect())
            {
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Calendar, CmdParam = CommandParams.Get });

                CommonContract request = phone.ReadCommand();
                Assert.Equal(CommandParams.Get, request.CmdParam);
                Reply(phone, request, Chunk(new CalendarItem { _id = 7, calendar_id = "3", title = "Dentist", dtstartStr = "2030/01/02 10:00", dtendStr = "2030/01/02 11:00" }));
                Reply(phone, request, Chunk());

                // Each chunk is handed on by its own event, and they may arrive in either order.
                List<CalendarEventDataStepByStep> chunks = new[] { PhoneAgent.Next(phone.Successes), PhoneAgent.Next(phone.Successes) }.Select(a => (CalendarEventDataStepByStep)a.Obj).ToList();
                Assert.All(chunks, c => Assert.Equal("Phone", c.singleUserList.Single().name));
                Assert.Equal("Dentist", chunks.SelectMany(c => c.eventItemsList).Single().title);
            }
        }

        /// <summary>
        /// The filters and their counts: a recurring event never expires, and This month holds
        /// what has not ended and starts within a month.
        /// </summary>
        [Fact]
        public void FiltersCountAllThisMonthUnexpiredAndExpired()
        {
            DateTime now = DateTime.Now;
            CalendarBindUserItem calendar = new CalendarBindUserItem();
            calendar.CalendarList.Add(new CalendarBindItem { title = "past", dtstartDt = now.AddDays(-3), dtendDt = now.AddDays(-3).AddHours(1) });
            calendar.CalendarList.Add(new CalendarBindItem { title = "past weekly", dtstartDt = now.AddDays(-30), dtendDt = now.AddDays(-30).AddHours(1), rrule = "FREQ=WEEKLY;WKST=SU;BYDAY=MO" });
            calendar.CalendarList.Add(new CalendarBindItem { title = "soon", dtstartDt = now.AddDays(2), dtendDt = now.AddDays(2).AddHours(1) });
            calendar.CalendarList.Add(new CalendarBindItem { title = "next year", dtstartDt = now.AddYears(1), dtendDt = now.AddYears(1).AddHours(1) });

            calendar.refreshNum();

            Assert.Equal(4, calendar.AllNum);
            Assert.Equal("soon", calendar.ThisMonthCalendarList.Single().title);
            Assert.Equal(3, calendar.UnexpiredNum);
            Assert.Equal("past", calendar.ExpiredCalendarList.Single().title);
        }

        /// <summary>
        /// Deleting: the calendar id and the selected event ids go to the phone, and its bare
        /// answer is reported as success.
        /// </summary>
        [Fact]
        public void DeleteSendsTheCalendarAndTheEventIds()
        {
            using (PhoneAgent phone = PhoneAgent.Connect())
            {
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Calendar, CmdParam = CommandParams.Delete }, false, null,
                    new CalendarDeleteContract { _id = "3", idList = new List<string>(), idListStr = "12,15" });

                CommonContract request = phone.ReadCommand();
                CalendarDeleteContract sent = JsonUtils.ParseFromJson<CalendarDeleteContract>(request.Data);
                Assert.Equal("3", sent._id);
                Assert.Equal("12,15", sent.idListStr);
                Assert.False(sent.isAll);
                Reply<object>(phone, request, null);

                Assert.Equal(CommandParams.Delete, PhoneAgent.Next(phone.Successes).Cmd.CmdParam);
            }
        }

        /// <summary>
        /// Removing duplicates: the calendar id goes to the phone, which answers with the events
        /// left.
        /// </summary>
        [Fact]
        public void RemoveDuplicateSendsTheCalendarAndGetsTheEventsLeft()
        {
            using (PhoneAgent phone = PhoneAgent.Connect())
            {
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Calendar, CmdParam = CommandParams.RemoveDuplicate }, false, null,
                    new CalendarRemoveDuplicateContract { calId = "3" });

                CommonContract request = phone.ReadCommand();
                Assert.Equal("3", JsonUtils.ParseFromJson<CalendarRemoveDuplicateContract>(request.Data).calId);
                Reply(phone, request, Chunk(new CalendarItem { _id = 8, calendar_id = "3", title = "Once" }));

                CommandProcessArgs args = PhoneAgent.Next(phone.Successes);
                Assert.Equal(CommandParams.RemoveDuplicate, args.Cmd.CmdParam);
                Assert.Equal("Once", ((CalendarEventDataStepByStep)args.Obj).eventItemsList.Single().title);
            }
        }
        /// <summary>
        /// Import from Outlook: the calendar is read into the events sent to the phone calendar.
        /// </summary>
        [Fact]
        public void OutlookCalendarIsReadForThePhoneCalendar()
        {
            Application outlook = new Application();
            AppointmentItem ap = (AppointmentItem)outlook.CreateItem(OlItemType.olAppointmentItem);
            ap.Subject = "Standup " + Guid.NewGuid();
            ap.Start = new DateTime(2030, 3, 4, 9, 0, 0);
            ap.End = ap.Start.AddMinutes(30);
            ap.ReminderSet = true;
            ap.ReminderMinutesBeforeStart = 10;
            RecurrencePattern rrp = ap.GetRecurrencePattern();
            rrp.RecurrenceType = OlRecurrenceType.olRecursWeekly;
            rrp.DayOfWeekMask = OlDaysOfWeek.olMonday | OlDaysOfWeek.olWednesday;
            rrp.PatternStartDate = ap.Start;
            rrp.Duration = 30;
            ap.Save();
            try
            {
                CalendarItem ci = new OutlookUtil().ExportCalendar("3", "Phone").Single(c => c.title == ap.Subject);

                Assert.Equal("3", ci.calendar_id);
                Assert.Equal("Phone", ci.ownerAccount);
                Assert.Equal(ap.EntryID, ci.EntryID);
                // "UTC" alone in the UTC zone, else with its offset.
                Assert.Matches(@"^UTC([+-]\d\d:\d\d)?$", ci.eventTimezone);
                Assert.Equal(0, ci.allDay);
                Assert.Equal(Utils.convertLocalTimeToUtcTimeStr(ap.Start), ci.dtstartUtcStr);
                Assert.Equal("FREQ=WEEKLY;WKST=SU;BYDAY=MO,WE", ci.rrule);
                Assert.Equal("P1800S", ci.duration);
                Assert.Equal(10, ci.reminderList.Single().minutes);
                Assert.Equal(CalendarReminder.METHOD_ALERT, ci.reminderList.Single().method);
            }
            finally
            {
                ap.Delete();
            }
        }

        /// <summary>
        /// Export to Outlook: the selected events are written as appointments and read back with
        /// their recurrence and reminder.
        /// </summary>
        [Fact]
        public void SelectedEventsAreWrittenToOutlookAndReadBack()
        {
            string title = "Gym " + Guid.NewGuid();
            CalendarBindItem weekly = new CalendarBindItem
            {
                title = title,
                eventLocation = "Club",
                dtstartUtcStr = "2030/03/04 07:00",
                dtendUtcStr = "2030/03/04 08:00",
                rrule = "FREQ=WEEKLY;WKST=SU;BYDAY=TU,TH",
                duration = "P3600S",
                availability = (int)CalendarAvailability.BUSY,
                reminderList = new List<CalendarReminderItem> { new CalendarReminderItem { minutes = 15, method = CalendarReminder.METHOD_ALERT } }
            };
            CalendarBindItem monthly = new CalendarBindItem
            {
                title = title + " monthly",
                dtstartUtcStr = "2030/03/12 07:00",
                rrule = "FREQ=MONTHLY;WKST=SU;BYDAY=2TU",
                duration = "P1800S"
            };

            using (PhoneAgent phone = PhoneAgent.Connect())
            {
                // The second export finds both events in Outlook already and adds nothing.
                for (int i = 0; i < 2; i++)
                {
                    TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Calendar, CmdParam = CommandParams.Export }, false, null,
                        new List<CalendarBindItem> { weekly, monthly });
                    Assert.Equal(CommandParams.Export, PhoneAgent.Next(phone.Successes).Cmd.CmdParam);
                }
                // Nothing went to the phone: the next thing it reads is a later command.
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Calendar, CmdParam = CommandParams.Get });
                Assert.Equal(CommandParams.Get, phone.ReadCommand().CmdParam);
            }

            List<CalendarItem> read = new OutlookUtil().ExportCalendar().Where(c => c.title.StartsWith(title)).ToList();
            try
            {
                Assert.Equal(2, read.Count);
                CalendarItem w = read.Single(c => c.title == title);
                Assert.Equal("Club", w.eventLocation);
                Assert.Equal("2030/03/04 07:00", w.dtstartUtcStr);
                Assert.Equal(weekly.rrule, w.rrule);
                Assert.Equal("P3600S", w.duration);
                Assert.Equal(15, w.reminderList.Single().minutes);
                Assert.Equal(monthly.rrule, read.Single(c => c.title == monthly.title).rrule);
            }
            finally
            {
                Application outlook = new Application();
                foreach (CalendarItem c in read)
                {
                    ((AppointmentItem)outlook.Session.GetItemFromID(c.EntryID)).Delete();
                }
            }
        }
    }
}
