/*
 * Defines small models for the contact page: field types that pair an Android type code with a
 * display name, selectable group nodes, a group collection that reports the selected titles, and
 * the nodes of the contact tree, each built with its own child list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DesktopAppWPF.Common.Contracts
{
    /// <summary>
    /// 联系人字段类型：Android 类型代码和显示名称
    /// </summary>
    public class ContactType
    {
        public ContactType(int key, string value)
        {
            Key = key;
            Value = value;
        }

        public int Key { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>
    /// 分组多选框中的一个分组
    /// </summary>
    public class Node : BindableBase
    {
        public Node(string title, long groupId, string systemId)
        {
            Title = title;
            GROUP_ID = groupId;
            SYSTEM_ID = systemId;
        }

        public string Title { get; set; }

        public long GROUP_ID { get; set; }

        public string SYSTEM_ID { get; set; }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return this._IsSelected; }
            // The name "IsSelected" is passed as a string, so it must be changed along with the
            // property if the property is renamed.
            set { this.SetProperty(ref this._IsSelected, value, "IsSelected"); }
        }
    }

    /// <summary>
    /// 分组列表；ToString 给出选中分组的名称，以","分隔
    /// </summary>
    public class ObservableNodeList : ObservableCollection<Node>
    {
        public override string ToString()
        {
            // For example, the nodes "Family" (selected), "Work" and "Friends" (selected) give
            // "Family,Friends". With no node selected, the result is the empty string.
            return string.Join(",", this.Where(node => node.IsSelected).Select(node => node.Title));
        }
    }

    /// <summary>
    /// 联系人左侧树的节点。Ptype: "1" 顶层, "2" 账户, "3" 分组或未分组
    /// </summary>
    public class PhoneItemType
    {
        /// <summary>
        /// The five-argument form sets GID to 0.
        /// </summary>
        public PhoneItemType(int count, string pname, string ptype, string paccount, string paccount_type)
            : this(count, pname, ptype, paccount, paccount_type, 0)
        {
        }

        public PhoneItemType(int count, string pname, string ptype, string paccount, string paccount_type, long gid)
        {
            Count = count;
            Pname = pname;
            Ptype = ptype;
            Paccount = paccount;
            Paccount_type = paccount_type;
            GID = gid;
            // Children starts empty and cannot be reassigned from outside, so child nodes are
            // added to this list.
            Children = new List<PhoneItemType>();
        }

        public int Count { get; set; }

        public string Pname { get; set; }

        public string Ptype { get; set; }

        public string Paccount { get; set; }

        public string Paccount_type { get; set; }

        public long GID { get; set; }

        public List<PhoneItemType> Children { get; private set; }
    }
}
