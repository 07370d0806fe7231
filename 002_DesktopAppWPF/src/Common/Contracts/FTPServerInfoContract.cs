using System.Runtime.Serialization;

namespace DesktopAppWPF.Common.Contracts
{
    /// <summary>
    /// The phone's FTP server, sent in the reply to FileManager/DeviceStorage and DeviceSDStorage.
    /// </summary>
    [DataContract]
    public class FTPServerInfoContract
    {
        [DataMember]
        public string WifiIP { get; set; }

        [DataMember]
        public int CmdPort { get; set; }

        [DataMember]
        public int DataPort { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Pwd { get; set; }
    }
}
