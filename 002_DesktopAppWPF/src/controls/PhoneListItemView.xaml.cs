/*
 * Shows one phone category as a count and a name. Setting contactTab stores the item, moves the
 * count's left margin to 18 for Ptype "2" or 28 for "3" and leaves it as it was for any other
 * type, then fills both text blocks. The item must not be null, and neither may its Ptype or
 * Pname.
 */
using DesktopAppWPF.Common.Contracts;
using System.Windows;
using System.Windows.Controls;

namespace DesktopAppWPF.controls
{
    /// <summary>
    /// PhoneListItemView.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneListItemView : UserControl
    {
        
        public PhoneListItemView()
        {
            InitializeComponent();
        }
        private PhoneItemType contacttab;
        public PhoneItemType contactTab
        {
            get { return contacttab; }
            set
            {
                contacttab= value;
                // Equals on a null Ptype throws, so the item must carry a type; the margin is set
                // only for "2" and "3" and otherwise keeps its XAML or earlier value.
                if (contactTab.Ptype.Equals("2"))
                {
                    ContactsCount.Margin = new Thickness(18, 0, 0, 0);
                }
                else if (contactTab.Ptype.Equals("3"))
                {
                    ContactsCount.Margin = new Thickness(28, 0, 0, 0);
                }
                ContactsCount.Text = contacttab.Count.ToString();
                ContactsType.Text = contacttab.Pname;
            }
        }
    }
}
