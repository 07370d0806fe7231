/*
 * Keeps one static TCP connection to a device and runs a background thread that reads
 * length-prefixed UTF-8 JSON CommonContract frames from it. Connect replaces the client and the
 * receive thread, then ConncectDevice opens the socket, releases the waiting thread and sends a
 * Connecting handshake; the device's accept, refuse or timeout reply, handled in the receive loop,
 * decides the connected state. Outgoing commands go through SendCommand, which handles FileManager
 * and Disconnect itself and gives every other type to one shared processor per command type,
 * chosen by GetProcessor and kept in mProcessor. Incoming frames reach the same processors through
 * DoReceive, and results are reported through static events whose subscribers are each invoked
 * asynchronously.
 */
using System;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;
using DesktopAppWPF.CmdProcessor;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Diagnostics;
namespace DesktopAppWPF
{
    public class TcpSendThread
    {
        public const int SOCKET_BUFFER_SIZE = 8192;
        public const int FILE_READ_BUFFER_SIZE = 8192;

        public delegate void TransferEventHandler(TransferEventArgs args);
        public delegate void ProcessCommandHandler(CommandProcessArgs cmdArgs);
        public delegate void CommandProgressChangeHandler(ProgressArg arg);
        public delegate void FinishReceiverSDFoldersEventHandler(string sdFolders);

        /// <summary>
        /// Events are static, so subscribers stay attached across reconnects and are shared by
        /// every caller of this class.
        /// </summary>
        public static event TransferEventHandler OnTransferEvent;
        public static event ProcessCommandHandler OnCommandSuccess;
        public static event ProcessCommandHandler OnCommandFail;
        public static event CommandProgressChangeHandler OnCommandProgressChanged;
        public static event FinishReceiverSDFoldersEventHandler FinishReceiverSDFoldersEvent;

        /// <summary>
        /// Created when the type initializes but only started by Connect, which also replaces it on
        /// every new connection attempt.
        /// </summary>
        private static Thread mTcpSendThread = new Thread(TcpSendThreadProc);

        public static string CurrentDeviceSerial { get; set; }
        private static String mDeviceIP;

        /// <summary>
        /// Replaced with a fresh instance on each Connect, because a closed TcpClient cannot be
        /// connected again.
        /// </summary>
        private static TcpClient mTcpClient = new TcpClient();
        /// <summary>
        /// Assigned only after a successful connect, and copied into each processor when
        /// GetProcessor selects it.
        /// </summary>
        private static NetworkStream mStream;

        private static Object mLocalCmdParam = null;
        private static bool mIsUsbMode = false;
        private static object myLock = new object();

        /// <summary>
        /// Every write to mStream in this class is taken under this lock so two frames are never
        /// interleaved on the socket; it is public so writers outside the class can share it.
        /// </summary>
        public static object SocketWriteLock = new Object();

        /// <summary>
        /// Twelve bytes built once by the static constructor and passed to IOControl before each
        /// connect.
        /// </summary>
        private static byte[] mTcpKeepAliveSetting = null;
        /// <summary>
        /// Becomes true only when the device answers AcceptConnect, not when the socket connects;
        /// volatile because the receive thread and callers read and write it.
        /// </summary>
        private static volatile bool IsConnect = false;
        /// <summary>
        /// Loop flag for TcpSendThreadProc; clearing it ends the loop after the current iteration.
        /// </summary>
        private static volatile bool mCtlThreads = true;
        /// <summary>
        /// Auto-reset, so the single WaitOne in the receive thread consumes the signal that
        /// ConncectDevice or Stop sets.
        /// </summary>
        private static AutoResetEvent mWaitSocketConnect = new AutoResetEvent(false);

        /// <summary>
        /// Last selected processor; both SendCommand callers and the receive thread overwrite it,
        /// so it reflects whichever command was routed most recently.
        /// </summary>
        public static CommandProcessor mProcessor;

