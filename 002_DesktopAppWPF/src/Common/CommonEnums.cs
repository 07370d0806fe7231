namespace DesktopAppWPF.Common
{
    // These enums travel to and from the phone agent as numbers (CommonContract, SMSEntry,
    // OnekeyContract), declared here once.

    public enum DeviceCmd
    {
        UnknownCommand = 0,
        Connecting = 1,
        AcceptConnect = 2,
        RefuseConnect = 3,
        AcceptConnectTimeout = 4,
        Disconnect = 5,
        DeviceCloseSocket = 6,
        DeviceOffline = 7,
        System = 8,
        Calendar = 9,
        Contact = 10,
        ContactGroup = 11,
        CallLog = 12,
        ContactFav = 13,
        AddToGroup = 14,
        Message = 15,
        MmsAttachment = 16,
        APK = 17,
        Music = 18,
        Video = 19,
        Picture = 20,
        OneKey = 21,
        Desktop = 22,
        FileManager = 23
    }

    public enum CommandParams
    {
        UnknownCommandParam = 0,
        Get = 1,
        Add = 2,
        Edit = 3,
        Delete = 4,
        Import = 5,
        Export = 6,
        Sync = 7,
        RemoveDuplicate = 8,
        BackupPrepare = 9,
        RestorePrepare = 10,
        BackupApks = 11,
        CheckRestoreDone = 12,
        GetAccount = 13,
        DeleteInvalidIcon = 14,
        DeviceStorage = 15,
        DeviceSDStorage = 16,
        SdFolders = 17
    }

    public enum CommandStatus
    {
        Unknown = 0,
        Success = 1,
        Fail = 2,
        Canceled = 3
    }

    /// <summary>
    /// The flag byte after each file frame: 1 goes on, 3 cancels.
    /// </summary>
    public enum ResCmdStatus
    {
        Cancel = 3
    }

    /// <summary>
    /// SMS/MMS folder ("tp", "mb"), in the phone's numbering (MessagePage MESSAGE_TYPE_*).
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

    public enum LogType
    {
        Normal
    }
}
