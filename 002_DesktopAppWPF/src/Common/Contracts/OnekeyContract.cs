using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class OnekeyContract
    {
        /// <summary>
        /// The member has no Name, so the wire key is "mCmdList".
        /// </summary>
        [DataMember]
        public List<DeviceCmd> mCmdList { get; set; }

        public OnekeyContract()
        {
            mCmdList = new List<DeviceCmd>();
        }
    }
}