        /// <summary>
        /// One instance per command type, reused for every command of that type; GetProcessor
        /// resets their per-command state each time one is chosen.
        /// </summary>
        private static SystemCmdProcessor mSysCmdPor = new SystemCmdProcessor();
        private static CalendarCmdProcessor mCalendarCmdPor = new CalendarCmdProcessor();
        private static ContactCmdProcessor mContactCmdPor = new ContactCmdProcessor();
        private static ContactGroupCmdProcessor mContactGroupCmdPor = new ContactGroupCmdProcessor();
        private static CallLogCmdProcessor CallLogCmdPor = new CallLogCmdProcessor();
        private static ContactFavCmdProcessor ContactFavCmdPor = new ContactFavCmdProcessor();
        private static AddToGroupCmdProcessor AddToGroupCmdPor = new AddToGroupCmdProcessor();
        private static MessageCmdProcessor MessageCmdPor = new MessageCmdProcessor();
        private static APKCmdProcessor APKCmdPor = new APKCmdProcessor();
        private static MusicCmdProcessor MusicCmdPor = new MusicCmdProcessor();
        private static VideoCmdProcessor VideoCmdPor = new VideoCmdProcessor();
        private static PictureCmdProcessor PictureCmdPor = new PictureCmdProcessor();
        private static OneKeyCmdProcessor OneKeyCmdPor = new OneKeyCmdProcessor();
        private static DesktopCmdProcessor DesktopCmdPor = new DesktopCmdProcessor();

        static TcpSendThread()
        {
            // Builds the keep-alive structure as three 4-byte unsigned values at offsets 0, 4 and
            // 8: enabled flag 1, 15000 ms of idle time before the first probe, then probes every
            // 2000 ms.
            if (mTcpKeepAliveSetting == null)
            {
                uint dummy = 0;
                mTcpKeepAliveSetting = new byte[Marshal.SizeOf(dummy) * 3];
                BitConverter.GetBytes((uint)1).CopyTo(mTcpKeepAliveSetting, 0);
                BitConverter.GetBytes((uint)15000).CopyTo(mTcpKeepAliveSetting, Marshal.SizeOf(dummy));
                BitConverter.GetBytes((uint)2000).CopyTo(mTcpKeepAliveSetting, Marshal.SizeOf(dummy) * 2);
            }
        }

        public static bool IsUSBMode() { return mIsUsbMode; }

        public int SetData()
        {
            return 1;
        }

        public static void SetDeviceIP(string ip)
        {
            mDeviceIP = ip;
        }

        public static bool IsConnected()
        {
            return IsConnect;
        }
        public static void SetConnect(bool bRes)
        {
            IsConnect = bRes;
        }

