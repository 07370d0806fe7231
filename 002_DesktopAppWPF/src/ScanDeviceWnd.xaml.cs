using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using BriveriaDdmLib;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Pages;
using DesktopAppWPF.Update;

namespace DesktopAppWPF
{
    /// <summary>
    /// The start window. It lists the phones found over USB (adb) and over Wi-Fi (UDP search),
    /// connects to the chosen one and, once the phone has sent its device information, hands over
    /// to the main window. It stays alive hidden while the main window is open.
    /// </summary>
    public partial class ScanDeviceWnd : Window, AndroidDebugBridge.IDeviceChangeListener
    {
        /// <summary>
        /// Time between two Wi-Fi search broadcasts.
        /// </summary>
        private const int SEARCH_INTERVAL = 3000;

        /// <summary>
        /// A Wi-Fi phone that has not answered a search for this long leaves the list.
        /// </summary>
        private static readonly long DEVICE_TIMEOUT_TICKS = TimeSpan.FromSeconds(10).Ticks;

        /// <summary>
        /// Static, because the update download is cancelled from the progress window through the
        /// static StopUpdateLoad.
        /// </summary>
        private static UserUpdate mUserUpdate;

        private DeviceInfo mDeviceInfo = new DeviceInfo();
        private UdpReceiveThread mUdpReceiveThread = new UdpReceiveThread();
        private DispatcherTimer mSearchTimer = new DispatcherTimer();
        private IPAddress mBroadcastAddress = IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"]);

        /// <summary>
        /// The address TcpSendThread connects to: the phone's own over Wi-Fi, loopback over USB,
        /// where adb forwards the port.
        /// </summary>
        private string mConnectIP;
        private bool bIsConnecting = false;
        private bool bIsClose = false;

        public ScanDeviceWnd()
        {
            InitializeComponent();
            this.mDeviceList.ItemsSource = mDeviceInfo.Devices;
            this.mUdpReceiveThread.SendMsgToUI += OnUdpMessage;
            this.mSearchTimer.Interval = TimeSpan.FromMilliseconds(SEARCH_INTERVAL);
            this.mSearchTimer.Tick += SearchTimer_Tick;
            this.Loaded += ScanDeviceWnd_Loaded;
            this.Closed += ScanDeviceWnd_Closed;
        }

        private void ScanDeviceWnd_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.CreatePCToolsDir();
            Utils.CreateTempDir();
            mUserUpdate = new UserUpdate(this);
            mUserUpdate.CreateUpdateCheckThread();

            // The first GetInstance makes this window the listener of the adb monitor, which then
            // reports the phones already plugged in.
            AdbMonitor.GetInstance(this);
            StartScan();
        }

        #region Finding phones

        private void StartScan()
        {
            AddEventHandle();
            this.mStatus.Text = Languages.Resources.ScaningDevice;
            this.mUdpReceiveThread.Start();
            this.mUdpReceiveThread.SendSearch(mBroadcastAddress);
            this.mSearchTimer.Start();
        }

        private void StopScan()
        {
            this.mSearchTimer.Stop();
            this.mUdpReceiveThread.Stop();
        }

        /// <summary>
        /// Searches again, and drops the Wi-Fi phones that stopped answering.
        /// </summary>
        private void SearchTimer_Tick(object sender, EventArgs e)
        {
            long now = DateTime.Now.Ticks;
            foreach (DeviceDetailsInfo dev in mDeviceInfo.Devices.Where(d => !d.mIsUsb && now - d.Time > DEVICE_TIMEOUT_TICKS).ToList())
            {
                mDeviceInfo.Devices.Remove(dev);
            }
            this.mUdpReceiveThread.SendSearch(mBroadcastAddress);
        }

