/*
 * Exercises OneKeyCmdProcessor's backup, cancel and restore against a PhoneAgent on loopback. Each
 * test primes the processor's private fields by reflection (config database, backup number, phone
 * file-list database) and, for a backup, invokes the private onekeyBackup. It then reads each
 * command the app sends, answers with replies and streamed files, and calls Receive so the app
 * handles each answer. Results are checked in the SQLite databases and data files under
 * Utils.BackupPath. The tests share static state (Utils.BackupPath, Utils.RestorePath,
 * OneKeyCmdProcessor.mIsCanceled, the TcpSendThread event), so the constructor subscribes and
 * Dispose unsubscribes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DesktopAppWPF.CmdProcessor;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// One-key backup, restore and cancel through OneKeyCmdProcessor, with the phone played on
    /// loopback; the app receives each reply as its receive loop does (PhoneAgent.Receive). Left
    /// out, as they don't load under Mono: whatever reads Constant (its start-up asks the WPF
    /// Application for the program's folder), i.e. the backup's first steps (free space by WMI,
    /// config file, password dialog), the backup folder saved to the app's config and the success
    /// event at the end, and the restore's config file lookup, whose database the test hands to
    /// the processor; and the windows (RestoreDetailWnd's backup list and delete,
    /// RestorePwInputWnd's MD5 check).
    /// </summary>
    public class BackupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance per test, so each test gets its own phone connection,
        /// closed in Dispose.
        /// </summary>
        private readonly PhoneAgent mPhone = PhoneAgent.Connect();
        /// <summary>
        /// Holds only the SendCmdDone events of RestorePrepare, added by OnTransfer on whatever
        /// thread raises them and taken in order through PhoneAgent.Next.
        /// </summary>
        private readonly BlockingCollection<TransferEventArgs> mDone = new BlockingCollection<TransferEventArgs>();
        /// <summary>
        /// Path of the phone file-list database that StartBackup builds; the backup test reads it
        /// afterwards for the file's tag and PC name.
        /// </summary>
        private string mSdDb;

        private readonly Xunit.Abstractions.ITestOutputHelper mOut;

        public BackupTests(Xunit.Abstractions.ITestOutputHelper output)
        {
            mOut = output;
            // The event is static, so this handler stays attached until Dispose removes it;
            // without that, a finished test's instance would keep receiving later tests' events.
            TcpSendThread.OnTransferEvent += OnTransfer;
        }

        public void Dispose()
        {
            TcpSendThread.OnTransferEvent -= OnTransfer;
            mPhone.Dispose();
        }

        [Fact]
        public void Backup_WritesDatabaseRowsAndDataFilesFromWhatThePhoneStreams()
        {
            // When SQLite cannot load, the test returns without checking anything.
            if (!SQLiteDBHelperTests.SqliteLoads(mOut)) return;
            // Fixed seeds make the bytes repeatable, so the payloads read back can be compared
            // exactly.
            byte[] contacts = Bytes(10000, 7);
            byte[] photo = Bytes(20000, 3);
            OneKeyCmdProcessor okp = StartBackup(new[] { "a.jpg" });

            Assert.Equal(CommandParams.Export, mPhone.ReadCommand().CmdParam);
            // The contacts reply carries the account string in Data and is followed by the
            // exported file; both come back as the contacts row's ac column and file.
            mPhone.SendCommand(Reply(CommandParams.Export, "acc@x/com.google;", "CONTACT"));
            mPhone.SendFile(contacts);
            mPhone.Receive();
            // Two calendar names go out here and are stored as one ac value joined by '/', giving
            // "Personal/Work".
            CalendarEventDataStepByStep cal = new CalendarEventDataStepByStep { singleUserList = new List<CalendarSingleUserItem> { new CalendarSingleUserItem { name = "Personal" }, new CalendarSingleUserItem { name = "Work" } } };
            mPhone.SendCommand(Reply(CommandParams.Export, JsonUtils.GetJson(cal), "CALENDAR"));
            mPhone.Receive();
            // The DONE memo ends the item phase, after which the PC turns to the files.
            mPhone.SendCommand(Reply(CommandParams.Export, null, "DONE"));
            mPhone.Receive();

            // With the items done, the PC asks for the files the phone listed, one at a time.
            CommonContract get = mPhone.ReadCommand();
            Assert.Equal(CommandParams.Get, get.CmdParam);
            BackupFilesContract bfc = JsonUtils.ParseFromJson<BackupFilesContract>(get.Data);
            Assert.Equal("/sdcard/DCIM", bfc.FolderPath);
            Assert.Equal("a.jpg", bfc.BackupFiles[0].FileName);
            mPhone.SendCommand(Reply(CommandParams.Get, get.Data, null));
            // The phone sends on its own task because SendFileReadingFlags waits for the PC's flag
            // after each frame, and the PC only reads and flags frames while Receive runs on this
            // thread. A failed flag assert surfaces through phone.Wait().
            Task phone = Task.Run(() => mPhone.SendFileReadingFlags(photo, flag => Assert.Equal(PhoneAgent.FlagGoOn, flag)));
            mPhone.Receive();
            phone.Wait();

            // This is the database NewConfigDb created in StartBackup's backup folder.
            SQLiteDBHelper config = new SQLiteDBHelper(ConfigDb);
            DataRow contact = config.ExecuteDataTable("SELECT * FROM contacts").Rows[0];
            Assert.Equal("acc@x/com.google;", contact["ac"].ToString());
            Assert.Equal("1", contact["isFull"].ToString());
            Assert.Equal(contacts, Payload(Path.Combine(Utils.BackupPath, contact["file"].ToString())));
            Assert.Equal("Personal/Work", config.ExecuteScalar("SELECT ac FROM calendars").ToString());
            // StartBackup inserted this row with isFull 0; a finished backup leaves it 1.
            Assert.Equal("1", config.ExecuteScalar("SELECT isFull FROM backup_info WHERE num=1").ToString());

            // PhoneDb gave a.jpg backup_tag 1 (StartBackup passes 1), so reading 0 here shows the
            // backup rewrote the tag.
            DataRow file = new SQLiteDBHelper(mSdDb).ExecuteDataTable("SELECT * FROM backup WHERE name='a.jpg'").Rows[0];
            Assert.Equal("0", file["backup_tag"].ToString());
            string pcFile = Path.Combine(Utils.BackupPath, file["pc_fileName"].ToString());
            Assert.Equal(photo, Payload(pcFile));
            // The MD5 is taken over the whole data file, header included, not over the payload
            // alone.
            Assert.Equal(Utils.GetMd5(pcFile), file["pc_fileMd5"].ToString());
        }

        [Fact]
        public void Cancel_StopsTheFileTransferAndTheBackup()
        {
            if (!SQLiteDBHelperTests.SqliteLoads(mOut)) return;
            // Two files, so a request for b.jpg would show the backup going on past the cancel.
            OneKeyCmdProcessor okp = StartBackup(new[] { "a.jpg", "b.jpg" });
            // The Export request needs no check here; it is read so the DONE reply answers it.
            mPhone.ReadCommand();
            mPhone.SendCommand(Reply(CommandParams.Export, null, "DONE"));
            mPhone.Receive();
            CommonContract get = mPhone.ReadCommand();
            mPhone.SendCommand(Reply(CommandParams.Get, get.Data, null));
            List<byte> flags = new List<byte>();
            // Five frames keep the transfer running past the first flag. The cancel is sent from
            // the first flag's callback, so the PC's next flag is the cancel.
            Task phone = Task.Run(() => mPhone.SendFileReadingFlags(Bytes(5 * PhoneAgent.FileFrameSize, 1), flag =>
            {
                flags.Add(flag);
                // The user cancels from the progress window after the first frame.
                if (flags.Count == 1) TcpSendThread.SendCancelCmdToDevice();
            }));
            mPhone.Receive();
            phone.Wait();

            // Exactly two flags: the phone stops sending once it gets the cancel flag.
            Assert.Equal(new byte[] { PhoneAgent.FlagGoOn, PhoneAgent.FlagCancel }, flags.ToArray());
            // ReadCommand blocks, so it runs on a task; a second of silence means no Get followed
            // for b.jpg.
            Task<CommonContract> next = Task.Run(() => mPhone.ReadCommand());
            Assert.False(next.Wait(1000), "the backup asked for b.jpg after the cancel");
            // The backup_info row keeps isFull 0 because the backup never finished.
            Assert.Equal("0", new SQLiteDBHelper(ConfigDb).ExecuteScalar("SELECT isFull FROM backup_info WHERE num=1").ToString());
        }

        [Fact]
        public void Restore_TakesOnlyFullBackupsAndSendsTheFilesThePhoneLacks()
        {
            if (!SQLiteDBHelperTests.SqliteLoads(mOut)) return;
            string folder = NewFolder();
            byte[] a = Bytes(100, 5), b = Bytes(12000, 9);
            string fa = DataFile(folder, "/sdcard/DCIM/a.jpg", a), fb = DataFile(folder, "/sdcard/DCIM/b.jpg", b);
            // Tag 0 marks both files as held by the backup whose file list this database is.
            string backupDb = PhoneDb(folder, 0, new[] { "a.jpg", "b.jpg" });
            // Links each listed file to its data file name and MD5, as a backup leaves them.
            new SQLiteDBHelper(backupDb).ExecuteNonQuery(
                "UPDATE backup SET pc_fileName=@fa, pc_fileMd5=@ma WHERE name='a.jpg'; UPDATE backup SET pc_fileName=@fb, pc_fileMd5=@mb WHERE name='b.jpg'",
                new SQLiteParameter("@fa", Path.GetFileName(fa)), new SQLiteParameter("@ma", Utils.GetMd5(fa)),
                new SQLiteParameter("@fb", Path.GetFileName(fb)), new SQLiteParameter("@mb", Utils.GetMd5(fb)));
            OneKeyCmdProcessor okp = (OneKeyCmdProcessor)TcpSendThread.GetProcessor(new CommonContract { Cmd = DeviceCmd.OneKey });
            SQLiteDBHelper config = NewConfigDb(okp, folder);
            // Backup 1 is full and backup 2 is not; each has an "other" row of type 255 naming the
            // same file-list database.
            config.ExecuteNonQuery(
                "INSERT INTO backup_info(deviceName,sn,num,isFull,pw) VALUES('Phone','SN1',1,1,''),('Phone','SN1',2,0,'');" +
                "INSERT INTO other(file,type,backup_num,isFull) VALUES(@f,255,1,1),(@f,255,2,0)",
                new SQLiteParameter("@f", Path.GetFileName(backupDb)));
            // The restore looks for the data files in this folder.
            Utils.RestorePath = folder;
            // The phone holds a.jpg already.
            byte[] phoneDb = File.ReadAllBytes(PhoneDb(NewFolder(), 0, new[] { "a.jpg" }));

            // A backup that never finished is refused.
            Prepare(okp, config, new RestoreItem { Num = "2" }, phoneDb);
            Assert.Equal(CommandParams.RestorePrepare, PhoneAgent.Next(mPhone.Failures).Cmd.CmdParam);
            // A refused prepare still raises SendCmdDone; taking it here keeps the next event for
            // the second prepare.
            PhoneAgent.Next(mDone);

            RestoreItem item = new RestoreItem { Num = "1" };
            Prepare(okp, config, item, phoneDb);
            PhoneAgent.Next(mDone);
            // The Home page follows RestorePrepare with Import, which runs on the PC.
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.Import }, false, null, item, false);
            CommonContract add = mPhone.ReadCommand();
            Assert.Equal(CommandParams.Add, add.CmdParam);
            // The phone path is sent without its /sdcard root: "/sdcard/DCIM/b.jpg" becomes
            // "/DCIM/b.jpg".
            Assert.Equal("/DCIM/b.jpg", add.Data);
            bool canceled;
            // These are b's original bytes, read past the data file's leading header.
            Assert.Equal(b, mPhone.ReadFile(out canceled));
            mPhone.SendCommand(Reply(CommandParams.Add, null, null));
            mPhone.Receive();

            Assert.Equal(CommandParams.Import, PhoneAgent.Next(mPhone.Successes).Cmd.CmdParam);
        }

        [Fact]
        public void Restore_OfAFileShorterThanItsStatedLengthEndsInsteadOfHanging()
        {
            // The header states 20000 bytes; cutting 10000 leaves the file shorter than its stated
            // length.
            string file = DataFile(NewFolder(), "calllog", Bytes(20000, 2));
            using (FileStream fs = File.OpenWrite(file))
            {
                fs.SetLength(fs.Length - 10000);
            }
            // The call-log step of a restore, as RestoreCalllog hands the file to its processor.
            Task<CommandProcessor> step = Task.Run(() => TcpSendThread.SendCommand(
                new CommonContract { Cmd = DeviceCmd.CallLog, CmdParam = CommandParams.Import }, true, new ProgressArg(), file, false));

            Assert.True(step.Wait(10000), "the restore hung on the short file");
            // The Import request still reaches the phone before the step ends.
            Assert.Equal(CommandParams.Import, mPhone.ReadCommand().CmdParam);
        }

        #region helpers
        private string ConfigDb
        {
            // Only meaningful after StartBackup has pointed Utils.BackupPath at a new folder.
            get { return Path.Combine(Utils.BackupPath, "config.db"); }
        }

        private void OnTransfer(TransferEventArgs args)
        {
            // Every other event is ignored, so mDone counts only RestorePrepare completions.
            if (args.EventType == TransferEventArgs.TransferEventType.SendCmdDone && args.RefCmd != null && args.RefCmd.CmdParam == CommandParams.RestorePrepare)
            {
                mDone.Add(args);
            }
        }

        /// <summary>
        /// RestorePrepare and the phone's answer with its file list.
        /// </summary>
        private void Prepare(OneKeyCmdProcessor okp, SQLiteDBHelper config, RestoreItem item, byte[] phoneDb)
        {
            // The config database is set after the request goes out and before the phone's answer
            // is received, so the answer is handled against the database the test built.
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.RestorePrepare }, false, null, item, false);
            SetField(okp, "mConfigDBHelper", config);
            Assert.Equal(CommandParams.RestorePrepare, mPhone.ReadCommand().CmdParam);
            mPhone.SendCommand(Reply(CommandParams.RestorePrepare, null, null));
            // After its reply, the phone streams its own file-list database for the PC to compare.
            mPhone.SendFile(phoneDb);
            mPhone.Receive();
        }

        private static string NewFolder()
        {
            // A GUID keeps each folder separate, so no test sees another's files.
            string dir = Path.Combine(Path.GetTempPath(), "onekey-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The backup's database, made with the processor's own schema.
        /// </summary>
        private static SQLiteDBHelper NewConfigDb(OneKeyCmdProcessor okp, string folder)
        {
            string db = Path.Combine(folder, "config.db");
            // Reads the processor's private sqls statements, so the test database has the same
            // schema the processor uses.
            SQLiteDBHelper.CreateDB(db, (string[])typeof(OneKeyCmdProcessor).GetField("sqls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(okp));
            return new SQLiteDBHelper(db);
        }

        /// <summary>
        /// The processor as it stands when it asks the phone to stream a first backup: its
        /// database with the backup_info row, and the phone's file list with every file to back up.
        /// </summary>
        private OneKeyCmdProcessor StartBackup(string[] files)
        {
            Utils.BackupPath = NewFolder();
            // The flag is static, and a prior cancel would otherwise stop this backup at once.
            OneKeyCmdProcessor.mIsCanceled = false;
            OneKeyCmdProcessor okp = (OneKeyCmdProcessor)TcpSendThread.GetProcessor(new CommonContract { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.BackupPrepare });
            SQLiteDBHelper config = NewConfigDb(okp, Utils.BackupPath);
            config.ExecuteNonQuery("INSERT INTO backup_info(deviceName,sn,num,isFull,pw) VALUES('Phone','SN1',1,0,'')");
            // Number 1 matches the num of the backup_info row just inserted.
            SetField(okp, "mBackupNum", 1);
            SetField(okp, "mConfigDBHelper", config);
            mSdDb = PhoneDb(Utils.BackupPath, 1, files);
            SetField(okp, "mNewDBHelper", new SQLiteDBHelper(mSdDb));
            // Starts the file phase as the processor would: an Export command, no progress
            // argument and the file-list path.
            typeof(OneKeyCmdProcessor).GetMethod("onekeyBackup", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(okp, new object[] { new CommonContract { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.Export }, null, mSdDb });
            return okp;
        }

        /// <summary>
        /// The phone's file list: the root folder /sdcard, its folder DCIM and the files in it.
        /// </summary>
        private static string PhoneDb(string folder, int tag, string[] files)
        {
            // The name is a bare GUID with no extension.
            string db = Path.Combine(folder, Guid.NewGuid().ToString());
            SQLiteDBHelper.CreateDB(db, new[] {
                "CREATE TABLE backup(_id INTEGER PRIMARY KEY AUTOINCREMENT,name VARCHAR,isDir TINYINT,dirId INTEGER,fileMd5 VARCHAR,md5 VARCHAR,fileSize INTEGER,lastModify INTEGER,pc_fileName VARCHAR,pc_fileMd5 VARCHAR,backup_tag TINYINT,reserve1 VARCHAR)",
                "CREATE TABLE apks(_id INTEGER PRIMARY KEY AUTOINCREMENT,name VARCHAR,pkgName VARCHAR,apkSize INTEGER,version VARCHAR,apkDir VARCHAR,pc_fileName VARCHAR,pc_fileMd5 VARCHAR,backup_tag TINYINT)" });
            SQLiteDBHelper h = new SQLiteDBHelper(db);
            // On the new table these get ids 1 (/sdcard, parent 0) and 2 (DCIM, parent 1); the
            // files below use dirId 2 to sit in DCIM.
            h.ExecuteNonQuery("INSERT INTO backup(name,isDir,dirId,backup_tag) VALUES('/sdcard',1,0,0),('DCIM',1,1,0)");
            foreach (string f in files)
            {
                // The MD5 is a placeholder text per file; reserve1 holds the file's folder path.
                h.ExecuteNonQuery("INSERT INTO backup(name,isDir,dirId,fileMd5,fileSize,lastModify,backup_tag,reserve1) VALUES(@n,0,2,@m,100,1,@t,'/sdcard/DCIM')",
                    new SQLiteParameter("@n", f), new SQLiteParameter("@m", "md5-" + f), new SQLiteParameter("@t", tag));
            }
            return db;
        }

        /// <summary>
        /// A backed-up file as the PC writes it: the request naming the phone file, then the bytes.
        /// </summary>
        private static string DataFile(string folder, string phonePath, byte[] bytes)
        {
            string file = Path.Combine(folder, Guid.NewGuid().ToString());
            byte[] json = Encoding.UTF8.GetBytes(JsonUtils.GetJson(new CommonContract { Cmd = DeviceCmd.OneKey, CmdParam = CommandParams.Export, Memo = "File", Data = phonePath }));
            using (FileStream fs = File.Create(file))
            {
                // Layout: a 4-byte JSON length, the JSON request, a 4-byte payload length, then
                // the payload; the lengths use BitConverter's machine byte order.
                fs.Write(BitConverter.GetBytes(json.Length), 0, 4);
                fs.Write(json, 0, json.Length);
                fs.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                fs.Write(bytes, 0, bytes.Length);
            }
            return file;
        }

        /// <summary>
        /// The bytes after the leading request of a backed-up data file.
        /// </summary>
        private static byte[] Payload(string file)
        {
            byte[] all = File.ReadAllBytes(file);
            // With an 80-byte JSON, skip is 84, the payload length sits at 84 and the payload
            // starts at 88.
            int skip = 4 + BitConverter.ToInt32(all, 0);
            int length = BitConverter.ToInt32(all, skip);
            // Fails if the file holds anything beyond the stated payload.
            Assert.Equal(all.Length, skip + 4 + length);
            byte[] p = new byte[length];
            Array.Copy(all, skip + 4, p, 0, length);
            return p;
        }

        private static CommonContract Reply(CommandParams param, string data, string memo)
        {
            // Every reply built here is a success for the OneKey command.
            return new CommonContract { Cmd = DeviceCmd.OneKey, CmdParam = param, CmdStatus = CommandStatus.Success, Data = data, Memo = memo };
        }

        private static byte[] Bytes(int n, int seed)
        {
            byte[] b = new byte[n];
            new Random(seed).NextBytes(b);
            return b;
        }

        private static void SetField(object target, string name, object value)
        {
            // Fields are always looked up on OneKeyCmdProcessor, static ones included; for a
            // static field the target is not used.
            typeof(OneKeyCmdProcessor).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(target, value);
        }
        #endregion
    }
}
