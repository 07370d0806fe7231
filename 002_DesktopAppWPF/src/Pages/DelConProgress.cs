using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// DelConProgress.xaml 的交互逻辑
    /// </summary>
    public partial class DelConProgress : Window
    {
        public int totalNum;
        public int remainNum;
        /// <summary>
        /// Every close path sets this to true, so a caller can tell that the window was closed.
        /// </summary>
        public bool isClose = false;

        /// <summary>
        /// a is the total and b is the number still left to delete. change() runs here so the
        /// window opens showing the current state.
        /// </summary>
        public DelConProgress(int a, int b)
        {
            InitializeComponent();
            this.totalNum = a;
            this.remainNum = b;
            this.change();
        }

        /// <summary>
        /// Done equals total minus remaining, and the percentage uses integer division. For
        /// example, total 7 and remain 2 show "5/7" and 71. Only remain 0 reaches exactly 100,
        /// which swaps in the success text and starts a one-second timer that closes the window once.
        /// </summary>
        public void change()
        {
            ShowNum.Text = (this.totalNum - this.remainNum) + "/" + this.totalNum;
            progress.Value = (this.totalNum - this.remainNum) * 100 / this.totalNum;
            if (progress.Value == 100)
            {
                txtShow.Text = string.Format(DesktopAppWPF.Languages.Resources.SuccessDelCon, totalNum.ToString());
                CloseBtn.Content = DesktopAppWPF.Languages.Resources.Ok;
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                dispatcherTimer.Start();
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            isClose = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            isClose = true;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only a press inside the top 40 pixels, the title row in XAML, drags the window.
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }

    }
}
