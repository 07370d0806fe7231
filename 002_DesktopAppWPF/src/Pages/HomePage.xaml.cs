/*
 * Drives a desktop tool's home page for a connected device: it shows storage, memory, battery and
 * version details, opens the device's files in Explorer, and runs one-key backup and restore. User
 * actions send commands through the static TcpSendThread, and the page learns how they went
 * through four TcpSendThread events that AddEventHandle subscribes. Each handler marshals onto the
 * page's Dispatcher before it touches controls. A restore runs as a chain: an account query, an
 * optional prompt about accounts missing on the device, RestorePrepare, Import, and then a
 * ten-second timer. The timer polls CheckRestoreDone until the device reports at least as many
 * items as local backup files that pass an MD5 check.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using DesktopAppWPF.Common;
using System.Windows.Media.Imaging;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Languages;
using DesktopAppWPF.CmdProcessor;
using System.Windows.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using BriveriaDdmLib;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// HomePage.xaml 的交互逻辑
    /// </summary>
    public partial class HomePage : PageBase
    {
        /// <summary>
        /// Minimum gap passed to Utils.IsDuplicateOperation by both file-manager buttons, which
        /// share the one click stamp mLastClickTickets.
        /// </summary>
        private const long CLICK_INTERVAL = 2000;
        /// <summary>
        /// Set when the device reports no space while adding or importing. CheckRestoreDone reads
        /// it to show a no-space notice instead of the restore-done message, then clears it. It is
        /// static, so it outlives this page instance.
        /// </summary>
        public static bool RestoreSpaceTag;
        /// <summary>
        /// False until the first Loaded event that finds a live connection; after that, every
        /// Loaded event requests system info again.
        /// </summary>
        bool isGet = false;
        /// <summary>
        /// Ticks of the last click on either file-manager button, written after every click whether
        /// it was accepted or ignored.
        /// </summary>
        private long mLastClickTickets;
        /// <summary>
        /// Indexed by the battery status code minus one. InitAndShowDeviceInfo only reads codes 2
        /// and 5, so index 1 gives Charging, index 4 gives ChargeFull, and the empty slots are
        /// never shown.
        /// </summary>
        private string[] BatteryStatus = { Languages.Resources.UnKnown, Languages.Resources.Charging, "" ,"", Languages.Resources.ChargeFull };
        /// <summary>
        /// Restore polling timer, created on each Import success. Its ticks send CheckRestoreDone
        /// until CheckRestoreDone or CloseTimer stops it.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Shows the device info it is passed at once, then enables backup and restore. They are
        /// disabled again, with the hint cleared, when the link is not USB or when a user ID is set
        /// for someone who is not the owner.
        /// </summary>
        public HomePage(SysInfoClass si)
        {
            InitializeComponent();
            InitAndShowDeviceInfo(si);
            IsDisbaleBackupRestore(true);
            if ((!TcpSendThread.IsUSBMode()) || (si.CurrentUserID != null && !si.IsOwner))
            {
                IsDisbaleBackupRestore2(false); 
            }
            Loaded += new RoutedEventHandler(HomePage_Loaded);
        }
        /// <summary>
        /// Unlike IsDisbaleBackupRestore, this always clears the hint, so disabling here shows no
        /// not-supported text.
        /// </summary>
        private void IsDisbaleBackupRestore2(bool bSupport)
        {
            mRestore.IsEnabled = bSupport;
            mBackup.IsEnabled = bSupport;
            mBackupHint.Text = "";
        }
        /// <summary>
        /// The first Loaded event with a live connection only sets isGet, because the constructor
        /// already showed the info it was given. Later Loaded events, such as on returning to the
        /// page, request fresh system info. Without a connection isGet stays false and nothing is
        /// sent.
        /// </summary>
        void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (isGet)
            {
                TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.System, CmdParam = CommandParams.Get });
            }
            if (!isGet && TcpSendThread.IsConnected())
            {
                isGet = true;                
            }            
        }
       
        #region Device Info Display

        /// <summary>
        /// Enables or disables both buttons together, and shows the not-supported hint only when
        /// disabling.
        /// </summary>
        private void IsDisbaleBackupRestore(bool bSupport)
        {
            mRestore.IsEnabled = bSupport;
            mBackup.IsEnabled = bSupport;
            if (bSupport)
            {
                mBackupHint.Text = "";
            }
            else
            {
                mBackupHint.Text = DesktopAppWPF.Languages.Resources.DeviceNotSupportBackupRestore;
            }
        }

        /// <summary>
        /// Subscribes to the static TcpSendThread events; the overrides below get no callbacks
        /// until this runs. Each further call adds the handlers again, so every event would then
        /// run them once per call.
        /// </summary>
        public void AddEventHandle()
        {
            TcpSendThread.OnTransferEvent += new TcpSendThread.TransferEventHandler(OnTransferEvent);
            TcpSendThread.OnCommandSuccess += new TcpSendThread.ProcessCommandHandler(OnCommandSuccess);
            TcpSendThread.OnCommandFail += new TcpSendThread.ProcessCommandHandler(OnCommandFail);
            TcpSendThread.OnCommandProgressChanged += new TcpSendThread.CommandProgressChangeHandler(OnCommandProgressChanged);
        }
        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();
           
        }
        /// <summary>
        /// 指令执行失败
        /// </summary>
        /// <param name="args"></param>
        public override void OnCommandFail(CommandProcessArgs args)
        {
            try
            {
                // Invoke blocks the raising thread until the UI thread has run the block, so the
                // controls and message boxes below are always touched on the UI thread.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    MyDebug.WriteLine("####Cmd fail:" + args.Cmd.ToString());
                    // A OneKey failure that is not out-of-space closes the two-part progress and
                    // the wait spinner, then reports a generic failure.
                    if (args.Cmd != null && args.Cmd.Cmd == DeviceCmd.OneKey && args.Cmd.CmdStatus == CommandStatus.Fail && !"nospace".Equals(args.Cmd.Memo))
                    {
                        CloseProgressWindow(ProgressType.Two);
                        ProgressIndeterminate.HideProgress();
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed, true);
                    }
                    // Out-of-space is flagged by the Memo "nospace". For Add or Import the notice
                    // is deferred by setting RestoreSpaceTag. For BackupPrepare it is shown now,
                    // with the command's Data formatted into the message, and the return skips the
                    // restoresdfile check below.
                    if (args.Cmd != null && "nospace".Equals(args.Cmd.Memo) && args.Cmd.Cmd == DeviceCmd.OneKey)
                    {
                        if (args.Cmd.CmdParam == CommandParams.Add || args.Cmd.CmdParam == CommandParams.Import)
                        {
                            RestoreSpaceTag = true;
                        }
                        else if (args.Cmd.CmdParam == CommandParams.BackupPrepare)
                        {
                            ProgressIndeterminate.HideProgress();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, string.Format(Languages.Resources.NoEnoughSpaceToBackup,args.Cmd.Data), true);
                            return;
                        }
                    }
                    // A Memo1 of "restoresdfile" marks a restore that lacked space; it is reported
                    // whatever the command type.
                    if (args.Cmd != null && "restoresdfile".Equals(args.Cmd.Memo1))
                    {
                        CloseProgressWindow(ProgressType.Two);
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.NoEnoughSpaceToRestore, true);
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("HomePage-->OnCommandFail err, err info:" + ex);
            }
        }

        /// <summary>
        /// Lets the base class handle the update, then copies it into mProgress when that window
        /// exists; both steps run on the UI thread.
        /// </summary>
        public override void OnCommandProgressChanged(ProgressArg arg)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    base.OnCommandProgressChanged(arg);
                    if (mProgress != null)
                    {
                        mProgress.Copy(arg);
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("HomePage-->OnCommandProgressChanged err, err info:" + ex);
            }
        }

        /// <summary>
        /// 指令执行成功，解析返回的信息并刷新界面
        /// </summary>
        /// <param name="args"></param>
        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // The base handler runs first; then the reply is dispatched on its command and
                    // parameter.
                    base.OnCommandSuccess(args);
                    if (args != null && args.Cmd != null)
                    {
                        switch (args.Cmd.Cmd)
                        {
                            case Common.DeviceCmd.System:
                                // Reply to a system-info request from Refresh_Click or
                                // HomePage_Loaded. It redraws the info and closes the wait window
                                // that OnTransferEvent opened when the command was sent.
                                if (args.Cmd.CmdParam == CommandParams.Get)
                                {
                                    GetDeviceInfoDone(args.Cmd.Data);
                                    CloseProgressWindow(ProgressType.Wait);
                                }
                                break;
                            case Common.DeviceCmd.OneKey:
                                switch (args.Cmd.CmdParam)
                                {

                                    // Add and Export both end a backup: close the two-part
                                    // progress opened in OnTransferEvent and report success.
                                    case CommandParams.Add://backup ok
                                    case CommandParams.Export:
                                        CloseProgressWindow(ProgressType.Two);
                                        MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, Languages.Resources.BackupSuccess,true);

                                        break;
                                    // The device has accepted the restore data, but completion is
                                    // not known yet. A timer starts polling through
                                    // CheckRestoreDone, MainWindow.ResetGet is called, and a wait
                                    // box replaces any open message box until CheckRestoreDone
                                    // closes it.
                                    case CommandParams.Import://restore ok
                                        CloseProgressWindow(ProgressType.Two);
                                        timer = new DispatcherTimer();
                                        // Ten seconds, so the first poll comes one interval after
                                        // Import succeeds.
                                        timer.Interval = new TimeSpan(0, 0, 10);
                                        timer.Tick += DisaptherTimer_Tick;
                                        timer.Start();
                                        MainWindow mw = Application.Current.MainWindow as MainWindow;
                                        if (mw != null)
                                        {
                                            mw.ResetGet();
                                        }
                                        MyMessageBox.CloseMsgBox();
                                        MyMessageBox.ShowWaitBox(Languages.Resources.Processing, Languages.Resources.WaitForDeviceRestoreOK, true);
                                        break;
                                    case CommandParams.Get://get one key
                                        CloseProgressWindow(ProgressType.Two);
                                        break;
                                    // Reply to a timer poll; Data carries the device's count for
                                    // each item kind.
                                    case CommandParams.CheckRestoreDone:
                                        CheckRestoreDone(args.Cmd.Data);
                                        break;
                                }
                                break;
                            case Common.DeviceCmd.FileManager:
                                try
                                {
                                    FTPServerInfoContract info = JsonUtils.ParseFromJson<FTPServerInfoContract>(args.Cmd.Data);
                                    if (info != null)
                                    {
                                        string exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                                        if (TcpSendThread.IsUSBMode())
                                        {
                                            // The device is looked up by the current
                                            // Utils.DeviceSerial. If it is not found, no ports are
                                            // forwarded, but Explorer is still launched below.
                                            Device d = AdbMonitor.GetInstance().GetDevice(Utils.DeviceSerial);
                                            if (d != null)
                                            {
                                                // Each port is forwarded through adb to the same
                                                // local port number, for both the command and the
                                                // data channel.
                                                d.CreateForward(info.CmdPort, info.CmdPort);
                                                d.CreateForward(info.DataPort, info.DataPort);
                                            }
                                        }
                                        // Only a host that Uri.CheckHostName can classify goes
                                        // into the URL; otherwise nothing is launched and the host
                                        // is logged.
                                        if (Uri.CheckHostName(info.WifiIP) != UriHostNameType.Unknown)
                                        {
                                            Process.Start(exe, String.Format("ftp://{0}:{1}@{2}:{3}", Uri.EscapeDataString(info.User ?? ""), Uri.EscapeDataString(info.Pwd ?? ""), info.WifiIP, info.CmdPort));
                                        }
                                        else
                                        {
                                            MyDebug.WriteFile("FileManager err: invalid host " + info.WifiIP, LogType.Normal);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any parse or launch error is logged and the page carries on.
                                    MyDebug.WriteFile("FileManager err:" + ex, LogType.Normal);
                                }
                                break;
                            default:
                                MyDebug.WriteFile("Homepage->OnCommandSuccess->default:" + args.Cmd.Cmd, LogType.Normal);
                                break;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("HomePage-->OnCommandSuccess err, err info:" + ex);
            }
        }
        /// <summary>
        /// Stops the restore polling timer if one was ever created. The instance is kept, and a
        /// later Import success replaces it.
        /// </summary>
        public void CloseTimer()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }
        /// <summary>
        /// Each tick asks the device for its restore counts; the reply comes back through
        /// OnCommandSuccess as CheckRestoreDone.
        /// </summary>
        private void DisaptherTimer_Tick(object sender, EventArgs e)
        {
            TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.CheckRestoreDone });
        }
        private static SQLiteParameter[] BackupNumParameter()
        {
            return new SQLiteParameter[] { new SQLiteParameter("@num", RestoreDetailWnd.mrestItem.Num) };
        }
        /// <summary>
        /// Decides whether a restore has finished. It compares the device's per-kind counts in data
        /// with how many local backup files under Utils.RestorePath exist and match their stored
        /// MD5. Positions in data map to: 0 apks, 1 contacts, 2 calendars, 3 other type 6, 4 type
        /// 9, 5 type 3 sub-type 1, 6 type 8 sub-type 2, 7 type 5, 8 type 7.
        /// </summary>
        private void CheckRestoreDone(string data)
        {
            CommandProcessor p = TcpSendThread.GetProcessor(new CommonContract() { Cmd = DeviceCmd.OneKey });
            OneKeyCmdProcessor oneProcessor = p as OneKeyCmdProcessor;
            // Each local count stays "0" when its processor, helper or table is missing, and that
            // comparison then passes for any non-negative device count.
            string res = "0";
           string sql="";
            if (oneProcessor != null)
            {
                // Apks come from the processor's own restore database, filtered on backup_tag=3.
                // The other kinds come from the restore config database below, keyed by the
                // selected backup number.
                SQLiteDBHelper restorehelper = oneProcessor.GetRestoreDB();
                if (restorehelper != null)
                {
                    sql = string.Format("SELECT * FROM apks WHERE backup_tag=3");
                    DataTable dt = restorehelper.ExecuteDataTable(sql);
                    if (dt != null)
                    {
                        int count = 0;
                        string pc_fileName = "";
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // A row counts only if its file exists and its MD5 equals the stored
                            // pc_fileMd5. A missing or altered file lowers the count the device
                            // has to reach.
                            pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dt.Rows[i]["pc_fileName"].ToString());
                            if (System.IO.File.Exists(pc_fileName))
                            {
                                if (Utils.GetMd5(pc_fileName) == dt.Rows[i]["pc_fileMd5"].ToString())
                                {
                                    count++;
                                }
                            }
                        }
                        res = count.ToString();
                    }
                }
            }
            string res2 = "0";
            string dbFile = OneKeyCmdProcessor.GetRestoreConfigDBFile();
            // One helper serves every query below, and each query builds its own @num parameter.
            SQLiteDBHelper dbHelper = new SQLiteDBHelper(dbFile);
            // Uses the same exists-and-MD5 count as for apks, with the file and md5 columns; the
            // pattern repeats for each kind that follows.
            sql = "SELECT * FROM contacts WHERE backup_num=@num";
            DataTable dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
               
                res2 = count.ToString();
            }

            string res2_2 = "0";
            sql = "SELECT * FROM calendars WHERE backup_num=@num";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
               
                res2_2 = count.ToString();
            }
            string res3 = "0";
            // Each query on other selects one kind by type, and sometimes by sub_type. Its count
            // goes into the variable that the final check pairs with the matching position in
            // data.
            sql = "SELECT * FROM other WHERE backup_num=@num and type=3 and sub_type=1";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
                res3 = count.ToString();
            }

            string res4 = "0";
            sql = "SELECT * FROM other WHERE backup_num=@num and type=6";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
                res4 = count.ToString();
            }

            string res5 = "0";
            sql = "SELECT * FROM other WHERE backup_num=@num and type=9";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
                res5 = count.ToString();
            }
            string res6 = "0";
            sql = "SELECT * FROM other WHERE backup_num=@num and type=8 and sub_type=2";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
                res6 = count.ToString();
            }
            string res7 = "0";
            sql = "SELECT * FROM other WHERE backup_num=@num and type=5";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
                
                res7 = count.ToString();
            }
            string res8 = "0";
            sql = "SELECT * FROM other WHERE backup_num=@num and type=7";
            dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
            if (dataTable != null)
            {
                int count = 0;
                string pc_fileName = "";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pc_fileName = System.IO.Path.Combine(Utils.RestorePath, dataTable.Rows[i]["file"].ToString());
                    if (System.IO.File.Exists(pc_fileName))
                    {
                        if (Utils.GetMd5(pc_fileName) == dataTable.Rows[i]["md5"].ToString())
                        {
                            count++;
                        }
                    }
                }
                res8 = count.ToString();
            }
            // Split keeps empty fields, so positions stay aligned. For example,
            // "4;10;2;0;1;5;0;3;1" gives nine fields, and field 1 is the device's contact count,
            // 10.
            string[] result = data.Split(new string[]{";"},StringSplitOptions.None);

            MyDebug.WriteLine(string.Format("apk:{0}={1};contact:{2}={3};calendar:{4}={5};calllog:{6}={7};desktop:{8}={9};sms:{10}={11};mms:{12}={13};apk_data:{14}={15};setting:{16}={17}",
                result[0], res, result[1], res2, result[2], res2_2, result[3], res4, result[4], res5, result[5], res3, result[6], res6, result[7], res7, res8, result[8]));
            // When Utils.bSupportBckup is false, the apk position is overwritten with the local
            // count, so the apk comparison always passes.
            if (!Utils.bSupportBckup)
            {
                result[0] = res;
                MyDebug.WriteLine("set result[0] = apkFiles,because apk already installed use adb way");
            }
            // Needs at least nine fields, and every device count must be at least its local count.
            // For example, a device contact count of "10" against 12 verified files means polling
            // goes on.
            if (result.Length > 8
                && ComStrByInt(result[0], res) && ComStrByInt(result[1], res2) && ComStrByInt(result[2], res2_2)
                && ComStrByInt(result[3], res4) && ComStrByInt(result[4], res5) && ComStrByInt(result[5], res3)
                && ComStrByInt(result[6], res6) && ComStrByInt(result[7], res7) && ComStrByInt(result[8], res8))
            {
                // Done: stop polling, ask the device to remove invalid desktop icons, and close
                // the wait box. Then show either the deferred no-space notice, clearing
                // RestoreSpaceTag, or the success message.
                if (timer != null)
                {
                    timer.Stop();
                }
                TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.Desktop, CmdParam = CommandParams.DeleteInvalidIcon });
                MyMessageBox.CloseMsgBox();
                if (RestoreSpaceTag == true)
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.NoEnoughSpaceToRestore, true);
                    RestoreSpaceTag = false;
                }
                else
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, Languages.Resources.RestoreDone, true);
                }
            }
        }
        /// <summary>
        /// True when res as an integer is not below num: "5" vs "3" and "3" vs "3" give true, "2"
        /// vs "3" gives false. A value Convert.ToInt32 rejects, such as "abc" or one beyond int
        /// range, gives false and keeps the restore polling; a null string converts to 0.
        /// </summary>
        private bool ComStrByInt(string res, string num)
        {
            try
            {
                int num1 = Convert.ToInt32(res);
                int num2 = Convert.ToInt32(num);
                return !(num1 < num2);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ComStrByInt err:" + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Parses the JSON reply to System Get; a reply that parses to null leaves the page
        /// unchanged.
        /// </summary>
        private void GetDeviceInfoDone(string info)
        {
            SysInfoClass sic = JsonUtils.ParseFromJson<SysInfoClass>(info);
            if (sic != null)
            {
                InitAndShowDeviceInfo(sic);
            }
        }
        /// <summary>
        /// Reacts to transfer-layer events, mostly to open progress views once a command is sent
        /// and to chain the restore steps together.
        /// </summary>
        public override void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    base.OnTransferEvent(args);
                    if (args != null)
                    {
                        switch (args.EventType)
                        {
                            // Connection-loss events need nothing here beyond what the base
                            // handler does.
                            case TransferEventArgs.TransferEventType.Disconnect:
                            case TransferEventArgs.TransferEventType.DeviceOffline:
                            case TransferEventArgs.TransferEventType.ConnectBusy:
                                break;
                            case TransferEventArgs.TransferEventType.SendCmdDone:
                                if (args.RefCmd != null)
                                {
                                    switch (args.RefCmd.Cmd)
                                    {
                                        case Common.DeviceCmd.System:
                                            if (args.RefCmd.CmdParam == CommandParams.Get)
                                            {
                                                // The wait window opened here is closed by
                                                // OnCommandSuccess when the info arrives.
                                                ShowProgressWindow(ProgressType.Wait, false, false);
                                            }
                                            break;
                                        case Common.DeviceCmd.OneKey:
                                            switch (args.RefCmd.CmdParam)
                                            {
                                                
                                                // A backup is being sent: the indeterminate spinner
                                                // shown during BackupCompare is swapped for the
                                                // two-part progress.
                                                case CommandParams.Add://begin backup prepare
                                                case CommandParams.Export:
                                                    ProgressIndeterminate.HideProgress();
                                                    ShowProgressWindow(ProgressType.Two, false, false);
                                                    break;
                                                case CommandParams.Import://begin restore prepare
                                                    ShowProgressWindow(ProgressType.Two, false, false);
                                                    break;
                                                case CommandParams.Get:
                                                    ShowProgressWindow(ProgressType.Two, false, false);
                                                    break;       
                                                // The device's account list has arrived.
                                                // CheckAccounts may prompt the user before
                                                // RestorePrepare is sent, and its errors are logged
                                                // so event handling goes on.
                                                case CommandParams.GetAccount:
                                                    try
                                                    {
                                                        CheckAccounts(args.RefCmd);                                                        
                                                    }
                                                    catch (Exception ex) 
                                                    {
                                                        MyDebug.WriteLine("CheckAccounts" + ex.Message);
                                                        
                                                    }
                                                    break;
                                                // RestorePrepare has gone out; the restore continues
                                                // with Import for the same selected backup item.
                                                case CommandParams.RestorePrepare:
                                                    ProgressIndeterminate.HideProgress();
                                                    TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.Import }, false, null, RestoreDetailWnd.mrestItem,true);
                                                    break;
                                            }
                                            break;
                                        default:
                                            MyDebug.WriteFile("Homepage->OnTransferEvent->default:"+args.RefCmd.Cmd,LogType.Normal);
                                            break;
                                    }
                                }
                                break;
                            case TransferEventArgs.TransferEventType.BackupCompare:
                                ProgressIndeterminate.ShowWaitProgress(Languages.Resources.Processing, Languages.Resources.BackupingPleaseWait,false);         
                                break;
                            case TransferEventArgs.TransferEventType.RestorePrepare:
                                ProgressIndeterminate.ShowWaitProgress(Languages.Resources.Processing, Languages.Resources.RetoringPleaseWait,false); 
                                break;
                            // A failed send closes any open box or spinner and shows the failure
                            // with the event's text on a new line.
                            case TransferEventArgs.TransferEventType.SendCmdError:
                                MyMessageBox.CloseMsgBox();
                                ProgressIndeterminate.HideProgress();
                                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent, true);
                                break;
                            default:
                                break;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("HomePage-->OnTransferEvent err, err info:" + ex);
            }
        }
        /// <summary>
        /// Reads the account string stored with the first contacts row and the first calendars row
        /// of the selected backup, then lets CompareAccounts decide whether to warn. With no parsed
        /// reply or no selected item, both strings stay empty and the restore goes on without a
        /// prompt.
        /// </summary>
        private void CheckAccounts(CommonContract cmd)
        {
              if (cmd != null)
              {
                  AccountsContract res = JsonUtils.ParseFromJson<AccountsContract>(cmd.Data);
                  String str1 = "";
                  String str2 = "";
                  if (res != null && RestoreDetailWnd.mrestItem != null)
                  {
                      string dbFile = OneKeyCmdProcessor.GetRestoreConfigDBFile();
                      SQLiteDBHelper dbHelper = new SQLiteDBHelper(dbFile);
                      String sql = "SELECT * FROM contacts WHERE backup_num=@num";
                      DataTable dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
                      if (dataTable != null && dataTable.Rows.Count > 0)
                      {
                          str1 = dataTable.Rows[0]["ac"].ToString();
                      }
                      sql = "SELECT * FROM calendars WHERE backup_num=@num";
                      dataTable = dbHelper.ExecuteDataTable(sql, BackupNumParameter());
                      if (dataTable != null && dataTable.Rows.Count > 0)
                      {
                          str2 = dataTable.Rows[0]["ac"].ToString();
                      }
                  }
                  CompareAccounts(res, str1, str2);
              }
        }

        /// <summary>
        /// Finds backup accounts that the device lacks. Contact accounts are ";"-separated
        /// "name/type" entries, and calendar accounts are "/"-separated names. Each entry that
        /// matches a device account, ignoring case and surrounding spaces, is blanked, so whatever
        /// remains is missing. Example: "a@x/g;b@y/e" with device account a@x of type g leaves only
        /// "b@y/e" to list.
        /// </summary>
        private void CompareAccounts(AccountsContract ac, string contactsAc, string calendarsAc)
        {
            string[] s = { "/" };
            string[] p = { ";" };
            string[] ctu = contactsAc.Split(p, StringSplitOptions.RemoveEmptyEntries);
            string[] clu = calendarsAc.Split(s, StringSplitOptions.RemoveEmptyEntries);

            if (ac != null && ac.mCtuList != null && ac.mCtuList.Count > 0 && ctu.Length > 0)
            {
                string str = "";
                for (int i = 0; i < ac.mCtuList.Count; i++)
                {
                    for (int j = 0; j < ctu.Length; j++)
                    {
                        str = ac.mCtuList[i].ACCOUNT_NAME + "/" + ac.mCtuList[i].ACCOUNT_TYPE;
                        if ((ctu[j] != null) && (string.Compare(str.Trim().ToUpper(), ctu[j].Trim().ToUpper()) == 0))
                        {
                            ctu[j] = "";
                        }
                    }
                }
            }
            if (ac != null && ac.mCluList != null && ac.mCluList.Count > 0 && clu.Length > 0)
            {
                for (int i = 0; i < ac.mCluList.Count; i++)
                {
                    for (int j = 0; j < clu.Length; j++)
                    {
                        if (ac.mCluList[i].name != null && clu[j] != null && string.Compare(ac.mCluList[i].name.Trim().ToUpper(), clu[j].Trim().ToUpper()) == 0)
                        {
                            clu[j] = "";
                        }
                    }
                }
            }
            // flag records whether any entry is left to list.
            bool flag = false;
            string result = Languages.Resources.RestoreHintHead;
            // Joining with an empty separator gives an empty string only when every entry was
            // blanked.
            if (ctu.Length > 0 && !string.IsNullOrEmpty(string.Join("", ctu)))
            {
                result += Constant.RETURN + Languages.Resources.Contacts + ":" + string.Join(Constant.RETURN, ctu);
                flag = true;
            }
            if (clu.Length > 0 && !string.IsNullOrEmpty(string.Join("", clu)))
            {
                result += Constant.RETURN + Languages.Resources.Calendar + "：" + string.Join(Constant.RETURN, clu);
                flag = true;
            }
            if (flag)
            {
                result = result + Constant.RETURN + Languages.Resources.RestoreHintEnd;
                // Blanked entries leave back-to-back line breaks after the join, so runs of two or
                // more \r\n are collapsed into one Constant.RETURN.
                string r = "(\\r\\n){2,}";
                result = Regex.Replace(result, r, Constant.RETURN);
                MyMessageBox.CloseMsgBox();
                MyMessageBox.ShowOnekeyAccountMsgBox(Languages.Resources.WarmPrompt, result);
                // The restore continues only if the user confirms; any other answer ends the chain
                // here with nothing sent.
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.RestorePrepare }, false, null, RestoreDetailWnd.mrestItem, true);
                }
            }
            else
            {
                // No missing accounts, so go straight to RestorePrepare.
                MyMessageBox.CloseMsgBox();
                TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.RestorePrepare }, false, null, RestoreDetailWnd.mrestItem, true);
            }
        }

        /// <summary>
        /// Expects storage and memory values as two numbers joined by "/", spaces allowed, with
        /// "0/0" meaning that storage is absent.
        /// </summary>
        public void InitAndShowDeviceInfo(SysInfoClass sic)
        {
            if (sic != null)
            {
                if (sic.sdinfo == "0/0")
                {
                    sdCardPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mSDInfo.Text = Languages.Resources.SDCardInfo + ProcessShowInfo(sic.sdinfo);
                    SetProgressAndPer(mSDProgress, mSDPercentage, sic.sdinfo);
                    // The total size names the internal storage for FileManager_Click, as
                    // SetDeviceSDStorage does for the card.
                    Utils.DeviceStorage = sic.sdinfo.Replace(" ", "").Split('/')[1];
                }                
                // The removable card's panel and its file button are shown or hidden together. Its
                // total is kept in Utils.DeviceSDStorage for SDManager_Click.
                if (sic.removablesdinfo == "0/0")
                {
                    externalCardPanel.Visibility = Visibility.Collapsed;
                    mSDManager.Visibility = Visibility.Collapsed;
                }
                else
                {
                    externalCardPanel.Visibility = Visibility.Visible;
                    mSDManager.Visibility = Visibility.Visible;
                    mExternalCardInfo.Text = Languages.Resources.ExternalCardInfo + ProcessShowInfo(sic.removablesdinfo);
                    SetProgressAndPer(mExternalCardProgress, mExternalCardPercentage, sic.removablesdinfo);
                    SetDeviceSDStorage(sic.removablesdinfo);
                }
                mVersionInfo.Text = Languages.Resources.VersionInfo + sic.versioninfo;
                mDeviceSerial.Text = Languages.Resources.HardwareSerial + Utils.DeviceSerial;
                mMemInfo.Text = Languages.Resources.MemoryInfo + ProcessShowInfo(sic.meminfo);
                SetProgressAndPer(mMemProgress, mMemPercentage, sic.meminfo);
                mBatteryInfo.Text = Languages.Resources.BatteryInfo + sic.batteryinfo + "%";
                // Status stays 0 when it does not parse. Only codes 2 and 5 replace the percentage
                // text with a charging or full label.
                int status=0;
                int.TryParse(sic.batterystatus,out status);
                if (status == 2 || status == 5)
                {
                    mBatteryInfo.Text = Languages.Resources.BatteryStatus + BatteryStatus[status-1];
                }
                mIMEI.Text = sic.imei;
                mBuildVerInfo.Text = Languages.Resources.SystemVersion + sic.buildversion;
                mDeviceName.Text = ": " + Utils.DeviceName;
                // The picture depends on the device name and on whether the device is docked.
                mDeviceImg.Source = new BitmapImage(new Uri(Utils.GetDeviceImage(Utils.DeviceName,sic.isDockMode)));
            }
        }
        /// <summary>
        /// Stores the part after the first "/" with spaces removed, so "12 / 64" stores "64". Input
        /// without "/" leaves the stored value unchanged.
        /// </summary>
        private void SetDeviceSDStorage(string removablesdinfo)
        {
            removablesdinfo =removablesdinfo.Replace(" ", "");
            String[] info = removablesdinfo.Split(new char[] { '/' });
            if (info.Length>1)
            {
                Utils.DeviceSDStorage = info[1];
            }
        }
        /// <summary>
        /// Removes spaces, splits on "/", and formats both numbers with Utils.ConvertByte, joined
        /// again by "/".
        /// </summary>
        private string ProcessShowInfo(string info)
        {
            info = info.Replace(" ", "");
            String[] num = info.Split(new char[] { '/' });
            return Utils.ConvertByte(num[0]) + "/" + Utils.ConvertByte(num[1]);
        }
        /// <summary>
        /// Sets a bar to amount over total and a whole-percent label, so "1/4" gives 25%. Zero or
        /// less in either part shows 0 of 1 (0%) and also hides the removable-card panel and
        /// button, whichever bar is being set. A parse error is logged and leaves the bar as it
        /// was.
        /// </summary>
        private void SetProgressAndPer(ProgressBar progress, TextBlock pcentage, string info)
        {
            if (info != null)
            {
                try
                {
                    info = info.Replace(" ", "");
                    String[] num = info.Split(new char[] { '/' });
                    double temp1 = long.Parse(num[0]);
                    double temp2 = long.Parse(num[1]);
                    if (temp1 < 0.000001 || temp2 < 0.000001)
                    {
                        temp1 = 0;
                        temp2 = 1;
                        externalCardPanel.Visibility = Visibility.Collapsed;
                        mSDManager.Visibility = Visibility.Collapsed;
                    }
                    progress.Maximum = temp2;
                    progress.Value = temp1;
                    // The int cast truncates, so 2/3 shows 66%.
                    pcentage.Text = (int)((temp1 / temp2) * 100) + "%";
                }
                catch (Exception ex)
                {
                    MyDebug.WriteFile("SetProgressAndPer err:" + ex, LogType.Normal);
                }
            }
        }

        /// <summary>
        /// Maps a unit name to its byte multiplier in powers of 1024; any other string, lower case
        /// included, gives 0.
        /// </summary>
        private long ConvertType(string type)
        {
            long num = 0;
            switch (type)
            {
                case "B":
                    num = 1;
                    break;
                case "KB":
                    num = 1024;
                    break;
                case "MB":
                    num = 1024 * 1024;
                    break;
                case "GB":
                    num = 1024 * 1024 * 1024;
                    break;
                default:
                    break;
            }
            return num;
        }

        /// <summary>
        /// 重选设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReselectDevice_Click(object sender, RoutedEventArgs e)
        {
            // Device reselection is handed to the main window when it is a MainWindow; otherwise
            // nothing happens.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                MainWindow mw = Application.Current.MainWindow as MainWindow;
                if (mw != null)
                {
                    mw.ReSelectDevice();
                }
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The reply is handled in OnCommandSuccess, which redraws the info.
            TcpSendThread.SendCommand(new CommonContract() { Cmd = Common.DeviceCmd.System, CmdParam = CommandParams.Get });
        }

        /// <summary>
        /// In USB mode this first tries to open the internal storage, named by Utils.DeviceStorage,
        /// in Windows Explorer. If that fails, or when not on USB, it asks the device for an FTP
        /// server, and OnCommandSuccess opens the reply in Explorer. A click is ignored when
        /// IsDuplicateOperation finds it within CLICK_INTERVAL of the last click on either file
        /// button.
        /// </summary>
        private void FileManager_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.IsDuplicateOperation(ref mLastClickTickets, CLICK_INTERVAL))
            {
                if (Utils.bIsUsb)
                {
                    if (!DeviceMan.OpenDeviceWithWindowsExplore(Utils.RealDevicePath, Utils.DeviceStorage))
                    {
                        TcpSendThread.SendCommand(new CommonContract() { Cmd = Common.DeviceCmd.FileManager, CmdParam = CommandParams.DeviceStorage });
                    }
                }
                else
                {
                    TcpSendThread.SendCommand(new CommonContract() { Cmd = Common.DeviceCmd.FileManager, CmdParam = CommandParams.DeviceStorage });
                }
            }
            mLastClickTickets = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Works like FileManager_Click but for the removable card, using Utils.DeviceSDStorage and
        /// the DeviceSDStorage parameter.
        /// </summary>
        private void SDManager_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.IsDuplicateOperation(ref mLastClickTickets, CLICK_INTERVAL))
            {
                if (Utils.bIsUsb)
                {
                    if (!DeviceMan.OpenDeviceSDCardWithWindowsExplore(Utils.RealDevicePath, Utils.DeviceSDStorage))
                    {
                        TcpSendThread.SendCommand(new CommonContract() { Cmd = Common.DeviceCmd.FileManager, CmdParam = CommandParams.DeviceSDStorage});
                    }
                }
                else
                {
                    TcpSendThread.SendCommand(new CommonContract() { Cmd = Common.DeviceCmd.FileManager, CmdParam = CommandParams.DeviceSDStorage });
                }
            }
            mLastClickTickets = DateTime.Now.Ticks;
        }
        #endregion
        #region One Key Backup And Restore
        /// <summary>
        /// 备份数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            // Goes on only if the path-and-password dialog closes with OK and the device is still
            // connected. It then creates the tool, device and backup folders and a backup config
            // marked finished=0, and sends BackupPrepare. Progress and results arrive through the
            // event handlers above.
            BackupPathAndPassword bpapwd = new BackupPathAndPassword();
            bpapwd.Owner = Application.Current.MainWindow;
            bpapwd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bpapwd.ShowDialog();
            if (BackupPathAndPassword.mbr == MessageBoxResult.OK)
            {
                if (!IsDeviceConnected())
                {
                    return;
                }
                Utils.CreatePCToolsDir();
                Utils.CreateDeviceDir(Utils.DeviceNameSerial);
                Utils.CreateBackupDir(Path.Combine(Utils.DeviceNameSerial, Constant.BACKUP));
                Utils.CreateDir(Utils.BackupPath);
                Utils.CreateBackupConfigXml(Path.Combine(Utils.DeviceNameSerial, Constant.BACKUP));
                Utils.AddItemToConfigXml("finished", "0");
                MyDebug.WriteFile("###########Backup Start###########", LogType.Normal);
                TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.BackupPrepare });//command processor shoud dealwith backup in pc part
            }
        }

        /// <summary>
        /// 还原数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // After the restore dialog returns OK with a connection and a chosen backup path, the
            // restore chain starts by asking the device for its accounts. The reply reaches
            // CheckAccounts through OnTransferEvent.
            RestoreDetailWnd wdw = new RestoreDetailWnd();
            wdw.Owner = Application.Current.MainWindow;
            wdw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wdw.ShowDialog();
            if (RestoreDetailWnd.mbr == MessageBoxResult.OK)
            {
                if (!IsDeviceConnected())
                {
                    return;
                }
                if (!String.IsNullOrEmpty(Utils.RestorePath))
                {
                    TcpSendThread.SendCommand(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.GetAccount, Memo = "restorego" });
                }
                else
                {
                    // An empty Utils.RestorePath means no backup content was chosen.
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectBackupContent, true);
                }
            }
        }

        #endregion
    }
}
