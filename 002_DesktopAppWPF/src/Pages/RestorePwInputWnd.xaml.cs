/*
 * Password prompt for a protected backup. The opener passes in the stored password value. OK
 * closes the window only when Utils.GetStringMD5 of the trimmed input equals the trimmed stored
 * value, and it leaves the static mbr as OK. Closing any other way leaves mbr as None.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for RestorePwInputWnd.xaml
    /// </summary>
    public partial class RestorePwInputWnd : Window
    {
        public static MessageBoxResult mbr = MessageBoxResult.None;
        private string  password="";
        public RestorePwInputWnd()
        {
            // mbr is static, so it is reset on each construction to stop an earlier dialog's OK
            // from carrying over.
            mbr = MessageBoxResult.None;
            InitializeComponent();
            mInputPassword.Focus();
        }

        public RestorePwInputWnd(Window wnd,string pw)
        {
            mbr = MessageBoxResult.None;
            InitializeComponent();
            mInputPassword.Focus();
            this.Owner = wnd;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            password = pw;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mbr = MessageBoxResult.None;
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only input is ignored without a message.
            if (mInputPassword.Password == null || string.IsNullOrEmpty(mInputPassword.Password.Trim()))
            {               
                return;
            }

            if (Utils.GetStringMD5(mInputPassword.Password.Trim()).CompareTo(password.Trim()) != 0)
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PasswordWrong, true);
                return;
            }
            mbr = MessageBoxResult.OK;
            Close();
        }
    }
}