        /// <summary>
        /// Snapshots the invocation list and starts each subscriber separately with BeginInvoke, so
        /// a slow handler does not block the caller or the others; each subscriber gets its own new
        /// args object.
        /// </summary>
        public static void RaiseCmdSucessEvent(CommonContract cc, object obj = null)
        {
            if (OnCommandSuccess != null)
            {
                Delegate[] delegates = OnCommandSuccess.GetInvocationList();
                for (int i = 0; i < delegates.Length; i++)
                {
                    try
                    {
                        ((ProcessCommandHandler)delegates[i]).BeginInvoke(new CommandProcessArgs { Cmd = cc, Obj = obj }, null, null);
                    }
                    catch (Exception e)
                    {
                        // Only failures while starting the call are caught here; the loop then
                        // continues with the next subscriber.
                        MyDebug.WriteFile("RaiseCmdSucessEvent, e=" + e, LogType.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the success event; the failure reason travels in Obj, empty by default.
        /// </summary>
        public static void RaiseCmdFailEvent(CommonContract cc, string reason = "")
        {
            if (OnCommandFail != null)
            {
                Delegate[] delegates = OnCommandFail.GetInvocationList();
                for (int i = 0; i < delegates.Length; i++)
                {
                    try
                    {
                        ((ProcessCommandHandler)delegates[i]).BeginInvoke(new CommandProcessArgs { Cmd = cc, Obj = reason }, null, null);
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteFile("RaiseCmdFailEvent, e=" + e, LogType.Normal);
                    }
                }
            }
        }

        public static void RaiseCmdProgressChangedEvent(ProgressArg progress)
        {
            if (OnCommandProgressChanged != null)
            {
                Delegate[] delegates = OnCommandProgressChanged.GetInvocationList();
                for (int i = 0; i < delegates.Length; i++)
                {
                    try
                    {
                        ((CommandProgressChangeHandler)delegates[i]).BeginInvoke(progress, null, null);
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteFile("RaiseCmdProgressChangedEvent, e=" + e, LogType.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// Used for connection-level notices (connect, accept, refuse, disconnect, send done or
        /// error); cc may be null when no command is involved.
        /// </summary>
        public static void RaiseTransferEvent(TransferEventArgs.TransferEventType type, string info, CommonContract cc = null)
        {
            if (OnTransferEvent != null)
            {
                Delegate[] delegates = OnTransferEvent.GetInvocationList();
                for (int i = 0; i < delegates.Length; i++)
                {
                    try
                    {
                        ((TransferEventHandler)delegates[i]).BeginInvoke(new TransferEventArgs { EventType = type, EventContent = info, RefCmd = cc }, null, null);
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteFile("RaiseTransferEvent, e=" + e, LogType.Normal);
                    }
                }
            }
        }

        public static object GetLocalData()
        {
            return mLocalCmdParam;
        }

        /// <summary>
        /// The lock keeps two concurrent Connect calls from both tearing down and rebuilding the
        /// client and thread. Nothing happens when already connected.
        /// </summary>
        public static void Connect(string ip)
        {
            lock (myLock)
            {
                MyDebug.WriteLine("thread state:" + mTcpSendThread.ThreadState);
                if (!IsConnected())
                {
                    mDeviceIP = ip;
                    try
                    {
                        // The old client is closed and replaced before connecting; a failure to
                        // close is only logged.
                        mTcpClient.Close();
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteLine("Connect 2 err:" + e.Message);
                    }
                    mTcpClient = new TcpClient();

                    // A thread that has not stopped may still be blocked reading the old stream,
                    // so it is aborted before a new one is created.
                    if ((mTcpSendThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)//thread not stop
                    {
                        try
                        {
                            mTcpSendThread.Abort();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    mTcpSendThread = new Thread(TcpSendThreadProc);
                    mCtlThreads = true;
                    // A freshly created thread is always Unstarted, so this branch runs each time.
                    // The event is reset before Start so a leftover signal cannot let the new
                    // thread read before mStream belongs to the new connection.
                    if ((mTcpSendThread.ThreadState & System.Threading.ThreadState.Unstarted) > 0)
                    {
                        mWaitSocketConnect.Reset();
                        mTcpSendThread.IsBackground = true;
                        mTcpSendThread.Start();
                    }

                    // Runs on the caller's thread while the lock is held; the receive thread stays
                    // parked on mWaitSocketConnect until this connect succeeds.
                    ConncectDevice();
                }
            }
        }

        /// <summary>
        /// Does nothing when no command has been routed yet. Otherwise every processor is told to
        /// cancel, not just the current one.
        /// </summary>
        public static void SendCancelCmdToDevice()
        {
            if (mProcessor != null)
            {
                mSysCmdPor.CancelCurrentCmdProcessor();
                mCalendarCmdPor.CancelCurrentCmdProcessor();
                mContactCmdPor.CancelCurrentCmdProcessor();
                mContactGroupCmdPor.CancelCurrentCmdProcessor();
                CallLogCmdPor.CancelCurrentCmdProcessor();
                ContactFavCmdPor.CancelCurrentCmdProcessor();
                AddToGroupCmdPor.CancelCurrentCmdProcessor();
                MessageCmdPor.CancelCurrentCmdProcessor();
                APKCmdPor.CancelCurrentCmdProcessor();
                MusicCmdPor.CancelCurrentCmdProcessor();
                VideoCmdPor.CancelCurrentCmdProcessor();
                PictureCmdPor.CancelCurrentCmdProcessor();
                OneKeyCmdPor.CancelCurrentCmdProcessor();
                DesktopCmdPor.CancelCurrentCmdProcessor();

                // Reuses the current processor's contract object in place, marking it Canceled
                // with empty Data and keeping its GUID so the device can match the cancel to the
                // running command; it is sent through TcpControlThread, not this class's stream.
                CommonContract cc = mProcessor.mCommonContract;
                cc.CmdStatus = CommandStatus.Canceled;
                cc.GUID = mProcessor.mCommonContract.GUID;
                cc.Data = string.Empty;
                TcpControlThread.SendCommand(cc, null);
            }
        }

        /// <summary>
        /// Returns null for FileManager and Disconnect, otherwise whatever GetProcessor selected.
        /// With isAsync the send runs on the thread pool and the processor is returned before
        /// DoSend finishes.
        /// </summary>
        public static CommandProcessor SendCommand(CommonContract cmd, bool isBatchCmd = false,
                                                   ProgressArg progress = null, object cmdParam = null, bool isAsync = true)
        {
            WaitCallback ps = null;
            if (cmd.Cmd == DeviceCmd.FileManager)
            {
                //process all FileManager cmd distingly.
                ProcessFileManagerCmd(cmd);
                return null;
            }
            else if (cmd.Cmd == DeviceCmd.Disconnect)
            {
                // Only a Disconnect tagged with RAISE_EVT_TAG (compared ignoring case) notifies
                // subscribers; the receive loop uses the tag when it detects a dead socket, so an
                // untagged Disconnect closes silently.
                if (Constant.RAISE_EVT_TAG.Equals(cmd.Memo, StringComparison.OrdinalIgnoreCase))
                {
                    RaiseTransferEvent(TransferEventArgs.TransferEventType.Disconnect, "socket timeout", cmd);
                }
                DisconnectDevice();
                return null;
            }

            // GetProcessor resets IsBatchCmd to false, so the batch flag and progress passed here
            // are applied afterwards.
            mProcessor = GetProcessor(cmd);
            if (mProcessor != null)
            {
                if (isAsync)
                {
                    if (ps == null)
                    {
                        // The processor is captured in a local so the queued work still uses this
                        // one even if mProcessor is reassigned by another command before the work
                        // item runs.
                        CommandProcessor processor = mProcessor;
                        ps = obj =>
                        {
                            processor.IsBatchCmd = isBatchCmd;
                            processor.BatchCmdProgress = progress;
                            processor.DoSend(cmdParam);
                        };
                    }

                    ThreadPool.QueueUserWorkItem(ps);
                }
                else
                {
                    mProcessor.IsBatchCmd = isBatchCmd;
                    mProcessor.BatchCmdProgress = progress;
                    mProcessor.DoSend(cmdParam);

                }

            }
            return mProcessor;
        }
        /// <summary>
        /// Maps the command type to its shared processor; MmsAttachment shares the message
        /// processor. The default branch leaves mProcessor as it was.
        /// </summary>
        public static CommandProcessor GetProcessor(CommonContract contract)
        {
            switch (contract.Cmd)
            {
                case DeviceCmd.System: mProcessor = mSysCmdPor; break;
                case DeviceCmd.Calendar: mProcessor = mCalendarCmdPor; break;
                case DeviceCmd.Contact: mProcessor = mContactCmdPor; break;
                case DeviceCmd.ContactGroup: mProcessor = mContactGroupCmdPor; break;
                case DeviceCmd.CallLog: mProcessor = CallLogCmdPor; break;
                case DeviceCmd.ContactFav: mProcessor = ContactFavCmdPor; break;
                case DeviceCmd.AddToGroup: mProcessor = AddToGroupCmdPor; break;
                case DeviceCmd.Message: mProcessor = MessageCmdPor; break;
                case DeviceCmd.MmsAttachment: mProcessor = MessageCmdPor; break;
                case DeviceCmd.APK: mProcessor = APKCmdPor; break;
                case DeviceCmd.Music: mProcessor = MusicCmdPor; break;
                case DeviceCmd.Video: mProcessor = VideoCmdPor; break;
                case DeviceCmd.Picture: mProcessor = PictureCmdPor; break;
                case DeviceCmd.OneKey: mProcessor = OneKeyCmdPor; break;
                case DeviceCmd.Desktop: mProcessor = DesktopCmdPor; break;
                default: break;
            }
            if (mProcessor != null)
            {
                // The stream is copied at selection time, so a processor chosen before
                // ConncectDevice assigns mStream holds the stream current at that moment.
                mProcessor.mStream = mStream;
                mProcessor.mCommonContract = contract;
                // Clears the cancel flag and status left by the previous command on this shared
                // instance.
                mProcessor.mCancelCmd = false;
                mProcessor.mCmdStatus = CommandStatus.Unknown;
                mProcessor.IsBatchCmd = false;
            }
            return mProcessor;
        }
        /// <summary>
        /// Only acts while connected. Signalling the event releases a receive thread still waiting
        /// for a connection, and closing the client makes a blocked read fail so the loop can see
        /// mCtlThreads is false.
        /// </summary>
        public static void Stop()
        {
            if (IsConnected())
            {
                IsConnect = false;
                mWaitSocketConnect.Set();
                mCtlThreads = false;
                mTcpClient.Close();
            }
        }

        private static void TcpSendThreadProc()
        {
            // Blocks until ConncectDevice has assigned mStream or Stop releases the thread.
            mWaitSocketConnect.WaitOne();
            while (mCtlThreads)
            {
                try//for Socket SONAR
                {
                    // Each frame is a length prefix followed by that many bytes of UTF-8 JSON; the
                    // length is decoded by Utils.ReadLength.
                    int strLen = Utils.ReadLength(mStream);
                    // A zero length with nothing buffered is taken as the peer having closed the
                    // stream; the loop stops and a tagged Disconnect both raises the Disconnect
                    // event and closes the connection.
                    if ((strLen == 0) && !mStream.DataAvailable)
                    {
                        mCtlThreads = false;
                        MyDebug.WriteLine("tcp send thead: DataAvailable false,so disconnect");
                        SendCommand(new CommonContract() { Cmd = DeviceCmd.Disconnect, Memo = Constant.RAISE_EVT_TAG }, false, null, null, true);
                        break;
                    }
                    // Decodes exactly strLen bytes, so a frame of 120 bytes yields the JSON text
                    // from those 120 bytes.
                    string data = Encoding.UTF8.GetString(Utils.ReadBytes(mStream, strLen), 0, strLen);
                    CommonContract cmd = JsonUtils.ParseFromJson<CommonContract>(data);

                    switch (cmd.Cmd)
                    {
                        case DeviceCmd.Connecting:
                            {
                                // A Connecting reply with Fail status means the device is busy
                                // with another connection; the loop ends and ConnectBusy is
                                // raised.
                                if (cmd.CmdStatus == CommandStatus.Fail)
                                {
                                    IsConnect = false;
                                    mCtlThreads = false;
                                    RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectBusy, "Connect Busy", cmd);
                                }
                            }
                            break;

                        case DeviceCmd.AcceptConnect:
                            {
                                MyDebug.WriteLine("Accept.");
                                // The handshake completes here: IsConnect turns true,
                                // AcceptConnect is raised, and a System Get request is sent at
                                // once through the system processor on this thread.
                                IsConnect = true;
                                RaiseTransferEvent(TransferEventArgs.TransferEventType.AcceptConnect, "Accept", cmd);
                                mProcessor = GetProcessor(new CommonContract() { Cmd = DeviceCmd.System, CmdParam = CommandParams.Get });
                                mProcessor.DoSend(null);
                            }
                            break;

                        case DeviceCmd.RefuseConnect:
                            {
                                // Refusal and the accept timeout below both end the loop and leave
                                // the connection unmarked.
                                MyDebug.WriteLine("Refuse.");
                                IsConnect = false;
                                mCtlThreads = false;
                                RaiseTransferEvent(TransferEventArgs.TransferEventType.RefuseConnect, "Refuse", null);
                            }
                            break;

                        case DeviceCmd.AcceptConnectTimeout:
                            {
                                MyDebug.WriteLine("AcceptConnectTimeout.");
                                IsConnect = false;
                                mCtlThreads = false;
                                RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectTimeout, "Timeout", null);
                            }
                            break;

                        case DeviceCmd.FileManager:
                            {
                                // FileManager replies bypass the processors and go straight to the
                                // success or fail events; replies with any other status are
                                // ignored.
                                if (cmd.CmdStatus == CommandStatus.Success)
                                {
                                    RaiseCmdSucessEvent(cmd, null);
                                }
                                else if (cmd.CmdStatus == CommandStatus.Fail)
                                {
                                    RaiseCmdFailEvent(cmd, "");
                                }
                            }
                            break;

                        case DeviceCmd.DeviceCloseSocket:
                            {
                                //close device upload socket,so raise disconnect event.
                                RaiseTransferEvent(TransferEventArgs.TransferEventType.Disconnect, "Device Close socket", cmd);
                                // Device close and offline notices only raise events; the loop
                                // keeps reading.
                                break;
                            }
                        case DeviceCmd.DeviceOffline:
                            {
                                RaiseTransferEvent(TransferEventArgs.TransferEventType.DeviceOffline, "", cmd);
                                break;
                            }
                        default:
                            {
                                // All other types are handled by their processor's DoReceive; the
                                // batch flag comes from the frame's Memo matching BATCH_CMD_TAG,
                                // ignoring case.
                                mProcessor = GetProcessor(cmd);
                                if (mProcessor != null)
                                {
                                    mProcessor.IsBatchCmd = Constant.BATCH_CMD_TAG.Equals(cmd.Memo, StringComparison.OrdinalIgnoreCase);
                                    mProcessor.DoReceive();
                                }
                            }
                            break;
                    }
                }
                catch (IOException e)//by SONAR
                {
                    // An IOException while the client is still connected is ignored and the read
                    // is retried; once the client reports disconnected the loop ends and a tagged
                    // Disconnect is issued.
                    if (!(mTcpClient.Connected))
                    {
                        MyDebug.WriteLine("TcpSendThreadProc ioe:" + e.Message);
                        mCtlThreads = false;
                        SendCommand(new CommonContract() { Cmd = DeviceCmd.Disconnect, Memo = Constant.RAISE_EVT_TAG }, false, null, null, true);
                    }
                }
                catch (Exception e)
                {
                    // Other errors, such as an unparseable frame, are logged and the loop
                    // continues with the next read.
                    MyDebug.WriteLine("TcpSendThreadProc execption:" + e.Message);
                }
            }
        }

        private static void ConncectDevice()
        {
            // Skipped when already connected. Failures raise ConnectError and leave IsConnect
            // false, and the receive thread keeps waiting on the event.
            if (!IsConnected())
            {
                try
                {
                    // NoDelay turns off send coalescing so small command frames go out
                    // immediately; keep-alive is applied before Connect.
                    mTcpClient.NoDelay = true;
                    mTcpClient.Client.IOControl(System.Net.Sockets.IOControlCode.KeepAliveValues, mTcpKeepAliveSetting, null);
                    // The port comes from DvcAdbPortMgr for the current device serial, the Send
                    // port type and the bIsUsb flag.
                    mTcpClient.Connect(new IPEndPoint(IPAddress.Parse(mDeviceIP), Utils.DvcAdbPortMgr.GetDeviceAdbPort(Utils.DeviceSerial, DeviceAdbPortMgr.PortType.Send, Utils.bIsUsb)));
                    // mStream is assigned before the event is set, so the receive thread never
                    // starts reading a stream from an earlier connection.
                    mStream = mTcpClient.GetStream();
                    mWaitSocketConnect.Set();
                    RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectDone, "OK", null);

                    var deviceInfo = new DeviceBuildInfo();
                    deviceInfo.Model = Dns.GetHostName();
                    deviceInfo.IsUSBMode = mIsUsbMode = mDeviceIP.Equals("127.0.0.1");
                    deviceInfo.Serial = Utils.GetUUID();
                    // The Connecting handshake carries this machine's host name, USB flag and
                    // Utils.GetUUID value as JSON inside Data; the device's answer arrives in the
                    // receive loop.
                    string strRequest = JsonUtils.GetJson<CommonContract>(new CommonContract()
                    {
                        Cmd = DeviceCmd.Connecting,
                        CmdParam = CommandParams.UnknownCommandParam,
                        Data = JsonUtils.GetJson<DeviceBuildInfo>(deviceInfo)
                    });
                    lock (SocketWriteLock)//avoid write operation not complete.
                    {
                        Utils.SendString(mStream, strRequest, true);
                    }
                }
                catch (Exception e)
                {
                    RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectError, e.Message, null);
                    MyDebug.WriteLine("tcp send thread err, reason:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Requires a confirmed connection and sends a System Get frame directly on the stream,
        /// without a processor; SendCmdDone only means the bytes were written, and any reply is
        /// handled by the receive loop.
        /// </summary>
        private static void GetDeviceInfo()
        {
            if (!IsConnected())
            {
                RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectError, "not connect", null);
                return;
            }
            try
            {
                string strRequest = JsonUtils.GetJson<CommonContract>(new CommonContract()
                {
                    Cmd = DeviceCmd.System,
                    CmdParam = CommandParams.Get,
                    Data = ""
                });
                lock (SocketWriteLock)//avoid write operation not complete.
                {
                    Utils.SendString(mStream, strRequest, true);
                }
                RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "ok", null);
            }
            catch (Exception e)
            {
                RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                MyDebug.WriteLine("GetDeviceInfo:tcp read write err, reason:" + e.Message);
            }

        }

        /// <summary>
        /// Does nothing when not connected. Flags are cleared before closing, so the read that
        /// fails in the receive thread when the stream closes ends its loop.
        /// </summary>
        private static void DisconnectDevice()
        {
            if (IsConnected())
            {
                IsConnect = false;
                mCtlThreads = false;
                mStream.Close();
                mTcpClient.Close();
            }
        }

        /// <summary>
        /// The whole contract is serialized and written as one frame under the write lock;
        /// SendCmdDone or SendCmdError carries cc back, and the device's reply comes through the
        /// FileManager case in the receive loop.
        /// </summary>
        private static void ProcessFileManagerCmd(CommonContract cc)
        {
            try
            {
                string strRequest = JsonUtils.GetJson<CommonContract>(cc);
                lock (SocketWriteLock)//avoid write operation not complete.
                {
                    Utils.SendString(mStream, strRequest, true);
                }
                RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", cc);
            }
            catch (Exception e)
            {
                RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, cc);
                MyDebug.WriteLine("ProcessFileManagerCmd err:" + e.Message);
            }
        }
    }
}
