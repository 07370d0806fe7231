/*
 * Shows a modal progress dialog centered on the main window in two modes. The general processing
 * mode is kept in _instance and the live-update load mode in _liveUpdateProgress. Each mode binds
 * a caller-supplied ProgressArg after overwriting its CurrentItemName. The show methods block on
 * ShowDialog until the window closes, so the matching hide method has to run from somewhere else.
 * The close button asks for confirmation, sends a cancel command to the device and clears the
 * static references.
 */
using System.Windows;
using System.Windows.Controls;
using DesktopAppWPF.Languages;

namespace DesktopAppWPF.Pages
{
    /// <summary>    
    /// 
    /// 这是一个单进度条的窗口
    ///    
    /// </summary>   
    public partial class SingleProgressWindow : Window
    {
        static SingleProgressWindow _instance = null;

        static SingleProgressWindow _liveUpdateProgress = null;
        /// <summary>
        /// Closes any open general window first, so each call returns a newly created window.
        /// </summary>
        static SingleProgressWindow GetInstance()
        {
            if(_instance != null)
            {
                _instance.Close();
                _instance = null;
            }

            if (_instance == null)
            {
                _instance = new SingleProgressWindow();
            }
            return _instance;
        }

        public static SingleProgressWindow liveUpdateProgress
        {
            get
            {
                return _liveUpdateProgress;
            }
        }


        public SingleProgressWindow()
        {
            InitializeComponent();

            this.Owner = App.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static void ShowProgress(ProgressArg progress)
        {
            var instance = GetInstance();
            instance.Owner = App.Current.MainWindow;
            instance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            instance.windowTitle.Text = Languages.Resources.WarmPrompt;
            progress.CurrentItemName = Languages.Resources.Processing;
            instance.DataContext = progress;
            // ShowDialog blocks this call until HideProgress or the close button closes the
            // window.
            instance.ShowDialog();
        }

        public static void ShowUpdateLoadFileProgress(ProgressArg progress)
        {            
            // A call made while the update window is still open does nothing, so at most one
            // live-update dialog is shown at a time.
            if (_liveUpdateProgress == null)
            {
                _liveUpdateProgress = new SingleProgressWindow();
                _liveUpdateProgress.Owner = App.Current.MainWindow;
                _liveUpdateProgress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _liveUpdateProgress.windowTitle.Text = Languages.Resources.WarmPrompt;
                progress.CurrentItemName = Languages.Resources.LiveUpdateLoad;
                _liveUpdateProgress.DataContext = progress;
                // Blocks until HideUpdateLoadFileProgress or the close button closes the window.
                _liveUpdateProgress.ShowDialog();
            }
        }

        public static void HideUpdateLoadFileProgress()
        {
            if (_liveUpdateProgress != null)
            {
                _liveUpdateProgress.Close();
                _liveUpdateProgress = null;
            }
        }

        public static void HideProgress()
        {
            if(_instance != null)
            {
                _instance.Close();
                _instance = null;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.CancelCurrentTaskAreYouSure, true);
            // mbr is read after the box returns, and only OK cancels; any other result leaves the
            // task running.
            if (MyMessageBox.mbr == MessageBoxResult.OK)
            {
                TcpSendThread.SendCancelCmdToDevice();

                // The update load is stopped whenever a live-update window exists, even when the
                // window being closed is the general one.
                if (_liveUpdateProgress != null)
                {
                    ScanDeviceWnd.StopUpdateLoad();
                }
                this.Close();
                // _instance is cleared no matter which of the two windows was closed.
                _instance = null;
                if (_liveUpdateProgress == this)
                {
                    _liveUpdateProgress = null;
                }

            }
        }
    }
}
