/*
 * Provides a non-modal message window centred on its owner. ShowMsg replaces the text and calls
 * Show only when the window is not flagged as shown or is not visible. The Closing handler clears
 * that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// MessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialog : Window
    {
        public bool IsShow { get; private set; }
        public MessageDialog(Window owener)
        {
            InitializeComponent();
            IsShow = false;
            Owner = owener;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Closing += MessageDialog_Closing;
        }

        void MessageDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsShow = false;
        }

        public void ShowMsg(string info)
        {
            try
            {

                // Dispatcher.Invoke runs the update on the window's own thread, so callers on
                // other threads can use ShowMsg.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    tbMsg.Text = info;
                    if (IsShow == false || this.IsVisible == false)
                    {
                        this.Show();
                        IsShow = true;
                    }


                }));
            }
            catch (Exception err)
            {
                // Any exception from the update or from Show is logged here instead of reaching
                // the caller.
                MyDebug.WriteLine("MessageDialog-->ShowMsg err, err info:" + err);
            }

        }


    }
}
