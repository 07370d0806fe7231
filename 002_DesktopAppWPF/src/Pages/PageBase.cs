/*
 * Base class for WPF pages that talk to a device through the static TcpSendThread events: it
 * subscribes the four handlers when the page loads and removes them on unload or through
 * OnRemoveHandle. Successful Message and Contact commands update the shared CacheManager and, for
 * a received SMS, show a popup at the bottom-right of the screen, while failures, disconnects and
 * busy connections close the progress windows and inform the user. Derived pages override the
 * virtual handlers and open or close progress windows by ProgressType, with mProgress holding the
 * argument object that the two-bar window displays.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// PageBase 的摘要说明
    /// </summary>
    public class PageBase : Page
    {
        /// <summary>
        /// 此属性用于改变传输进度条上的文字；可修改该值
        /// </summary>
        protected ProgressArg mProgress;
        /// <summary>
        /// 传输进度条窗体
        /// </summary>
        protected ProgressWindow mProgressWindow;

        /// <summary>
        /// PageBase类的构造函数
        /// </summary>
        public PageBase()
        {
            // Tying the subscriptions to Loaded and Unloaded means the static events only hold a
            // reference to this page while it is shown, so hidden pages neither react to commands
            // nor stay reachable through the events.
            this.Loaded += new RoutedEventHandler(PageBase_Loaded);
            this.Unloaded += new RoutedEventHandler(PageBase_Unloaded);
        }

        /// <summary>
        /// 当页面Page被加载的时候所绑定的事件，可用于订阅相关事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // These events are static, so every loaded page receives every notification, including
            // results of commands started by other pages.
            TcpSendThread.OnTransferEvent += OnTransferEvent;
            TcpSendThread.OnCommandSuccess += OnCommandSuccess;
            TcpSendThread.OnCommandFail += OnCommandFail;
            TcpSendThread.OnCommandProgressChanged += OnCommandProgressChanged;
        }
        /// <summary>
        /// 当页面Page被UnLoad的时候所绑定的事件，可用于取消函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a handler that was never added is a no-op for C# events, so this is
            // harmless if Loaded did not run.
            TcpSendThread.OnTransferEvent -= OnTransferEvent;
            TcpSendThread.OnCommandSuccess -= OnCommandSuccess;
            TcpSendThread.OnCommandFail -= OnCommandFail;
            TcpSendThread.OnCommandProgressChanged -= OnCommandProgressChanged;
        }

        /// <summary>
        /// 命令处理的进度条改变的时候是否值的方法函数
        /// </summary>
        /// <param name="arg"></param>
        public virtual void OnCommandProgressChanged(ProgressArg arg)
        {
        }

        /// <summary>
        /// 接收到传输完成的命令的时候的反馈函数 --> 失败
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnCommandFail(CommandProcessArgs args)
        {
            // A failure without a command is ignored entirely: no window is closed and no message
            // is shown.
            if (args.Cmd != null)
            {
                Common.MyDebug.WriteLine(" Cmd fail:" + args.Cmd.ToString());

                // Calling Equals on the constant keeps a null Memo from throwing; failures tagged
                // as batch commands leave the progress windows open and show no message box.
                if (!Common.Constant.BATCH_CMD_TAG.Equals(args.Cmd.Memo))
                {
                    // Both kinds of progress window are closed because the handler cannot tell
                    // which one the failed command opened; closing Two also clears mProgress.
                    CloseProgressWindow(ProgressType.Wait);
                    CloseProgressWindow(ProgressType.Two);

                    // Obj carries the failure detail, shown on a new line after the generic
                    // failure text.
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Common.Constant.RETURN + args.Obj.ToString(), true);
                }

            }
        }

        /// <summary>
        /// Single popup reused for incoming SMS; it is recreated only after the user has closed it.
        /// </summary>
        private MessageReceivedWindow msgRsvWindow;

        /// <summary>
        /// 执行完命令的时候的处理方法
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnCommandSuccess(CommandProcessArgs args)
        {
            // Only Message and Contact commands are handled here; overrides that do not call the
            // base method skip these cache updates.
            switch (args.Cmd.Cmd)
            {
                case Common.DeviceCmd.Message:
                    switch (args.Cmd.CmdParam)
                    {
                        case Common.CommandParams.Add:
                            // An Add result carries a MessageContract, and only its first SMS
                            // entry is used.
                            Common.Contracts.MessageContract MsgObj = args.Obj as Common.Contracts.MessageContract;

                            if (MsgObj != null)
                            {
                                Common.Contracts.SMSEntry sms = MsgObj.SmsList[0];

                                // The new SMS is appended only when the message cache has already
                                // been loaded, so an unloaded cache is not filled with a single
                                // entry.
                                if (Common.CacheManager.Instance.HasMessages)
                                {
                                    Common.CacheManager.Instance.Messages.AddMsg(sms, args.Cmd.Memo);
                                }
                                // Only received messages raise the popup; sent ones only update
                                // the cache.
                                if (sms.isreceived == true)
                                {
                                    Common.MyDebug.WriteFile("Receive Message's Address:" + sms.address,Common.LogType.Normal);
                                   
                                    if (msgRsvWindow == null || msgRsvWindow.isClosed)
                                    {
                                        msgRsvWindow = new MessageReceivedWindow();
                                    }
                                    msgRsvWindow.GetMsg(sms);
                                    msgRsvWindow.Owner = Application.Current.MainWindow;
                                    msgRsvWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                                    // Manual startup location lets Left and Top place the popup at
                                    // the bottom-right of the work area, e.g. a 1920-wide area and
                                    // 300-wide window give Left 1620, and a 1040-high area and
                                    // 200-high window give Top 840.
                                    msgRsvWindow.Left = SystemParameters.WorkArea.Width - msgRsvWindow.Width;
                                    msgRsvWindow.Top = SystemParameters.WorkArea.Height - msgRsvWindow.Height;
                                    msgRsvWindow.Show();
                                }
                            }
                            break;
                        case Common.CommandParams.Get:
                            // A Get with memo "F" or "FL" empties the cached SMS list; other memos
                            // leave it as is.
                            if (args.Cmd.Memo == "FL" || args.Cmd.Memo == "F")
                            {
                                Common.CacheManager.Instance.Messages.SmsList.Clear(); //清除原数据
                            }


                            break;
                    }
                    break;
                case Common.DeviceCmd.Contact:
                    switch (args.Cmd.CmdParam)
                    {
                        case Common.CommandParams.Get:

                            if (args.Cmd.Memo == "F" || args.Cmd.Memo == "FL")//"F"OR"FL"->清空缓存
                            {
                                Common.CacheManager.Instance.Contacts.Clear();
                            }

                            //for cache the all data
                            Common.Contracts.ContactData data = args.Obj as Common.Contracts.ContactData;
                            if (data != null)
                            {
                                // Merging after the optional clear means a Get with any other memo
                                // adds to the contacts already cached instead of replacing them.
                                Common.CacheManager.Instance.Contacts.Merge(data);
                            }

                            break;
                    }
                    break;

            }
        }
        /// <summary>
        /// 显示设备信息的函数
        /// </summary>
        public virtual void ShowDeviceInfo()
        {
        }
        /// <summary>
        /// 传输事件的处理函数
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                if (args.EventType == TransferEventArgs.TransferEventType.Disconnect)
                {
                    // Dispatcher.Invoke runs the work synchronously on the page's UI thread,
                    // whichever thread raised the event, so the caller waits until it finishes.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Common.MyDebug.WriteLine("receive Disconnect");
                        try
                        {
                            // Application.Current or its main window can be missing, for example
                            // during shutdown; any error while reselecting the device is
                            // swallowed.
                            if (Application.Current != null)
                            {
                                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                                if (mainWindow != null)
                                    mainWindow.ReSelectDevice();
                            }
                        }
                        catch { }
                    }));
                }
                else if (args.EventType == TransferEventArgs.TransferEventType.ConnectBusy)
                {
                    // A busy connection closes any progress window, tells the user, and stops both
                    // the send thread and the control thread.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        CloseProgressWindow(ProgressType.Wait);
                        CloseProgressWindow(ProgressType.Two);

                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ConnectBusy, true);

                        TcpSendThread.Stop();
                        Common.TcpControlThread.Stop();
                    }));

                }
            }
            catch (Exception e)
            {
                Common.MyDebug.WriteLine("PageBase-->OnTransferEvent err, err info:" + e);
            }
        }

        /// <summary>
        /// 释放自定义传输事件的处理句柄
        /// </summary>
        public virtual void OnRemoveHandle()
        {
            // Same detachment as on unload, for callers that must stop receiving events while the
            // page stays loaded.
            TcpSendThread.OnTransferEvent -= OnTransferEvent;
            TcpSendThread.OnCommandSuccess -= OnCommandSuccess;
            TcpSendThread.OnCommandFail -= OnCommandFail;
            TcpSendThread.OnCommandProgressChanged -= OnCommandProgressChanged;

        }

        /// <summary>
        /// 判断设备是否是连接的等待函数
        /// </summary>
        /// <returns></returns>
        public bool IsDeviceConnected()
        {
            // Besides returning false, a missing connection shows a warning box, so callers only
            // need to check the result.
            if (!TcpSendThread.IsConnected())
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.DeviceNotConnect, true);
                return false;
            }

            return true;
        }

        #region "Progress window"

        /// <summary>
        /// OnlyOne and Two create a fresh ProgressArg in mProgress for the derived page to update;
        /// seconds is used only by Wait, WaitApkInstall always waits 3600, and Delete cannot be
        /// cancelled.
        /// </summary>
        protected void ShowProgressWindow(ProgressType type, bool isCancel = false, bool stopCancel = false, bool mediaCancel = false,int seconds=3600)
        {
            switch (type)
            {
                case ProgressType.Indeterminate:
                    ProgressIndeterminate.ShowProgress(Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait, isCancel, stopCancel);
                    break;
                case ProgressType.OnlyOne:
                    this.mProgress = new ProgressArg();
                    ProgressWindow.ShowSingleProgress(mProgress, isCancel);
                    break;
                case ProgressType.Two:
                    this.mProgress = new ProgressArg();
                    ProgressWindow.ShowProgress(mProgress, isCancel, mediaCancel);
                    break;
                case ProgressType.Delete:
                    ProgressIndeterminate.ShowProgress(Languages.Resources.Processing, Languages.Resources.WaitDel,false,false);
                    break;
                case ProgressType.Wait:
                    ProgressIndeterminate.ShowWaitProgress(Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait, isCancel,seconds);
                    break;
                case ProgressType.WaitApkInstall:
                    ProgressIndeterminate.ShowWaitProgress(Languages.Resources.Processing, Languages.Resources.WaitApkInstall, isCancel, 3600);
                    break;

            }
        }

        /// <summary>
        /// The four indeterminate types share one HideProgress call, so closing any of them hides
        /// whichever indeterminate window is showing; only Two also releases mProgress.
        /// </summary>
        protected void CloseProgressWindow(ProgressType type)
        {
            switch (type)
            {
                case ProgressType.Indeterminate:
                case ProgressType.Delete:
                case ProgressType.Wait:
                case ProgressType.WaitApkInstall:
                    ProgressIndeterminate.HideProgress();
                    break;
                case ProgressType.OnlyOne:
                    ProgressWindow.HideProgress();
                    break;
                case ProgressType.Two:
                    ProgressWindow.HideProgress();
                    if (mProgress != null)
                    {
                        mProgress = null;
                    }
                    break;
            }
        }

        #endregion
    }
}
