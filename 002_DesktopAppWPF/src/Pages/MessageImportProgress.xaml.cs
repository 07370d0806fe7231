/*
 * Runs a modal progress dialog for importing a fixed number of messages: each ShowProgress(true)
 * call advances a counter shown through DataContext, and the window closes itself with
 * DialogResult true once the bar reaches that number. Only the cancel button sets
 * needCancelProgress, which tells a cancel apart from completion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// MessageImportProgress.xaml 的交互逻辑
    /// </summary>
    public partial class MessageImportProgress : Window
    {
        ProgressArg mProgress = new ProgressArg();
        public bool isClosed = true;
        public  bool needCancelProgress = true;
        int count;
        public MessageImportProgress(int msgcount)
        {
            InitializeComponent();
            // Clears the initializer's true, so only Cancel_Click sets it again.
            needCancelProgress = false;
            count = msgcount;
        }
        public void ShowProgress(Boolean progress)
        {
            if (progress)
            {
                // False calls change nothing; for example, with count 5, the third true call gives
                // "3/5".
                mProgress.CurrentProgressValue++;
                mProgress.TotalProgressValue = count;
                msgsendPBar.Maximum = count;
                mProgress.Infor = mProgress.CurrentProgressValue + "/" + count;
                this.DataContext = mProgress;
            }
        }
        #region binding event
        private void msgsendPBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ProgressBar pb = sender as ProgressBar;
            // Closes once the bar equals count, for example 5 of 5.
            if (pb.Value == count)
            {
                isClosed = true;
                this.DialogResult = true;
                this.Close();
            }           
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            isClosed = true;
            needCancelProgress = true;
            this.Close();
       }
        #endregion

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only the top 40 units act as a drag area.
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Cancel, this leaves needCancelProgress and DialogResult unchanged.
            this.Close(); 
        }
    }
}
