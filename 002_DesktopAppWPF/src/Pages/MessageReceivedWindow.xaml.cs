/*
 * Shows incoming SMS messages in a popup, one at a time, and lets the user reply to each. GetMsg
 * appends each arriving SMSEntry to an unread list. The window displays the entry at msgIndex by
 * setting it as the DataContext, and the Former and Next links page through the list. A reply
 * sends a queued SMS back to the sender through TcpSendThread and removes that message from the
 * list. The window closes once the list is empty, and isClosed records that it has closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Windows.Threading;

using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

using CommonSet = DesktopAppWPF.Common.Contracts.CommonContract;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// MessageReceivedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageReceivedWindow : Window
    {
        /// <summary>
        /// Kept in arrival order; msgIndex points into this list.
        /// </summary>
        private List<RsvMessage> receivedMsgs = new List<RsvMessage>(); //收到的未阅读的信息列表

        /// <summary>
        /// Stays between 0 and Count-1 while the list is non-empty, because the paging links are
        /// hidden at either end.
        /// </summary>
        private int msgIndex = 0;                                       //当前信息索引       
        /// <summary>
        /// Public so the owner can tell whether this window is still usable; the Closed handler
        /// sets it on every close path.
        /// </summary>
        public bool isClosed = false;                                  //是否已经关闭

        public MessageReceivedWindow()
        {
            InitializeComponent();
            // However the window closes, PageBase then opens a new one for the next message.
            this.Closed += (s, e) => this.isClosed = true;
        }

        #region 供外部调用的接口
        /// <summary>
        /// 获取收到的信息并存储
        /// </summary>
        /// <param name="se"></param>
        public void GetMsg(SMSEntry se)
        {
            // New messages go on the end, so the index of the message being shown stays valid.
            receivedMsgs.Add(new RsvMessage(se));
            rsvMsgCount.Text = receivedMsgs.Count.ToString();

            // Only Next is shown here, since msgIndex does not move and Former's state is still
            // correct.
            if (receivedMsgs.Count > 1)
            {
                NextLink.Visibility = System.Windows.Visibility.Visible;
            }

        }
        #endregion


        #region 按钮事件操作
        /// <summary>
        /// 回复新信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Reply_Click(object sender, RoutedEventArgs e)
        {
            // An empty reply box makes the click do nothing.
            if (replyMsgContent.Text != "")
            {
                RsvMessage tmpMsg = receivedMsgs[msgIndex];

                MessageContract msgs = new MessageContract()
                {
                    SmsList = new List<SMSEntry>()
                    
                };

                // The reply goes to the original sender's address, marked QUEUED, with a new guid
                // and the current time in two forms.
                SMSEntry se = new SMSEntry()
                {
                    address = tmpMsg.MsgAddress,
                    body = replyMsgContent.Text,
                    type = MsgBox.QUEUED,
                    guid = Utils.getGUID(),
                    date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    longtime = Utils.CSharpTimeToJavaTime(DateTime.Now)
                };

                // The reply is added to the read-message cache only when that cache already holds
                // messages.
                if (CacheManager.Instance.HasMessages)
                {
                    //向已读信息缓存中增加信息
                    CacheManager.Instance.Messages.AddMsg(se, "");
                }

                msgs.SmsList.Add(se);

                CommonSet set = new CommonSet()
                {
                    Cmd = DeviceCmd.Message,
                    CmdParam = CommandParams.Add,
                    Data = JsonUtils.GetJson<MessageContract>(msgs)
                };

                TcpSendThread.SendCommand(set, false, null, null, true);

                // The replied message leaves the unread list, so the shown position now points at
                // the next message.
                receivedMsgs.RemoveAt(msgIndex);

                //如果已经获取所有信息，则关闭窗口并退出
                if (receivedMsgs.Count == 0)
                {
                    Window LWindow = this;
                    LWindow.Close();

                    this.isClosed = true;

                    return;
                }

                //如果还有未读信息
                rsvMsgCount.Text = receivedMsgs.Count.ToString();
                replyMsgContent.Text = "";

                // If the removed message was the last one, step back one. For example, with 3
                // messages and index 2, the count becomes 2 and the index becomes 1.
                if (msgIndex == receivedMsgs.Count)
                {
                    msgIndex--;
                }

                this.DataContext = receivedMsgs[msgIndex];

                // Sets the links for the new position. At index 0 Former is hidden, at the last
                // index Next is hidden, and both are hidden when only one message is left.
                if (msgIndex == 0 && receivedMsgs.Count > 1)
                {
                    FormerLink.Visibility = System.Windows.Visibility.Hidden;
                    NextLink.Visibility = System.Windows.Visibility.Visible;
                }
                else if (msgIndex == 0 && receivedMsgs.Count == 1)
                {
                    FormerLink.Visibility = System.Windows.Visibility.Hidden;
                    NextLink.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (msgIndex == receivedMsgs.Count - 1)
                {
                    FormerLink.Visibility = System.Windows.Visibility.Visible;
                    NextLink.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    FormerLink.Visibility = System.Windows.Visibility.Visible;
                    NextLink.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 加载窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RsvMsgWindow_Laded(object sender, RoutedEventArgs e)
        {
            // GetMsg must have added at least one message before the window loads, or indexing at
            // 0 fails.
            this.DataContext = receivedMsgs[msgIndex];
            rsvMsgCount.Text = receivedMsgs.Count.ToString();
        }

        /// <summary>
        /// 显示前一条信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormerMsg_Click(object sender, RoutedEventArgs e)
        {
            NextLink.Visibility = System.Windows.Visibility.Visible;

            // The Former link is hidden at index 0, so this decrement cannot go below 0.
            msgIndex--;
            if (msgIndex == 0)
            {
                FormerLink.Visibility = System.Windows.Visibility.Hidden;
            }

            this.DataContext = receivedMsgs[msgIndex];
        }

        /// <summary>
        /// 显示后一条信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextMsg_Click(object sender, RoutedEventArgs e)
        {
            FormerLink.Visibility = System.Windows.Visibility.Visible;

            // The Next link is hidden at the last index, so this increment stays in range.
            msgIndex++;
            if (msgIndex == receivedMsgs.Count - 1)
            {
                NextLink.Visibility = System.Windows.Visibility.Hidden;
            }

            this.DataContext = receivedMsgs[msgIndex];
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window LWindow = this;
            LWindow.Close();
            this.isClosed = true; 
        }

        /// <summary>
        /// 窗口拖曳
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, so it is checked first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Get the position of the mouse relative to the window
                Point point = e.GetPosition(this);

                // Only the top 40 pixels act as a drag strip, so clicks on the rest of the window
                // are unaffected.
                if (point.Y < 40)
                {
                    // Drag it to move to 
                    this.DragMove();
                }
            }
        }
        #endregion

    }
}
