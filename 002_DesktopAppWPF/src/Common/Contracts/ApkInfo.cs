using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace DesktopAppWPF.Common.Contracts
{
    /// <summary>
    /// The member has no Name, so the wire key is the property name "ApkNameslist". Renaming the
    /// property changes the message.
    /// </summary>
    [DataContract]
    public class ApkNames
    {
        [DataMember]
        public List<string> ApkNameslist { get; set; }

        public ApkNames()
        {
            ApkNameslist = new List<string>();
        }
    }

    [DataContract]
    public class NamePathItem
    {
        /// <summary>
        /// Wire keys are these short Name values. A property can be renamed freely, but each Name
        /// must match the sender.
        /// </summary>
        [DataMember(Name = "pkg")]
        public string pkgName { get; set; }

        [DataMember (Name = "app")]
        public string appName { get; set; }

        [DataMember(Name = "dir")]
        public string apkDir { get; set; }
    }

    [DataContract]
    public class ApkNamePathContract
    {
        [DataMember(Name = "ls")]
        public List<NamePathItem> AppNamePathList { get; set; }

        public ApkNamePathContract()
        {
            AppNamePathList = new List<NamePathItem>();
        }
    }

    /// <summary>
    /// The installed apps the device sends for an APK Get: this list as JSON, then one
    /// length-prefixed icon per app in the same order.
    /// </summary>
    [DataContract]
    public class ApksInfoContract
    {
        [DataMember(Name = "ls")]
        public List<AndroidApp> AppList { get; set; }

        public ApksInfoContract()
        {
            AppList = new List<AndroidApp>();
        }
    }
}
