using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using BriveriaDdmLib;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Languages;
using DesktopAppWPF.Pages;
using System.Data.SQLite;
namespace DesktopAppWPF.CmdProcessor
{
    /// <summary>
    /// Each phone reply triggers the next request from DoReceive, so backup and restore advance one
    /// round trip at a time; the three db connections and the mFileID/mApkID cursors must therefore
    /// survive between those calls.
    /// </summary>
    internal class OneKeyCmdProcessor : CommandProcessor
    {
        #region const var
        /// <summary>
        /// Values of the backup_tag column in the file-list db: NO_OPERATE once a file is stored or
        /// matched, NEED_BACKUP for items to fetch from the phone, NEED_RESTORE for items to push
        /// back to it.
        /// </summary>
        private const int NO_OPERATE = 0;
        private const int NEED_BACKUP = 1;
        private const int NEED_DELETE = 2;
        private const int NEED_RESTORE = 3;
        /// <summary>
        /// Parent id of the top row of the file-list tree; GetBackupRootPath and
        /// IsBackupRootDirEqual find the root by dirId=0, and both compare calls pass it for each
        /// side.
        /// </summary>
        private const long ROOT_DIR_ID = 0;
        // for one key restore
        // tables name
        private const string TABLE_BACKUP = "backup";
        // fields name in backup
        private const string FIELD_ID = "_id";
        private const string FIELD_NAME = "name";
        private const string FIELD_ISDIR = "isDir";
        private const string FIELD_DIR_ID = "dirId";
        /// <summary>
        /// fileMd5 and fileSize, together with name and reserve1, decide in
        /// IsTestingFilePropertyEqual whether two file rows describe the same file.
        /// </summary>
        private const string FIELD_FileMD5 = "fileMd5";
        /// <summary>
        /// Column name used in the config db tables, compared with the saved file's hash before
        /// each category is restored.
        /// </summary>
        private const string FIELD_MD5 = "md5";
        private const string FIELD_FILE_SIZE = "fileSize";
        private const string FIELD_LAST_MODIFY = "lastModify";
        /// <summary>
        /// pc_fileName holds the GUID file name under the backup folder, and pc_fileMd5 holds its
        /// hash; both are written once the PC holds a copy of the phone file.
        /// </summary>
        private const string FIELD_PC_FILE_NAME = "pc_fileName";
        private const string FIELD_PC_FILE_MD5 = "pc_fileMd5";
        private const string FIELD_BACKUP_TAG = "backup_tag";
        /// <summary>
        /// reserve1, when not blank, is used directly as a file row's folder path, and it must also
        /// match for two file rows to count as equal.
        /// </summary>
        private const string FIELD_RESERVE1 = "reserve1";

        // table and fields used for user app reinstall
        private const string TABLE_APKS = "apks";
        /// <summary>
        /// Columns of the apks table; name, pkgName, apkSize and version must all match in
        /// IsApksPropertyEqual, and pkgName keys the update in WriteApkToDb.
        /// </summary>
        private const string FIELD_APK_NAME = "name";
        private const string FIELD_PKG_NAME = "pkgName";
        private const string FIELD_APK_SIZE = "apkSize";
        private const string FIELD_APK_VER = "version";
        /// <summary>
        /// apkDir is sent to the phone as the location of the package to back up.
        /// </summary>
        private const string FIELD_APK_DIR = "apkDir";

        // tags for each type commands
        public const string TAGS_DB = "DB";
        /// <summary>
        /// Memo values of Export replies, compared after ToUpper in ReceiveDataAndWriteToFile; each
        /// distinct value adds one step toward BackupItemCount.
        /// </summary>
        public const string TAGS_APK = "APK";
        public const string TAGS_CONTACT = "CONTACT";
        public const string TAGS_CALENDAR = "CALENDAR";
        public const string TAGS_MSG = "MSG";
        public const string TAGS_MMS = "MMS";
        public const string TAGS_CALLLOG = "CALLLOG";
        public const string TAGS_APK_DATA = "APK_DATA";
        public const string TAGS_SETTING = "SETTING";
        public const string TAGS_DESKTOP = "DESKTOP";
        public const string TAGS_RESTORE_DONE = "RESTOREDONE";

        /// <summary>
        /// Value stored in the type column of the other table; SD_FILES_DB (255) marks the row that
        /// names a backup's file-list db, which GetNeedRestoreFileNum leaves out with type&lt;255.
        /// </summary>
        private enum BackupType : byte
        {
            CALENDAR = 0x01,
            CONTACT = 0x02,
            MSG = 0x03,
            USER_APK = 0x04,
            APK_DATA = 0x05,
            CALL_LOG = 0x06,
            SYSTEM_SETTING = 0x07,
            MMS = 0x08,
            DESKTOP = 0x09,
            SD_FILES_DB = 0xFF
        }
        /// <summary>
        /// Stored as sub_type so SMS and MMS rows of the other table can be told apart.
        /// </summary>
        private enum MsgType
        {
            SMS = 1,
            MMS = 2
        }

        // backup items
        private const int BackupItemCount = 9;

        #endregion const var

        /// <summary>
        /// Sub-command processor that is restoring one category right now, kept so
        /// CancelCurrentCmdProcessor can cancel it too.
        /// </summary>
        public volatile static CommandProcessor CurrentSubCmdProcessor = null;
        /// <summary>
        /// Static and volatile, so a cancel set from another thread or instance is seen by the
        /// transfer loops; PrepareBackup and onekeyRestore clear it at the start.
        /// </summary>
        public volatile static bool mIsCanceled = false;
        /// <summary>
        /// Distinct upper-cased memo tags received so far in this backup; their count divided by
        /// BackupItemCount gives overall backup progress.
        /// </summary>
        private static List<string> mBackupItems = new List<string>();
        /// <summary>
        /// Number of file rows tagged NEED_BACKUP, the denominator of the SD-file share of backup
        /// progress.
        /// </summary>
        private static int mSdNeedBkCount = 0;
        /// <summary>
        /// Total restore steps from GetNeedRestoreFileNum, the denominator of every restore
        /// progress rate.
        /// </summary>
        private static int mRestoreFileNum = 0;
        /// <summary>
        /// Restore counts of SD files, other-table entries and apks, filled by
        /// GetNeedRestoreFileNum and reused in later progress sums.
        /// </summary>
        private static int mSdFileNum = 0;
        private static int mOtherFileNum = 0;
        /// <summary>
        /// Also sent as Memo1 of the desktop restore command.
        /// </summary>
        public static int mApkFileNum = 0;
        /// <summary>
        /// Counts the contacts step as one item in restore totals and progress; InitVar does not
        /// change it, so it stays 1.
        /// </summary>
        private static int mContactNum = 1;
        /// <summary>
        /// Number of the backup being written, one above the highest num in backup_info; every
        /// config row written for this backup carries it.
        /// </summary>
        private static int mBackupNum = 0;
        /// <summary>
        /// Backup number chosen for restore; it stays -1 until RestorePrepare supplies one, and -1
        /// there stops the restore before anything is sent.
        /// </summary>
        private static int mRestoreNum = -1;
        /// <summary>
        /// Progress object for the backup, created in onekeyBackup; it is null until the first
        /// onekeyBackup, and ReceiveDBFile runs before that, which is why several transfer loops
        /// test it first.
        /// </summary>
        private static ProgressArg mBackupProgress;
        /// <summary>
        /// SD files pushed so far in this restore; it is added to the other counts to give overall
        /// progress.
        /// </summary>
        private static int sdRestoreCount = 0;
        /// <summary>
        /// Full path of this backup's file-list db, set in onekeyBackup.
        /// </summary>
        private static string mSDFilesDBName = string.Empty;

        /// <summary>
        /// Files received in this backup, used together with mSdNeedBkCount for progress.
        /// </summary>
        private int mBackupSDFilesCount;
        /// <summary>
        /// Batch size for update statements: RecursiveCompare runs its pending SQL each time more
        /// than this many matches are queued.
        /// </summary>
        private int mSqlCount = 200;
        /// <summary>
        /// Update statements for received files, queued in ReceiveBackupFiles and run against
        /// mNewDBHelper in SendDifferentiation once every file is in.
        /// </summary>
        private StringBuilder mUpdateSql = new StringBuilder();
        /// <summary>
        /// Cursor for the file loops: the id of the last file row handled, put into SQL as text;
        /// "0" starts before the first row.
        /// </summary>
        private string mFileID = "0";
        /// <summary>
        /// Same kind of cursor for the apk loop in StartBackupApks.
        /// </summary>
        private string mApkID = "0";
        /// <summary>
        /// Restore progress, passed to and shared with the sub-command processors.
        /// </summary>
        private ProgressArg progress = new ProgressArg();

        #region db declare
        /// <summary>
        /// During backup, the phone's freshly received file-list db; during restore, the phone's
        /// current one.
        /// </summary>
        private SQLiteDBHelper mNewDBHelper;
        /// <summary>
        /// During backup, the file-list db of the last completed backup; during restore, the chosen
        /// backup's copy, which holds the NEED_RESTORE tags and is returned by GetRestoreDB.
        /// </summary>
        private SQLiteDBHelper mOldDBHelper;
        /// <summary>
        /// Store the db for store backup_info contact, calendar etc.
        /// </summary>
        private SQLiteDBHelper mConfigDBHelper;
        #endregion

        #region config db create sql
        /// <summary>
        /// Schema for a new config db: contacts and calendars keep account text, other keeps every
        /// remaining category plus the file-list db rows, and backup_info keeps one row per backup.
        /// In each table backup_num (num in backup_info) ties rows to a backup, and isFull becomes
        /// 1 only when that backup finishes.
        /// </summary>
        private string[] sqls = {
                                    "CREATE TABLE contacts(id INTEGER PRIMARY KEY AUTOINCREMENT,ac VARCHAR,file VARCHAR,"+
                                    "md5 VARCHAR,backup_num TINYINT,isFull TINYINT,reserve VARCHAR,reserve2 VARCHAR)",
                                    "CREATE TABLE calendars(id INTEGER PRIMARY KEY AUTOINCREMENT,ac VARCHAR,file VARCHAR,"+
                                    "md5 VARCHAR,backup_num TINYINT,isFull TINYINT,reserve VARCHAR,reserve2 VARCHAR)",
                                    "CREATE TABLE other(id INTEGER PRIMARY KEY AUTOINCREMENT,file VARCHAR,"+
                                    "md5 VARCHAR,type TINYINT,sub_type TINYINT,backup_num TINYINT,isFull TINYINT,reserve VARCHAR,reserve2 VARCHAR)",
                                    "CREATE TABLE backup_info(id INTEGER PRIMARY KEY AUTOINCREMENT,deviceName VARCHAR,"+
                                    "sn VARCHAR,apVer VARCHAR,time VARCHAR,comment VARCHAR,num TINYINT,isFull TINYINT,pw VARCHAR,pwHint VARCHAR,reserve VARCHAR,reserve2 VARCHAR)"
                                };
        #endregion

