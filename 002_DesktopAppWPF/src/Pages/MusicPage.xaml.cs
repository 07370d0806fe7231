/*
 * Shows the music on a connected device in a grid filtered by a folder tree, and sends Get, Add,
 * Delete and Export commands for it through TcpSendThread.SendCommand. Replies come back through
 * the overridden On* callbacks, and each marshals onto the UI thread with Dispatcher.Invoke before
 * touching controls. A Get reply comes in parts told apart by Memo: first the track list, then one
 * cover image per track path, then "end". mMusicContract holds the shared track collection; after
 * it changes, SetLeftTab regroups the tracks into All, Music and Others nodes and selects the
 * root, and the tree's selection handler points mCvsMusics at the matching tracks. Double-clicking
 * a row opens a cached copy from Constant.MUSIC_TEMP_PATH, or exports the track there first, and
 * MainWindow.bIsExportOpen tells the Export reply to open the file.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Common.Estate;
using DesktopAppWPF.Controls;
using DesktopAppWPF.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DesktopAppWPF.CmdProcessor;
using System.Diagnostics;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// MusicPage.xaml 的交互逻辑
    /// </summary>
    public partial class MusicPage : PageBase
    {
        /// <summary>
        /// The constructor swaps this first instance for the "mCvsMusics" page resource, so later
        /// Source assignments act on the view source declared in the page's resources.
        /// </summary>
        private CollectionViewSource mCvsMusics = new CollectionViewSource();
        /// <summary>
        /// Live collection of the device's tracks. It is emptied when a Get goes out, filled by
        /// GetAudiosInfoDone, grown by Add replies and shrunk by DeleteItem; SetLeftTab counts and
        /// groups from it.
        /// </summary>
        private ObservableCollection<MusicItem> mMusicContract;
        /// <summary>
        /// Last list from a Get reply. GetMusicPictDone looks up cover targets in it, and
        /// treeview_SelectionChanged does nothing while it is null.
        /// </summary>
        private MusicInfoList musics;
        /// <summary>
        /// This field and the four after it are scratch lists that SetLeftTab recreates on every
        /// call: folder groups under Music, folder groups elsewhere, the tree's node list, and the
        /// tag 1 and tag 0 partitions.
        /// </summary>
        private List<MusicInFolder> musicSubFolder;
        private List<MusicInFolder> otherSubFolder;
        private List<MusicItemType> musicTypeList;
        private List<MusicItem> inMusicFolder;
        private List<MusicItem> inOtherFolder;

        /// <summary>
        /// Set once a Get has been sent on load, so later Loaded events don't fetch again. It stays
        /// false if the device was offline, so the next load retries; ResetGet clears it.
        /// </summary>
        private bool isGet = false;

        public MusicPage()
        {
            InitializeComponent();
            mCvsMusics = FindResource("mCvsMusics") as CollectionViewSource;
            // Loaded can fire again each time the page is put back into the visual tree, hence the
            // isGet guard in the handler.
            this.Loaded += AudiosPage_Loaded;
        }

        private void AudiosPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (isGet == false)
            {
                if (TcpSendThread.IsConnected())
                {
                    TcpSendThread.SendCommand(new CommonContract()
                    {
                        Cmd = DeviceCmd.Music,
                        CmdParam = CommandParams.Get,
                    }, false, null, null, true);
                    isGet = true;
                }
            }
        }

        public void ResetGet()
        {
            isGet = false;
        }

        #region 页面消息响应事件 ***************************************************************

        public override void OnCommandFail(CommandProcessArgs args)
        {
            try
            {
                // Invoke runs the base handler on the dispatcher and blocks until it finishes; an
                // exception thrown inside is rethrown by Invoke and only logged here.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandFail(args);
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(String.Format("MusicPage-->OnCommandFail err, err info:{0}", e));
            }
        }

        public override void OnCommandProgressChanged(ProgressArg arg)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandProgressChanged(arg);
                    // Copies the progress values into the page's progress object when one exists.
                    if (mProgress != null)
                    {
                        mProgress.Copy(arg);
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(String.Format("MusicPage-->OnCommandProgressChanged err, err info:{0}", e));
            }
        }

        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandSuccess(args);
                    // Replies to other device commands are left to the base class alone.
                    if (args.Cmd.Cmd != DeviceCmd.Music)
                        return;
                    switch (args.Cmd.CmdParam)
                    {
                        case CommandParams.Get:
                            // "startGetMusic" carries the MusicInfoList, "musicCover" carries one
                            // cover's bytes with the track path in Data, and "end" closes the
                            // indeterminate window opened when the Get was sent.
                            if (args.Cmd.Memo != null && args.Cmd.Memo.Equals("startGetMusic"))
                            {
                                musics = args.Obj as MusicInfoList;
                                GetAudiosInfoDone(musics);
                            }
                            else if (musics != null && args.Cmd.Memo != null && args.Cmd.Memo.Equals("musicCover"))
                            {
                                // Covers that arrive while musics is still null are dropped by the
                                // condition above.
                                String path = args.Cmd.Data;
                                byte[] bytes = args.Obj as byte[];
                                GetMusicPictDone(path, bytes);

                            }
                            else if (args.Cmd.Memo != null && args.Cmd.Memo.Equals("end"))
                            {
                                CloseProgressWindow(ProgressType.Indeterminate);
                            }
                            break;
                        case CommandParams.Add:
                            // On "sdCardFull" the two-part progress window and any open message
                            // box are closed before the warning is shown; the tree and totals
                            // below are still rebuilt.
                            if (args.Cmd.Memo != null && args.Cmd.Memo.Equals("sdCardFull"))
                            {
                                CloseProgressWindow(ProgressType.Two);
                                MyMessageBox.CloseMsgBox();
                                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SDCardFullPrompt, true);
                            }
                            else
                            {
                                MusicInfoList tempMusicInfoList = args.Obj as MusicInfoList;
                                if (tempMusicInfoList != null)
                                {
                                    for (int i = 0; i < tempMusicInfoList.mMusicList.Count; i++)
                                    {
                                        if (tempMusicInfoList.mMusicList[i].szShowPath != null)
                                        {
                                            // Tags by the first segment of the show path, ignoring
                                            // case: "/Music/Pop/a.mp3" splits into "", "Music",
                                            // "Pop", "a.mp3", so segment 1 is "Music" and the tag
                                            // is 1, while "/Download/a.mp3" gets tag 0. SetLeftTab
                                            // places tracks under Music or Others by this tag.
                                            // Tracks with a null show path are not added.
                                            if (tempMusicInfoList.mMusicList[i].szShowPath.Split('/')[1].Equals("Music",StringComparison.OrdinalIgnoreCase))
                                            {
                                                tempMusicInfoList.mMusicList[i].tag = 1;
                                            }
                                            else
                                            {
                                                tempMusicInfoList.mMusicList[i].tag = 0;
                                            }
                                            // Added tracks start with the packaged default icon.
                                            tempMusicInfoList.mMusicList[i].musicLogoImage = new BitmapImage(new Uri("pack://application:,,,/resources/briveria_pctool_music_default.png"));
                                            AddFileToList(tempMusicInfoList.mMusicList[i]);
                                        }
                                    }
                                    // The progress window is closed here only when the reply
                                    // carried a list.
                                    CloseProgressWindow(ProgressType.Two);
                                }
                            }
                            // Rebuilding the tree reselects its root, which sets the grid's rows
                            // before the totals are recounted from them.
                            SetLeftTab();
                            SetAllMusicsize();
                            break;
                        // Deleted rows were already removed locally before the command was sent,
                        // so this reply needs no work.
                        case CommandParams.Delete:
                            break;
                        case CommandParams.Export:
                            // Folder exports and double-click plays both end here, so the progress
                            // window closes either way. The file is opened only when SendExportCmd
                            // set bIsExportOpen and MainWindow.mExportOpenPath names an existing
                            // file; the path is then cleared.
                            CloseProgressWindow(ProgressType.Two);
                            if (MainWindow.bIsExportOpen && !String.IsNullOrEmpty(MainWindow.mExportOpenPath))
                            {
                                if (File.Exists(MainWindow.mExportOpenPath))
                                {
                                    try
                                    {
                                        // Process.Start with a file path opens it in the program
                                        // Windows associates with its type.
                                        Process.Start(MainWindow.mExportOpenPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        MyDebug.WriteLine("StartMusic err:" + ex.Message);
                                    }
                                }
                                MainWindow.mExportOpenPath = "";
                            }
                            // Cleared after a cancelled play too, so the next folder export
                            // keeps the "(n)" names.
                            MainWindow.bIsExportOpen = false;
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(String.Format("MusicPage-->OnCommandSuccess err, err info:{0}", e));
            }
        }

        public override void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnTransferEvent(args);
                    switch (args.EventType)
                    {
                        // SendCmdDone means a command has gone out, so progress windows open here
                        // and the matching OnCommandSuccess branch closes them.
                        case TransferEventArgs.TransferEventType.SendCmdDone:
                            if (args.RefCmd != null)
                            {
                                if (args.RefCmd.Cmd != DeviceCmd.Music)
                                    break;
                                switch (args.RefCmd.CmdParam)
                                {
                                    case CommandParams.Get:
                                        // A new Get empties the collection and rebuilds the tree,
                                        // so the counts read zero while the list loads. The
                                        // indeterminate window stays open until the "end" memo
                                        // arrives.
                                        mMusicContract = new ObservableCollection<MusicItem>();
                                        SetLeftTab();
                                        ShowProgressWindow(ProgressType.Indeterminate, true, false, false, 1 * 3600);
                                        break;
                                    case CommandParams.Add:
                                    case CommandParams.Export:
                                        // Add and Export share the two-part progress window; the
                                        // Add and Export branches of OnCommandSuccess close it.
                                        ShowProgressWindow(ProgressType.Two, false, false, false, 1 * 3600);
                                        break;
                                }
                            }
                            break;
                        case TransferEventArgs.TransferEventType.SendCmdError:
                            // Any open message box is closed first, so the failure text, with the
                            // event content appended after Constant.RETURN, is the one left
                            // showing.
                            MyMessageBox.CloseMsgBox();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent, true);
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(String.Format("MusicPage-->OnTransferEvent err, err info:{0}", e));
            }
        }

        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();
        }

        #endregion

        #region 页面操作相应事件 *****************************************************************

        /// <summary>
        /// Called from inside OnCommandSuccess's own Invoke; Dispatcher.Invoke on the UI thread
        /// runs the delegate directly, so nothing is queued.
        /// </summary>
        private void GetAudiosInfoDone(MusicInfoList mc)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var item in mc.mMusicList)
                    {
                        // Singer and album arrive as int arrays of byte values and are decoded
                        // only while the string is still null. For example, [72, 105, 0, 0]
                        // becomes "Hi\0\0" under Encoding.Default and "Hi" once the trailing NULs
                        // are trimmed.
                        if (item.musicSinger == null)
                        {
                            byte[] senderbyte = intArrayToByteArray(item.szSinger);
                            if (senderbyte != null)
                            {
                                item.musicSinger = Encoding.Default.GetString(senderbyte).TrimEnd('\0');
                            }
                        }
                        if (item.musicAlbumTitle == null)
                        {
                            byte[] albumtitlebyte = intArrayToByteArray(item.szAlbumTitle);
                            if (albumtitlebyte != null)
                            {
                                item.musicAlbumTitle = Encoding.Default.GetString(albumtitlebyte).TrimEnd('\0');
                            }
                        }
                    }
                    // The collection wraps the same MusicItem objects as musics.mMusicList, so
                    // covers that GetMusicPictDone sets later land on the items the rows show.
                    mMusicContract = new ObservableCollection<MusicItem>(mc.mMusicList);
                    SetLeftTab();
                    SetAllMusicsize();
                    // Assigned after SetLeftTab, so the grid ends on the live collection and
                    // replaces any filtered copy set by the tree's selection handler. Adds and
                    // removals on mMusicContract then reach the grid directly.
                    mCvsMusics.Source = mMusicContract;
                    // Clears any row selection carried over from the previous list.
                    mAudioDataGrid.SelectedIndex = -1;
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(String.Format("MusicPage-->GetAudiosInfoDone err, err info:{0}", e));
            }
        }

        private void SetAllMusicsize()
        {
            long szSize = 0;
            // Totals the rows now in the grid, which may be a filtered subset rather than
            // mMusicContract: rows of 1000, 2000 and 3000 bytes give a count of 3 and
            // Utils.ConvertByte("6000").
            foreach (MusicItem item in mAudioDataGrid.Items)
            {
                szSize += item.itemSize;
            }
            TotalMusics.Text = string.Format(Languages.Resources.TotalMusics, mAudioDataGrid.Items.Count, Utils.ConvertByte(szSize.ToString()));
        }

        /// <summary>
        /// Select-all check box from the grid header. AudioDataGrid_SelectionChanged finds it on
        /// first use, or SelectAll_Click takes it from the click sender.
        /// </summary>
        private CheckBox mSelectAllCB;

        /// <summary>
        /// Any selection short of every row selects all; a full selection is cleared.
        /// </summary>
        private void SelectAllOrNot_Click(object sender, RoutedEventArgs e)
        {
            if (mAudioDataGrid.SelectedItems.Count != mAudioDataGrid.Items.Count)
            {
                mAudioDataGrid.SelectAll();
            }
            else
            {
                mAudioDataGrid.UnselectAll();
            }
        }

        private void GetMusicPictDone(String path, byte[] bytes)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Matches the cover to tracks by exact szPath. Only the first match receives
                    // the image, and an unknown path changes nothing.
                    List<MusicItem> list = musics.mMusicList.Where(ms => ms.szPath.Equals(path)).ToList();
                    if (list.Count == 0)
                    {
                        return;
                    }
                    if (bytes != null)
                    {
                        try
                        {
                            // The bitmap is decoded from a stream over the received bytes. A
                            // decode failure or missing bytes leave musicLogoImage null.
                            MemoryStream mStream = new MemoryStream(bytes);
                            BitmapImage mBitmap = new BitmapImage();
                            mBitmap.BeginInit();
                            mBitmap.StreamSource = mStream;
                            mBitmap.EndInit();
                            list[0].musicLogoImage = mBitmap;
                        }
                        catch (Exception e)
                        {
                            list[0].musicLogoImage = null;
                            MyDebug.WriteLine("music convert bitmap err:" + e.Message);
                        }
                        
                    }
                    else
                    {
                        list[0].musicLogoImage = null;
                    }
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(String.Format("MusicPage-->GetMusicPictDone err, err info:{0}", e));
            }
        }

        private void AudioDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The box lives in the grid's template, so it is searched for once and cached; it
            // stays null until it can be found.
            if (mSelectAllCB == null)
            {
                mSelectAllCB = UIHelper.TryFindChild<CheckBox>(mAudioDataGrid);
            }
            if (mSelectAllCB != null)
            {
                // Keeps the box in step with the selection: it is unchecked when a row leaves a
                // full selection and checked once every row is selected by hand. IsChecked must
                // not be null here, because .Value would throw.
                if (mSelectAllCB.IsChecked.Value)
                {
                    if (mAudioDataGrid.SelectedItems.Count != mAudioDataGrid.Items.Count)
                    {
                        mSelectAllCB.IsChecked = false;
                    }
                }
                else
                {
                    if (mSelectAllCB != null && mAudioDataGrid.SelectedItems.Count == mAudioDataGrid.Items.Count)
                    {
                        mSelectAllCB.IsChecked = true;
                    }
                }
            }
            
            // With a selection, the status line shows the selected count and size; rows of 2000
            // and 3000 bytes give 2 and Utils.ConvertByte("5000"). With none, the total for the
            // shown rows comes back and Delete and Export are disabled.
            if (mAudioDataGrid.SelectedItems.Count > 0)
            {
                long size = 0;
                for (int i = 0; i < mAudioDataGrid.SelectedItems.Count; i++)
                {
                    MusicItem itm = mAudioDataGrid.SelectedItems[i] as MusicItem;
                    size += itm.itemSize;
                }
                TotalMusics.Text = string.Format(Languages.Resources.TotalMusicsSelected, mAudioDataGrid.SelectedItems.Count, Utils.ConvertByte(size.ToString()));
                DeleteBtn.IsEnabled = true;
                ExportBtn.IsEnabled = true;
            }
            else
            {
                SetAllMusicsize();
                DeleteBtn.IsEnabled = false;
                ExportBtn.IsEnabled = false; 
            }
        }

        private void AddMusic_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceConnected())
            {
                String path = "";
                // Files go into the folder of the selected tree node, or into MusicDefaultPath
                // when no node is selected; that path travels to the device as the command's Memo.
                MusicItemType selectedTitemtype = tvProperties.SelectedItem as MusicItemType;
                if (selectedTitemtype == null)
                {
                    path = MusicDefaultPath;
                }
                else
                {
                    path = selectedTitemtype.MPath;
                }

                // The dialog filter follows the Windows "description|patterns" form, with the same
                // pattern list in both parts.
                AddLocalFileWin.SetFolderFilter("*.mp3;*.wma;*.m4a;*.aac;*.ogg;*.amr;*.mid;*.midi;*.wav;*.wave;*.3gpp");
                string strFilt = "(" + "*.mp3;*.wma;*.m4a;*.aac;*.ogg;*.amr;*.mid;*.midi;*.wav;*.wave;*.3gpp" + ")" + "|*.mp3;*.wma;*.m4a;*.aac;*.ogg;*.amr;*.mid;*.midi;*.wav;*.wave;*.3gpp";
                AddLocalFileWin.SetFileFilter(String.Format(strFilt, Languages.Resources.AllFile));

                AddLocalFileWin.ShowFileWin(Languages.Resources.AddLocalMusic, Languages.Resources.AddLocalMusicInfo, Languages.Resources.SDCardRoom, path, false);

                // Goes on only when the dialog was confirmed with at least one file.
                if (AddLocalFileWin.GetResult() && AddLocalFileWin.GetFileCount() > 0)
                {
                    ObservableCollection<FileItem> addList = AddLocalFileWin.GetFileList();
                    MusicInfoList mc = new MusicInfoList();
                    for (int i = 0; i < addList.Count; i++)
                    {
                        // Each entry carries only name, local path and size. The list of tracks
                        // that the Add reply returns is what gets added to the page.
                        MusicItem item = new MusicItem();
                        item.szMusicName = addList[i].szName;
                        item.szPath = addList[i].szPath;
                        item.itemSize = addList[i].szSize;
                        mc.mMusicList.Add(item);
                    }
                    // The chosen FileItem list is passed alongside the JSON track list.
                    TcpSendThread.SendCommand(new CommonContract()
                    {
                        Cmd = DeviceCmd.Music,
                        CmdParam = CommandParams.Add,
                        Data = JsonUtils.GetJson<MusicInfoList>(mc),
                        Memo = path,
                    }, false, null, addList.ToList(), true);
                }
            }
        }

        private void DeleteMusic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
            {
                return;
            }
            if (mAudioDataGrid.SelectedItems.Count > 0)
            {
                //delete
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.AreYouSureDeleteThem, true);
                // MyMessageBox.mbr holds the button that closed the modal box.
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    MusicInfoList mc = new MusicInfoList();
                    int selectedCount = mAudioDataGrid.SelectedItems.Count;
                    // The selection is copied out first, because removing items from
                    // mMusicContract can change the grid's live SelectedItems; selectedCount is
                    // fixed before either loop runs.
                    for (int i = 0; i < selectedCount; i++)
                    {
                        MusicItem ms = (MusicItem)mAudioDataGrid.SelectedItems[i];
                        // The raw singer and album arrays are cleared before serialising, and the
                        // decoded musicSinger and musicAlbumTitle strings stay. These are the live
                        // items, and decoding skips them because their strings are already set.
                        ms.szSinger = null;
                        ms.szAlbumTitle = null;
                        mc.mMusicList.Add(ms);
                    }
                    for (int i = 0; i < selectedCount; i++)
                    {
                        DeleteItem(mc.mMusicList[i]);
                    }
                    // The tree and totals are rebuilt before the Delete command goes out, so the
                    // rows disappear without waiting for the reply.
                    SetLeftTab();
                    SetAllMusicsize();
                    TcpSendThread.SendCommand(new CommonContract()
                    {
                        Cmd = DeviceCmd.Music,
                        CmdParam = CommandParams.Delete,
                        Data = JsonUtils.GetJson<MusicInfoList>(mc),
                    }, false, null, null, true);
                }
            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectDeleteFile, true);
            }
        }

        /// <summary>
        /// Removes by reference. A grid bound to a list copied in treeview_SelectionChanged drops
        /// the row only once it is bound again.
        /// </summary>
        private void DeleteItem(MusicItem item)
        {
            mMusicContract.Remove(item);
        }

        private void ExportMusic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
            {
                return;
            }
            if (mAudioDataGrid.SelectedItems.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog selectPath = new System.Windows.Forms.FolderBrowserDialog();
                selectPath.Description = Languages.Resources.PleaseSelectOutputDir;
                string exportPath = "";
                if (selectPath.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    MusicInfoList mc = new MusicInfoList();
                    long totalSize = 0;
                    for (int i = 0; i < mAudioDataGrid.SelectedItems.Count; i++)
                    {
                        MusicItem ms = (MusicItem)mAudioDataGrid.SelectedItems[i];
                        ms.szSinger = null;
                        ms.szAlbumTitle = null;
                        mc.mMusicList.Add(ms);

                        // Adds up the device-reported sizes of the chosen tracks for the
                        // free-space check below.
                        totalSize += ms.itemSize;
                    }
                    exportPath = selectPath.SelectedPath;

                    // Nothing is sent when the free space that Utils.GetSysDriveFreeSpace reports
                    // for the chosen folder is below the total: 40,000,000 plus 60,000,000 bytes
                    // selected against 80,000,000 free shows ErrorDiskFull.
                    long sysSize = Utils.GetSysDriveFreeSpace(exportPath);
                    if (sysSize < totalSize)
                    {
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ErrorDiskFull, true);
                        return;
                    }

                    // Memo carries the destination folder. bIsExportOpen is not set here, so the
                    // Export reply opens nothing.
                    TcpSendThread.SendCommand(new CommonContract()
                    {
                        Cmd = DeviceCmd.Music,
                        CmdParam = CommandParams.Export,
                        Data = JsonUtils.GetJson<MusicInfoList>(mc),
                        Memo = exportPath
                    }, false, null, null, true);
                }
            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectExportMusicFile, true);
            }
        }

        /// <summary>
        /// A manual refresh takes the same path as the first load: SendCmdDone empties the list and
        /// the Get reply refills it; isGet is left as it is.
        /// </summary>
        private void RefreshMusic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
            {
                return;
            }
            TcpSendThread.SendCommand(new CommonContract()
            {
                Cmd = DeviceCmd.Music,
                CmdParam = CommandParams.Get
            }, false, null, null, true);
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cached as the select-all box; a null, indeterminate state neither
            // selects nor clears.
            mSelectAllCB = (CheckBox)sender;
            if (mSelectAllCB != null && mSelectAllCB.IsChecked == true)
            {
                mAudioDataGrid.SelectAll();
            }

            if (mSelectAllCB != null && mSelectAllCB.IsChecked == false)
            {
                mAudioDataGrid.UnselectAll();
            }
        }

        private void AudioDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mAudioDataGrid != null)
            {
                // Only the first selected row is opened.
                int index = this.mAudioDataGrid.SelectedIndex;
                if (index < 0)
                {
                    return;
                }
                MusicItem mi = (MusicItem)mAudioDataGrid.SelectedItems[0];
                mi.szAlbumTitle = null;
                mi.szSinger = null;
                if (mi != null)
                {
                    // The cache name is the MD5 of szPath followed by the size, plus the extension
                    // of szMusicName: "/Music/a.mp3" with size 1234 hashes "/Music/a.mp31234" and
                    // keeps ".mp3". A different size gives a different name. szMusicName must
                    // contain '.', because LastIndexOf returning -1 makes Substring throw.
                    string szTempFileName = VideoCmdProcessor.GetMd5FromString(
                        (mi.szPath + mi.itemSize.ToString())) + mi.szMusicName.Substring(mi.szMusicName.LastIndexOf('.'));
                    // 临时存储的文件短路径
                    string mFileShortPath = System.IO.Path.Combine(Constant.MUSIC_TEMP_PATH, szTempFileName);
                    // An existing copy opens straight away in its associated program; otherwise
                    // the track is exported into the temp folder and opened when the Export reply
                    // returns.
                    if (File.Exists(mFileShortPath))
                    {
                        try
                        {
                            Process.Start(mFileShortPath);
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine("AudioDataGrid_PreviewMouseDoubleClick err:" + ex.Message);
                        }
                    }
                    else
                    {
                        SendExportCmd(mi);
                    }
                }
            }
        }

        private void SendExportCmd(MusicItem mi)
        {
            MusicInfoList mc = new MusicInfoList();
            mc.mMusicList.Add(mi);
            // Tells OnCommandSuccess to open the exported file; that handler clears the flag after
            // every Export reply.
            MainWindow.bIsExportOpen = true;
            Utils.CreatePictureTempDir();
            TcpSendThread.SendCommand(new CommonContract()
            {
                Cmd = DeviceCmd.Music,
                CmdParam = CommandParams.Export,
                Data = JsonUtils.GetJson<MusicInfoList>(mc),
                Memo = Constant.MUSIC_TEMP_PATH
            }, false, null, null, true);
        }

        #endregion

        /// <summary>
        /// Called only from the Add reply, which rebuilds the tree and totals afterwards.
        /// </summary>
        private void AddFileToList(MusicItem item)
        {
            mMusicContract.Add(item);
        }

        //byte数组转换成String
        private String byteToString(byte[] array)
        {
            string str = null;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] < 0)
                {
                    array[i] = (byte)(array[i] + 256);
                }

            }
            str = Encoding.Default.GetString(array);
            return str;
        }

        //int[]转换为byte[]
        private byte[] intArrayToByteArray(int[] array)
        {
            // A null input gives null. Zero entries keep the 0 the new array starts with, and
            // other entries are cast to byte, keeping the low eight bits in C#'s default unchecked
            // context: 449 becomes 193. The output has the same length as the input, so trailing
            // zeros stay for the caller to trim.
            if (array == null)
            {
                return null;
            }
            byte[] result = new byte[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] != 0)
                {
                    result[i] = (byte)array[i];
                }
            }
            return result;
        }

        public static MusicInfoList musicList = null;

        //映射获得的数据集
        public static WithCoverFilePath paths = null;

        /// <summary>
        /// Base paths for tree nodes: the All and Music nodes use MusicDefaultPath, and folder
        /// nodes use RootPath followed by the folder part of the show path.
        /// </summary>
        public static String MusicDefaultPath = "";
        public static String RootPath = "";

        /// <summary>
        /// Builds a root All node (MType "1") with Music and Others children (MType "2"), each
        /// holding folder nodes (MType "3"), then selects and expands the root. Node counts are
        /// item counts at build time.
        /// </summary>
        public void SetLeftTab()
        {
            musicTypeList = new List<MusicItemType>();
            inMusicFolder = new List<MusicItem>();
            inOtherFolder = new List<MusicItem>();
            musicSubFolder = new List<MusicInFolder>();
            otherSubFolder = new List<MusicInFolder>();
            MusicItemType mk_mc_all = new MusicItemType(mMusicContract.Count, Languages.Resources.AllMusic, "1", (MusicDefaultPath));//all
            musicTypeList.Add(mk_mc_all);
            foreach (var item in mMusicContract)
            {
                // Only tags 0 and 1 place a track under Others or Music; any other tag is counted
                // only by the All node.
                switch (item.tag)
                {
                    case 0:
                        inOtherFolder.Add(item);
                        break;
                    case 1:
                        inMusicFolder.Add(item);
                        break;
                    default:
                        break;
                }
            }
            //匹配inMusicFolder中的内容
            MusicItemType mk_mc_music = new MusicItemType(inMusicFolder.Count, "Music", "2", (MusicDefaultPath));
            MusicItemType mk_mc_others = new MusicItemType(inOtherFolder.Count, "Others", "2", RootPath);
            mk_mc_all.Children.Add(mk_mc_music);
            mk_mc_all.Children.Add(mk_mc_others);
            foreach (var item in inMusicFolder)
            {//Music文件下种类来自文件夹
                // Show paths start with '/', so "/Music/a.mp3" splits into 3 parts, a track
                // directly in Music, and "/Music/Pop/a.mp3" into 4, a subfolder. Tracks with fewer
                // parts join no folder group, and both branches group the same way.
                String[] showP = item.szShowPath.Split('/');
                if (showP.Length > 3)
                {//代表有子文件夹
                    int aa = 0;
                    for (; aa < musicSubFolder.Count; aa++)
                    {//判断当前行路径是否已经存在
                        // The folder prefix is the show path minus the track name:
                        // "/Music/Pop/a.mp3" less "a.mp3" gives "/Music/Pop/". This relies on
                        // szMusicName being the last segment of the show path.
                        if (musicSubFolder[aa].folderPath.Equals((item.szShowPath).Substring(0, item.szShowPath.Length - item.szMusicName.Length)))
                        {
                            musicSubFolder[aa].musicList.Add(item);
                            break;
                        }

                    }
                    if (aa == musicSubFolder.Count)
                    {//不存在
                        MusicInFolder mf = new MusicInFolder();
                        mf.musicList = new List<MusicItem>();
                        mf.musicList.Add(item);
                        // A new group records its folder as everything up to and including the
                        // last '/', which equals that prefix when the name is the last segment.
                        for (int i = item.szShowPath.Length - 1; i > -1; i--)
                        {
                            if (item.szShowPath.Substring(i, 1).Equals("/"))
                            {
                                mf.folderPath = item.szShowPath.Substring(0, i + 1);
                                break;
                            }
                        }
                        musicSubFolder.Add(mf);
                    }

                }
                else if (showP.Length == 3)
                {//种类，不可再划分文件夹
                    int k = 0;
                    for (; k < musicSubFolder.Count; k++)
                    {//判断当前行路径是否已经存在
                        if (musicSubFolder[k].folderPath.Equals((item.szShowPath).Substring(0, item.szShowPath.Length - item.szMusicName.Length)))
                        {
                            musicSubFolder[k].musicList.Add(item);
                            break;
                        }
                    }
                    if (k == musicSubFolder.Count)
                    {
                        MusicInFolder mf = new MusicInFolder();
                        mf.musicList = new List<MusicItem>();
                        mf.musicList.Add(item);
                        for (int i = item.szShowPath.Length - 1; i > -1; i--)
                        {
                            if (item.szShowPath.Substring(i, 1).Equals("/"))
                            {
                                mf.folderPath = item.szShowPath.Substring(0, i + 1);
                                break;
                            }
                        }
                        musicSubFolder.Add(mf);
                    }
                }

            }
            MusicItemType musicOthers = null;
            foreach (var item in musicSubFolder)
            {
                // Each group is classed by its first track. Deeper groups become nodes named after
                // their innermost folder, so "/Music/Pop/Live/" is named "Live" and sits directly
                // under Music, not under a Pop node.
                String[] str = item.musicList[0].szShowPath.Split('/');
                if (str.Length > 3)
                {
                    MusicItemType mf = new MusicItemType(item.musicList.Count, str[str.Length - 2], "3", RootPath + item.folderPath);
                    mk_mc_music.Children.Add(mf);
                }
                else
                {
                    musicOthers = new MusicItemType(item.musicList.Count, "Others", "3", RootPath + item.folderPath);//防止在else中创建默认others
                }

            }
            // Tracks lying directly in Music get an "Others" node, added last, only when Music
            // already has a subfolder node; otherwise the Music node alone lists them.
            if(musicOthers != null && mk_mc_music.Children.Count != 0)
                mk_mc_music.Children.Add(musicOthers);

            foreach (var item in inOtherFolder)
            {
                String[] str = item.szShowPath.Split('/');
                int i = 0;

                for (; i < otherSubFolder.Count; i++)
                {//判断当前行路径是否已经存在
                    if (otherSubFolder[i].folderPath.Equals((item.szShowPath).Substring(0, item.szShowPath.Length - item.szMusicName.Length)))
                    {
                        otherSubFolder[i].musicList.Add(item);
                        break;
                    }
                }
                if (i == otherSubFolder.Count)
                {
                    MusicInFolder otherfolders = new MusicInFolder();
                    otherfolders.musicList = new List<MusicItem>();
                    otherfolders.musicList.Add(item);
                    // Under Others, "/Download/b.mp3" (3 parts) groups under "/Download/", while a
                    // root-level "/b.mp3" (2 parts) groups under "/".
                    if (str.Length > 2)//Others下有文件夹，直接在others下默认文件不创建节点
                    {
                        for (int k = item.szShowPath.Length - 1; k > -1; k--)
                        {
                            if (item.szShowPath.Substring(k, 1).Equals("/"))
                            {
                                otherfolders.folderPath = item.szShowPath.Substring(0, k + 1);
                                break;
                            }
                        }
                    }
                    else
                    {//文件夹下的默认文件
                        otherfolders.folderPath = "/";
                    }
                    otherSubFolder.Add(otherfolders);
                }

            }
            MusicItemType musicDefaultfolder = null;
            foreach (var item in otherSubFolder)
            {
                String[] str = item.musicList[0].szShowPath.Split('/');

                if (str.Length > 2)
                {
                    MusicItemType mt = new MusicItemType(item.musicList.Count, str[str.Length - 2], "3", RootPath + item.folderPath);
                    mk_mc_others.Children.Add(mt);
                }
                else
                {
                    // Root-level tracks get a node named after the last '/'-segment of RootPath,
                    // with path RootPath + "/". As with Music, it is added last and only when
                    // Others has folder nodes.
                    String[] strs = RootPath.Split('/');
                    musicDefaultfolder = new MusicItemType(item.musicList.Count, strs[strs.Length - 1], "3", RootPath + item.folderPath);
                }
            }
            if(musicDefaultfolder != null && mk_mc_others.Children.Count != 0)
                mk_mc_others.Children.Add(musicDefaultfolder);

            tvProperties.ItemsSource = musicTypeList;
            // A new list gets its containers on the next layout pass; UpdateLayout builds them now.
            tvProperties.UpdateLayout();
            // Selecting the root container lets the tree's selection handler bind the grid to the
            // node's tracks.
            TreeViewItem ttt = (TreeViewItem)tvProperties.ItemContainerGenerator.ContainerFromItem(tvProperties.Items[0]);
            ttt.IsSelected = true;
            ttt.IsExpanded = true;
        }

        /// <summary>
        /// The tree item most recently reported by treeviewSelected.
        /// </summary>
        public TreeViewItem selectedTv = new TreeViewItem();

        /// <summary>
        /// OriginalSource is the TreeViewItem that was actually selected, and expanding it shows
        /// its folder nodes.
        /// </summary>
        private void treeviewSelected(object sender, RoutedEventArgs e)
        {
            selectedTv = e.OriginalSource as TreeViewItem;
            (e.OriginalSource as TreeViewItem).IsExpanded = true;
        }

        private void treeview_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //展示
            try
            {
                MusicItemType mkt = (sender as TreeView).SelectedItem as MusicItemType;
                List<MusicItem> temp = new List<MusicItem>();
                // Nothing is filtered before the first Get reply sets musics.
                if (mkt == null || musics == null)
                {
                    return;
                }
                // Each case builds a new List, so the grid shows a snapshot; later changes to
                // mMusicContract reach it only when a node is selected again.
                switch (mkt.MType)
                {
                    case "1"://all
                        {
                            temp = mMusicContract.ToList();

                            mCvsMusics.Source = temp;
                        }
                        break;
                    case "2"://music //others
                        // Music and Others use the same first-segment test that sets the tag on
                        // Add, ignoring case; Others takes every track whose first segment is not
                        // "Music".
                        if (mkt.MName.Equals("Music"))
                        {
                            //获取showPath数据截取进行比较
                            temp = mMusicContract.Where(mic => String.Equals(((mic.szShowPath).Split('/')[1]),"Music",StringComparison.OrdinalIgnoreCase)).ToList();

                            mCvsMusics.Source = temp;
                        }
                        else
                        {
                            temp = mMusicContract.Where(mic => !String.Equals(((mic.szShowPath).Split('/')[1]), "Music", StringComparison.OrdinalIgnoreCase)).ToList();

                            mCvsMusics.Source = temp;


                        }

                        break;
                    case "3"://music />folder/default; others
                        {
                            // A folder node matches tracks whose szPath directory plus '/' equals
                            // the node path, so matches need szPath to be RootPath followed by the
                            // show path: "/x/Music/Pop/a.mp3" gives "/x/Music/Pop/".
                            temp = mMusicContract.Where(mic => (mic.szPath.Substring(0, mic.szPath.LastIndexOf('/')) + "/").Equals(mkt.MPath)).ToList();
                            mCvsMusics.Source = temp;
                        }
                        break;
                }

                // The status line totals the filtered list: tracks of 1000 and 4000 bytes give 2
                // and Utils.ConvertByte("5000").
                long temppath = 0;
                for (int i = 0; i < temp.Count; i++)
                {
                    MusicItem itm = temp[i];
                    temppath += itm.itemSize;
                }
                TotalMusics.Text = string.Format(Languages.Resources.TotalMusics, temp.Count, Utils.ConvertByte(temppath.ToString()));
                // The buttons stay enabled only with a selection in a non-empty grid; the
                // selection is then cleared.
                DeleteBtn.IsEnabled = true;
                ExportBtn.IsEnabled = true;
                if (mAudioDataGrid.SelectedItems.Count == 0)
                {
                    DeleteBtn.IsEnabled = false;
                    ExportBtn.IsEnabled = false; 
                }
                if (mAudioDataGrid.Items.Count == 0)
                {
                    DeleteBtn.IsEnabled = false;
                    ExportBtn.IsEnabled = false;
                }
                mAudioDataGrid.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex.Message);
            }

        }

        private void SelectDefaultItem()
        {
            TreeViewItem ttt = (TreeViewItem)tvProperties.ItemContainerGenerator.ContainerFromItem(tvProperties.Items[0]);
            ttt.IsExpanded = true;
            ttt.Focus();
            ttt.IsSelected = true;
        }
    }
}
