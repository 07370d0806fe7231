/*
 * Shows one calendar item at a time in a modal dialog centred on the main window, and lets the
 * user step backward and forward through the list it was given. ShowDlg stores the list and the
 * starting position and binds that item to rootGrid. The flip handler moves mIndex, rebinds and
 * scrolls back to the top. After each move, setFlipBtnStatus enables or disables the two flip
 * buttons from mIndex and the list size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DesktopAppWPF.Languages;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// CalendarItemDetailWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class CalendarItemDetailWindow : Window
    {
        public List<DesktopAppWPF.Model.CalendarBindItem> mItemsList = null;
        public DesktopAppWPF.Model.CalendarBindItem mCurrentItem = null;
        public int mIndex = 0;
        public CalendarItemDetailWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
        }

        /// <summary>
        /// A null list returns without showing anything. index must lie within the list, because
        /// ElementAt throws otherwise.
        /// </summary>
        public void ShowDlg(List<DesktopAppWPF.Model.CalendarBindItem> list, int index)
        {
            if (list == null)
                return;
            mItemsList = list;
            mCurrentItem = list.ElementAt(index);
            rootGrid.DataContext = mCurrentItem;
            mIndex = index;
            setFlipBtnStatus();
            // ShowDialog blocks until the window closes, so the list, item, binding and button
            // states must be set before this call.
            this.ShowDialog();
        }


        
        private void flipBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "lastBtn":
                    mIndex--;
                    break;
                case "nextBtn":
                    mIndex++;
                    break;
                default:break;
            }
            // This assumes setFlipBtnStatus has disabled whichever button would move past either
            // end, because disabled buttons raise no Click.
            mCurrentItem = mItemsList.ElementAt(mIndex);
            rootGrid.DataContext = mCurrentItem;
            detailScrollView.ScrollToTop();
            setFlipBtnStatus();
        }
        /// <summary>
        /// Both buttons start enabled, then the ends are switched off. With 5 items, index 0
        /// disables only lastBtn and index 4 only nextBtn. With a one-item list, index 0 disables
        /// both.
        /// </summary>
        private void setFlipBtnStatus()
        {
            lastBtn.IsEnabled = true;
            nextBtn.IsEnabled = true;
            if (mIndex == 0)
            {
                lastBtn.IsEnabled = false;
                if (mItemsList.Count == 1)
                {
                    nextBtn.IsEnabled = false;
                }
            }
            else if (mIndex == mItemsList.Count - 1)
            {
                nextBtn.IsEnabled = false;
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
    }
}