        /// <summary>
        /// Resets per-run state before a backup or restore. The db connections are closed first so
        /// nothing from the previous run stays open, and because the counters are static the reset
        /// reaches every instance.
        /// </summary>
        private void InitVar()
        {
            CloseDBHelpers();
            mBackupSDFilesCount = 0;
            mUpdateSql.Clear();
            mFileID = "0";
            mApkID = "0";
            mBackupItems.Clear();
            mSdNeedBkCount = 0;
            mRestoreFileNum = 0;
            mSdFileNum = 0;
            mOtherFileNum = 0;
            mApkFileNum = 0;
            mBackupNum = 0;
            mRestoreNum = -1;
            sdRestoreCount = 0;
            mSDFilesDBName = string.Empty;
        }
        #region send and receive cmd data
        /// <summary>
        /// Runs after the base send step succeeds and dispatches on CmdParam. Import starts the
        /// restore chain, BackupPrepare and RestorePrepare reset state and send the request the
        /// phone answers, and GetAccount and CheckRestoreDone only send the contract. Any exception
        /// is logged, reported as SendCmdError and returns false.
        /// </summary>
        public override bool DoSend(object arg)
        {
            try
            {
                // The command is dispatched only when the base class accepts the send; a false
                // base result is returned unchanged.
                if (base.DoSend(arg))
                {
                    CommandParams cmdParam = mCommonContract.CmdParam;
                    switch (cmdParam)
                    {
                        #region restore cmd case
                        case CommandParams.Import:
                            {
                                // startup the restore process step by step
                                onekeyRestore(arg);
                                break;
                            }
                        case CommandParams.GetAccount:
                            {
                                onekeyRestoreGetAccount(mCommonContract);
                                break;
                            }
                        #endregion
                        #region backup cmd case
                        case CommandParams.BackupPrepare:
                            {
                                // initial the member variables when prepare the backup process
                                InitVar();
                                // BackupCompare is raised before PrepareBackup does its space
                                // check, sets up the db and sends.
                                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.BackupCompare, "", null);
                                // prepare the backup
                                PrepareBackup();
                                break;
                            }
                        case CommandParams.RestorePrepare:
                            {
                                // initial the member variables when prepare the retore process
                                InitVar();
                                RestoreItem restoreItem = arg as RestoreItem;
                                if (null != restoreItem)
                                {
                                    // A RestoreItem carries the backup number as text; text that
                                    // does not parse gives 0, and a missing item leaves the -1 set
                                    // by InitVar.
                                    int.TryParse(restoreItem.Num, out mRestoreNum);
                                }

                                // With no backup number the command is reported failed and true is
                                // returned, so the send counts as handled even though nothing
                                // reaches the phone.
                                if (mRestoreNum == -1)
                                {
                                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
                                    return true;
                                }

                                string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.RestorePrepare, "", null);


                                // Writes to the shared stream go through SocketWriteLock so that
                                // another thread's command cannot mix its bytes into this one.
                                lock (TcpSendThread.SocketWriteLock)
                                {
                                    Utils.SendString(mStream, json);
                                }
                                break;
                            }
                        #endregion
                        // if the command is CheckRestoreDone,send the cmd data
                        case CommandParams.CheckRestoreDone:
                            {
                                string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                                lock (TcpSendThread.SocketWriteLock)
                                {
                                    Utils.SendString(mStream, json);
                                }
                                break;
                            }
                        default:
                            break;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during OneKey cmd DoSend:" + ex.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Handles a phone reply only when the base receive succeeds with Success status; each
        /// CmdParam case does one step and usually sends the next request. Export saves category
        /// data, Get saves an SD file, Add pushes the next restore file, and BackupPrepare starts
        /// the diff and the space check. Any failure or exception returns false, after logging.
        /// </summary>
        public override bool DoReceive()
        {
            try
            {
                if (base.DoReceive() &&
                    mCommonContract.CmdStatus == CommandStatus.Success)
                {
                    // Check if this is a data command to be continued
                    switch (mCommonContract.CmdParam)
                    {
                        case CommandParams.Export:
                            {
                                ReceiveDataAndWriteToFile();
                                break;
                            }
                        case CommandParams.Get:
                            {
                                ReceiveBackupFiles();
                                break;
                            }
                        case CommandParams.Add:
                            {
                                GetOneFileAndRestore();
                                break;
                            }
                        case CommandParams.GetAccount:
                            {
                                ProcessAccount();
                                break;
                            }
                        case CommandParams.BackupPrepare:
                            {
                                ComputeMinRequireSpace();
                                break;
                            }
                        case CommandParams.RestorePrepare:
                            {
                                // Receive the sd restore sqlite file and start compare
                                string dbFile = ReceiveDBFile(Utils.RestorePath);
                                // start to restore
                                DoDifferenceRestore(dbFile);
                                Utils.DeleteFile(dbFile);
                                // SendCmdDone is raised only after the diff, so the tags are
                                // already in place when completion is reported.
                                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                                break;
                            }
                        case CommandParams.CheckRestoreDone:
                            {
                                // CheckRestoreDone is reported successful straight from the reply,
                                // with no further step.
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, "OK");
                                break;
                            }
                        default:
                            break;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during OneKey cmd DoReceive:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Cancels the running category sub-processor first, then sets both the instance status and
        /// the shared static flag, because some loops test one and some test the other.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            if (CurrentSubCmdProcessor != null)
            {
                CurrentSubCmdProcessor.CancelCurrentCmdProcessor();
            }

            mCmdStatus = CommandStatus.Canceled;

            mIsCanceled = true;
        }

        /// <summary>
        /// Returns the chosen backup's file-list db opened by ComputeRestoreDifferentiation; it is
        /// null until RestorePrepare has been handled.
        /// </summary>
        public SQLiteDBHelper GetRestoreDB()
        {
            return mOldDBHelper;
        }

        #endregion send and receive cmd data

        #region backup methods
        /// <summary>
        /// Will not start when the backup drive has less than 1 GiB (1073741824 bytes) free, and
        /// sends a nospace failure with that size instead. Otherwise it clears the cancel flag,
        /// makes sure the config db exists, records a new backup_info row and sends the
        /// BackupPrepare command; the reply to that command reaches ComputeMinRequireSpace.
        /// </summary>
        private void PrepareBackup()
        {
            long freeSpace = Utils.GetSysDriveFreeSpace(Utils.BackupPath);
            //check current free space,if less than 1G,return
            if (freeSpace < 1024 * 1024 * 1024)
            {
                mCommonContract.CmdStatus = CommandStatus.Fail;
                mCommonContract.Memo = "nospace";
                // The failure data carries the required size as formatted by Utils.ConvertByte.
                mCommonContract.Data = Utils.ConvertByte((1024 * 1024 * 1024).ToString());
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
                return;
            }

            try
            {
                mIsCanceled = false;
                mBackupItems.Clear();
                // create db
                CreateDB();
                AddBackupCount();

                // write the no data command to phone
                string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, json);
                }
            }
            catch (Exception ex)
            {                
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, mCommonContract);
                MyDebug.WriteLine("PrepareBackup err:" + ex.Message);                
            }
        }

        /// <summary>
        /// Create the db file in backup dir
        /// </summary>
        private void CreateDB()
        {
            // Looks up the stored config db name through Utils.GetDbName. With no stored name, a
            // GUID-named db is created and its name is saved to the config XML; with a stored name
            // whose file is gone, the file is created again, empty, with the same schema.
            string dbName = Utils.GetDbName(Constant.XML_OTHERDB_KEY, Utils.BackupPath);
            // if user has not changed the phone backup it
            if (!string.IsNullOrEmpty(dbName))
            {
                string dbFile = Path.Combine(Utils.BackupPath, dbName);
                if (!File.Exists(dbFile))
                {
                    // if the file is deleted,create the file again
                    SQLiteDBHelper.CreateDB(dbFile, sqls);
                }
            }
            else
            {
                //if the phone dose't backup
                string newDbFile = Guid.NewGuid().ToString();
                string dbFile = Path.Combine(Utils.BackupPath, newDbFile);
                SQLiteDBHelper.CreateDB(dbFile, sqls);
                Utils.AddDbNameToConfigXml(Constant.XML_OTHERDB_KEY, newDbFile);
            }
        }

        /// <summary>
        /// Add record to the db file
        /// </summary>
        private void AddBackupCount()
        {
            // Opens the config db into mConfigDBHelper, which every later backup step writes
            // through, and inserts this backup's backup_info row. The new number is the highest
            // num plus one, so a highest of 3 gives 4; an empty table or an unreadable value gives
            // 1. If the db file is missing nothing is opened and mConfigDBHelper stays null.
            try
            {
                string configDb = GetBackupConfigDBFile();
                if (File.Exists(configDb))
                {
                    mConfigDBHelper = new SQLiteDBHelper(configDb);
                    // The highest-numbered backup row is read to derive the next number.
                    string sql = @"SELECT * FROM backup_info ORDER BY num DESC LIMIT 1";
                    DataTable dt = mConfigDBHelper.ExecuteDataTable(sql, null);
                    mBackupNum = 1;
                    if (null != dt && dt.Rows.Count > 0)
                    {
                        int tmpMaxNum = -1;
                        int.TryParse(dt.Rows[0]["num"].ToString(), out tmpMaxNum);
                        if (tmpMaxNum != -1)
                        {
                            mBackupNum = tmpMaxNum + 1;
                        }
                    }

                    // The comment column stores the localized has-password or no-password text, pw
                    // stores Utils.GetStringMD5 of the password, and isFull starts as NOTFULL
                    // until MarkBackupToFull runs.
                    string pwHint = "";
                    if (string.IsNullOrEmpty(BackupPathAndPassword.Password))
                    {
                        pwHint = Resources.HasNotPassword;
                    }
                    else
                    {
                        pwHint = Resources.HasPassword;
                    }
                    sql = "INSERT INTO backup_info(id,deviceName,sn,apVer,time,comment,num,isFull,pw,pwHint,reserve,reserve2) VALUES(null, @dn, @sn, @av, @ti, @ct, @num, @if, @pw, @pwh, @re, @re2)";
                    mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@dn", Utils.DeviceName),
                                                         new SQLiteParameter("@sn", Utils.DeviceSerial),
                                                         new SQLiteParameter("@av", Utils.AppVersion),
                                                         new SQLiteParameter("@ti", DateTime.Now.ToString()),
                                                         new SQLiteParameter("@ct", pwHint),
                                                         new SQLiteParameter("@num", mBackupNum),
                                                         new SQLiteParameter("@if", IsFull.NOTFULL),
                                                         new SQLiteParameter("@pw", Utils.GetStringMD5(BackupPathAndPassword.Password)),// Encrypt the password
                                                         new SQLiteParameter("@pwh", ""),
                                                         new SQLiteParameter("@re", ""),
                                                         new SQLiteParameter("@re2", ""));
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("MarkPastBackupNeedDelete err:" + ex.Message);
            }

        }

        /// <summary>
        /// Runs on the BackupPrepare reply: it receives and diffs the phone's file-list db, sums
        /// fileSize over files still tagged NEED_BACKUP and requires that sum plus 1 GiB to be
        /// free. For example, 3 GiB of new files with 3.5 GiB free fails because 3.5 &lt; 4, and
        /// the failure carries the needed size. On success, mCommonContract is replaced by a fresh
        /// Export command, which onekeyBackup sends.
        /// </summary>
        private void ComputeMinRequireSpace()
        {
            try
            {
                string newDbFile = DoDifferenceBackup();

                // An empty path means the db did not arrive or the diff threw; in that case
                // nothing further is sent.
                if (string.IsNullOrEmpty(newDbFile))
                {
                    return;
                }
                //get sum of file size which need bckup
                string sql = string.Format("select sum({0}) from {1} where {2}=0 and {3}={4}",
                                                    FIELD_FILE_SIZE, TABLE_BACKUP,
                                                    FIELD_ISDIR, FIELD_BACKUP_TAG, NEED_BACKUP);

                long sumSize = 0;
                //1G is reserved
                long.TryParse(mNewDBHelper.ExecuteScalar(sql, null).ToString(), out sumSize);
                if (Utils.GetSysDriveFreeSpace(Utils.BackupPath) < sumSize + 1024 * 1024 * 1024)
                {
                    //if freespace is less than sum+1G
                    mCommonContract.CmdStatus = CommandStatus.Fail;
                    mCommonContract.Memo = "nospace";
                    mCommonContract.Data = Utils.ConvertByte((sumSize + 1024 * 1024 * 1024).ToString());
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
                    return;
                }
                else
                {
                    // A new contract is built instead of reusing the BackupPrepare reply, so that
                    // reply's Data and status are not sent back to the phone.
                    mCommonContract = new CommonContract();
                    mCommonContract.Cmd = DeviceCmd.OneKey;
                    mCommonContract.CmdParam = CommandParams.Export;
                    onekeyBackup(mCommonContract, null, newDbFile);
                }
            }
            catch (Exception ex)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, ex.Message);
                MyDebug.WriteLine("ComputeMinRequireSpace err:" + ex.Message);
            }
        }

