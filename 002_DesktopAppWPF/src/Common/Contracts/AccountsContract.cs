using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DesktopAppWPF.Common.Contracts
{
    /// <summary>
    /// The phone's contact and calendar accounts, the reply to {OneKey, GetAccount}.
    /// </summary>
    [DataContract]
    public class AccountsContract
    {
        [DataMember]
        public List<ContactAccount> mCtuList { get; set; }

        [DataMember]
        public List<CalendarSingleUserItem> mCluList { get; set; }
    }
}
