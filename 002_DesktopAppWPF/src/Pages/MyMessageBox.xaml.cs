/*
 * Shows the app's custom message boxes through static calls and reports the button that closed
 * them in the static field mbr. Most calls go through GetInstance, which closes any box it is
 * tracking and builds a fresh one owned by the main window, so at most one tracked box is open and
 * each new call replaces the last one, such as a wait box. The Show methods differ in title, text,
 * which buttons are visible and whether the box is modal. Each button handler sets mbr, closes the
 * window and drops the tracked instance. ShowUpdateMsgBox builds its own untracked window instead.
 */
using System;
using System.Windows;

namespace DesktopAppWPF.Pages {
    
    public partial class MyMessageBox : System.Windows.Window {

        /// <summary>
        /// The box GetInstance handed out last; cleared by the button handlers and CloseMsgBox.
        /// </summary>
        private static MyMessageBox _instance;
        /// <summary>
        /// Result of the last box: OK from the middle or OK button, Cancel from the close or Cancel
        /// button. With a modeless Show the caller returns before any click, so it gets the value
        /// as it was before the box opened.
        /// </summary>
        public static MessageBoxResult mbr;

        /// <summary>
        /// Closing the old box first means a second call never leaves two tracked boxes open.
        /// </summary>
        private static MyMessageBox GetInstance()
        {
            if (_instance != null)
            {
                _instance.Close();
                _instance = null;
            }

            if (_instance == null)
            {
                try
                {
                    _instance = new MyMessageBox();
                    _instance.Owner = Application.Current.MainWindow;
                    _instance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch (Exception ex)
                {
                    // If construction fails, null is returned. The caller's own catch then
                    // swallows the failure and returns mbr: None from ShowOkCancelMsgBox, the
                    // previous result from the others.
                    DesktopAppWPF.Common.MyDebug.WriteLine("GetInstance err:" + ex.Message);
                }
            }
            return _instance;
        }
        public MyMessageBox()
        {
            InitializeComponent();
        }
        /// 显示固件更新提示
        public static MessageBoxResult ShowUpdateMsgBox(string title, string showText, string ver)
        {
            // Reset before showing, because mbr is shared by all boxes.
            mbr = MessageBoxResult.None;
            try
            {
                // Built directly rather than through GetInstance, so it neither closes the tracked
                // box nor can be closed by CloseMsgBox.
                MyMessageBox msgBox = new MyMessageBox();
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgBox.windowTitle.Text = title;
                msgBox.windowMessage.Text = showText;
                msgBox.windowMessage.TextAlignment = System.Windows.TextAlignment.Left;
                msgBox.versionMsg.Visibility = Visibility.Visible;
                msgBox.versionMsg.Text = DesktopAppWPF.Languages.Resources.Version + ver;
                msgBox.MouseMidButton.Visibility = Visibility.Hidden;
                msgBox.MouseOkButton.Visibility = Visibility.Visible;
                msgBox.MouseCancelButton.Visibility = Visibility.Visible;

                msgBox.MouseOkButton.Content = DesktopAppWPF.Languages.Resources.Ok;
                msgBox.MouseCancelButton.Content = DesktopAppWPF.Languages.Resources.Cancel;

                // Always modal; blocks until the box is closed.
                msgBox.ShowDialog();
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("ShowUpdateMsgBox err:" + ex.Message);
            }
            // The value is set by whichever button closed the box. If the box closed otherwise or
            // ShowDialog failed, this is None.
            return mbr;
        }

        /// <summary>
        /// Only the middle button, labelled Ok, is set up here; mbr is not reset, so closing the
        /// box without a button returns the previous result.
        /// </summary>
        public static MessageBoxResult ShowOkMsgBox(string title, string showText, bool isModalDialog = true)
        {
            try
            {
                MyMessageBox msgBox = GetInstance();
                msgBox.windowTitle.Text = title;
                msgBox.windowMessage.Text = showText;
                msgBox.MouseMidButton.Content = DesktopAppWPF.Languages.Resources.Ok;
                if (isModalDialog)
                {
                    msgBox.ShowDialog();
                }
                else
                {
                    msgBox.Show();
                }
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("ShowOkMsgBox err:" + ex.Message);
            }
            return mbr;
        }

        public static MessageBoxResult ShowCancelBox(string title, string showText, bool isModalDialog = true)
        {
            try
            {
                MyMessageBox msgBox = GetInstance();
                msgBox.windowTitle.Text = title;
                msgBox.windowMessage.Text = showText;
                msgBox.MouseMidButton.Content = DesktopAppWPF.Languages.Resources.Cancel;

                // Hiding the close button leaves the middle button for dismissing the box.
                msgBox.CloseButton.Visibility = Visibility.Hidden;
                if (isModalDialog)
                {
                    msgBox.ShowDialog();
                }
                else
                {
                    msgBox.Show();
                }
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("ShowCancelBox err:" + ex.Message);
            }
            return mbr;
        }

        /// <summary>
        /// The middle and close buttons are hidden, so the box is closed by CloseMsgBox or by the
        /// next Show call, which closes the tracked box first; a modal one blocks its caller until
        /// then.
        /// </summary>
        public static MessageBoxResult ShowWaitBox(string title, string showText, bool isModalDialog = true)
        {
            try
            {
                MyMessageBox msgBox = GetInstance();
                msgBox.windowTitle.Text = title;
                msgBox.windowMessage.Text = showText;
                msgBox.MouseMidButton.Visibility = Visibility.Hidden;
                msgBox.CloseButton.Visibility = Visibility.Hidden;
                if (isModalDialog)
                {
                    msgBox.ShowDialog();
                }
                else
                {
                    msgBox.Show();
                }
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("ShowWaitBox err:" + ex.Message);
            }
            return mbr;
        }

        public static MessageBoxResult ShowOkCancelMsgBox(string title, string showText, bool isModalDialog = true)
        {
            // Reset so that a modeless call returns None at once.
            mbr = MessageBoxResult.None;
            try
            {
                MyMessageBox msgBox = GetInstance();
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgBox.windowTitle.Text = title;
                msgBox.windowMessage.Text = showText;
                msgBox.MouseMidButton.Visibility = Visibility.Hidden;
                msgBox.MouseOkButton.Visibility = Visibility.Visible;
                msgBox.MouseCancelButton.Visibility = Visibility.Visible;

                msgBox.MouseOkButton.Content = DesktopAppWPF.Languages.Resources.Ok;
                msgBox.MouseCancelButton.Content = DesktopAppWPF.Languages.Resources.Cancel;
                if (isModalDialog)
                {
                    msgBox.ShowDialog();
                }
                else
                {
                    msgBox.Show(); 
                }
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("ShowOkCancelMsgBox err:" + ex.Message);
            }
            return mbr;
        }
        //一键账户登陆提示
        public static MessageBoxResult ShowOnekeyAccountMsgBox(string title, string showText)
        {

            // Always modal, with the message left-aligned and an 18-unit right margin; mbr is not
            // reset first, so a close without a button returns the last result.
            try
            {
                MyMessageBox msgBox = GetInstance();
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgBox.windowTitle.Text = title;
                msgBox.windowMessage.Text = showText;
                msgBox.windowMessage.TextAlignment = System.Windows.TextAlignment.Left;
                msgBox.windowMessage.Margin = new Thickness(0,0,18,0);
                msgBox.MouseMidButton.Visibility = Visibility.Hidden;
                msgBox.MouseOkButton.Visibility = Visibility.Visible;
                msgBox.MouseCancelButton.Visibility = Visibility.Visible;

                msgBox.MouseOkButton.Content = DesktopAppWPF.Languages.Resources.Ok;
                msgBox.MouseCancelButton.Content = DesktopAppWPF.Languages.Resources.Cancel;

                msgBox.ShowDialog();
            }
            catch (Exception ex)
            {
                DesktopAppWPF.Common.MyDebug.WriteLine("ShowOkCancelMsgBox err:" + ex.Message);
            }
            return mbr;
        }

        /// <summary>
        /// GetInstance closes the tracked box and returns a fresh one, which is closed here too, so
        /// afterwards no tracked box is open and mbr is None.
        /// </summary>
        public static void CloseMsgBox()
        {
            MyMessageBox msgBox = GetInstance();
            if (msgBox != null)
            {
                mbr = MessageBoxResult.None;
                msgBox.windowMessage.Text = "";
                msgBox.Close();
                _instance = null;
            }
        }

        /// <summary>
        /// The title-bar close counts as Cancel.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mbr = MessageBoxResult.Cancel;
            this.Close();
            _instance = null;
        }

        /// <summary>
        /// The middle button counts as OK whatever its label.
        /// </summary>
        private void MidButton_Click(object sender, RoutedEventArgs e)
        {
            mbr = MessageBoxResult.OK;
            this.Close();
            _instance = null;
        }

        private void MouseOkButton_Click(object sender, RoutedEventArgs e)
        {
            mbr = MessageBoxResult.OK;
            this.Close();
            _instance = null;
        }

        private void MouseCancelButton_Click(object sender, RoutedEventArgs e)
        {
            mbr = MessageBoxResult.Cancel;
            this.Close();
            _instance = null;
        }
    }
}
