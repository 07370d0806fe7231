/*
 * Shows the outcome of a batch SMS send in a dialog. The caller hands over the batch with
 * SetSendMsg, then calls ShowProgress once per reported step and UpdateSendMsg with each status
 * update from the device. The message count captured in SetSendMsg bounds the progress counter.
 * When the progress bar reaches that count, it decides whether the all-sent message or the success
 * and failure tallies appear. Clicking a run tagged "retry" in the result list requeues that
 * group's last message and sends it again over TCP.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// MessageSendResult.xaml 的交互逻辑
    /// </summary>
    public partial class MessageSendResult : Window
    {
        /// <summary>
        /// Starts true and turns false only when SetSendMsg loads a batch; Close_Click sets it
        /// back, so a caller can tell whether results are still being shown.
        /// </summary>
        public bool isClosed = true;
        /// <summary>
        /// Size of the batch, set in SetSendMsg; it is the upper bound for ShowProgress and the
        /// target value checked in msgsendPBar_ValueChanged.
        /// </summary>
        private int count;
        private MessageContract mSendMessages = new MessageContract();
        private ProgressArg mProgress = new ProgressArg();
        public MessageSendResult()
        {
            InitializeComponent();
        }

        public void SetSendMsg(MessageContract mContract)
        {
            count = mContract.SmsList.Count;
            mSendMessages = mContract;
            // The list shows the grouped view (SMSGroups), while progress and tallies work on the
            // flat SmsList.
            sendResultListBox.ItemsSource = mSendMessages.SMSGroups;
            msgsendPBar.Maximum = mContract.SmsList.Count;
            isClosed = false;
        }

        public void ShowProgress(Boolean progress)
        {
            // False calls and calls past the batch size change nothing; with count 3, a fourth
            // true call leaves the text at "3/3".
            if (progress == true && mProgress.CurrentProgressValue < count)
            {
                mProgress.CurrentProgressValue += 1;
                this.mProgress.TotalProgressValue = count;
                this.mProgress.Infor = mProgress.CurrentProgressValue + "/" + count;
                // The progress object is reassigned as DataContext on each step, so bindings read
                // its current values.
                this.DataContext = mProgress;
            }
        }

        public void UpdateSendMsg(SMSEntry se)
        {
            // Device updates are matched by the GUID given to each message when it was created; an
            // update with an unknown GUID is ignored and only the first match is changed.
            List<SMSEntry> listsms = mSendMessages.SmsList.Where(msg => msg.guid == se.guid).ToList();
            if (listsms.Count != 0)
            {
                SMSEntry sms = listsms[0];
                // Both the contract's own update and the flat SmsList entry are changed, because
                // the final tally reads type from SmsList.
                mSendMessages.UpdateMsg(se);
                sms.id = se.id;
                sms.type = se.type;
                sms.read = se.read;
                sms.date = se.date;
                sms.threadid = se.threadid;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            isClosed = true;
            this.Close();
        }

        private void msgsendPBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ProgressBar pBar = sender as ProgressBar;
            // Runs on every value change but only acts once the bar reaches the batch size; with 5
            // messages of which 4 are Sent, the result panel shows 4 succeeded and 1 failed.
            if (pBar.Value == count)
            {
                List<SMSEntry> listsms = mSendMessages.SmsList.Where(msg => msg.type == MsgBox.Sent).ToList();
                if (listsms.Count() == count)
                {
                    msgsendProgressPanel.Visibility = Visibility.Visible;
                    sendPromptTb.Text = Languages.Resources.SendSuccess;
                    sendImg.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    sendSuccessedTb.Text = String.Format(Languages.Resources.SendSuccessedNum, listsms.Count);
                    sendFailedTb.Text = String.Format(Languages.Resources.SendFailedNum, count - listsms.Count);
                    msgsendProgressPanel.Visibility = Visibility.Collapsed;
                    msgsendResultPanel.Visibility = Visibility.Visible;
                }
            }

        }

        private void sendResultListBox_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            Run run = e.OriginalSource as Run;
            if (run != null)
            {
                // The clicked run's data context is a group, and only its most recent message is
                // retried.
                SMSEntry sms = (run.DataContext as SMSGroup).LastSMS;
                if ((e.OriginalSource as Run).Tag.ToString() == "retry")
                {
                    MessageContract retryMessage = new MessageContract();
                    retryMessage.SmsList = new List<SMSEntry>();
                    SMSEntry retrySms = new SMSEntry();
                    retrySms.body = sms.body;
                    retrySms.address = sms.address;
                    retrySms.guid = sms.guid;
                    // The retry keeps the original GUID and resets the type to QUEUED, so later
                    // device updates still match it in UpdateSendMsg.
                    retrySms.type = MsgBox.QUEUED;
                    retrySms.id = sms.id;
                    retrySms.threadid = sms.threadid;
                    mSendMessages.UpdateMsg(retrySms);
                    retryMessage.SmsList.Add(retrySms);
                    CommonContract trySend = new CommonContract()
                    {
                        Cmd = DeviceCmd.Message,
                        CmdParam = CommandParams.Add,
                        Data = JsonUtils.GetJson(retryMessage)
                    };
                    TcpSendThread.SendCommand(trySend, false, null, null, true);
                }
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only the top 40 pixels act as a title bar for dragging the borderless window.
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