        /// <summary>
        /// A phone's agent answered the search with its DeviceBuildInfo. Raised on the UDP thread.
        /// </summary>
        private void OnUdpMessage(UdpReceiveDataContract rdc)
        {
            DeviceBuildInfo info = JsonUtils.ParseFromJson<DeviceBuildInfo>(rdc.recvData);
            if (info == null || string.IsNullOrEmpty(info.Serial))
            {
                return;
            }
            DeviceDetailsInfo found = new DeviceDetailsInfo
            {
                mSerial = info.Serial,
                mName = info.Model,
                mIP = rdc.remoteIpInfo.Address.ToString(),
                mIsDock = info.IsDockMode,
                Img = Utils.GetDeviceImage(info.Model, info.IsDockMode),
                Time = DateTime.Now.Ticks
            };
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Equals matches serial and IP, so a phone answering again only refreshes its time.
                int i = mDeviceInfo.Devices.IndexOf(found);
                if (i >= 0)
                {
                    mDeviceInfo.Devices[i].Time = found.Time;
                }
                else
                {
                    mDeviceInfo.Devices.Add(found);
                }
            }));
        }

        /// <summary>
        /// adb reports a phone; called on the adb monitor's thread.
        /// </summary>
        public void DeviceConnected(Device device)
        {
            Dispatcher.BeginInvoke((Action)(() => AddUsbDevice(device)));
        }

        public void DeviceDisconnected(Device device)
        {
            Dispatcher.BeginInvoke((Action)(() => RemoveUsbDevice(device.Serial)));
        }

        /// <summary>
        /// A phone comes online once USB debugging is allowed on it; only online phones are listed.
        /// </summary>
        public void DeviceChanged(Device device, int changeMask)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                RemoveUsbDevice(device.Serial);
                AddUsbDevice(device);
            }));
        }

        private void AddUsbDevice(Device device)
        {
            if (device.State != "device" || mDeviceInfo.Devices.Any(d => d.mIsUsb && d.mSerial == device.Serial))
            {
                return;
            }
            mDeviceInfo.Devices.Add(new DeviceDetailsInfo
            {
                mSerial = device.Serial,
                mName = device.Model,
                mIP = Constant.LOCAL_HOST_IP,
                mIsUsb = true,
                Img = Utils.GetDeviceImage(device.Model)
            });
        }

        private void RemoveUsbDevice(string serial)
        {
            foreach (DeviceDetailsInfo dev in mDeviceInfo.Devices.Where(d => d.mIsUsb && d.mSerial == serial).ToList())
            {
                mDeviceInfo.Devices.Remove(dev);
            }
        }

        #endregion

        #region Connecting

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            DeviceDetailsInfo dev = this.mDeviceList.SelectedItem as DeviceDetailsInfo;
            if (dev == null)
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SelectDevice, true);
                return;
            }
            if (bIsConnecting)
            {
                return;
            }
            bIsConnecting = true;

            // The device state every page reads.
            Utils.DeviceSerial = dev.mSerial;
            Utils.DeviceName = dev.mName;
            Utils.bIsUsb = dev.mIsUsb;
            // DeviceMan finds the phone's storages in Explorer by the serial in its device path.
            Utils.RealDevicePath = dev.mIsUsb ? dev.mSerial : null;
            mConnectIP = dev.mIsUsb ? Constant.LOCAL_HOST_IP : dev.mIP;

            this.mStatus.Text = Languages.Resources.Connecting;
            // Connect blocks until the socket is open (and, over USB, adb has forwarded the port).
            string ip = mConnectIP;
            ThreadPool.QueueUserWorkItem(arg => TcpSendThread.Connect(ip));
        }

        private void AddEventHandle()
        {
            TcpSendThread.OnTransferEvent += OnTransferEvent;
            TcpSendThread.OnCommandSuccess += OnCommandSuccess;
        }

        private void RemoveEventHandle()
        {
            TcpSendThread.OnTransferEvent -= OnTransferEvent;
            TcpSendThread.OnCommandSuccess -= OnCommandSuccess;
        }

        /// <summary>
        /// The phone's answers to the connection request. Raised on a worker thread.
        /// </summary>
        private void OnTransferEvent(TransferEventArgs args)
        {
            if (args.EventType == TransferEventArgs.TransferEventType.AcceptConnect)
            {
                // The control channel (cancel) opens beside the command channel once accepted.
                TcpControlThread.Connect(mConnectIP);
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                switch (args.EventType)
                {
                    case TransferEventArgs.TransferEventType.ConnectDone:
                        this.mStatus.Text = Languages.Resources.PleaseGoCellOrPadToSure;
                        break;
                    case TransferEventArgs.TransferEventType.AcceptConnect:
                        this.mStatus.Text = Languages.Resources.AcceptConnectAndGetInfo;
                        break;
                    case TransferEventArgs.TransferEventType.RefuseConnect:
                        ConnectFailed(Languages.Resources.RefuseConnect);
                        break;
                    case TransferEventArgs.TransferEventType.ConnectBusy:
                        ConnectFailed(Languages.Resources.ConnectBusy);
                        break;
                    case TransferEventArgs.TransferEventType.ConnectTimeout:
                        ConnectFailed(Languages.Resources.ConnectTimeout);
                        break;
                    case TransferEventArgs.TransferEventType.ConnectError:
                    case TransferEventArgs.TransferEventType.Disconnect:
                        ConnectFailed(Languages.Resources.ConnectErrPleaseTry);
                        break;
                    case TransferEventArgs.TransferEventType.DeviceOffline:
                        ConnectFailed(Languages.Resources.DeviceOffline);
                        break;
                }
            }));
        }

        /// <summary>
        /// Only reached while connecting: the handlers are removed once the main window opens.
        /// </summary>
        private void ConnectFailed(string reason)
        {
            if (!bIsConnecting)
            {
                return;
            }
            bIsConnecting = false;
            TcpSendThread.Stop();
            TcpControlThread.Stop();
            this.mStatus.Text = reason;
            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, reason, true);
            this.mStatus.Text = Languages.Resources.ScaningDevice;
        }

        /// <summary>
        /// The reply to System/Get that TcpSendThread sends once the phone accepted: the device
        /// information the main window opens with.
        /// </summary>
        private void OnCommandSuccess(CommandProcessArgs args)
        {
            if (args.Cmd == null || args.Cmd.Cmd != DeviceCmd.System || args.Cmd.CmdParam != CommandParams.Get)
            {
                return;
            }
            SysInfoClass si = JsonUtils.ParseFromJson<SysInfoClass>(args.Cmd.Data);
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (si == null)
                {
                    ConnectFailed(Languages.Resources.ConnectErrPleaseTry);
                    return;
                }
                bIsConnecting = false;
                RemoveEventHandle();
                StopScan();
                Utils.SDCardPath = si.SDCardPath;

                MainWindow mw = new MainWindow(this, si);
                Application.Current.MainWindow = mw;
                mw.Show();
                this.Hide();
            }));
        }

        /// <summary>
        /// Back from the main window (the user's choice, or the phone went away), which has made
        /// this window visible again: drop the connection and search again.
        /// </summary>
        public void ReSelectDevice()
        {
            TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.Disconnect });
            TcpControlThread.Stop();
            StartScan();
        }

        #endregion

        #region Guide

        private void UsbGuide_Click(object sender, RoutedEventArgs e)
        {
            ShowGuide("1");
        }

        private void WifiGuide_Click(object sender, RoutedEventArgs e)
        {
            ShowGuide("0");
        }

        private void ShowGuide(string type)
        {
            GuideWindow guide = new GuideWindow(false, type);
            guide.Owner = this;
            guide.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            guide.Show();
        }

        #endregion

        #region Software update

        /// <summary>
        /// Called on the update check thread when the server holds a newer version.
        /// </summary>
        public void ShowUpdateDialog(string description, string version)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                MyMessageBox.ShowUpdateMsgBox(Languages.Resources.LiveUpdateTitle, description, version);
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    ProgressArg progress = new ProgressArg();
                    mUserUpdate.CreateUpdateLoadThread(progress);
                    SingleProgressWindow.ShowUpdateLoadFileProgress(progress);
                }
            }));
        }

        /// <summary>
        /// Called on the download thread once the installer has been started (or failed).
        /// </summary>
        public void HideUpdateLoadProgressWindow()
        {
            Dispatcher.Invoke((Action)(() => SingleProgressWindow.HideUpdateLoadFileProgress()));
        }

        public static void StopUpdateLoad()
        {
            if (mUserUpdate != null)
            {
                mUserUpdate.CancelUpdate();
            }
        }

        #endregion

        #region Closing

        /// <summary>
        /// True once the program ends: CloseWnd then closes this window as well.
        /// </summary>
        public void SetClose(bool bClose)
        {
            this.bIsClose = bClose;
        }

        /// <summary>
        /// Stops the search, the connection, adb monitoring and the update; closes this window,
        /// and with it the program, once SetClose(true) was called.
        /// </summary>
        public void CloseWnd()
        {
            RemoveEventHandle();
            StopScan();
            TcpSendThread.Stop();
            TcpControlThread.Stop();
            AdbMonitor.GetInstance().Release();
            StopUpdateLoad();
            if (bIsClose)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Closed from its own title bar while no phone is connected.
        /// </summary>
        private void ScanDeviceWnd_Closed(object sender, EventArgs e)
        {
            if (!bIsClose)
            {
                CloseWnd();
            }
        }

        #endregion
    }
}
