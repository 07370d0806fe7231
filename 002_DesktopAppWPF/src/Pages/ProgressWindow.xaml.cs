/*
 * Shows one modal progress window whose content binds to a ProgressArg given as its DataContext.
 * As in ProgressIndeterminate, GetInstance closes any open window and builds a new one, and each
 * Show call blocks in ShowDialog until it closes. Static flags set per Show call steer the close
 * button. IsCanceled skips the confirmation, and IsMediaCancel adds a follow-up busy window.
 * delMsgCancel records that the user cancelled, and callers read it through GetCancelValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DesktopAppWPF.Languages;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.Pages
{
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Current window, or null; cleared whenever the window is closed through this class.
        /// </summary>
        private static ProgressWindow _instance;
        /// <summary>
        /// When true, ShowProgress hides CancelBtn, and the close button closes without asking or
        /// sending a cancel command.
        /// </summary>
        private static bool IsCanceled;
        /// <summary>
        /// Reset to false by each Show call. Set to true on the unconfirmed close path, and on the
        /// confirmed path only when IsMediaCancel is set.
        /// </summary>
        private static bool delMsgCancel = false;
        private static bool IsMediaCancel = false;

        private static ProgressWindow GetInstance()
        {
            if (_instance != null)
            {
                _instance.Close();
                _instance = null;
            }
            if (_instance == null)
            {
                _instance = new ProgressWindow();
            }
            return _instance;
        }

        public ProgressWindow()
        {
            this.InitializeComponent();
            // The Show methods set Owner and centring again after construction.
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static bool GetCancelValue()
        {
            return delMsgCancel;
        }

        public static void SetMediaCancel()
        {
            // Turns the flag off; only ShowProgress turns it on.
            IsMediaCancel = false;
        }

        public static void ShowProgress(ProgressArg progress, bool isCancel = false, bool mediaCancel=false)
        {
            try
            {
                IsCanceled = isCancel;
                IsMediaCancel = mediaCancel;
                delMsgCancel = false;
                ProgressWindow progressWnd = GetInstance();
                progressWnd.Owner = Application.Current.MainWindow;
                progressWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // A true isCancel hides the cancel button rather than showing it.
                if (IsCanceled)
                {
                    progressWnd.CancelBtn.Visibility = Visibility.Hidden;
                }
                // Overwrites CurrentItemName on the caller's object before it is bound.
                progress.CurrentItemName = Languages.Resources.Processing;
                progressWnd.DataContext = progress;

                // Blocks until the window closes.
                progressWnd.ShowDialog();
            }
            catch(Exception ex)
            {
                MyDebug.WriteLine("ShowProgress2 err:" + ex.Message);
            }
        }


        /// <summary>
        /// 显示单项进度条窗体
        /// </summary>
        public static void ShowSingleProgress(ProgressArg progress,bool isCancel = false)
        {
            try
            {
                IsCanceled = isCancel;
                // IsMediaCancel is not touched here, so the value from the last ShowProgress or
                // SetMediaCancel call still applies.
                delMsgCancel = false;
                ProgressWindow progressWnd = GetInstance();
                // Hides the overall-progress panel so that only the single item's progress is
                // shown.
                progressWnd.allProgressPanel.Visibility = Visibility.Hidden;
                progressWnd.Owner = Application.Current.MainWindow;
                progressWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                progress.CurrentItemName = Languages.Resources.Processing;
                progressWnd.DataContext = progress;

                progressWnd.ShowDialog();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ShowSingleProgress err:" + ex.Message);
            }
        }

        public static void HideProgress()
        {
            if (_instance != null)
            {
                _instance.Close();
                _instance = null;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Without IsCanceled, the user must confirm; declining leaves the window open.
            if (!IsCanceled)
            {
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt,
                    Languages.Resources.CancelCurrentTaskAreYouSure, true);

                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    TcpSendThread.SendCancelCmdToDevice();
                    this.Close();
                    _instance = null;

                    // ProgressIndeterminate.ShowProgress blocks in ShowDialog, so the Outlook stop
                    // call below runs only after that busy window has closed.
                    if (IsMediaCancel)
                    {
                        delMsgCancel = true;
                        ProgressIndeterminate.ShowProgress(
                            Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait);
                    }
                   UserOutlook.OutlookUtil.StopCalendarExportToOutlook(true);
                }
            }
            else
            {
                // Marks the cancellation with no prompt and no device cancel command, then shows a
                // busy window that blocks this handler until something closes it.
                delMsgCancel = true;

                this.Close();
                _instance = null;
                ProgressIndeterminate.ShowProgress(
                  Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait);
                
            }
        }
    }
}