        /// <summary>
        /// Do the difference backup
        /// </summary>
        /// <returns></returns>
        private string DoDifferenceBackup()
        {
            // Receives the phone's file-list db into the backup folder. It then either diffs it
            // against the last completed backup's db or, when there is none, tags every file row
            // and every apk NEED_BACKUP. Returns the received db's path, or an empty string when
            // the file is missing or any step throws.
            try
            {
                // do difference backup
                // Receive the pc data first

                string newDBFile = ReceiveDBFile("");
                if (!File.Exists(newDBFile))
                {
                    MyDebug.WriteLine("DoDifferenceBackup receive db fail.");
                    return string.Empty;
                }

                // GetLastSDFilesDBName needs mConfigDBHelper and mBackupNum from AddBackupCount,
                // so it can only find a baseline after PrepareBackup has run.
                string oldDBFile = GetLastSDFilesDBName();
                if (File.Exists(oldDBFile))
                {
                    // reset old db file
                    ComputeBackupDifferentiation(newDBFile, oldDBFile);
                }
                else
                {
                    // mark all the files to backup
                    MyDebug.WriteFile("DoDifferenceBackup start.", LogType.Normal);

                    mNewDBHelper = new SQLiteDBHelper(newDBFile);

                    // Only rows with isDir=0 are tagged, so directories are never fetched.
                    string strExec = string.Format(@"update {0} set {1}=@tag where {2}=0",
                        TABLE_BACKUP, FIELD_BACKUP_TAG, FIELD_ISDIR);
                    mNewDBHelper.ExecuteNonQuery(strExec.ToString(), new SQLiteParameter("@tag", NEED_BACKUP));

                    // Sets mSdNeedBkCount from the backup table alone; apk tags are not part of
                    // that count.
                    GetNeedBackupFileNum(mNewDBHelper);

                    //Mark all apks to backup                         
                    strExec = string.Format(@"update {0} set {1}=@tag",
                        TABLE_APKS, FIELD_BACKUP_TAG);
                    mNewDBHelper.ExecuteNonQuery(strExec.ToString(), new SQLiteParameter("@tag", NEED_BACKUP));

                    MyDebug.WriteFile("DoDifferenceBackup end.", LogType.Normal);
                }
                return newDBFile;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("DoDifferenceBackup ex:" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Picks the file-list db of the most recent earlier backup that finished (isFull=1) by
        /// querying other for type 255 with backup_num below the current one, in descending order.
        /// With finished backups 2 and 3 and current backup 4, backup 3's db is chosen. Returns an
        /// empty path when the config db is not open or no row matches.
        /// </summary>
        private string GetLastSDFilesDBName()
        {
            //get get the file name
            if (null != mConfigDBHelper)
            {

                string sql = "select file from other where isFull=1 and type=@ty and backup_num<@bn order by backup_num desc limit 1";
                object obj = mConfigDBHelper.ExecuteScalar(sql, new SQLiteParameter("@ty", (int)BackupType.SD_FILES_DB),
                    new SQLiteParameter("@bn", mBackupNum));
                if (null != obj && !string.IsNullOrEmpty(obj.ToString()))
                {
                    return Path.Combine(Utils.BackupPath, obj.ToString());
                }
                else
                {
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Compute the backup difference
        /// </summary>
        /// <param name="newDBFile"></param>
        /// <param name="oldDBFile"></param>
        private void ComputeBackupDifferentiation(string newDBFile, string oldDBFile)
        {
            // Tags every file and apk in the new db for backup, then clears the tag, and copies
            // the stored file name and hash, on items the old db shows the PC already holds. Files
            // are matched only when both dbs have the same root name; apks are matched in any
            // case. The count of files still tagged is then taken for progress.
            mNewDBHelper = new SQLiteDBHelper(newDBFile);
            mOldDBHelper = new SQLiteDBHelper(oldDBFile);

            MyDebug.WriteFile("Backup newDBFile:" + newDBFile, LogType.Normal);
            MyDebug.WriteFile("Backup oldDBFile:" + oldDBFile, LogType.Normal);

            // Mark all new files to be backup
            string strExec = string.Format(@"update {0} set {1}=@tag where {2}=0",
                TABLE_BACKUP, FIELD_BACKUP_TAG, FIELD_ISDIR);
            mNewDBHelper.ExecuteNonQuery(strExec.ToString(), new SQLiteParameter("@tag", NEED_BACKUP));

            //Mark all apks to backup                         
            strExec = string.Format(@"update {0} set {1}=@tag",
                TABLE_APKS, FIELD_BACKUP_TAG);
            mNewDBHelper.ExecuteNonQuery(strExec.ToString(), new SQLiteParameter("@tag", NEED_BACKUP));

            // With different root names no file is matched, so every file stays tagged and is
            // fetched again.
            if (IsBackupRootDirEqual(mNewDBHelper, mOldDBHelper))
            {
                MyDebug.WriteFile("RecursiveCompare start.", LogType.Normal);
                RecursiveCompare(mNewDBHelper, mOldDBHelper, ROOT_DIR_ID, ROOT_DIR_ID);
                MyDebug.WriteFile("RecursiveCompare end.", LogType.Normal);
            }

            ComputeApksDiff(mNewDBHelper, mOldDBHelper);

            GetNeedBackupFileNum(mNewDBHelper);
        }

        /// <summary>
        /// Counts rows tagged NEED_BACKUP into mSdNeedBkCount and reports a failure through the
        /// contract when the count comes out as -1.
        /// </summary>
        private void GetNeedBackupFileNum(SQLiteDBHelper db)
        {
            string sql = string.Format("SELECT COUNT(*) FROM {0} WHERE {1}=@tag",
                                            TABLE_BACKUP, FIELD_BACKUP_TAG);
            object obj = db.ExecuteScalar(sql, new SQLiteParameter("@tag", NEED_BACKUP));
            // A count that does not parse leaves mSdNeedBkCount at 0.
            int.TryParse(obj.ToString(), out mSdNeedBkCount);

            if (mSdNeedBkCount == -1)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
            }
        }

        /// <summary>
        /// Send separate command to each file item
        /// </summary>
        private void ReceiveBackupFiles()
        {
            // Handles a Get reply for the files listed in its BackupFilesContract. Each file goes
            // to a GUID-named file that holds a 4-byte length and the JSON of an Export command
            // whose Data is folder/name, then the 4-byte content length and the content read from
            // the stream. An update that stores the file name and hash with backup_tag NO_OPERATE
            // is queued for each file, and unless the transfer was cancelled SendDifferentiation
            // then requests the next file.
            try
            {
                BackupFilesContract bfc = JsonUtils.ParseFromJson<BackupFilesContract>(mCommonContract.Data);

                // First construct the template of cmd
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.OneKey;
                cmd.CmdParam = CommandParams.Export;
                cmd.Memo = "File";

                string json;
                string tmpFilePath;
                string md5Value;
                FileStream fs = null;
                byte[] bytes, lengthBytes;
                int length;
                long tick = DateTime.Now.Ticks;

                // Send each file with the template
                foreach (BackupFileItem item in bfc.BackupFiles)
                {
                    tmpFilePath = string.Empty;
                    fs = null;

                    mBackupSDFilesCount++;
                    try
                    {
                        // Data keeps the full phone path including the root; GetOneFileAndRestore
                        // later strips the root off again before sending the path back to the
                        // phone.
                        cmd.Data = bfc.FolderPath + "/" + item.FileName;
                        json = JsonUtils.GetJson<CommonContract>(cmd);
                        bytes = System.Text.Encoding.UTF8.GetBytes(json);
                        // Protect the PC database from phone operation
                        tmpFilePath = Path.Combine(Utils.BackupPath, Guid.NewGuid().ToString());
                        fs = new FileStream(tmpFilePath, FileMode.Create);
                        // The record opens with the command's UTF-8 byte length as a 4-byte
                        // BitConverter value in machine byte order, followed by the JSON.
                        lengthBytes = BitConverter.GetBytes(bytes.Length);
                        fs.Write(lengthBytes, 0, lengthBytes.Length);
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Flush();

                        // The content length is read from the socket and copied into the file, so
                        // the file ends up as length, JSON, length, content, which is the layout
                        // GetOneFileAndRestore checks.
                        length = Utils.ReadLength(mStream);
                        lengthBytes = BitConverter.GetBytes(length);
                        fs.Write(lengthBytes, 0, lengthBytes.Length);
                        int alreadyWrite = 0, realToWrite = 0;
                        byte receiveData = 0x03;
                        byte isWrite = 0x01;
                        // Each chunk is the smaller of SOCKET_BUFFER_WITH_MARK_SIZE and the bytes
                        // still due, so only the last chunk can be short; after every chunk the PC
                        // answers 0x01 to continue or 0x03 to stop.
                        while (alreadyWrite < length)
                        {
                            realToWrite = (length - alreadyWrite) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (length - alreadyWrite);
                            lengthBytes = Utils.ReadBytes(mStream, realToWrite);
                            fs.Write(lengthBytes, 0, lengthBytes.Length);
                            alreadyWrite += realToWrite;

                            // The reply byte is written after the chunk is stored, so a cancel
                            // keeps the bytes already received and leaves the file shorter than
                            // its stated length.
                            if (mIsCanceled || mCmdStatus == CommandStatus.Canceled)
                            {
                                mStream.WriteByte(receiveData);
                                mStream.Flush();
                                MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                                break;
                            }
                            else
                            {
                                mStream.WriteByte(isWrite);
                                mStream.Flush();
                            }

                            mBackupProgress.CurrentItemName = Resources.BackupingSdData;
                            // Item progress is bytes so far over the file length; 3 MiB of a 12
                            // MiB file gives 0.25.
                            mBackupProgress.CurrentItemProgressRate = (double)alreadyWrite / length;
                            if (mBackupProgress.CurrentItemProgressRate == 100d || NeedUpdate(ref tick))
                            {
                                TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                            }

                        }
                        // Overall progress counts each finished category as one of nine and the SD
                        // files as a fraction of one more step: 7 categories plus 50 of 200 files
                        // give (7 + 0.25) / 9 ≈ 0.81.
                        mBackupProgress.TotalProgressRate = ((double)(mBackupItems.Count + (double)(mBackupSDFilesCount * 1.0 / mSdNeedBkCount)) / BackupItemCount);
                        TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                        fs.Flush();
                    }
                    catch (Exception ex)
                    {
                        // A failed transfer is logged and the loop goes on; the hash step below
                        // still runs for its temporary file.
                        MyDebug.WriteLine(String.Format("ReceiveBackupFiles ex1:{0},file:{1}", ex.Message, cmd.Data));
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }

                    try
                    {
                        // Compute the md5 value of tmp file
                        md5Value = GetMd5(tmpFilePath);
                        // The stored name is the part after the last backslash, which is the GUID.
                        // Because GetMd5 returns an empty string instead of throwing, an
                        // interrupted transfer still queues its row, and its short file is later
                        // skipped by the length check in GetOneFileAndRestore.
                        mUpdateSql.AppendLine(string.Format(@"update {0} set {1}='{2}',{3}='{4}',{5}={6} where {7}={8};",
                                                        TABLE_BACKUP, FIELD_PC_FILE_NAME, tmpFilePath.Substring(tmpFilePath.LastIndexOf("\\") + 1),
                                                        FIELD_PC_FILE_MD5, md5Value,
                                                        FIELD_BACKUP_TAG, NO_OPERATE,
                                                        FIELD_ID, item.FileIdInDB));
                    }
                    catch (Exception)
                    {
                        continue; // Ignore this file
                    }        
                }
                
                if (mBackupSDFilesCount % (mSqlCount+1) > mSqlCount && mUpdateSql.Length > 0)
                {
                    mNewDBHelper.ExecuteNonQuery(mUpdateSql.ToString(), null);
                    mUpdateSql.Clear();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(String.Format("ReceiveBackupFiles ex2:{0}", ex.Message));
            }
            // The next file is requested only when the transfer was not cancelled; this request is
            // what keeps the one-file-per-reply chain going.
            if (!mIsCanceled && mCmdStatus != CommandStatus.Canceled)
                SendDifferentiation();
        }

        /// <summary>
        /// This method used for Backup data from resolver received sql and write to file related.
        /// </summary>
        private void ReceiveDataAndWriteToFile()
        {
            // Handles an Export reply for one category, chosen by its upper-cased Memo. It sets
            // the progress text and writes a GUID-named file that starts with the reply's own
            // JSON, then adds a streamed payload for the categories that send one. The file is
            // then recorded in the config db, or for apks in the apks table; a DONE memo starts
            // the apk phase instead.
            FileStream fs;
            string fileName, json;
            byte[] bytes;
            // A null Memo becomes empty and falls to the default case, which still counts as a
            // category below.
            string strDisplayProgress = mCommonContract.Memo == null ? string.Empty : mCommonContract.Memo.ToUpper();

            // Calc if write file needed
            bool writeFileNeeded = false;
            // Calc the progress display info
            string progresssInfo = String.Empty;
            ApkNamePathContract namePathContract = null;
            switch (strDisplayProgress)
            {
                case TAGS_APK:
                    {
                        writeFileNeeded = true;
                        // The APK reply's Data is parsed as a name/path list whose first entry
                        // names the package; when parsing gives nothing, the raw Data serves as
                        // both the progress text and the package name.
                        namePathContract = JsonUtils.ParseFromJson<ApkNamePathContract>(mCommonContract.Data);
                        if (namePathContract != null && namePathContract.AppNamePathList != null)
                            progresssInfo = Resources.BackupingApps + namePathContract.AppNamePathList[0].appName;
                        else
                            progresssInfo = Resources.BackupingApps + mCommonContract.Data;
                        // BtIsEnable is true for apks and DONE and false for every other category.
                        mBackupProgress.BtIsEnable = true;
                        break;
                    }
                case TAGS_CONTACT:
                    {
                        writeFileNeeded = true;
                        progresssInfo = Resources.BackupingContact;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup contact###", LogType.Normal);
                        break;
                    }
                case TAGS_CALENDAR:
                    {
                        // CALENDAR, MSG and DESKTOP send no payload after the reply, so their file
                        // holds only the length-prefixed reply JSON; RestoreMsg and RestoreDesktop
                        // read that JSON back as the command to re-send.
                        writeFileNeeded = false;
                        progresssInfo = Resources.BackupingCalendar;
                        mBackupProgress.BtIsEnable = false;

                        MyDebug.WriteFile("###backup calendar###", LogType.Normal);
                        break;
                    }
                case TAGS_MSG:
                    {
                        writeFileNeeded = false;
                        progresssInfo = Resources.BackupingMsg;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup sms###", LogType.Normal);
                        break;
                    }
                case TAGS_MMS:
                    {
                        writeFileNeeded = true;
                        progresssInfo = Resources.BackupingMms;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup mms###", LogType.Normal);
                        break;
                    }
                case TAGS_CALLLOG:
                    {
                        writeFileNeeded = true;
                        progresssInfo = Resources.BackupingCalllog;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup call log###", LogType.Normal);
                        break;
                    }
                case TAGS_APK_DATA:
                    {
                        writeFileNeeded = true;
                        progresssInfo = Resources.BackupingAppDatas;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup apk data###", LogType.Normal);
                        break;
                    }
                case TAGS_SETTING:
                    {
                        writeFileNeeded = true;
                        progresssInfo = Resources.BackupSetting;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup setting###", LogType.Normal);
                        break;
                    }
                case TAGS_DESKTOP:
                    {
                        writeFileNeeded = false;
                        progresssInfo = Resources.BackupingDesktop;
                        mBackupProgress.BtIsEnable = false;
                        MyDebug.WriteFile("###backup desktop###", LogType.Normal);
                        break;
                    }
                case "DONE":
                    {
                        mBackupProgress.BtIsEnable = true;
                        // DONE ends the category phase: apks are then requested one at a time, and
                        // the SD files after them.
                        StartBackupApks();
                        return;
                    }
                default:
                    {
                        writeFileNeeded = false;
                        break;
                    }
            }

            mBackupProgress.CurrentItemName = progresssInfo;
            mBackupProgress.CurrentItemProgressRate = 0;
            // Each distinct tag raises overall progress by one ninth, so the third category gives
            // 3/9 ≈ 0.33; a repeated tag leaves it unchanged.
            if (!mBackupItems.Contains(strDisplayProgress))
            {
                mBackupItems.Add(strDisplayProgress);
                mBackupProgress.TotalProgressRate = ((double)mBackupItems.Count / BackupItemCount);
            }

            TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);


            #region Used for Contact Calendar Sms
            // Write the review command to PC for written file also                        
            json = JsonUtils.GetJson<CommonContract>(mCommonContract);
            bytes = System.Text.Encoding.UTF8.GetBytes(json);
            fileName = Guid.NewGuid().ToString();
            string tmpFileName = Path.Combine(Utils.BackupPath, fileName);

            // Write the json data to file first            
            fs = null;
            try
            {
                fs = new FileStream(tmpFileName, FileMode.Create);
                // The length prefix is BitConverter's 4-byte form, the same form RestoreMsg and
                // RestoreDesktop decode with ToInt32.
                byte[] wbytes = BitConverter.GetBytes(bytes.Length);
                fs.Write(wbytes, 0, wbytes.Length);
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();

                if (writeFileNeeded)
                {
                    // MMS attachments, apks and the other streamed categories use different
                    // readers, which differ in chunk size and in whether a marker byte is
                    // exchanged after each chunk.
                    if (strDisplayProgress == TAGS_MMS)
                    {
                        WriteMMSAttachmentToFile(fs);
                    }
                    else if (strDisplayProgress == TAGS_APK)
                    {
                        //write_Apks_to_file
                        WriteApkToFile(fs);
                    }
                    else
                    {
                        WriteDataToFile(fs);
                    }
                }
                // Close file stream to update file content
                fs.Close();


                // The file is already closed here, so GetMd5 in the Write*ToDb helpers hashes its
                // complete contents.
                switch (strDisplayProgress)
                {
                    // if apk was reviewed
                    case TAGS_APK:
                        {
                            // Apk rows are keyed by package name, and WriteApkToDb also sends the
                            // next apk request.
                            if (namePathContract != null && namePathContract.AppNamePathList != null)
                                WriteApkToDb(tmpFileName, fileName, namePathContract.AppNamePathList[0].pkgName);
                            else
                                WriteApkToDb(tmpFileName, fileName, mCommonContract.Data);
                            break;
                        }
                    case TAGS_APK_DATA:
                        {
                            WriteInfoToDb(tmpFileName, fileName, (int)BackupType.APK_DATA, 0);
                            break;
                        }
                    case TAGS_CONTACT:
                        {
                            WriteContactToDb(tmpFileName, fileName, (int)BackupType.CONTACT, 0);
                            break;
                        }
                    case TAGS_CALENDAR:
                        {
                            WriteCalendarToDb(tmpFileName, fileName, (int)BackupType.CALENDAR, 0);
                            break;
                        }
                    case TAGS_MSG:
                        {
                            WriteInfoToDb(tmpFileName, fileName, (int)BackupType.MSG, (int)MsgType.SMS);
                            break;
                        }
                    case TAGS_MMS:
                        {
                            WriteInfoToDb(tmpFileName, fileName, (int)BackupType.MMS, (int)MsgType.MMS);
                            break;
                        }
                    case TAGS_CALLLOG:
                        {
                            WriteInfoToDb(tmpFileName, fileName, (int)BackupType.CALL_LOG, 0);
                            break;
                        }
                    case TAGS_SETTING:
                        {
                            WriteInfoToDb(tmpFileName, fileName, (int)BackupType.SYSTEM_SETTING, 0);
                            break;
                        }
                    case TAGS_DESKTOP:
                        {
                            WriteInfoToDb(tmpFileName, fileName, (int)BackupType.DESKTOP, 0);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // On error the partial file stays on disk and no row records it, so that category
                // is absent from this backup.
                if (fs != null)
                {
                    fs.Close();
                }
                MyDebug.WriteLine("ReceiveDataAndWriteToFile" + ex.Message);
            }
            #endregion Used for Calendar Sms
        }

        private void WriteApkToFile(FileStream fs)
        {
            // Streams one apk after the reply's JSON: it writes the 4-byte length read from the
            // socket, then chunks of at most SOCKET_BUFFER_WITH_MARK_SIZE, and answers each chunk
            // with 0x01, or with 0x03 when cancelled.
            int length;
            int alreadyWrite = 0, realToWrite = 0;
            byte[] bytes;
            length = Utils.ReadLength(mStream);
            byte[] lengthBytes = BitConverter.GetBytes(length);
            fs.Write(lengthBytes, 0, lengthBytes.Length);
            long tick = DateTime.Now.Ticks;
            byte receiveData = 0x03;
            byte isWrite = 0x01;
            while (alreadyWrite < length)
            {
                realToWrite = (length - alreadyWrite) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (length - alreadyWrite);
                bytes = Utils.ReadBytes(mStream, realToWrite);
                fs.Write(bytes, 0, bytes.Length);
                alreadyWrite += realToWrite;

                if (mIsCanceled || mCmdStatus == CommandStatus.Canceled)
                {
                    mStream.WriteByte(receiveData);
                    mStream.Flush();
                    MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                    break;
                }
                else
                {
                    mStream.WriteByte(isWrite);
                    mStream.Flush();
                }
                //there is no about page of  backup apk, but it will raise exception(null pointer), I try to avoid.
                if (mBackupProgress != null)
                {
                    mBackupProgress.CurrentItemProgressRate = (double)alreadyWrite / length;
                    if (mBackupProgress.CurrentItemProgressRate == 100d || NeedUpdate(ref tick))
                    {
                        TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                    }
                }

            }
            fs.Flush();
            // nothing received, drop the file
            if (length == 0 && File.Exists(fs.Name))
            {
                // A zero length means no apk arrived; closing and deleting the file makes
                // WriteApkToDb, which tests File.Exists, remove the package's row instead of
                // recording it.
                fs.Close();
                File.Delete(fs.Name);
            }
        }

        /// <summary>
        /// Records the contacts file in the contacts table, with the reply's Data as account text,
        /// the file's hash and this backup's number.
        /// </summary>
        private void WriteContactToDb(string path, string fileName, int type, int subType)
        {
            string md5 = GetMd5(path);

            string sql = "INSERT INTO contacts(id,ac,file,md5,backup_num,isFull,reserve,reserve2) VALUES(null, @ac, @file, @md5, @bn, @if, @re, @re2)";
            mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@ac", mCommonContract.Data),
                                               new SQLiteParameter("@file", fileName),
                                               new SQLiteParameter("@md5", md5),
                                               new SQLiteParameter("@bn", mBackupNum),
                                               new SQLiteParameter("@if", IsFull.NOTFULL),
                                               new SQLiteParameter("@re", ""),
                                               new SQLiteParameter("@re2", ""));
        }

        /// <summary>
        /// Parses the reply's Data for its account list and stores the account names joined by
        /// slashes, so Work and Home give Work/Home; no row is written when the data or its list is
        /// missing.
        /// </summary>
        private void WriteCalendarToDb(string path, string fileName, int type, int subType)
        {
            string md5 = GetMd5(path);

            CalendarEventDataStepByStep msg = JsonUtils.ParseFromJson<CalendarEventDataStepByStep>(mCommonContract.Data);
            string[] strSource = null;
            if (null != msg && null != msg.singleUserList)
            {
                strSource = new string[msg.singleUserList.Count];
                for (int i = 0; i < msg.singleUserList.Count; i++)
                {
                    strSource[i] = msg.singleUserList[i].name;
                }

                if (null != strSource)
                {
                    string sql = "INSERT INTO calendars(id,ac,file,md5,backup_num,isFull,reserve,reserve2) VALUES(null,@ac, @file, @md5, @bn, @if, @re, @re2)";
                    mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@ac", string.Join("/", strSource)),
                                                         new SQLiteParameter("@file", fileName),
                                                         new SQLiteParameter("@md5", md5),
                                                         new SQLiteParameter("@bn", mBackupNum),
                                                         new SQLiteParameter("@if", IsFull.NOTFULL),
                                                         new SQLiteParameter("@re", ""),
                                                         new SQLiteParameter("@re2", ""));
                }
            }
        }

        /// <summary>
        /// Stores the saved apk's file name and hash on its apks row in the received file-list db,
        /// or deletes that row when no file was kept, then requests the next apk unless cancelled.
        /// </summary>
        private void WriteApkToDb(string path, string fileName, string pkgName)
        {
            //storage in new sd db
            if (File.Exists(path))
            {
                string md5 = GetMd5(path);

                string sql = string.Format("UPDATE {0} SET {1}=@fn,{2}=@md5 WHERE {3}=@pkg",
                                                    TABLE_APKS, FIELD_PC_FILE_NAME, FIELD_PC_FILE_MD5, FIELD_PKG_NAME);
                mNewDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@fn", fileName),
                                                  new SQLiteParameter("@md5", md5),
                                                  new SQLiteParameter("@pkg", pkgName));
            }
            else
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1}=@pkg",
                                                    TABLE_APKS, FIELD_PKG_NAME);
                mNewDBHelper.ExecuteDataTable(sql, new SQLiteParameter("@pkg", pkgName));
            }

            if (!mIsCanceled && mCmdStatus != CommandStatus.Canceled)
                StartBackupApks();
        }

        /// <summary>
        /// Records one category file in the other table with its hash, type, sub_type and this
        /// backup's number; the row starts NOTFULL until MarkBackupToFull.
        /// </summary>
        private void WriteInfoToDb(string path, string fileName, int type, int subType)
        {
            string md5 = GetMd5(path);

            string sql = "INSERT INTO other(id,file,md5,type,sub_type,backup_num,isFull,reserve,reserve2) VALUES(null,@file, @md5, @type, @st, @bn, @if, @re, @re2)";
            mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@file", fileName),
                                                 new SQLiteParameter("@md5", md5),
                                                 new SQLiteParameter("@type", type),
                                                 new SQLiteParameter("@st", subType),
                                                 new SQLiteParameter("@bn", mBackupNum),
                                                 new SQLiteParameter("@if", IsFull.NOTFULL),
                                                 new SQLiteParameter("@re", ""),
                                                 new SQLiteParameter("@re2", ""));
        }

