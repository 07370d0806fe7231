/*
 * Lets the user pick which folders on the device's SD card to leave out of a backup.
 * SendGetSdFolderCommand asks the device for the folder list. The reply arrives through
 * TcpSendThread's folder event and passes through setFolderString, SpliteFoldersString and
 * setFolderinSd into the list view's DataContext. NotBackupFolder is the shared state: it sets
 * each checkbox when the list is built and changes as boxes are clicked. Back and Backup turn it
 * into a semicolon-joined result before closing, and the caller then reads getCloseType, getResult
 * and getNotBackFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Common;
namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Code inside SelectBackupSdFolder does not use this namespace-level type, because its nested
    /// FolderDetailsInfo and FoldersInSD declared below hide these names there.
    /// </summary>
    public class FolderDetailsInfo : BindableBase
    {
        private string _Foldername;
        public string FolderName
        {
            get { return _Foldername; }
            set { SetProperty(ref _Foldername, value); }
        }

        /// <summary>
        /// Defaults to checked, so a folder is backed up unless a list marks it otherwise.
        /// </summary>
        private bool _IsSelected = true;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                SetProperty(ref _IsSelected, value); 
            }
        }

    }

    public class FoldersInSD : BindableBase
    {
        /// <summary>
        /// Starts as an empty collection, so a new instance never has a null list; the setter swaps
        /// the whole collection without going through SetProperty.
        /// </summary>
        private ObservableCollection<FolderDetailsInfo> _folders_sd = new ObservableCollection<FolderDetailsInfo>();
        public ObservableCollection<FolderDetailsInfo> Folders_SD
        {
            get { return _folders_sd; }
            set{_folders_sd = value;}
        }
    }
    /// <summary>
    /// 选择备份SD卡文件夹窗口界面
    /// </summary>
    public partial class SelectBackupSdFolder : Window
    {
        /// <summary>
        /// Names of folders to exclude from backup. setNotbackupFolder replaces it with the
        /// caller's list reference, so checkbox clicks then edit that same list.
        /// </summary>
        private List<string> NotBackupFolder=new List<string>();
        /// <summary>
        /// Null until a folder reply has been parsed.
        /// </summary>
        private FoldersInSD mfolders;
        private string FolderString;
        /// <summary>
        /// Built by SaveRes and returned by getResult.
        /// </summary>
        private string resstring;
        public enum WindowCloseType
        {
            Back,
            Backup,
            Cancle,
        }
        /// <summary>
        /// Set by the button that closes the window; it stays at the enum default Back if the
        /// window closes any other way.
        /// </summary>
        private WindowCloseType CloseType;
        /// <summary>
        /// 选择备份SD卡文件夹窗口界面 init
        /// </summary>
        public SelectBackupSdFolder()
        {
            InitializeComponent();
            FolderListView.DataContext = mfolders;
            // The event is static on TcpSendThread, so the Closed handler removes the subscription
            // to stop replies reaching a closed window and to let it be collected.
            TcpSendThread.FinishReceiverSDFoldersEvent += new TcpSendThread.FinishReceiverSDFoldersEventHandler(TcpSendThread_FinishReceiverSDFoldersEvent);
            this.Closed += (s, e) => TcpSendThread.FinishReceiverSDFoldersEvent -= TcpSendThread_FinishReceiverSDFoldersEvent;
        }

        void TcpSendThread_FinishReceiverSDFoldersEvent(string sdfolderstring)
        {
            setFolderString(sdfolderstring);
        }

        /// <summary>
        /// 发送获取SD卡文件夹命令;
        /// </summary>
        public void SendGetSdFolderCommand()
        {
            // The folder list is not returned here; it comes back as a string through
            // FinishReceiverSDFoldersEvent.
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.OneKey,
                CmdParam = CommandParams.SdFolders
            }, false, null, null, true);
        }

        /// <summary>
        /// 收到返回的文件夹字符串;
        /// </summary>
        /// <param name="folderstring"></param>
        public void setFolderString(string folderstring)
        {
            // NotBackupFolder should already be set when this runs, because the initial checkbox
            // states are taken from it during parsing.
            FolderString = folderstring;
            mfolders = SpliteFoldersString(FolderString);
            setFolderinSd(mfolders);
        }

        /// <summary>
        /// 将收到的字符串拆分成folder文件夹列表
        /// </summary>
        /// <param name="FolderString"></param>
        /// <returns></returns>
        private FoldersInSD SpliteFoldersString(string FolderString)
        {
            // Example: "Music;DCIM;; ;Alarms" yields Alarms, DCIM, Music after sorting, with the
            // empty and blank pieces dropped; duplicate names would be kept.
            char spacer = ';';
            string[] ss = FolderString.Split(spacer);
            if (ss != null)
            {
                FoldersInSD folders = new FoldersInSD();
                for (int i = 0; i < ss.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ss[i])&&!string.IsNullOrWhiteSpace(ss[i]))
                    {
                        FolderDetailsInfo folder = new FolderDetailsInfo();
                        folder.FolderName = ss[i];
                        // The lookup is an exact, case-sensitive match against the stored names.
                        folder.IsSelected = NotBackupFolder == null || !NotBackupFolder.Contains(ss[i]);
                        folders.Folders_SD.Add(folder);
                    }
                }
                // Sorts with the default string comparer and builds a new collection rather than
                // reordering in place.
                if (folders.Folders_SD.Count > 1)
                {
                    folders.Folders_SD = new ObservableCollection<FolderDetailsInfo>(from item in folders.Folders_SD
                                                     orderby item.FolderName
                                                     select item);
                }
                return folders;
            }
            return null;
        }

        /// <summary>
        /// 设置sd卡文件夹
        /// </summary>
        /// <param name="folders"></param>
        public void setFolderinSd(FoldersInSD folders)
        {
            mfolders= folders;
            // Invoke runs the binding update on the window's UI thread and blocks the caller until
            // it finishes, so this method can be reached from the event on another thread.
            this.Dispatcher.Invoke(new Action(
                () =>
                {
                    // A null list leaves the previous DataContext in place.
                    if (mfolders != null)
                        FolderListView.DataContext =mfolders;
                    this.UpdateLayout();                   
                }));
        }

        /// <summary>
        /// 获取Sd卡路径列表
        /// </summary>
        /// <returns></returns>
        public FoldersInSD getFolderinSd()
        {
            return mfolders;
        }

        /// <summary>
        /// 返回选择不备份的字符串
        /// </summary>
        /// <returns></returns>
        public string getResult()
        {
            return resstring;
        }

        /// <summary>
        /// 获取不备份的folder;
        /// </summary>
        /// <returns></returns>
        public List<string> getNotBackFolder()
        {
            return NotBackupFolder;
        }

        public void setNotbackupFolder(List<string> notbackFolder)
        {
            NotBackupFolder = notbackFolder;
        }

        public WindowCloseType getCloseType()
        {
           return CloseType; 
        }

        #region window events
        /// <summary>
        /// 选择备份文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Folder_CheckBox_Click(object sender,RoutedEventArgs e)
        {
            // The checkbox Content is treated as the folder name, so it must hold the exact name
            // from the reply. Checking removes the name from the exclusions and unchecking adds
            // it, and the Contains checks keep each name at most once.
            CheckBox checkbox = sender as CheckBox;
            string foldername=checkbox.Content as string;
            if ((bool)checkbox.IsChecked)
            {
                if (NotBackupFolder.Contains(foldername))
                    NotBackupFolder.Remove(foldername);
            }
            else
            {
                if (!NotBackupFolder.Contains(foldername))
                    NotBackupFolder.Add(foldername);
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Back and Backup both save the result before closing. The close button skips SaveRes,
            // leaving resstring at whatever it held before.
            SaveRes();
            CloseType = WindowCloseType.Back;
            this.Close();
        }

        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            SaveRes();
            CloseType = WindowCloseType.Backup;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseType = WindowCloseType.Cancle;
            this.Close();
        }

        /// <summary>
        /// 保存选择的结果
        /// </summary>
        private void SaveRes()
        {
            // Joins the exclusions with a trailing separator, e.g. ["DCIM","Music"] gives
            // "DCIM;Music;".
            if(NotBackupFolder!=null&&NotBackupFolder.Count>0)
                resstring = NotBackupFolder[0]+";";
            for (int i = 1; i < NotBackupFolder.Count; i++)
            {
                resstring += NotBackupFolder[i]+";";
            }
        }
        #endregion

        /// <summary>
        /// These nested types are the ones the window's fields and methods use.
        /// </summary>
        public class FolderDetailsInfo : BindableBase
        {
            private string _Foldername;
            public string FolderName
            {
                get { return _Foldername; }
                set { SetProperty(ref _Foldername, value); }
            }

            private bool _IsSelected = true;
            public bool IsSelected
            {
                get { return _IsSelected; }
                set
                {
                    SetProperty(ref _IsSelected, value);
                }
            }
        }

        public class FoldersInSD : BindableBase
        {
            private ObservableCollection<FolderDetailsInfo> _folders_sd = new ObservableCollection<FolderDetailsInfo>();
            public ObservableCollection<FolderDetailsInfo> Folders_SD
            {
                get { return _folders_sd; }
                set { _folders_sd = value; }
            }
        }

    }
}
