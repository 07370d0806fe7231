/*
 * Shows one modal, indeterminate busy window over the main window and keeps it in the static
 * _instance. Every Show method goes through GetInstance, which closes any window already up and
 * builds a fresh one. It then blocks in ShowDialog until that window closes. The window closes
 * through HideProgress, the Close or Cancel buttons, or, in the timed ShowWaitProgress overload,
 * the shared DispatcherTimer tick, and each of these sets _instance back to null. The static
 * IsCancel flag, set by the Show call, decides whether a button press first asks for confirmation
 * and sends a cancel command to the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using DesktopAppWPF.Common;
using DesktopAppWPF.Languages;

namespace DesktopAppWPF.Pages
{
    public partial class ProgressIndeterminate : Window
    {
        /// <summary>
        /// The window currently shown, or null when none is; static so the static Show, Hide and
        /// EnableCancelBtn calls can reach it.
        /// </summary>
        private static ProgressIndeterminate _instance = null;
        /// <summary>
        /// Set by each Show call that takes isCancel and read by both click handlers; the
        /// argument-free ShowWaitProgress leaves it at its last value.
        /// </summary>
        private static bool IsCancel = false;
        /// <summary>
        /// Shared by all instances; each constructor replaces it, so it belongs to the most
        /// recently built window.
        /// </summary>
        private static DispatcherTimer timer;

        private static ProgressIndeterminate GetInstance()
        {
            // Closing first means a second Show call replaces the window instead of stacking two
            // dialogs; after this the null check below is always true.
            if(_instance != null)
            {
                _instance.Close();
                _instance = null;
            }
            if (_instance == null)
            {
                _instance = new ProgressIndeterminate();
            }
            return _instance;
        }

        public ProgressIndeterminate()
        {
            this.InitializeComponent();
            // The old timer is stopped before being replaced, because its Tick handler closes
            // whatever _instance is current and would otherwise close the new window.
            if (timer != null)
            {
                timer.Stop();
            }
            timer = new DispatcherTimer();
            // One minute by default; only the timed ShowWaitProgress overload changes this and
            // starts the timer.
            timer.Interval = new TimeSpan(0,1,0);
            timer.Tick += DisaptherTimer_Tick;
        }

        public static void ShowProgress(string title, string showText, bool isCancel = false, bool stopCancel = false)
        {
            try
            {
                ProgressIndeterminate progress = GetInstance();
                ProgressIndeterminate.IsCancel = isCancel;
                progress.Owner = Application.Current.MainWindow;
                progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                progress.windowMessage.Text = showText;

                progress.myGrid.Background = null; 
                progress.CloseButton.Visibility = Visibility.Hidden;
                if(stopCancel)
                {
                    // Cancel stays visible but greyed out until EnableCancelBtn turns it back on.
                    progress.CancelButton.IsEnabled = false;
                }
                // Blocks the caller until the window closes.
                progress.ShowDialog();
            }
            catch(Exception ex)
            {
                MyDebug.WriteLine("ShowProgress err:" + ex.Message);
            }
        }

        public static void ShowWaitProgress()
        {
            try
            {
                ProgressIndeterminate progress = GetInstance();
                progress.Owner = Application.Current.MainWindow;
                progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                progress.windowMessage.Text = Languages.Resources.LoadingPleaseWait;

                progress.myGrid.Background = null;
                progress.CloseButton.Visibility = Visibility.Hidden;
                // Both buttons are hidden, so the user has no button to close it; HideProgress or
                // a later Show call has to do it.
                progress.CancelButton.Visibility = Visibility.Hidden;
                progress.ShowDialog();
                	
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ShowWaitProgress err:" + ex.Message);
            }
        }

        public static void EnableCancelBtn()
        {
            if (_instance != null)
            {
                // Does nothing when no window is shown.
                _instance.CancelButton.IsEnabled = true;
            }
        }

        public static void ShowWaitProgress(string title, string showText, bool isCancel = false, int seconds = 3600)
        {
            try
            {
                ProgressIndeterminate progress = GetInstance();
                // Taken after GetInstance, so this is the timer that the new window's constructor
                // created.
                DispatcherTimer progressTimer = timer;
                ProgressIndeterminate.IsCancel = isCancel;
                progress.Owner = Application.Current.MainWindow;
                progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                progress.windowMessage.Text = showText;

                progress.myGrid.Background = null;
                progress.CloseButton.Visibility = Visibility.Hidden;
                progress.CancelButton.Visibility = Visibility.Hidden;
                // The seconds become the auto-close delay: the default 3600 gives one hour, and 5
                // gives five seconds.
                progressTimer.Interval = new TimeSpan(0, 0, seconds);
                progressTimer.Start();
                progress.ShowDialog();
                // Stops the countdown once the dialog has closed by any route, not only by the
                // tick.
                progressTimer.Stop();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ShowWaitProgress err:" + ex.Message);
            }
        }

        public static void HideProgress()
        {
            // Does nothing when no window is shown; clearing _instance lets the next Show build a
            // new window.
            if (_instance != null)
            {
                _instance.Close();
                _instance = null;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // With IsCancel set, the user must confirm, and only then is the device told to
            // cancel; answering Cancel in the prompt leaves the window open.
            if(IsCancel)
            {
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt,
                    Languages.Resources.CancelCurrentTaskAreYouSure, true);
                // The prompt's answer is read from the static MyMessageBox.mbr after the call
                // returns.
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    TcpSendThread.SendCancelCmdToDevice();
                    this.Close();
                    _instance = null;
                }
            }
            else
            {
                this.Close();
                _instance = null;
                
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Same confirmation and device-cancel logic as CloseButton_Click.
            if (IsCancel)
            {
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt,
                    Languages.Resources.CancelCurrentTaskAreYouSure, true);
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    TcpSendThread.SendCancelCmdToDevice();
                    this.Close();
                    _instance = null;
                }
            }
            else
            {
                this.Close();
                _instance = null;
                
            }
        }

        private void DisaptherTimer_Tick(object sender, EventArgs e)
        {
            // Closes whichever window is current when the countdown elapses; the null check covers
            // a window already closed another way.
            if (_instance != null)
            {
                timer.Stop();
                _instance.Close();
                _instance = null;
            }
        }
    }
}