        /// <summary>
        /// Requests the next apk tagged NEED_BACKUP whose id is above mApkID, lowest first. With
        /// tagged ids 3, 7 and 12, successive calls send 3, 7 and 12, then find none, reset the
        /// cursor to "0" and move on to SD files. Each phone reply comes back through
        /// ReceiveDataAndWriteToFile and WriteApkToDb to call this again.
        /// </summary>
        private void StartBackupApks()
        {

            // Get each apk items by order
            string strSql = string.Format(@"select * from {0} where {1}={2} and {3}>{4} ORDER BY {5} ASC limit 1",
                                                TABLE_APKS, FIELD_BACKUP_TAG, NEED_BACKUP, FIELD_ID, mApkID, FIELD_ID);
            DataTable results = mNewDBHelper.ExecuteDataTable(strSql, null);
            if (results != null && results.Rows.Count > 0)
            {
                // The cursor moves as soon as a row is picked, so the next call starts after this
                // apk.
                mApkID = results.Rows[0][FIELD_ID].ToString();
                ApkNamePathContract namePathContract = new ApkNamePathContract();
                NamePathItem namePathItem = new NamePathItem()
                {
                    apkDir = results.Rows[0][FIELD_APK_DIR].ToString(),
                    appName = results.Rows[0][FIELD_NAME].ToString(),
                    pkgName = results.Rows[0][FIELD_PKG_NAME].ToString()
                };
                namePathContract.AppNamePathList.Add(namePathItem);
                if (namePathContract != null)
                {
                    // Construct and return the cmd string
                    mCommonContract = new CommonContract();
                    mCommonContract.Cmd = DeviceCmd.OneKey;
                    mCommonContract.CmdParam = CommandParams.BackupApks;
                    mCommonContract.Data = JsonUtils.GetJson<ApkNamePathContract>(namePathContract);
                    string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                    MyDebug.WriteFile("########Backup apk name:" + namePathItem.appName + ", apk path:" + namePathItem.apkDir + ", cmd GUID:" + mCommonContract.GUID, LogType.Normal);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, json);
                    }
                }
            }
            else
            {
                mApkID = "0";
                // send the json data to start to backup sd files
                SendDifferentiation();
            }

        }


        /// <summary>
        /// Requests the next SD file tagged NEED_BACKUP whose id is above mFileID, lowest first, by
        /// sending its folder path and name in a Get command. When none are left it runs the queued
        /// updates, marks the backup complete, saves the backup path to the app config and raises
        /// success for the Export command.
        /// </summary>
        private void SendDifferentiation()
        {
            // Get each file items by order
            string strSql = string.Format(@"select * from {0} where {1}={2} and {3}=0 and {4}>{5} ORDER BY {6} ASC limit 1",
                                                TABLE_BACKUP, FIELD_BACKUP_TAG, NEED_BACKUP,
                                                FIELD_ISDIR, FIELD_ID, mFileID, FIELD_ID);
            DataTable results = mNewDBHelper.ExecuteDataTable(strSql, null);
            if (results != null && results.Rows.Count > 0)
            {
                mFileID = results.Rows[0][FIELD_ID].ToString();
                long dirId = -1;
                long.TryParse(results.Rows[0][FIELD_DIR_ID].ToString(), out dirId);

                // A file row whose dirId is 0 or does not parse returns here without sending, so
                // no Get reply follows to continue the chain.
                if (dirId <= 0)
                {
                    return;
                }

                string folderPath = null;
                // A database null reads back as an empty string, which the blank test below sends
                // to GetFolderPath.
                if (results.Rows[0][FIELD_RESERVE1] != null)
                {
                    folderPath = results.Rows[0][FIELD_RESERVE1].ToString();
                }

                //if folderPath is null,pull it from db again
                if (string.IsNullOrWhiteSpace(folderPath))
                {
                    // Without a stored path, the folder is rebuilt from the directory rows.
                    folderPath = GetFolderPath(mNewDBHelper, dirId, null);
                }

                BackupFilesContract fileNamesContract = new BackupFilesContract();
                fileNamesContract.FolderPath = folderPath;

                BackupFileItem fileItem = new BackupFileItem();
                fileItem.FileName = results.Rows[0][FIELD_NAME].ToString();
                // FileIdInDB carries the row id to the phone and back, and ReceiveBackupFiles uses
                // it to update this row.
                fileItem.FileIdInDB = long.Parse(results.Rows[0][FIELD_ID].ToString());

                fileNamesContract.BackupFiles.Add(fileItem);
                if (fileNamesContract != null)
                {
                    // Construct and return the cmd string
                    mCommonContract = new CommonContract();
                    mCommonContract.Cmd = DeviceCmd.OneKey;
                    mCommonContract.CmdParam = CommandParams.Get;
                    mCommonContract.Data = JsonUtils.GetJson<BackupFilesContract>(fileNamesContract);
                    string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                    MyDebug.WriteLine("**backup file info:" + folderPath + "/" + fileItem.FileName + ", cmd GUID:" + mCommonContract.GUID);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, json);
                    }
                }
            }

            #region Update backup_info signed, backup destory
            else
            {
                // The queued updates for received files run here in one batch, before
                // MarkBackupToFull, so the db that becomes the next baseline already records which
                // PC file holds each phone file.
                if (mUpdateSql.Length > 0)
                {
                    mFileID = "0";
                    mBackupSDFilesCount = 0;
                    mNewDBHelper.ExecuteNonQuery(mUpdateSql.ToString(), null);
                    mUpdateSql.Clear();
                }
                // Destory the backup, update sd files database
                MarkBackupToFull();
                // After MarkBackupToFull this backup's file-list db can serve as the baseline for
                // the next backup and as a restore source.
                Utils.SaveToAppConfigXml(Constant.BACKUP_PATH, Utils.BackupPath);
                // Success is raised with a fresh Export contract, whatever mCommonContract holds
                // at this point.
                TcpSendThread.RaiseCmdSucessEvent(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.Export }, null);
                MyDebug.WriteFile("###########Backup End###########", LogType.Normal);
            }

            #endregion Update backup_info signed, backup destory
        }

        /// <summary>
        /// Recursive to find the path of backup file in sd
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="dirId"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetFolderPath(SQLiteDBHelper dbHelper, long dirId, StringBuilder path)
        {
            // Builds a folder path by walking parent ids up the isDir=1 rows and prefixing each
            // name, until it reaches a row whose own parent is 0; that root row is replaced by the
            // root name. With Root (id 1), DCIM (id 5, parent 1) and Camera (id 9, parent 5), id 9
            // gives /Camera, then /DCIM/Camera, then Root/DCIM/Camera. An id with no directory row
            // drops the part built so far and returns the root path alone.
            if (null == path)
            {
                path = new StringBuilder();
            }
            string sql = string.Format(@"select {0},{1} from {2} where {3}={4} and {5}=1",
                                              FIELD_NAME, FIELD_DIR_ID, TABLE_BACKUP,
                                              FIELD_ID, dirId, FIELD_ISDIR);
            DataTable dt = dbHelper.ExecuteDataTable(sql, null);
            if (null != dt && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                long tmpDirId = long.Parse(dr[FIELD_DIR_ID].ToString());
                string name = dr[FIELD_NAME].ToString();
                if (tmpDirId == 0)
                {
                    return path.Insert(0, GetBackupRootPath(dbHelper)).ToString();
                }
                else
                {
                    path.Insert(0, "/" + name);
                    return GetFolderPath(dbHelper, tmpDirId, path);
                }
            }
            else
            {
                MyDebug.WriteLine("the db is error or dirId is not a folder");
                return GetBackupRootPath(dbHelper);
            }
        }

        /// <summary>
        /// Get the path of backup dir
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <returns></returns>
        private string GetBackupRootPath(SQLiteDBHelper dbHelper)
        {
            // Returns the name of the row whose dirId is 0, the root of the file tree; a missing
            // row or a failed query gives an empty string.
            string json = string.Empty;

            try
            {
                string sql = string.Format(@"select {0} from {1} where {2}={3}",
                                                    FIELD_NAME, TABLE_BACKUP,
                                                    FIELD_DIR_ID, 0);
                return dbHelper.ExecuteScalar(sql, null).ToString();
            }
            catch (Exception)
            {
            }

            return json;
        }

        /// <summary>
        /// Write MMS attachments to the file
        /// </summary>
        /// <param name="fs"></param>
        private void WriteMMSAttachmentToFile(FileStream fs)
        {
            // Copies the MMS attachment payload after the reply's JSON: a 4-byte length, then
            // chunks of at most SOCKET_BUFFER_SIZE with no marker byte in either direction, so
            // this copy runs to the stated length with no cancel point.
            int length;
            int alreadyWrite = 0, realToWrite = 0;
            byte[] bytes;
            length = Utils.ReadLength(mStream);
            byte[] lengthBytes = BitConverter.GetBytes(length);
            fs.Write(lengthBytes, 0, lengthBytes.Length);
            long tick = DateTime.Now.Ticks;
            while (alreadyWrite < length)
            {
                realToWrite = (length - alreadyWrite) > SOCKET_BUFFER_SIZE ? SOCKET_BUFFER_SIZE : (length - alreadyWrite);
                bytes = Utils.ReadBytes(mStream, realToWrite);
                fs.Write(bytes, 0, bytes.Length);
                alreadyWrite += realToWrite;
                //there is no about page of  backup apk, but it will raise exception(null pointer), I try to avoid.
                if (mBackupProgress != null)
                {
                    mBackupProgress.CurrentItemProgressRate = (double)alreadyWrite / length;
                    if (mBackupProgress.CurrentItemProgressRate == 100d || NeedUpdate(ref tick))
                    {
                        TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                    }
                }
            }
            fs.Flush();
        }

        /// <summary>
        /// Copies a streamed category payload: it writes the 4-byte length, then reads chunks of at
        /// most SOCKET_BUFFER_WITH_MARK_SIZE, each followed by one marker byte from the phone; 3
        /// stops the copy early and leaves the file shorter than its stated length.
        /// </summary>
        private void WriteDataToFile(FileStream fs)
        {
            int length;
            int alreadyWrite = 0, realToWrite = 0;            
            int receiveMark = 1;
            length = Utils.ReadLength(mStream);
            byte[] lengthBytes = BitConverter.GetBytes(length);
            fs.Write(lengthBytes, 0, lengthBytes.Length);
            long tick = DateTime.Now.Ticks;
            while (alreadyWrite < length)
            {
                realToWrite = (length - alreadyWrite) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (length - alreadyWrite);
                lengthBytes = Utils.ReadBytes(mStream, realToWrite);
                fs.Write(lengthBytes, 0, lengthBytes.Length);
                alreadyWrite += realToWrite;
                // ReadByte waits for the phone's marker for this chunk; the value 3 means the
                // phone cancelled.
                receiveMark = mStream.ReadByte();
                if (receiveMark == 3)
                {
                    MyDebug.WriteLine(mCommonContract.Cmd + " canceled");
                    break;
                }
                //there is no about page of  backup apk, but it will raise exception(null pointer), I try to avoid.
                if (mBackupProgress != null)
                {
                    mBackupProgress.CurrentItemProgressRate = (double)alreadyWrite / length;
                    if (mBackupProgress.CurrentItemProgressRate == 100d || NeedUpdate(ref tick))
                    {
                        TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                    }
                }

            }
            fs.Flush();
        }

        /// <summary>
        /// Write apk data to the file
        /// </summary>
        /// <param name="fs"></param>
        /// <returns>
        /// return true for canceling cmd
        /// </returns>
        private bool WriteApkDataToFile(FileStream fs)
        {
            // Works like WriteDataToFile, but writes no length prefix into the file and returns
            // true when the phone's marker byte 3 stops the copy.
            bool isCanceled = false;
            int length;
            int alreadyWrite = 0, realToWrite = 0;
            byte[] bytes;            
            int receiveMark = 1;

            length = Utils.ReadLength(mStream);
            long tick = DateTime.Now.Ticks;
            while (alreadyWrite < length)
            {
                realToWrite = (length - alreadyWrite) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (length - alreadyWrite);
                bytes = Utils.ReadBytes(mStream, realToWrite);
                fs.Write(bytes, 0, bytes.Length);
                alreadyWrite += realToWrite;
                receiveMark = mStream.ReadByte();
                if (receiveMark == 3)
                {
                    MyDebug.WriteLine(mCommonContract.Cmd + " canceled");
                    isCanceled = true;
                    break;
                }
                //there is no about page of  backup apk, but it will raise exception(null pointer), I try to avoid.
                if (mBackupProgress != null)
                {
                    mBackupProgress.CurrentItemProgressRate = (double)alreadyWrite / length;
                    if (mBackupProgress.CurrentItemProgressRate == 100d || NeedUpdate(ref tick))
                    {
                        TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                    }
                }

            }
            fs.Flush();

            return isCanceled;
        }

        /// <summary>
        /// Sets isFull=1 on every row of this backup in contacts, calendars, other and backup_info.
        /// GetLastSDFilesDBName and GetThisRestoreSDFilesDBName only accept complete backups, so a
        /// backup that stops before this point is used by neither.
        /// </summary>
        private void MarkBackupToFull()
        {
            try
            {
                string sql = "UPDATE contacts SET isFull=@if WHERE backup_num=@bn";
                mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@if", IsFull.FULL),
                                                         new SQLiteParameter("@bn", mBackupNum));

                sql = "UPDATE calendars SET isFull=@if WHERE backup_num=@bn";
                mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@if", IsFull.FULL),
                                                         new SQLiteParameter("@bn", mBackupNum));

                sql = "UPDATE other SET isFull=@if WHERE backup_num=@bn";
                mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@if", IsFull.FULL),
                                                         new SQLiteParameter("@bn", mBackupNum));

                sql = "UPDATE backup_info SET isFull=@if WHERE num=@bn";
                mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@if", IsFull.FULL),
                                                         new SQLiteParameter("@bn", mBackupNum));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("DeletePastBackup err:" + ex.Message);
            }
        }

        /// <summary>
        /// Registers this backup's file-list db in the other table, creates a fresh backup progress
        /// object and sends the Export command that starts the category phase.
        /// </summary>
        private void onekeyBackup(CommonContract cmd, object count, string sdDbFile)
        {
            try
            {
                FileInfo sdDb = new FileInfo(@sdDbFile);
                string sql = "insert into other(file,type,backup_num) values(@fi,@ty,@bn)";
                // Only the file name is stored, tied to this backup number; the row is found later
                // by type 255 once MarkBackupToFull sets isFull.
                mConfigDBHelper.ExecuteNonQuery(sql, new SQLiteParameter("@fi", sdDb.Name),
                                                     new SQLiteParameter("@ty", BackupType.SD_FILES_DB),
                                                     new SQLiteParameter("@bn", mBackupNum));
                mSDFilesDBName = sdDbFile;
                mBackupProgress = new ProgressArg();
                // Send cmd to client and init parameters
                string json = JsonUtils.GetJson<CommonContract>(cmd);
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, json);
                }
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", cmd);
            }
            catch (Exception ex)
            {
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, cmd);
                MyDebug.WriteLine("onekeyBackup err:" + ex.Message);
            }
        }
        #endregion backup methods

        #region restore methods

        /// <summary>
        /// Get the sd backup config db file
        /// </summary>
        /// <returns></returns>
        public static string GetBackupConfigDBFile()
        {
            // Joins the backup folder with the config db name returned by Utils.GetDbName;
            // GetRestoreConfigDBFile does the same in the restore folder.
            string dbName = Utils.GetDbName(Constant.XML_OTHERDB_KEY, Utils.BackupPath);
            return Path.Combine(Utils.BackupPath, dbName);
        }

        /// <summary>
        /// Finds the chosen backup's copy of the file-list db in the restore folder and diffs it
        /// against the phone's current one; when the copy is missing, the command is reported
        /// failed.
        /// </summary>
        private void DoDifferenceRestore(string newDBFile)
        {
            // Get the last sd file db name key
            string oldDBFile = GetThisRestoreSDFilesDBName();
            if (File.Exists(oldDBFile))
            {
                ComputeRestoreDifferentiation(newDBFile, oldDBFile);
            }
            else
            {
                MyDebug.WriteFile("*********restore does't find old db file.", LogType.Normal);
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
            }
        }

        /// <summary>
        /// Opens the config db from the restore folder if none is open yet, then returns the path
        /// of the file-list db recorded for backup mRestoreNum. It requires isFull=1, so an
        /// unfinished backup gives an empty path.
        /// </summary>
        private string GetThisRestoreSDFilesDBName()
        {
            //do not call GetRestoreDB,it is not prepared for usefull
            if (null == mConfigDBHelper)
            {
                string dbFile = GetRestoreConfigDBFile();
                if (File.Exists(dbFile))
                {
                    mConfigDBHelper = new SQLiteDBHelper(dbFile);
                }
            }

            if (null != mConfigDBHelper)
            {

                string sql = "select file from other where isFull=1 and type=@ty and backup_num=@bn";
                object obj = mConfigDBHelper.ExecuteScalar(sql, new SQLiteParameter("@ty", (int)BackupType.SD_FILES_DB),
                                                                new SQLiteParameter("@bn", mRestoreNum));
                if (null != obj && !string.IsNullOrEmpty(obj.ToString()))
                {
                    return Path.Combine(Utils.RestorePath, obj.ToString());
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Compute the restore difference
        /// </summary>
        /// <param name="newDBFile"></param>
        /// <param name="oldDBFile"></param>
        private void ComputeRestoreDifferentiation(string newDBFile, string oldDBFile)
        {
            // Tags every file and apk in the backup's copy NEED_RESTORE, then clears the tag on
            // items the phone already has. The arguments are swapped compared with backup, so the
            // backup's copy is the db that gets updated. Files are compared only when the root
            // names match; apks are compared in any case.
            mNewDBHelper = new SQLiteDBHelper(newDBFile);
            mOldDBHelper = new SQLiteDBHelper(oldDBFile);

            MyDebug.WriteFile("Restore newDBFile:" + newDBFile, LogType.Normal);
            MyDebug.WriteFile("Restore oldDBFile:" + oldDBFile, LogType.Normal);

            // Mark all sd files to restore item
            string strExec = string.Format(@"update {0} set {1}=@tag where {2}=0",
                TABLE_BACKUP, FIELD_BACKUP_TAG, FIELD_ISDIR);
            // Directories are left untagged, so only files are pushed back.
            mOldDBHelper.ExecuteNonQuery(strExec.ToString(), new SQLiteParameter("@tag", NEED_RESTORE));

            // Mark all apks to restore                         
            strExec = string.Format(@"update {0} set {1}=@tag",
                TABLE_APKS, FIELD_BACKUP_TAG);
            mOldDBHelper.ExecuteNonQuery(strExec.ToString(), new SQLiteParameter("@tag", NEED_RESTORE));



            if (IsBackupRootDirEqual(mOldDBHelper, mNewDBHelper))
            {
                // With bIsRestore set, a match sets backup_tag to NO_OPERATE without looking for a
                // PC file, because the phone already holds the item.
                RecursiveCompare(mOldDBHelper, mNewDBHelper, ROOT_DIR_ID, ROOT_DIR_ID, true);
            }

            ComputeApksDiff(mOldDBHelper, mNewDBHelper, true);
        }
        /// <summary>
        /// Parses the GetAccount reply's Data as an account list and reports the command done with
        /// OK.
        /// </summary>
        private void ProcessAccount()
        {
            JsonUtils.ParseFromJson<AccountsContract>(mCommonContract.Data);
            TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
        }

        /// <summary>
        /// Sends the GetAccount command unchanged; the reply reaches ProcessAccount, and send
        /// errors are reported as SendCmdError.
        /// </summary>
        private void onekeyRestoreGetAccount(CommonContract cmd)
        {
            try
            {
                // Send the backup sd files db file command to phone
                string json = JsonUtils.GetJson<CommonContract>(cmd);
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, json);
                }
            }
            catch (Exception ex)
            {
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, cmd);
                MyDebug.WriteLine("onekeyRestoreGetAccount err:" + ex.Message);
            }
        }

        /// <summary>
        /// Get one file item and restore to phone
        /// </summary>
        private void GetOneFileAndRestore()
        {
            // Pushes the next SD file tagged NEED_RESTORE whose id is above mFileID, lowest first.
            // It reads the saved command from the file's head, strips the root from Data and sends
            // an Add command with lastModify in Memo, then a 4-byte length and the content in
            // marked chunks. The phone's Add reply calls this again; a file that fails its checks
            // or throws is skipped by recursing to the next one. When no rows remain, the cursor
            // resets and Import is reported successful.
            try
            {
                // Once cancelled, the chain stops here without reporting success.
                if (mIsCanceled || mCmdStatus == CommandStatus.Canceled)
                {
                    return;
                }

                // The root comes from the backup's copy, whose names match the paths saved in the
                // file heads.
                string backupRootDir = GetBackupRootPath(mOldDBHelper);
                // Get each file items by order
                string strSql = string.Format(@"select * from {0} where {1}=0 and {2}={3} and {4}>{5} ORDER BY {6} ASC limit 1",
                                                    TABLE_BACKUP, FIELD_ISDIR, FIELD_BACKUP_TAG, NEED_RESTORE,
                                                    FIELD_ID, mFileID, FIELD_ID);
                DataTable results = mOldDBHelper.ExecuteDataTable(strSql, null);
                if (results != null && results.Rows.Count > 0)
                {
                    DataRow dr = results.Rows[0];
                    mFileID = dr[FIELD_ID].ToString();
                    FileStream fs = null;
                    try
                    {
                        // Files are found by their pc_fileName in the restore folder, which are
                        // the GUID names written during backup.
                        string filePath = Path.Combine(Utils.RestorePath, dr[FIELD_PC_FILE_NAME].ToString());
                        fs = File.OpenRead(filePath);
                        byte[] bytes = new byte[SOCKET_BUFFER_SIZE];
                        int length = Utils.ReadLength(fs);
                        byte[] desc = Utils.ReadBytes(fs, length);
                        string json = System.Text.Encoding.UTF8.GetString(desc);
                        CommonContract cmd = JsonUtils.ParseFromJson<CommonContract>(json);
                        // Stripping the root makes the path relative to the phone's root, so
                        // Root/DCIM/a.jpg becomes /DCIM/a.jpg; a Data shorter than the root
                        // throws, and that file is skipped.
                        cmd.Data = cmd.Data.Substring(backupRootDir.Length);

                        if (!string.IsNullOrWhiteSpace(cmd.Data))
                        {
                            cmd.Cmd = DeviceCmd.OneKey;
                            cmd.CmdParam = CommandParams.Add;

                            cmd.Memo = dr[FIELD_LAST_MODIFY].ToString();

                            length = Utils.ReadLength(fs);
                            // The file size must equal two 4-byte lengths plus the JSON plus the
                            // content: 100 bytes of JSON and 5000 of content make 5108 bytes, and
                            // 5108 - 8 - 100 = 5000. The hash must also equal the pc_fileMd5
                            // stored at backup, so Utils.GetMd5 and GetMd5 must give the same
                            // text.
                            if (length == fs.Length - 8 - desc.Length &&
                                dr[FIELD_PC_FILE_MD5].ToString() == Utils.GetMd5(filePath))
                            {
                                const byte HasCanceled = 0x03;
                                const byte NoCanceled = 0x01;
                                sdRestoreCount++;
                                // Overall progress counts SD files pushed so far on top of all
                                // apks, other entries and the contacts step; for example (10 + 5 +
                                // 6 + 1) / 132 ≈ 0.17.
                                progress.TotalProgressRate = ((double)(sdRestoreCount + mApkFileNum + mOtherFileNum + mContactNum) / mRestoreFileNum);
                                progress.CurrentItemName = Resources.RestoreInternalCardData + dr[FIELD_NAME];
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                // The command, length and content are all written under one lock
                                // so nothing else can come between them on the stream.
                                lock (TcpSendThread.SocketWriteLock)
                                {
                                    int alreadyToRead = 0;
                                    int realToRead;
                                    int readed;
                                    Utils.SendString(mStream, JsonUtils.GetJson<CommonContract>(cmd));
                                    // The length goes out as four bytes from Utils.IntToByte,
                                    // which is a separate conversion from the BitConverter form
                                    // used inside the file.
                                    mStream.Write(Utils.IntToByte(length), 0, 4);
                                    while (alreadyToRead < length)
                                    {
                                        realToRead = SOCKET_BUFFER_WITH_MARK_SIZE;
                                        if (realToRead > length - alreadyToRead)
                                        {
                                            realToRead = length - alreadyToRead;
                                        }
                                        readed = 0;
                                        int byRead = 0;
                                        // fs.Read may return fewer bytes than asked for, so it is
                                        // repeated until the chunk is full.
                                        while (readed < realToRead)
                                        {
                                            byRead = fs.Read(bytes, readed, realToRead - readed);
                                            readed += byRead;
                                        }
                                        mStream.Write(bytes, 0, realToRead);

                                        alreadyToRead += realToRead;
                                        progress.CurrentItemProgressRate = alreadyToRead * 1.0 / length;
                                        TcpSendThread.RaiseCmdProgressChangedEvent(progress);

                                        // Each chunk is followed by a marker byte: 0x01 to
                                        // continue, or 0x03 when cancelled, after which the rest
                                        // of the file is not sent.
                                        if (mCmdStatus == CommandStatus.Canceled)
                                        {

                                            mStream.WriteByte(HasCanceled);
                                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                                            break;
                                        }
                                        else
                                        {
                                            mStream.WriteByte(NoCanceled);
                                        }
                                    }
                                    mStream.Flush();
                                }
                            }
                            else
                            {
                                // On a length or hash mismatch this file is skipped by going
                                // straight to the next one; each skip adds one level of recursion.
                                GetOneFileAndRestore();
                            }
                        }



                    }
                    catch (Exception ex)
                    {
                        GetOneFileAndRestore();
                        MyDebug.WriteLine("GetOneFileAndRestore err:" + ex.Message);
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                }
                else
                {
                    // No tagged files remain: the cursor is reset for a later run, and the whole
                    // restore is reported done.
                    mFileID = "0";
                    // Destory the restore and update sd files database
                    TcpSendThread.RaiseCmdSucessEvent(new CommonContract() { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.Import }, "OK");
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("GetOneFileAndRestore 2 err:" + ex.Message);
            }
        }

        /// <summary>
        /// Replays the saved categories of backup mRestoreNum from the other table, then the first
        /// contacts row, then every calendar row. Each one either starts a sub-command processor or
        /// re-sends the saved command, and cancellation is checked before each row and between the
        /// groups.
        /// </summary>
        private void RestoreOtherDbFile()
        {
            //Get all other file need to restore
            string strSql = string.Format(@"select * from {0} where backup_num={1}", "other", mRestoreNum);

            DataTable results = mConfigDBHelper.ExecuteDataTable(strSql, null);
            if (results != null && results.Rows.Count > 0)
            {
                for (int i = 0; i < results.Rows.Count; i++)
                {
                    if (mCmdStatus == CommandStatus.Canceled) { break; }

                    // Progress for the i-th entry counts after all apks; with 5 apks, i = 2 and
                    // 132 steps it is 7/132.
                    progress.TotalProgressRate = progress.CurrentItemProgressRate = (double)(mApkFileNum + i) / mRestoreFileNum;
                    // The type column is parsed back to BackupType; file-list db rows, and any
                    // type that has no case below, are passed over.
                    BackupType bt = (BackupType)Enum.Parse(typeof(BackupType), results.Rows[i]["type"].ToString());
                    switch (bt)
                    {
                        case BackupType.MSG:
                            {
                                progress.CurrentItemName = Resources.RestoreMsg;
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                MyDebug.WriteFile("########Restore SMS", LogType.Normal);
                                RestoreMsg(results.Rows[i]);
                                break;
                            }
                        case BackupType.MMS:
                            {
                                progress.CurrentItemName = Resources.RestoreMms;
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                MyDebug.WriteFile("########Restore MMS", LogType.Normal);
                                RestoreMms(results.Rows[i]);
                                break;
                            }
                        case BackupType.APK_DATA:
                            {
                                progress.CurrentItemName = Resources.RestoreSystemApkData;
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                MyDebug.WriteFile("########Restore APK_DATA", LogType.Normal);
                                RestoreApkData(results.Rows[i]);
                                break;
                            }
                        case BackupType.CALL_LOG:
                            {
                                progress.CurrentItemName = Resources.RestoreCalllog;
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                MyDebug.WriteFile("########Restore CALL_LOG", LogType.Normal);
                                RestoreCalllog(results.Rows[i]);
                                break;
                            }
                        case BackupType.SYSTEM_SETTING:
                            {
                                progress.CurrentItemName = Resources.RestoreSystemSetting;
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                MyDebug.WriteFile("########Restore SYSTEM_SETTING", LogType.Normal);
                                RestoreSystemSetting(results.Rows[i]);
                                break;
                            }
                        case BackupType.DESKTOP:
                            {
                                progress.CurrentItemName = Resources.RestoreDesktop;
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                MyDebug.WriteFile("########Restore DESKTOP", LogType.Normal);
                                RestoreDesktop(results.Rows[i]);
                                break;
                            }
                    }
                }
            }
            if (mCmdStatus == CommandStatus.Canceled)
                return;

            // Send contacts file to restore
            strSql = string.Format(@"select * from {0} where backup_num={1}",
                                    "contacts", mRestoreNum);
            results = mConfigDBHelper.ExecuteDataTable(strSql, null);
            if (results != null && results.Rows.Count > 0)
            {
                // Only the first contacts row of this backup is restored.
                RestoreContacts(results.Rows[0]);
                MyDebug.WriteFile("########Restore contacts", LogType.Normal);
            }
            if (mCmdStatus == CommandStatus.Canceled)
                return;


            // Send calendars file to restore
            strSql = string.Format(@"select * from {0} where backup_num={1}",
                                    "calendars", mRestoreNum);
            results = mConfigDBHelper.ExecuteDataTable(strSql, null);
            if (results != null && results.Rows.Count > 0)
            {
                for (int i = 0; i < results.Rows.Count; i++)
                {
                    if (mCmdStatus == CommandStatus.Canceled)
                        return;

                    RestoreCalendars(results.Rows[i]);
                    MyDebug.WriteFile("########Restore calendars", LogType.Normal);
                }
            }

        }

        /// <summary>
        /// Restore desktop setting to phone
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreDesktop(DataRow dr)
        {
            // Checks the saved file against its hash, reads back the 4-byte length and the JSON
            // command saved at backup, and re-sends that command as a Desktop Import through a
            // sub-command processor, with the batch tag in Memo and the apk count in Memo1.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                byte[] bytes = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
                FileStream fs = new FileStream(file, FileMode.Open);
                fs.Read(bytes, 0, 4);
                int length = BitConverter.ToInt32(bytes, 0);
                int alreadyToWrite = 0;
                int realToWrite;
                string json = "";
                // One Decoder carries incomplete UTF-8 sequences from one chunk to the next, so a
                // character split across a chunk boundary still decodes correctly.
                Decoder utf8Decoder = System.Text.Encoding.UTF8.GetDecoder();
                while (alreadyToWrite < length)
                {
                    realToWrite = SOCKET_BUFFER_WITH_MARK_SIZE;
                    if (realToWrite > length - alreadyToWrite)
                    {
                        realToWrite = length - alreadyToWrite;
                    }
                    int readed = 0;
                    int byRead = 0;
                    while (readed < realToWrite)
                    {
                        byRead = fs.Read(bytes, readed, realToWrite - readed);
                        // A file shorter than its stated length ends with EndOfStreamException
                        // instead of looping on zero-byte reads.
                        if (byRead <= 0)
                        {
                            fs.Close();
                            throw new EndOfStreamException("Backup file is shorter than its stated length.");
                        }
                        readed += byRead;
                    }
                    char[] chars = new char[utf8Decoder.GetCharCount(bytes, 0, realToWrite)];
                    utf8Decoder.GetChars(bytes, 0, realToWrite, chars, 0);
                    json += new string(chars);
                    alreadyToWrite += realToWrite;
                    progress.CurrentItemProgressRate = alreadyToWrite * 1.0 / length;
                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                }
                fs.Close();
                if (mCmdStatus == CommandStatus.Canceled)
                {
                    return;
                }
                // The parsed command replaces mCommonContract, so any later report made through
                // mCommonContract uses this one.
                mCommonContract = JsonUtils.ParseFromJson<CommonContract>(json);
                if (mCommonContract != null)
                {
                    mCommonContract.Cmd = DeviceCmd.Desktop;
                    mCommonContract.CmdParam = CommandParams.Import;
                    // Set the memo tag to for not handling the cmd done as usual
                    mCommonContract.Memo = Constant.BATCH_CMD_TAG;
                    mCommonContract.Memo1 = mApkFileNum.ToString();
                    CurrentSubCmdProcessor = TcpSendThread.SendCommand(mCommonContract, true, null, null);
                }
            }
        }

        /// <summary>
        /// Restore contacts
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreContacts(DataRow dr)
        {
            // Starts the contacts sub-command with the saved file once its hash matches, then sets
            // overall progress to all apks and other entries plus this step, for example (5 + 6 +
            // 1) / 132.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.Contact;
                cmd.CmdParam = CommandParams.Import;
                cmd.Memo = Constant.BATCH_CMD_TAG;
                // Start to restore contacts
                // sub step 1
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
                // sub step 2
                progress.TotalProgressRate = ((double)(mApkFileNum + mOtherFileNum + 1) / mRestoreFileNum);
                progress.CurrentItemName = Resources.RestoreContacts;
                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
            }
        }

        /// <summary>
        /// Restore calendars
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreCalendars(DataRow dr)
        {
            // Starts the calendar sub-command for one saved file; the progress it sets, (apks +
            // other + mContactNum) / total, equals the value set after contacts because
            // mContactNum is 1.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.Calendar;
                cmd.CmdParam = CommandParams.Import;
                cmd.Memo = Constant.BATCH_CMD_TAG;
                // Start to restore calendars
                // sub step 1
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
                // sub step 2
                progress.TotalProgressRate = ((double)(mApkFileNum + mOtherFileNum + mContactNum) / mRestoreFileNum);
                progress.CurrentItemName = Resources.RestoreCalendar;
                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
            }
        }


        /// <summary>
        /// Restore mms
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreMms(DataRow dr)
        {
            // Passes the saved MMS file to a Message Import sub-command, with MMS in Memo in place
            // of the batch tag.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.Message;
                cmd.CmdParam = CommandParams.Import;
                cmd.Memo = TAGS_MMS;
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
            }
        }

        /// <summary>
        /// Restore sms
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreMsg(DataRow dr)
        {
            // Reads back the saved JSON the same way as RestoreDesktop and re-sends it as a
            // Message Import with the batch tag.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                byte[] bytes = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
                FileStream fs = new FileStream(file, FileMode.Open);
                // The first four bytes of the saved file are the JSON length written at backup.
                fs.Read(bytes, 0, 4);
                int length = BitConverter.ToInt32(bytes, 0);
                int alreadyToWrite = 0;
                int realToWrite;
                string json = "";
                Decoder utf8Decoder = System.Text.Encoding.UTF8.GetDecoder();
                while (alreadyToWrite < length)
                {
                    realToWrite = SOCKET_BUFFER_WITH_MARK_SIZE;
                    if (realToWrite > length - alreadyToWrite)
                    {
                        realToWrite = length - alreadyToWrite;
                    }
                    int readed = 0;
                    int byRead = 0;
                    while (readed < realToWrite)
                    {
                        byRead = fs.Read(bytes, readed, realToWrite - readed);
                        if (byRead <= 0)
                        {
                            fs.Close();
                            throw new EndOfStreamException("Backup file is shorter than its stated length.");
                        }
                        readed += byRead;
                    }
                    char[] chars = new char[utf8Decoder.GetCharCount(bytes, 0, realToWrite)];
                    utf8Decoder.GetChars(bytes, 0, realToWrite, chars, 0);
                    json += new string(chars);
                    alreadyToWrite += realToWrite;
                    progress.CurrentItemProgressRate = alreadyToWrite * 1.0 / length;
                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                }
                fs.Close();
                if (mCmdStatus == CommandStatus.Canceled)
                {
                    return;
                }
                mCommonContract = JsonUtils.ParseFromJson<CommonContract>(json);
                if (mCommonContract != null)
                {
                    mCommonContract.Cmd = DeviceCmd.Message;
                    mCommonContract.CmdParam = CommandParams.Import;
                    mCommonContract.Memo = Constant.BATCH_CMD_TAG;
                    CurrentSubCmdProcessor = TcpSendThread.SendCommand(mCommonContract, true, null, null);
                }
            }
        }

        /// <summary>
        /// Restore user app with adb
        /// </summary>
        /// <param name="device"></param>
        /// <param name="dr"></param>
        /// <param name="progress"></param>
        private void RestoreUserApkWithAdb(BriveriaDdmLib.Device device, DataRow dr, ISyncProgressMonitor progress)
        {
            // Prepare the install file
            FileStream srcStream = null;
            // Installs one saved apk directly over the device connection. After the hash check it
            // skips the saved command JSON, copies the apk bytes that follow the second length
            // into a temporary file and installs that file. A non-null install result is logged as
            // a failure, and the temporary file is removed in every case.
            FileStream dstStream = null;
            string apkFile = null;
            try
            {
                //the file path of backup file
                string file = Path.Combine(Utils.RestorePath, dr[FIELD_PC_FILE_NAME].ToString());
                if (null != device && File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_PC_FILE_MD5].ToString())
                {
                    // Backup apk has two more content than original format
                    // The 1st part { 4 bytes stores length, + json }
                    // The 2ed part { 4 bytes stores length + json }
                    // The 3rd part { apk content }
                    byte[] bytes = new byte[10240];
                    srcStream = new FileStream(file, FileMode.Open);
                    // Read the 1st part length
                    srcStream.Read(bytes, 0, 4);
                    int jsonBkupLength = BitConverter.ToInt32(bytes, 0);
                    // Skip the 1st part json content
                    srcStream.Seek(jsonBkupLength, SeekOrigin.Current);
                    // Read the 2ed part length
                    srcStream.Read(bytes, 0, 4);
                    // This second length gives the number of apk bytes that follow it.
                    int jsonApkLength = BitConverter.ToInt32(bytes, 0);
                    // create a temporary file for install
                    apkFile = Path.GetTempFileName();
                    dstStream = new FileStream(apkFile, FileMode.Create);
                    // Write the apk content
                    int alreadyToWrite = 0;
                    int realToWrite = 0;
                    while (alreadyToWrite < jsonApkLength)
                    {
                        realToWrite = bytes.Length;
                        if (realToWrite > jsonApkLength - alreadyToWrite)
                        {
                            realToWrite = jsonApkLength - alreadyToWrite;
                        }

                        srcStream.Read(bytes, 0, realToWrite);
                        dstStream.Write(bytes, 0, realToWrite);
                        alreadyToWrite += realToWrite;
                    }

                    srcStream.Close();
                    dstStream.Close();
                    // Both streams are closed first so the install step reads a complete file.
                    string installResult = device.InstallPackage(apkFile, true, progress);
                    if (null != installResult)
                    {
                        MyDebug.WriteLine(string.Format("restore apk use adb fail,apk name:{0},{1}", dr[FIELD_NAME], installResult));
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(string.Format("RestoreUserApkWithAdb exception,device isnull:{0},apk:{1},{2}", device == null, dr[FIELD_NAME], ex.Message));
            }
            finally
            {
                if (srcStream != null)
                {
                    srcStream.Close();
                }
                if (dstStream != null)
                {
                    dstStream.Close();
                }

                if ((!string.IsNullOrWhiteSpace(apkFile)) && File.Exists(apkFile))
                {
                    try
                    {
                        File.Delete(apkFile);
                    }
                    catch (Exception)
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Restore user app with error details,restore will have more time
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreUserApk(DataRow dr)
        {
            // Passes the saved apk file to an APK Add sub-command with the batch tag, once its
            // stored hash matches.
            string file = Path.Combine(Utils.RestorePath, dr[FIELD_PC_FILE_NAME].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_PC_FILE_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.APK;
                cmd.CmdParam = CommandParams.Add;
                cmd.Memo = Constant.BATCH_CMD_TAG;
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
            }
        }

        /// <summary>
        /// Restore apk data
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreApkData(DataRow dr)
        {
            // Passes the saved apk data file to an APK Import sub-command, marked by the APK_DATA
            // memo.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.APK;
                cmd.CmdParam = CommandParams.Import;
                cmd.Memo = TAGS_APK_DATA;
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
            }
        }

        /// <summary>
        /// Restore call log
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreCalllog(DataRow dr)
        {
            // Passes the saved call log file to a CallLog Import sub-command with the batch tag.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.CallLog;
                cmd.CmdParam = CommandParams.Import;
                cmd.Memo = Constant.BATCH_CMD_TAG;
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
            }
        }

        /// <summary>
        /// Restore system setting
        /// </summary>
        /// <param name="dr"></param>
        private void RestoreSystemSetting(DataRow dr)
        {
            // System settings go through the same APK Import command as apk data and are told
            // apart by the SETTING memo.
            string file = Path.Combine(Utils.RestorePath, dr["file"].ToString());
            if (File.Exists(file) && Utils.GetMd5(file) == dr[FIELD_MD5].ToString())
            {
                CommonContract cmd = new CommonContract();
                cmd.Cmd = DeviceCmd.APK;
                cmd.CmdParam = CommandParams.Import;
                cmd.Memo = TAGS_SETTING;
                CurrentSubCmdProcessor = TcpSendThread.SendCommand(cmd, true, progress, file);
            }
        }

        /// <summary>
        /// Restore apk according to apk database
        /// </summary>
        private void RestoreApkDb()
        {
            //Restore all need restoreapks 
            string strSql = string.Format(@"select * from {0} where {1}=@tag", TABLE_APKS, FIELD_BACKUP_TAG);
            // Reinstalls every apk still tagged NEED_RESTORE in the backup's copy. When
            // Utils.bSupportBckup is false, each package is installed over the device connection,
            // which is looked up once by serial; otherwise an APK Add sub-command is sent per
            // package. Apks count as the first restore steps, so the 3rd of 132 shows 3/132.
            DataTable results = mOldDBHelper.ExecuteDataTable(strSql.ToString(), new SQLiteParameter("@tag", NEED_RESTORE));
            if (results != null && results.Rows.Count > 0)
            {

                int restoreCount = 0;
                BriveriaDdmLib.Device device = null;
                InstallApkProgress progress2 = new InstallApkProgress(this.progress);
                // If the device lookup throws, device stays null and RestoreUserApkWithAdb
                // installs nothing for any package.
                if (!Utils.bSupportBckup)
                {
                    try
                    {
                        device = AdbMonitor.GetInstance(null).GetDevice(Utils.DeviceSerial);
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(string.Format("Device unsupport backup,and get device adb instance exception,serial:{0},isusbmode:{1},{2}", Utils.DeviceSerial, Utils.bIsUsb, ex.Message));
                    }
                }


                foreach (DataRow row in results.Rows)
                {
                    restoreCount++;
                    progress.CurrentItemName = Resources.RestoreUserApks + row[FIELD_NAME];
                    progress.TotalProgressRate = progress.CurrentItemProgressRate = restoreCount * 1.0 / mRestoreFileNum;
                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                    if (!Utils.bSupportBckup)
                    {
                        RestoreUserApkWithAdb(device, row, progress2);
                    }
                    else
                    {
                        RestoreUserApk(row);
                    }
                    if (mCmdStatus == CommandStatus.Canceled)
                        break;
                }
            }
        }

        /// <summary>
        /// Counts restore steps: files and apks tagged NEED_RESTORE in the backup's copy,
        /// other-table rows of this backup with type below 255, and one for contacts. For example,
        /// 120 + 5 + 6 + 1 = 132, which becomes the denominator of all restore progress.
        /// </summary>
        private int GetNeedRestoreFileNum()
        {
            // Get the need to restore file num
            string strSql = string.Format(@"SELECT COUNT(*) FROM {0} where {1}=0 and {2}={3}",
                                            TABLE_BACKUP, FIELD_ISDIR, FIELD_BACKUP_TAG, NEED_RESTORE);
            object count = mOldDBHelper.ExecuteScalar(strSql, null);
            // A count that does not parse leaves its field at 0.
            int.TryParse(count.ToString(), out mSdFileNum);
            // // Get the need to restore apks count
            strSql = string.Format("SELECT COUNT(*) FROM {0} WHERE {1}={2}",
                                            TABLE_APKS, FIELD_BACKUP_TAG, NEED_RESTORE);
            count = mOldDBHelper.ExecuteScalar(strSql, null);
            int.TryParse(count.ToString(), out mApkFileNum);

            //get other file num
            strSql = string.Format("SELECT COUNT(*) FROM {0} WHERE backup_num={1} and type<255",
                                            "other", mRestoreNum);
            count = mConfigDBHelper.ExecuteScalar(strSql, null);
            int.TryParse(count.ToString(), out mOtherFileNum);

            return mSdFileNum + mApkFileNum + mOtherFileNum + mContactNum;
        }

        /// <summary>
        /// Start to restore in steps
        /// </summary>
        private void onekeyRestore(object arg)
        {

            // Runs the restore in a fixed order once RestorePrepare has tagged the backup's copy:
            // count the steps, reinstall apks, replay saved categories, then start the SD-file
            // chain, which the phone's replies keep going. A cancel between phases stops before
            // the next phase begins.
            try
            {
                mIsCanceled = false;
                // First, let's count how many items to do the restore
                mRestoreFileNum = GetNeedRestoreFileNum();
                // SendCmdDone for the Import is raised before the restore work starts; progress
                // events follow it.
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);


                // Restore all apks, display step 2
                RestoreApkDb();
                MyDebug.WriteLine("restore apk done");
                if (mCmdStatus == CommandStatus.Canceled)
                    return;
                // Restore the other db
                RestoreOtherDbFile();
                if (mCmdStatus == CommandStatus.Canceled)
                    return;


                // Second, restore sd card file
                progress.CurrentItemName = Resources.RestoreInternalCardData;
                // Before the first SD file, progress shows every other step as done, for example
                // (5 + 6 + 1) / 132 ≈ 0.09.
                progress.TotalProgressRate = progress.CurrentItemProgressRate = (double)(mApkFileNum + mOtherFileNum + mContactNum) / mRestoreFileNum;
                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                // sdRestoreCount is reset here because GetOneFileAndRestore adds one for each file
                // pushed.
                sdRestoreCount = 0;
                GetOneFileAndRestore();
            }
            catch (Exception ex)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, ex.Message);
                MyDebug.WriteLine("one key restore err, reason:" + ex.Message);
            }
        }
        #endregion restore methods

        #region common db methods

        /// <summary>
        /// Get the sd backup config db file
        /// </summary>
        /// <returns></returns>
        public static string GetRestoreConfigDBFile()
        {
            // Same lookup as GetBackupConfigDBFile, but in the restore folder.
            string dbName = Utils.GetDbName(Constant.XML_OTHERDB_KEY, Utils.RestorePath);
            return Path.Combine(Utils.RestorePath, dbName);
        }

        /// <summary>
        /// Wrote to open stream:db file
        /// 1 byte old marker + 4 bytes length + db file bytes
        /// </summary>
        /// <returns></returns>
        private string ReceiveDBFile(string path = "")
        {
            // Receives a file-list db into a GUID-named file under the given folder, or under the
            // backup folder when none is given. The stream carries a 4-byte length, then chunks
            // each followed by a marker byte from the phone, where 3 ends the copy early. The path
            // is returned even after an early end, and the file is closed in every case.
            string fileName = Guid.NewGuid().ToString();
            string dbFile;
            if (string.IsNullOrEmpty(path))
            {
                dbFile = Path.Combine(Utils.BackupPath, fileName);
            }
            else
            {
                dbFile = Path.Combine(path, fileName);
            }
            int receiveMark = 1;
            FileStream fs = new FileStream(dbFile, FileMode.Create);
            try
            {
                int length, alreadyWrite = 0, realToWrite = 0;
                length = Utils.ReadLength(mStream);
                int buffer = SOCKET_BUFFER_WITH_MARK_SIZE;
                byte[] bytes;
                long tick = DateTime.Now.Ticks;

                while (alreadyWrite < length)
                {
                    realToWrite = (length - alreadyWrite) > buffer ? buffer : (length - alreadyWrite);
                    bytes = Utils.ReadBytes(mStream, realToWrite);
                    fs.Write(bytes, 0, bytes.Length);
                    alreadyWrite += realToWrite;
                    receiveMark = mStream.ReadByte();
                    if (receiveMark == 3)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled");
                        break;
                    }

                    if (mBackupProgress != null)
                    {
                        mBackupProgress.CurrentItemProgressRate = (double)alreadyWrite / length;
                        if (mBackupProgress.CurrentItemProgressRate == 100d || NeedUpdate(ref tick))
                        {
                            TcpSendThread.RaiseCmdProgressChangedEvent(mBackupProgress);
                        }
                    }
                }
                fs.Flush();
            }
            finally
            {
                fs.Close();
            }
            return dbFile;
        }

        /// <summary>
        /// Recursive compare same files old one
        /// Mark added backup_tag_new is 1
        /// Mark deleted narrow it to set 0
        /// Mark same files backup_tag_new 0
        /// </summary>
        /// <param name="newDBHelper"></param>
        /// <param name="oldDBHelper"></param>
        /// <param name="dirIdNew"></param>
        /// <param name="dirIdOld"></param>
        private void RecursiveCompare(SQLiteDBHelper newDBHelper, SQLiteDBHelper oldDBHelper, long dirIdNew, long dirIdOld, bool bIsRestore = false)
        {
            // Compares every tagged row of the first db with every non-directory row of the second
            // in nested loops, stopping at the first match for each row. A match needs equal name,
            // reserve1, fileSize and fileMd5. In backup it also needs the PC file to exist, and
            // then copies that file's name and hash and clears the tag; in restore the tag is
            // cleared outright. Updates go to the first db in a batch whenever more than 200 are
            // queued, plus a final batch.
            string strPCFileName, strPCFileMD5;

            // Find out all children items
            string strSql = string.Format(@"select * from {0} where {1}={2}",
            TABLE_BACKUP, FIELD_BACKUP_TAG, bIsRestore ? NEED_RESTORE : NEED_BACKUP);
            // In backup the tagged rows of the first db are files only; in restore they are the
            // files tagged NEED_RESTORE.
            DataTable dtNews = newDBHelper.ExecuteDataTable(strSql, null);
            string strSqlOld = string.Format(@"select * from {0} where {1}=0", TABLE_BACKUP, FIELD_ISDIR);
            DataTable dts = oldDBHelper.ExecuteDataTable(strSqlOld, null);
            int recursiveCount = 0;
            StringBuilder sbExec = new StringBuilder();
            foreach (DataRow drNew in dtNews.Rows)
            {
                //isDir,name,lastModify,fileSize,fileMd5,md5,backup_tag,pc_fileName,pc_fileMd5
                foreach (DataRow drOld in dts.Rows)
                {
                    if (IsTestingFilePropertyEqual(drNew, drOld))
                    {
                        try
                        {
                            strPCFileName = drOld[FIELD_PC_FILE_NAME].ToString();

                            // A matched old row whose PC file is gone leaves the new row tagged,
                            // so that file is fetched again.
                            if (bIsRestore || IsTestingLocalFile(strPCFileName, bIsRestore))
                            {
                                if (bIsRestore)
                                {
                                    sbExec.AppendLine(string.Format(@"update {0} set {1}='{2}' where {3}={4};",
                                                                    TABLE_BACKUP, FIELD_BACKUP_TAG, NO_OPERATE, FIELD_ID, drNew[FIELD_ID]));
                                }
                                else
                                {
                                    strPCFileMD5 = drOld[FIELD_PC_FILE_MD5].ToString();

                                    sbExec.AppendLine(string.Format(@"update {0} set {1}='{2}',{3}='{4}',{5}={6} where {7}={8};",
                                                       TABLE_BACKUP, FIELD_PC_FILE_NAME, strPCFileName,
                                                       FIELD_PC_FILE_MD5, strPCFileMD5,
                                                       FIELD_BACKUP_TAG, NO_OPERATE,
                                                       FIELD_ID, drNew[FIELD_ID]));
                                }
                            }

                            recursiveCount++;
                            // A batch runs whenever the count passes mSqlCount, which is after
                            // every 201 matches.
                            if (recursiveCount > mSqlCount)
                            {
                                recursiveCount = 0;
                                int res = newDBHelper.ExecuteNonQuery(sbExec.ToString(), null);
                                MyDebug.WriteFile("res = " + res, LogType.Normal);
                                sbExec.Clear();
                            }

                            break;
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine("RecursiveCompare 1 err:" + ex.Message);
                            break;
                        }
                    }
                }
            }

            if (sbExec.Length > 0)
            {
                int res = newDBHelper.ExecuteNonQuery(sbExec.ToString(), null);
                MyDebug.WriteFile("res = " + res, LogType.Normal);
                sbExec.Clear();
            }
        }

        /// <summary>
        /// Matches apks by name, pkgName, apkSize and version with no early exit: every matching
        /// old row adds its own update, so when there are duplicates the last one run decides.
        /// Nothing happens when either table is empty.
        /// </summary>
        private void ComputeApksDiff(SQLiteDBHelper newDBHelper, SQLiteDBHelper oldDBHelper, bool bIsRestore = false)
        {
            string strPCFileName, strPCFileMD5;

            // Select all items in necessaries
            string strSql = string.Format(@"select * from {0}",
                                            TABLE_APKS);
            DataTable results = newDBHelper.ExecuteDataTable(strSql, null);

            strSql = string.Format(@"select * from {0}",
                                        TABLE_APKS);
            DataTable olds = oldDBHelper.ExecuteDataTable(strSql, null);
            if (results != null && results.Rows.Count > 0 && olds != null && olds.Rows.Count > 0)
            {
                StringBuilder sbExec = new StringBuilder();
                // Compare each file items with old sd db file
                foreach (DataRow dr in results.Rows)
                {
                    foreach (DataRow drOld in olds.Rows)
                    {
                        if (IsApksPropertyEqual(dr, drOld))
                        {
                            strPCFileName = drOld[FIELD_PC_FILE_NAME].ToString();

                            // if it is not restore
                            if (bIsRestore || IsTestingLocalFile(strPCFileName, bIsRestore))
                            {
                                if (bIsRestore)
                                {
                                    sbExec.AppendLine(string.Format(@"update {0} set {1}={2} where {3}={4};",
                                                    TABLE_APKS, FIELD_BACKUP_TAG, NO_OPERATE, FIELD_ID, dr[FIELD_ID]));
                                }
                                else
                                {
                                    strPCFileMD5 = drOld[FIELD_PC_FILE_MD5].ToString();

                                    sbExec.AppendLine(string.Format(@"update {0} set {1}='{2}',{3}='{4}',{5}={6} where {7}={8};",
                                                    TABLE_APKS, FIELD_PC_FILE_NAME, strPCFileName,
                                                    FIELD_PC_FILE_MD5, strPCFileMD5,
                                                    FIELD_BACKUP_TAG, NO_OPERATE,
                                                    FIELD_ID, dr[FIELD_ID]));
                                }
                            }



                        }
                    }
                }

                if (sbExec.Length > 0)
                {
                    newDBHelper.ExecuteNonQuery(sbExec.ToString(), null);
                }
            }
        }

        /// <summary>
        /// Two file rows match when name, reserve1, fileSize and fileMd5 agree as text; a missing
        /// column throws and counts as no match.
        /// </summary>
        private bool IsTestingFilePropertyEqual(DataRow drNew, DataRow drOld)
        {
            // isDir,name,lastModify,fileSize,fileMd5,md5,backup_tag,pc_fileName,pc_fileMd5
            try
            {
                return (drNew[FIELD_NAME].ToString() == drOld[FIELD_NAME].ToString() &&
                                                drNew[FIELD_RESERVE1].ToString() == drOld[FIELD_RESERVE1].ToString() &&
                                                drNew[FIELD_FILE_SIZE].ToString() == drOld[FIELD_FILE_SIZE].ToString() &&
                                                drNew[FIELD_FileMD5].ToString() == drOld[FIELD_FileMD5].ToString());
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("IsFilePropertyEqual err:" + ex.Message);
                return false;
            }
        }

        // Test local old pc file is exists
        private bool IsTestingLocalFile(string fileName, bool bIsRestore)
        {
            // Looks in the restore folder during restore and in the backup folder during backup.
            string strPath = Path.Combine(bIsRestore ? Utils.RestorePath : Utils.BackupPath, fileName);
            return File.Exists(strPath);
        }

        /// <summary>
        /// Check if same apk items
        /// </summary>
        /// <param name="drNew"></param>
        /// <param name="drOld"></param>
        /// <returns></returns>
        private bool IsApksPropertyEqual(DataRow drNew, DataRow drOld)
        {
            // A missing column throws and counts as no match.
            try
            {
                return (drNew[FIELD_NAME].ToString() == drOld[FIELD_NAME].ToString() &&
                                                drNew[FIELD_PKG_NAME].ToString() == drOld[FIELD_PKG_NAME].ToString() &&
                                                drNew[FIELD_APK_SIZE].ToString() == drOld[FIELD_APK_SIZE].ToString() &&
                                                drNew[FIELD_APK_VER].ToString() == drOld[FIELD_APK_VER].ToString());
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("IsApksPropertyEqual err:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Check if the backup dir is same
        /// </summary>
        /// <param name="newDBHelper"></param>
        /// <param name="oldDBHelper"></param>
        /// <returns></returns>
        private bool IsBackupRootDirEqual(SQLiteDBHelper newDBHelper, SQLiteDBHelper oldDBHelper)
        {
            // if backup dir is equal,compare the data,or update can not work
            try
            {
                // Compares the root row names of both dbs; if either query fails or finds no row,
                // the result is false and file matching is skipped.
                string sql = string.Format(@"select {0} from {1} where {2}={3}",
                                                    FIELD_NAME, TABLE_BACKUP,
                                                    FIELD_DIR_ID, 0);
                return newDBHelper.ExecuteScalar(sql, null).ToString() ==
                       oldDBHelper.ExecuteScalar(sql, null).ToString();
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Get md5 value for backup file using.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string GetMd5(string filePath)
        {
            // Hashes a file with MD5 and returns uppercase hex, or an empty string when the file
            // cannot be opened or read, so callers that store the result record an empty hash for
            // an unreadable file.
            try
            {
                MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
                FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] hashValue = md5Provider.ComputeHash(fileStream);
                fileStream.Close();
                return ByteArrayToHexString(hashValue);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so 0x0A, 0xFF gives 0AFF.
        /// </summary>
        private static string ByteArrayToHexString(byte[] values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in values)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Closes each open connection and clears its field, so calling this again does nothing.
        /// </summary>
        public void CloseDBHelpers()
        {
            if (null != mNewDBHelper)
            {
                mNewDBHelper.Close();
                mNewDBHelper = null;
            }
            if (null != mOldDBHelper)
            {
                mOldDBHelper.Close();
                mOldDBHelper = null;
            }
            if (null != mConfigDBHelper)
            {
                mConfigDBHelper.Close();
                mConfigDBHelper = null;
            }
        }

        /// <summary>
        /// Does no setup; each run's state is reset by InitVar.
        /// </summary>
        public OneKeyCmdProcessor()
        {
        }
        #endregion common db methods
    }
}
