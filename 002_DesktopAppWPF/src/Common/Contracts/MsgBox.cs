namespace DesktopAppWPF.Common.Contracts
{
    /// <summary>
    /// The box of a message, as the phone numbers it in "tp" and "mb" (the Android SMS types that
    /// MessagePage's MESSAGE_TYPE_* constants list).
    /// </summary>
    public enum MsgBox
    {
        All = 0,
        Inbox = 1,
        Sent = 2,
        Draft = 3,
        Outbox = 4,
        Failed = 5,
        QUEUED = 6
    }
}
