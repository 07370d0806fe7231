/*
 * Declares data contracts for data-contract serialization. The Name in each DataMember sets the
 * short key used in the serialized form, and a DataMember with no Name uses the member's own name.
 * CommonContract is a command envelope that carries a command, parameter, status, string payload,
 * memo fields and a GUID. The other classes are records for device build info, installed apps, SMS
 * messages and MMS parts. Some setters fill display-only state: appOnSdcard sets localized
 * location and move labels, and the message-box setters set IsMyMsg.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace DesktopAppWPF.Common.Contracts
{
    #region 设备相关
    [DataContract]
    public class DeviceBuildInfo
    {
        [DataMember(Name = "mdl")]
        public string Model { get; set; }    	//设备型号

        [DataMember(Name = "ser")]
        public string Serial { get; set; }

        [DataMember(Name="ver")]
        public string ReleaseVersion { get; set; }//ro.build.version.release 运行固件版本

        [DataMember(Name = "usb")]
        public bool IsUSBMode { get; set; }

        [DataMember(Name = "dkm")]
        public bool IsDockMode { get; set; }

        /// <summary>
        /// DataContractSerializer does not call constructors, so these defaults only apply to
        /// objects created with new. A deserialized instance that lacks a member keeps null or
        /// false for it.
        /// </summary>
        public DeviceBuildInfo()
        {
            Model = string.Empty;
            Serial = string.Empty;
            ReleaseVersion = string.Empty;
            IsUSBMode = false;
            IsDockMode = false;
        }
    }
    #endregion
    [DataContract]
    public class CommonContract
    {
        /// <summary>
        /// The phone's true value in int flags such as a calendar event's allDay.
        /// </summary>
        public const int YES = 1;

        [DataMember]
        public DeviceCmd Cmd { get; set; }
        [DataMember]
        public CommandParams CmdParam { get; set; }
        [DataMember]
        public CommandStatus CmdStatus { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public string Memo { get; set; }
        [DataMember]
        public string GUID { get; set; }
        /// <summary>
        /// 备用属性1
        /// </summary>
        [DataMember]
        public string Memo1 { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID in the 32-hex-digit "N" format. Deserialized
        /// instances take the GUID from the data instead, because the constructor is skipped.
        /// </summary>
        public CommonContract()
        {
            Cmd = DeviceCmd.UnknownCommand;
            CmdParam = CommandParams.UnknownCommandParam;
            CmdStatus = CommandStatus.Unknown;
            GUID = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// AppendLine adds Environment.NewLine, so the result ends with a line break. Null Memo,
        /// Data or Memo1 values print as empty text.
        /// </summary>
        public override string ToString ()
        {
	        StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("cmd:{0},Param:{1},Status:{2},Memo:{3},Data:{4},Memo1:{5}", Cmd, CmdParam, CmdStatus, Memo, Data,Memo1));      
            return sb.ToString();
        }
    }
    [DataContract]
    public class AndroidApp 
    {
        [DataMember(Name="pkg")]
        public string pkgName {get;set;}

        [DataMember(Name="app")]
        public string appName{get;set;}

        [DataMember(Name="dir")]
        public string apkDir{get;set;}

        [DataMember(Name="lg")]
        public Byte[] appLogo{get;set;}

        [DataMember(Name="cdsz")]
        public long codeSize  {get;set;}

        [DataMember(Name="dsz")]
        public long dataSize  {get;set;}

        [DataMember(Name="csz")]
        public long cacheSize {get; set;} 

        private bool _isAppOnSdcard=false;
        [DataMember(Name = "aos")]
        public bool appOnSdcard 
        {
            get{return _isAppOnSdcard;}
            // Deserialization assigns through this setter, so both labels are filled as soon as
            // "aos" is read. Neither label is a data member, so they are never serialized.
            set
            {
                _isAppOnSdcard = value;
                appLocation = _isAppOnSdcard ? Languages.Resources.SDCard : Languages.Resources.PhoneMemory;
                appMove = _isAppOnSdcard ? Languages.Resources.MoveToInterCard : Languages.Resources.MoveToSDCard;
            }
        }

        [DataMember(Name="asz")]
        public long apkSize{get;set;}

        [DataMember(Name="fit")]
        public string firstInstallTime{get;set;}

        string _version = string.Empty;
        [DataMember(Name="ver")]
        public string version
        {
            // Prefixes the localized label and a space. A null or empty stored value therefore
            // returns only the label and the space. Serialization also reads this getter, so the
            // written "ver" value includes the label.
            get { return Languages.Resources.Version+" "+_version; }
            set { _version = value; }
        }

        [DataMember(Name="sys")]
        public bool bSysApp{get;set;}

        /// <summary>
        /// Not a data member, so it stays null after deserialization until other code sets it.
        /// </summary>
        public BitmapImage appLogoImage { get; set; }

        public string appMove { get; set; }

        public string appLocation { get; set; }

        public AndroidApp()
        {
        }
    }

    [DataContract]
    public class SMSEntry
    {
        [DataMember(Name = "rpp")]
        public string reply_path_present;
        [DataMember(Name = "bd")]
        public string body { get; set; }
        [DataMember(Name = "adr")]
        public string address { get; set; }
        [DataMember(Name = "dt")]
        public string date { get; set; }
        [DataMember(Name = "lt")]
        public long longtime { get; set; }
        [DataMember(Name = "man")]
        public string person { get; set; }
        MsgBox mType;
        [DataMember(Name = "tp")]
        public MsgBox type
        {
            get { return mType; }
            // IsMyMsg becomes true for any value other than MsgBox.Inbox. If "tp" is absent from
            // the data, this setter never runs and IsMyMsg stays false.
            set
            {
                mType = value;
                IsMyMsg = mType == MsgBox.Inbox ? false : true;
            }
        }
        [DataMember(Name = "rd")]   
        public string read { get; set; }
        [DataMember(Name = "tid")]   
        public long threadid { get; set; }
        
        /// <summary>
        /// Not a data member, so it is never serialized.
        /// </summary>
        public string realaddress { get; set; }
        public bool IsMyMsg { get; private set; }

        [DataMember]
        public long id { get; set; }
        [DataMember(Name = "gid")]
        public string guid { get; set; }
        [DataMember(Name = "rcv")]
        public bool isreceived { get; set; }
        [DataMember(Name="ds")]
        public long date_sent { get; set; }

        public SMSEntry()
        { }
    }
    [DataContract]
    public class MMSEntry
    {
        [DataMember(Name = "mid")]
        public int msgId { get; set; }//该彩信附件的Id
        [DataMember(Name = "tp")]
        public string partType { get; set; }//该彩信附件的媒体类型
        [DataMember(Name = "pn")]
        public string partName { get; set; }//该彩信附件的文件名
        [DataMember]
        public string sub { get; set; }//主题
        [DataMember(Name = "dt")]
        public string date { get; set; }
        [DataMember(Name = "lt")]
        public long longtime { get; set; }
        [DataMember(Name = "tid")]
        public long thread_id { get; set; }
        MsgBox mMsgBox;
        [DataMember(Name = "mb")]   
        public MsgBox msgbox
         {
            get
            {
                return mMsgBox ;
            }
            // Same rule as SMSEntry.type: any box other than Inbox marks the part as the user's
            // own, and if "mb" is absent, IsMyMsg stays false.
            set
            {
                mMsgBox = value;
                 IsMyMsg = mMsgBox == MsgBox.Inbox ? false : true;
            }
        }//短信类型
         [DataMember(Name = "sa")]
        public string addr_address1 { get; set; }//发件人地址
         [DataMember(Name = "ra")]
        public string addr_address2 { get; set; }//收件人地址
        [DataMember(Name = "txt")]
        public string part_text1 { get; set; }//该彩信附件的文字
        public bool IsMyMsg
        { get; private set; }
    }
}
