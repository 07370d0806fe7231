using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF
{
    /// <summary>
    /// A connection or transfer event raised by TcpSendThread and the command processors.
    /// </summary>
    public class TransferEventArgs
    {
        public enum TransferEventType
        {
            AcceptConnect,
            BackupCompare,
            ConnectBusy,
            ConnectDone,
            ConnectError,
            ConnectTimeout,
            DeviceOffline,
            Disconnect,
            RefuseConnect,
            RestorePrepare,
            SendCmdDone,
            SendCmdError
        }

        public TransferEventType EventType { get; set; }
        public string EventContent { get; set; }
        public CommonContract RefCmd { get; set; }
    }

    /// <summary>
    /// A command's outcome: on success Obj holds the result object, on failure the reason text.
    /// </summary>
    public class CommandProcessArgs
    {
        public CommonContract Cmd { get; set; }
        public object Obj { get; set; }
    }
}
