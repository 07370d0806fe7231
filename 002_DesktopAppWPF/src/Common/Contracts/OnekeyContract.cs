using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class OnekeyContract
    {
        /// <summary>
        /// The member has no Name, so the wire key is "mCmdList".
        /// </summary>
        [DataMember]
        public List<DeviceCmd> mCmdList { get; set; }

        public OnekeyContract()
        {
            mCmdList = new List<DeviceCmd>();
        }
    }

    /// <summary>
    /// isFull column of the backup tables: a backup counts only once it has finished.
    /// </summary>
    public enum IsFull
    {
        NOTFULL = 0,
        FULL = 1
    }

    /// <summary>
    /// One finished backup, read from a backup_info row and shown in the restore list.
    /// </summary>
    public class RestoreItem
    {
        public int ID { get; set; }
        public string Device { get; set; }
        public string DeviceSerial { get; set; }
        public string AppVersion { get; set; }
        public string Num { get; set; }
        public string DbId { get; set; }
        public string Backup_Time { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// MD5 of the backup password, "" when it has none.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Display text of Full.
        /// </summary>
        public string IsFull { get; set; }
        public IsFull Full { get; set; }
    }

    public class RestoreContract
    {
        public ObservableCollection<RestoreItem> mRestoreList = new ObservableCollection<RestoreItem>();
    }

    /// <summary>
    /// Files of one phone folder asked for with {OneKey, Get}; the phone echoes it back before the files.
    /// </summary>
    [DataContract]
    public class BackupFilesContract
    {
        [DataMember]
        public string FolderPath { get; set; }

        [DataMember]
        public List<BackupFileItem> BackupFiles { get; set; }

        public BackupFilesContract()
        {
            BackupFiles = new List<BackupFileItem>();
        }
    }

    [DataContract]
    public class BackupFileItem
    {
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// _id of the file in the phone's backup table.
        /// </summary>
        [DataMember]
        public long FileIdInDB { get; set; }
    }
}
