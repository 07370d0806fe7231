/*
 * Wraps a list of long raw contact ids under the serialized name rid, starting empty; ExpInfo
 * nests it under its own rid key.
 */
#region 命名空间：using 引用
using System.Collections.Generic;
using System.Runtime.Serialization;
#endregion

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class RawidList
    {
        [DataMember (Name="rid")]
        public List<long> rawIDs { get; set; }

        public RawidList()
        {
            rawIDs = new List<long>();
        }
    }
}
