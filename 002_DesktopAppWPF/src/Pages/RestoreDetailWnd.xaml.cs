/*
 * Lists the full backups recorded in a SQLite restore configuration database and lets the user
 * restore one, delete one, or change the folder being restored from. Every refresh shows a wait
 * box and starts a ParseFolderThread, which reads the backup_info rows on a worker thread and
 * raises the static OnDone event. The window's handler copies those rows into the grid on the UI
 * thread and closes the wait box. Deleting the last full backup instead runs a folder-clearing
 * thread, whose DeleteDone event triggers a fresh load. The chosen item and the outcome are left
 * in the static mrestItem and mbr fields.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DesktopAppWPF.Common;
using DesktopAppWPF.CmdProcessor;
using DesktopAppWPF.Common.Contracts;
using System.Threading;
using System.Windows.Threading;
using System.Data.SQLite;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// RestoreDetailWnd.xaml 的交互逻辑
    /// </summary>
    public partial class RestoreDetailWnd : Window
    {

        /// <summary>
        /// Static event raised by ParseFolderThread.DeleteFiles once the restore folder has been
        /// emptied. Its handlers run on thread-pool threads.
        /// </summary>
        public static event _deleteDoneHandle DeleteDone;
        /// <summary>
        /// Result left for the opener: OK only when a restore was confirmed, and None after the
        /// close button.
        /// </summary>
        public static MessageBoxResult mbr = MessageBoxResult.None;
        private RestoreContract mRestoreContract = new RestoreContract();

        public RestoreDetailWnd()
        {
            InitializeComponent();
            // Removing the handler before adding it keeps this instance's handler from being
            // registered twice on these static events.
            DeleteDone -= DeleteFileDone;
            DeleteDone += DeleteFileDone;
            ParseFolderThread.OnDone -= new ParseFolderThread.DoneHandler(OnDone);
            ParseFolderThread.OnDone += new ParseFolderThread.DoneHandler(OnDone);
            this.Loaded += RestorePage_Loaded;
            OnekeyRestore.IsEnabled = false;
            // A non-empty configured backup path wins. Otherwise the path is the tools directory,
            // then the device name/serial folder, then the backup folder name.
            string pcPath = Utils.GetValueFromAppConfigXml(Constant.BACKUP_PATH);

            if (pcPath != "")
            {
                Utils.RestorePath = pcPath;
                this.cRestorePath.Text = pcPath;
            }
            else
            {
                Utils.RestorePath = Path.Combine(Utils.GetPCToolsDir(), Utils.DeviceNameSerial, Constant.BACKUP);
                this.cRestorePath.Text = Utils.RestorePath;
            }
        }

        /// <summary>
        /// Also called directly with null arguments to refresh the list. Each call starts a new
        /// parse thread, and its OnDone handler closes the wait box shown here.
        /// </summary>
        private void RestorePage_Loaded(object sender , RoutedEventArgs e)
        {
            MyMessageBox.ShowWaitBox(Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait, false);  
            ParseFolderThread mParseFolderThread = new ParseFolderThread();
            mParseFolderThread.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread via DeleteDone, so the UI work is marshalled with
        /// Dispatcher.Invoke. It hides the progress indicator started by DeleteBackup and reloads
        /// the list.
        /// </summary>
        private void DeleteFileDone()
        {
            try
            {
                Dispatcher.Invoke(new Action(()=>{
                    ProgressIndeterminate.HideProgress();
                    RestorePage_Loaded(null, null);
                }));
            }
            catch (Exception e)
            {

                MyDebug.WriteLine("RestoreDetailWnd-->DeleteFileDone err, err info:" + e);
            }
        }

        /// <summary>
        /// Called on a thread-pool thread with the worker's contract. The items are copied into
        /// this window's own list instead of binding the worker's list. The first row is then
        /// selected, which enables the restore button through SelectionChanged. An empty result
        /// leaves the selection and the restore button as they were.
        /// </summary>
        private void OnDone(RestoreContract rc)
        {
            try
            {
                Dispatcher.Invoke(new Action(() => {
                    mRestoreContract.mRestoreList.Clear();
                    foreach (var item in rc.mRestoreList)
                    {
                        mRestoreContract.mRestoreList.Add(item);
                    }
                    this.mBackupInfoGrid.ItemsSource = mRestoreContract.mRestoreList;

                    if (mRestoreContract.mRestoreList.Count > 0)
                    {
                        mBackupInfoGrid.SelectedIndex = 0;
                        mBackupInfoGrid.Focus();
                    }
                    MyMessageBox.CloseMsgBox();
                }));
                
            }
            catch (Exception e)
            {

                MyDebug.WriteLine("RestoreDetailWnd-->OnDone err, err info:" + e);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in the constructor. A parse that finishes later no longer calls this
            // window.
            ParseFolderThread.OnDone -= new ParseFolderThread.DoneHandler(OnDone);
            mbr = MessageBoxResult.None;
            Close();
        }

        private void BackupInfoGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This only enables the button; a selection index of -1 does not disable it.
            if (this.mBackupInfoGrid.SelectedIndex != -1)
            {
                OnekeyRestore.IsEnabled = true;
            }
        }

        private void Browser_Click(object sender, RoutedEventArgs e)
        {
            this.mBackupInfoGrid.SelectedIndex = -1;
            System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
            if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A folder is accepted only if it contains the file named by Constant.XML_NAME.
                // Otherwise the previous RestorePath is kept and a warning is shown.
                string IsFolder = Path.Combine(folder.SelectedPath, Constant.XML_NAME);
                if (File.Exists(IsFolder))
                {
                    Utils.RestorePath = folder.SelectedPath;
                    this.FolderPath.Text = folder.SelectedPath;
                    this.OnekeyRestore.IsEnabled = true;
                    this.cRestorePath.Text = folder.SelectedPath;
                }
                else
                {
                    Utils.RestorePath = Utils.RestorePath;
                   
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SelectDirNotRight, true);
                    this.cRestorePath.Text = Utils.RestorePath;
                    this.FolderPath.Text = "";
                }
                // The list is reloaded after either outcome of a confirmed folder dialog.
                // Cancelling the dialog reloads nothing and disables the restore button.
                MyMessageBox.ShowWaitBox(Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait, false);
                ParseFolderThread mParseFolderThread = new ParseFolderThread();
                mParseFolderThread.Start();
            }
            else
            {
                Utils.RestorePath = Utils.RestorePath;
                this.cRestorePath.Text = Utils.RestorePath;
                this.OnekeyRestore.IsEnabled = false;
                this.FolderPath.Text = "";
            }
        }

        private void DefaultPathButton_Click(object sender, RoutedEventArgs e)
        {
            MyMessageBox.ShowWaitBox(Languages.Resources.Processing, Languages.Resources.LoadingPleaseWait, false);
            // This is the same default path the constructor falls back to; the configured backup
            // path is not consulted here.
            Utils.RestorePath = Path.Combine(Utils.GetPCToolsDir(), Utils.DeviceNameSerial, Constant.BACKUP);
            FolderPath.Text = "";
            this.cRestorePath.Text = Utils.RestorePath;
            ParseFolderThread mParseFolderThread = new ParseFolderThread();
            mParseFolderThread.Start();
        }

        private void DeleteBackup(object sender, RoutedEventArgs e)
        {
            // Only rows marked FULL can be deleted. Deleting clears the isFull flag on the row
            // with this Num rather than removing the row.
            RestoreItem item = (RestoreItem)mBackupInfoGrid.SelectedItem;
            // Stays -1 when the database file is missing, which leads to the direct reload below.
            int fullCount = -1;
            if (item != null && item.Full == IsFull.FULL)
            {
                MyMessageBox.ShowOkCancelMsgBox(
                    Languages.Resources.WarmPrompt, Languages.Resources.AreYouSureDeleteThem, true);

                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    string dBFilePath = OneKeyCmdProcessor.GetRestoreConfigDBFile();
 
                    if (File.Exists(dBFilePath))
                    {
                        SQLiteDBHelper dBHelper = new SQLiteDBHelper(dBFilePath);

                        string sql = "UPDATE backup_info SET isFull=@if WHERE num=@num";

                        dBHelper.ExecuteNonQuery(
                            sql, new SQLiteParameter("@if", IsFull.NOTFULL)
                                , new SQLiteParameter("@num", item.Num));

                        sql = string.Format("SELECT COUNT(*) FROM backup_info WHERE isFull=1");

                        object result =  dBHelper.ExecuteScalar(sql, null);
                        dBHelper.Close();

                        // When zero full backups remain, the restore folder itself is emptied. The
                        // OneKey processor's database helpers are closed first, then nStart runs
                        // DeleteFiles, whose DeleteDone event hides the progress indicator and
                        // reloads the list.
                        if (int.TryParse(result.ToString() ,out fullCount) && fullCount == 0)
                        {
                            CommonContract contract = new CommonContract();

                            contract.Cmd = DeviceCmd.OneKey;

                            CommandProcessor cp = TcpSendThread.GetProcessor(contract);

                            OneKeyCmdProcessor okcp = cp as OneKeyCmdProcessor;

                            if (okcp != null)
                            {
                                okcp.CloseDBHelpers();
                            }    

                            ParseFolderThread mParseFolderThread = new ParseFolderThread();
                            mParseFolderThread.nStart();

                            ProgressIndeterminate.ShowWaitProgress();
                        } 
                    }

                    // When full backups remain, or the database file was missing, the list is
                    // reloaded at once instead of waiting for DeleteDone.
                    if (fullCount != 0)
                    {
                        RestorePage_Loaded(null, null);
                    }
                }
            }
        }

        private void OnekeyRestore_Click(object sender, RoutedEventArgs e)
        {
            // Without a device connection the click does nothing.
            if (!TcpSendThread.IsConnected())
            {
                return;
            }
            HomePage.RestoreSpaceTag = false;
            mrestItem = (RestoreItem)mBackupInfoGrid.SelectedItem;
            // A password-protected backup must pass RestorePwInputWnd. On OK the window closes
            // with mbr set to OK and mrestItem holding the chosen row.
            if (mrestItem != null && !string.IsNullOrEmpty(mrestItem.Password))
            {
                RestorePwInputWnd rpiw = new RestorePwInputWnd(this,mrestItem.Password);
                rpiw.ShowDialog();
                if(RestorePwInputWnd.mbr== MessageBoxResult.OK)
                {
                    ParseFolderThread.OnDone -= new ParseFolderThread.DoneHandler(OnDone);
                    mbr = MessageBoxResult.OK;
                    Close();
                }            
            }
            else if (mrestItem != null && string.IsNullOrEmpty(mrestItem.Password))
            {
                // An unprotected backup can be restored only onto the device it came from. Name
                // and serial must both match, compared by upper-casing, so "Phone-a" and "PHONE-A"
                // are equal.
                if (Utils.DeviceName.ToUpper().CompareTo(mrestItem.Device.ToUpper()) != 0 ||
                Utils.DeviceSerial.ToUpper().CompareTo(mrestItem.DeviceSerial.ToUpper()) != 0)
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RestorePwWrongHint, true);
                    return;
                }
                ParseFolderThread.OnDone -= new ParseFolderThread.DoneHandler(OnDone);
                mbr = MessageBoxResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Static so the selection stays readable after the window closes. It is set on each
        /// restore click, including clicks that end without closing.
        /// </summary>
        public static RestoreItem mrestItem;
        /// <summary>
        /// Worker wrapper: Start reads the backup list and nStart empties the restore folder. Each
        /// instance owns one thread and one result contract.
        /// </summary>
        public class ParseFolderThread
        {
            public RestoreContract mResContract = new RestoreContract();
            private Thread mThread;
            /// <summary>
            /// Static, so every open RestoreDetailWnd subscribed to it receives each parse result.
            /// </summary>
            public static event DoneHandler OnDone;

            public ParseFolderThread()
            {

            }

            public void Start()
            {
                mThread = new Thread(ParseFolderThreadProc);
                mThread.Start();
            }

            public void nStart()
            {
                mThread = new Thread(DeleteFiles);
                mThread.Start();
            }

            public void Stop()
            {
                mThread.Abort();
            }

            private void DeleteFiles()
            {
                try
                {
                    Utils.EmputyTempDir(Utils.RestorePath);
                    if (DeleteDone != null)
                    {
                        // Each subscriber is started with BeginInvoke, so handlers run on
                        // thread-pool threads and the worker does not wait for them. An exception
                        // while starting one is logged and the rest are still started.
                        Delegate[] delegates = DeleteDone.GetInvocationList();
                        for (int i = 0; i < delegates.Length; i++)
                        {
                            try
                            {
                                ((_deleteDoneHandle)delegates[i]).BeginInvoke(null, null);
                            }
                            catch (Exception ex)
                            {
                                MyDebug.WriteFile("_deleteDoneHandle, e=" + ex, LogType.Normal);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteFile("DeleteFiles, e=" + ex, LogType.Normal);
                }
            }

            /// <summary>
            /// Thread body for Start. It parses, then raises OnDone with this instance's contract,
            /// which may be empty. The event is still raised when parsing failed, because
            /// ParseXMLInFolder catches its own errors.
            /// </summary>
            private void ParseFolderThreadProc()
            {
                try
                {

                    ParseXMLInFolder();
                    if (OnDone != null)
                    {
                        Delegate[] delegates = OnDone.GetInvocationList();
                        for (int i = 0; i < delegates.Length; i++)
                        {
                            try
                            {
                                ((DoneHandler)delegates[i]).BeginInvoke(mResContract, null, null);
                            }
                            catch (Exception ex)
                            {
                                MyDebug.WriteFile("DoneHandler, e=" + ex, LogType.Normal);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    MyDebug.WriteFile("ParseFolderThreadProc, e=" + ex, LogType.Normal);
                }
            }

            /// <summary>
            /// Reads the SQLite database returned by OneKeyCmdProcessor.GetRestoreConfigDBFile. A
            /// missing file, or any exception, leaves the list empty.
            /// </summary>
            private void ParseXMLInFolder()
            {
                try
                {
                    mResContract.mRestoreList.Clear();
                    string dBFilePath = OneKeyCmdProcessor.GetRestoreConfigDBFile();

                    if (File.Exists(dBFilePath))
                    {
                        SQLiteDBHelper dBHelper = new SQLiteDBHelper(dBFilePath);

                        string sql = "SELECT * FROM backup_info WHERE isFull=1";

                        DataTable result = dBHelper.ExecuteDataTable(sql, null);

                        if (result != null && result.Rows.Count > 0)
                        {
                            IsFull isfull = IsFull.NOTFULL;

                            // Rows are walked from last to first, so the grid shows them in
                            // reverse query order and the IDs count down: three rows give IDs 3,
                            // 2, 1.
                            for (int i = result.Rows.Count - 1; i >= 0; i--)
                            {
                                // The query already filters on isFull=1. Only rows whose value
                                // parses to FULL are added here.
                                Enum.TryParse(result.Rows[i]["isFull"].ToString(), out isfull);

                                if (isfull == IsFull.FULL)
                                {
                                    RestoreItem m_RestoreItem = new RestoreItem();
                                    m_RestoreItem.ID = i + 1;
                                    m_RestoreItem.Device = result.Rows[i]["deviceName"].ToString();
                                    m_RestoreItem.DeviceSerial = result.Rows[i]["sn"].ToString();
                                    m_RestoreItem.AppVersion = result.Rows[i]["apVer"].ToString();
                                    m_RestoreItem.Num = result.Rows[i]["num"].ToString();
                                    m_RestoreItem.DbId = result.Rows[i]["id"].ToString();
                                    m_RestoreItem.Backup_Time = result.Rows[i]["time"].ToString();
                                    m_RestoreItem.Comment = result.Rows[i]["comment"].ToString();
                                    m_RestoreItem.Password = result.Rows[i]["pw"].ToString();
                                    // IsFull holds display text taken from the resources, while
                                    // Full holds the enum value that DeleteBackup checks.
                                    m_RestoreItem.IsFull = Languages.Resources.FullFull;
                                    m_RestoreItem.Full = isfull;
                                    mResContract.mRestoreList.Add(m_RestoreItem);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine("ParseXMLToFolder:" + e.Message);
                }
            }
            public delegate void DoneHandler(RestoreContract rc);
        }
        public delegate void _deleteDoneHandle();
    }
}
