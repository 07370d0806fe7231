// Stand-in for Microsoft Outlook's COM interop (Outlook is a host program not available here): the enumerations, with Outlook's numeric values.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
        olFolderContacts = 10
    }

    public enum OlItemType
    {
        olAppointmentItem = 1,
        olContactItem = 2
    }

    public enum OlSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2
    }

    public enum OlBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2
    }

    /// <summary>
    /// Outlook also defines olMeeting (1) for meetings; this stub leaves it out.
    /// </summary>
    public enum OlMeetingStatus
    {
        olNonMeeting = 0,
        olMeetingReceived = 3,
        olMeetingCanceled = 5,
        olMeetingReceivedAndCanceled = 7
    }

    public enum OlRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    public enum OlDaysOfWeek
    {
        olSunday = 1,
        olMonday = 2,
        olTuesday = 4,
        olWednesday = 8,
        olThursday = 16,
        olFriday = 32,
        olSaturday = 64
    }

    public enum OlMeetingRecipientType
    {
        olRequired = 1
    }

    public enum OlSaveAsType
    {
        olVCard = 6
    }
}
