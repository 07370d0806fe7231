/*
 * Shows the videos stored on a connected device as a list, with a tree that groups them into all
 * videos, DCIM, Movies, Others and per-folder nodes, and handles adding, deleting, exporting,
 * refreshing and playing them. Every request goes out through TcpSendThread. Replies come back on
 * OnCommandSuccess, OnTransferEvent and related overrides, which move to the UI thread and branch
 * on CmdParam and Memo. A Get first delivers the bare list ("videostart"), which fills
 * mVideoContract and the tree. Later replies deliver thumbnails in list order, and each one raises
 * the tree's Count until it reaches DefaultCount. Refresh and add follow the same two phases,
 * reusing thumbnails already held or filling the newly added items in turn.
 */
using DesktopAppWPF.CmdProcessor;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for VideosPage.xaml
    /// </summary>
    public partial class VideosPage : PageBase
    {
        /// <summary>
        /// Device folder prefixes shared by every instance; the constructor copies their current
        /// values into the tree nodes, so they must be set before the page is built, and
        /// SetTreeView copies them again on each full load.
        /// </summary>
        public static string DeviceSDCardPath = "";
        public static string MoviesPath="";
        public static string DCIMPath="";
        /// <summary>
        /// Interval handed to IsDuplicateOperation so a second double-click soon after the last one
        /// does not start playback again.
        /// </summary>
        const long CLICK_INTERVAL = 2000;
        /// <summary>
        /// Set once the initial Get has been sent, so later Loaded events do not re-request;
        /// ResetGet clears it.
        /// </summary>
        private bool isGet;
        /// <summary>
        /// Master list of every known device video; the list box binds to it directly when the root
        /// node is selected, and thumbnail replies are written into its items.
        /// </summary>
        private VideoContract mVideoContract = new VideoContract();
        /// <summary>
        /// Snapshot of the items held before a refresh, used to carry thumbnails over to the new
        /// list; matched entries are removed from it as they are reused.
        /// </summary>
        private VideoContract refreshVideoContact = new VideoContract();
        /// <summary>
        /// Items from the latest "addedvideos" reply; addindex walks it as their thumbnails arrive,
        /// and because the same objects sit in mVideoContract, updating them updates the list.
        /// </summary>
        private VideoContract alladdedvideos = new VideoContract();
        /// <summary>
        /// Holds the single root node; the tree binds to this list and code reaches the categories
        /// as vedioTypeList[0].Children in the order DCIM, Movies, Others.
        /// </summary>
        private List<PictureItemType> vedioTypeList = new List<PictureItemType>();
        /// <summary>
        /// Device folders found in the last full load, each with a path, display name and video
        /// count, rebuilt by SetTreeView.
        /// </summary>
        private List<PicFolder> vedioFolderList = new List<PicFolder>();

        /// <summary>
        /// Position in mVideoContract for the next thumbnail of an initial load; it assumes
        /// thumbnails arrive in the same order as the "videostart" list.
        /// </summary>
        private int videoindex=0;
        /// <summary>
        /// Position in alladdedvideos for the next thumbnail after an add; when it equals that
        /// list's count, every added item has its thumbnail.
        /// </summary>
        private int addindex=0;

        /// <summary>
        /// Category nodes kept as fields so SetTreeView can clear and refill their folder children
        /// without searching the tree.
        /// </summary>
        private PictureItemType allVedioType;
        private PictureItemType dcimVedioType;
        private PictureItemType moviesVedioType;
        private PictureItemType othersVedioType;

        /// <summary>
        /// Sum of itemSize over the master list, shown in the hint; it is static, so all instances
        /// share one total.
        /// </summary>
        private static long totalSize = 0;
        /// <summary>
        /// Tick time of the last qualifying double-click, read and updated through
        /// IsDuplicateOperation.
        /// </summary>
        private long mLastClickTickets;



        /// <summary>
        /// Binds the list box to the master list and builds the tree: a root of Ptype "1" holding
        /// three category nodes of Ptype "2"; folder nodes of Ptype "3" are added later by
        /// SetTreeView.
        /// </summary>
        public VideosPage()
        {
            this.InitializeComponent();
            this.Loaded += this.VideosPage_Loaded;
            this.mVedioListBox.ItemsSource = mVideoContract.mVideoList;
            // The root starts with MoviesPath as its path; SetTreeView sets the same value again
            // once videos load.
            this.allVedioType = new PictureItemType(Languages.Resources.AllVideos, "1", 0, MoviesPath);
            vedioTypeList.Add(this.allVedioType);
            this.dcimVedioType = new PictureItemType("DCIM", "2", 0, DCIMPath);
            this.moviesVedioType = new PictureItemType("Movies", "2", 0, MoviesPath);
            this.othersVedioType = new PictureItemType("Others", "2", 0, DeviceSDCardPath);
            this.allVedioType.Children.Add(this.dcimVedioType);
            this.allVedioType.Children.Add(this.moviesVedioType);
            this.allVedioType.Children.Add(this.othersVedioType);
            // The tree binds to vedioTypeList, which always holds just this one root.
            this.tvVedio.ItemsSource = vedioTypeList;

            
        }

        /// <summary>
        /// Requests the video list the first time the page loads while connected; if it loads while
        /// disconnected, isGet stays false and the next Loaded tries again.
        /// </summary>
        private void VideosPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (isGet == false && TcpSendThread.IsConnected())
            {
                TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = DeviceCmd.Video,
                    CmdParam = CommandParams.Get
                }, false);

                isGet = true;
            }
        }

        /// <summary>
        /// Lets outside code force the next Loaded event to send a fresh Get, for example after the
        /// connection changes.
        /// </summary>
        public void ResetGet()
        {
            isGet = false;
        }

        /// <summary>
        /// Runs the base failure handling on the UI thread; Dispatcher.Invoke blocks until it
        /// finishes, and any exception is only logged.
        /// </summary>
        public override void OnCommandFail(CommandProcessArgs args) 
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    base.OnCommandFail(args);
                });
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("VidesPage-->OnCommandFail err, err info:" + e);
            }
        }

        /// <summary>
        /// Forwards progress to the base class on the UI thread, then copies it into the page's
        /// progress object when one exists.
        /// </summary>
        public override void OnCommandProgressChanged(ProgressArg arg)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    base.OnCommandProgressChanged(arg);
                    if (mProgress != null)
                    {
                        mProgress.Copy(arg);
                    }
                });
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("VidesPage-->OnCommandProgressChanged err, err info:" + e);
            }
        }

        /// <summary>
        /// Handles every Video reply on the UI thread, branching on CmdParam and then on Memo,
        /// which tells the phase of a multi-reply operation. Replies for other commands stop after
        /// the base handling.
        /// </summary>
        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    base.OnCommandSuccess(args);
                    // Only Video replies update this page; the base handler has already run for
                    // the rest.
                    if (args.Cmd.Cmd != DeviceCmd.Video)
                    {
                        return;
                    }
                    switch (args.Cmd.CmdParam)
                    {
                        case CommandParams.Get:
                            {
                                // "videostart" begins a full load: it carries the whole list
                                // without thumbnails, so the list, size total and thumbnail cursor
                                // are reset before it is used.
                                if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "videostart", StringComparison.OrdinalIgnoreCase))
                                {
                                    ProgressIndeterminate.EnableCancelBtn();
                                    // Clearing here is needed because SetTreeView appends every
                                    // received item to mVideoContract.
                                    mVideoContract.mVideoList.Clear();
                                    totalSize = 0;
                                    videoindex = 0;
                                    VideoContract vc = args.Obj as VideoContract;
                                    if (vc != null)
                                    {
                                        // SetTreeView fills the list, totalSize and each node's
                                        // DefaultCount; Count is then zeroed so it can rise as
                                        // thumbnails arrive. The list box is rebuilt and the root
                                        // selected, and the hint reports the received count and
                                        // size.
                                        this.SetTreeView(vc);
                                        SetTVCountZero();
                                        treeview_SelectionChanged(this.tvVedio, null);
                                        mVediosHint.Text = string.Format(Languages.Resources.VediosHint, vc.mVideoList.Count, Utils.ConvertByte(totalSize.ToString()));
                                        SelectDefaultItem();
                                    }
                                }
                                else if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "videosdone", StringComparison.OrdinalIgnoreCase))
                                {
                                    // "videosdone" closes the indeterminate progress window opened
                                    // when the Get was sent.
                                    CloseProgressWindow(ProgressType.Indeterminate);
                                }
                                else if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "videoscancel", StringComparison.OrdinalIgnoreCase))
                                {
                                    // On cancel, each node's Count jumps to its full DefaultCount
                                    // even though some thumbnails never arrived.
                                    SetVedioTVDefault();
                                }
                                else if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "refresh", StringComparison.OrdinalIgnoreCase))
                                {
                                    // "refresh" carries a fresh device list: current items are
                                    // saved in refreshVideoContact so that matching items keep
                                    // their thumbnails instead of fetching them again.
                                    ProgressIndeterminate.EnableCancelBtn();
                                    refreshVideoContact.mVideoList.Clear();
                                    totalSize = 0;
                                    SetTVCountZero();
                                    // The items are copied one by one before the master list is
                                    // cleared, because clearing would otherwise lose the only
                                    // reference to their thumbnails.
                                    foreach(VideoItem item in mVideoContract.mVideoList)
                                    {
                                        refreshVideoContact.mVideoList.Add(item);
                                    }
                                    mVideoContract.mVideoList.Clear();
                                    VideoContract vc = args.Obj as VideoContract;
                                    if (vc != null)
                                    {
                                        this.SetTreeView(vc);
                                        // Order matters: SetTreeView refills the master list
                                        // first, RefreshAllVideoContact moves old thumbnails onto
                                        // matching new items, and only then does SendEmputyVideos
                                        // ask for the items still without one.
                                        RefreshAllVideoContact();
                                        SendEmputyVideos();
                                        SelectDefaultItem();
                                        mVediosHint.Text = string.Format(Languages.Resources.VediosHint, vc.mVideoList.Count, Utils.ConvertByte(totalSize.ToString()));

                                    }
                                }
                                else
                                {
                                    // Any other memo, including "refreshget", is a batch of
                                    // thumbnails for items already in the list.
                                    VideoContract vc = args.Obj as VideoContract;
                                    if (vc != null)
                                    {
                                        this.GetVideosInfoDone(vc,args.Cmd.Memo);
                                    }
                                }
                                ChangeButtonsStatus();
                            }
                            break;
                        // Add replies come in phases: "sdCardFull", then "addedvideos" with the
                        // list of new items, then thumbnail batches, with "addcancel" on cancel.
                        case CommandParams.Add:
                            {
                                // The device reported no space, so the two-part progress and any
                                // open message box are closed before the warning is shown.
                                if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "sdCardFull", StringComparison.OrdinalIgnoreCase))
                                {
                                    CloseProgressWindow(ProgressType.Two);
                                    MyMessageBox.CloseMsgBox();
                                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SDCardFullPrompt);
                                }
                                else if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "addedvideos", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The destination directory is taken from the first added item
                                    // up to its last '/', so this reply needs at least one item;
                                    // for example ".../Movies/Trip/a.mp4" gives ".../Movies/Trip".
                                    addindex = 0;
                                    alladdedvideos = args.Obj as VideoContract;
                                    string addpath = alladdedvideos.mVideoList[0].szPath.Substring(0, alladdedvideos.mVideoList[0].szPath.LastIndexOf('/'));
                                    for (int i = 0; i < alladdedvideos.mVideoList.Count; i++)
                                    {
                                        mVideoContract.mVideoList.Add(alladdedvideos.mVideoList[i]);
                                        totalSize += alladdedvideos.mVideoList[i].itemSize;
                                    }
                                    // DefaultCount is raised here to expect the new items; Count
                                    // catches up as their thumbnails arrive through SetVediosNum.
                                    SetDefaultNum(alladdedvideos.mVideoList.Count, addpath);
                                    CloseProgressWindow(ProgressType.Two);
                                    SelectTreeViewItem();
                                    treeview_SelectionChanged(this.tvVedio, null);
                                    // Scrolls only when the list shows at least two items,
                                    // bringing the newest (last) entry into view.
                                    if ((mVedioListBox.Items.Count - 1) > 0)
                                    {
                                        mVedioListBox.ScrollIntoView(mVedioListBox.Items[mVedioListBox.Items.Count - 1]);
                                    }
                                    // An indeterminate progress window stays open until every
                                    // added item has its thumbnail; the check further down closes
                                    // it.
                                    ShowProgressWindow(ProgressType.Indeterminate, true, false);

                                }
                                else if (args.Cmd.Memo != null && string.Equals(args.Cmd.Memo, "addcancel", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Add was cancelled: Count is reset to DefaultCount, which
                                    // already includes the items announced by "addedvideos".
                                    SetPicTVDefault();
                                }
                                else
                                {
                                    // A batch of thumbnails for added items, in the order of
                                    // alladdedvideos. Each is decoded into a BitmapImage and
                                    // copied onto the matching entry, and the tree counts are
                                    // raised by one per item.
                                    VideoContract videoContract = args.Obj as VideoContract;
                                    if (videoContract != null)
                                    {
                                        for (int i = 0; i < videoContract.mVideoList.Count; i++)
                                        {
                                            // hasBitamp is set to 1 even when no thumbnail bytes
                                            // came or decoding fails, so the item counts as
                                            // handled and a refresh will not request it again.
                                            videoContract.mVideoList[i].hasBitamp = 1;
                                            if (videoContract.mVideoList[i].vedioThumbnail == null)
                                            {
                                                videoContract.mVideoList[i].videoThumbnailBitmap = null;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    MemoryStream ms2 = new MemoryStream(videoContract.mVideoList[i].vedioThumbnail);

                                                    BitmapImage bmp = new BitmapImage();
                                                    bmp.BeginInit();
                                                    bmp.StreamSource = ms2;
                                                    bmp.EndInit();
                                                    videoContract.mVideoList[i].vedioThumbnail = null;
                                                    videoContract.mVideoList[i].videoThumbnailBitmap = bmp;
                                                }
                                                catch (Exception ex)
                                                {
                                                    MyDebug.WriteLine("PicsPage convert bytes to bitmap Exception:" + ex.Message);
                                                }
                                            }
                                            // addindex pairs each received thumbnail with the next
                                            // added item by position only, without comparing
                                            // paths.
                                            alladdedvideos.mVideoList[addindex].videoThumbnailBitmap = videoContract.mVideoList[i].videoThumbnailBitmap;
                                            alladdedvideos.mVideoList[addindex].hasBitamp = videoContract.mVideoList[i].hasBitamp;
                                            addindex++;
                                            this.SetVediosNum(videoContract.mVideoList[i].szPath);


                                        }
                                    }
                                    // When the cursor reaches the end of the added list, all
                                    // thumbnails are in and the progress window closes.
                                    if (addindex == alladdedvideos.mVideoList.Count)
                                    {
                                        CloseProgressWindow(ProgressType.Indeterminate);
                                    }
                                }
                                ChangeButtonsStatus();

                            }
                            break;
                        // Finishes an export: closes the progress windows, and if the export was
                        // started by a double-click, opens the exported file.
                        case CommandParams.Export:
                            {
                                // After a cancel, the Wait window shown during cancellation is
                                // closed along with the transfer window.
                                if(ProgressWindow.GetCancelValue())
                                {
                                    CloseProgressWindow(ProgressType.Wait);
                                }
                                CloseProgressWindow(ProgressType.Two);
                                
                                // bIsExportOpen is set by SendExportCmd; the file opens only if
                                // MainWindow holds a path and that file exists, and the path is
                                // cleared either way.
                                if (MainWindow.bIsExportOpen && !string.IsNullOrEmpty(MainWindow.mExportOpenPath))
                                {
                                    if (File.Exists(MainWindow.mExportOpenPath))
                                    {
                                        try
                                        {
                                            // Process.Start on a file path opens it with the
                                            // program Windows associates with its extension.
                                            Process.Start(MainWindow.mExportOpenPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            MyDebug.WriteLine("StartVideo err:" + ex.Message);
                                        }
                                    }
                                    MainWindow.mExportOpenPath = "";
                                }
                                // Cleared after a cancelled play too, so the next folder export
                                // keeps the "(n)" names.
                                MainWindow.bIsExportOpen = false;
                            }
                            break;
                    }
                });

            }
            catch (Exception e)
            {
                MyDebug.WriteLine("VidesPage-->OnCommandSuccess err, err info:" + e);
            }
            
        }

        /// <summary>
        /// Carries thumbnails from the pre-refresh snapshot onto new items that match on path, time
        /// and size, then updates the tree counts for each new item.
        /// </summary>
        private void RefreshAllVideoContact()
        {
            foreach(VideoItem item in mVideoContract.mVideoList)
            {
                for(int i=0; i<refreshVideoContact.mVideoList.Count; i++)
                {
                    VideoItem refreshItem = refreshVideoContact.mVideoList[i];
                    // All three fields must match, so a file replaced under the same path with a
                    // different size or time gets a new thumbnail.
                    if(item.szPath == refreshItem.szPath && item.szTime == refreshItem.szTime && item.itemSize == refreshItem.itemSize)
                    {
                        item.videoThumbnailBitmap = refreshItem.videoThumbnailBitmap;
                        item.hasBitamp = refreshItem.hasBitamp;
                        // Removing the matched entry means each old thumbnail is reused at most
                        // once and later searches get shorter; the break is needed because the
                        // list has just changed.
                        refreshVideoContact.mVideoList.RemoveAt(i);
                        break; 
                    }
                }
                // Runs for every new item, matched or not, but SetRefreshPicturesNum only counts
                // items that have a thumbnail.
                SetRefreshPicturesNum(item);
            }
        }

        /// <summary>
        /// Requests thumbnails only for items still marked hasBitamp == 0 after a refresh, sending
        /// them as JSON under a Get tagged "refreshget".
        /// </summary>
        private void SendEmputyVideos() 
        {
            VideoContract vc = new VideoContract();
            foreach(VideoItem item in mVideoContract.mVideoList)
            {
                if(item.hasBitamp == 0)
                {
                    vc.mVideoList.Add(item);
                }
            }
            // The "refreshget" memo stops OnTransferEvent from opening the progress window, and
            // the replies go through GetVideosInfoDone, which matches them by path and time.
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Video,
                CmdParam = CommandParams.Get,
                Data = JsonUtils.GetJson<VideoContract>(vc),
                Memo = "refreshget"                       
            }, false);
        }

        /// <summary>
        /// Reacts to transfer events on the UI thread: once a Video command has been sent it opens
        /// the matching progress window, and on a send error it shows the failure text.
        /// </summary>
        public override void OnTransferEvent(TransferEventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    base.OnTransferEvent(args);
                    switch (args.EventType)
                    {
                        case TransferEventArgs.TransferEventType.SendCmdDone:
                            {
                                if (args.RefCmd != null)
                                {
                                    // This break leaves the outer switch case, so non-Video
                                    // commands open no window.
                                    if (args.RefCmd.Cmd != DeviceCmd.Video)
                                        break;

                                    switch (args.RefCmd.CmdParam)
                                    {
                                        case CommandParams.Add:
                                            {
                                                ShowProgressWindow(ProgressType.Two, false, false);
                                                break;

                                            }

                                        case CommandParams.Export:
                                            {
                                                ShowProgressWindow(ProgressType.Two, false, false, true);
                                                break;
                                            }

                                        case CommandParams.Get:
                                            {
                                                // Background thumbnail requests after a refresh run
                                                // without a blocking progress window.
                                                if(args.RefCmd.Memo != "refreshget")
                                                    ShowProgressWindow(ProgressType.Indeterminate, true, true);
                                                break;
                                            }


                                    }
                                }
                            }
                            break;
                        // Any open message box is closed first so the error dialog is not stacked
                        // on it.
                        case TransferEventArgs.TransferEventType.SendCmdError:
                            {
                                MyMessageBox.CloseMsgBox();
                                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent);
                            }
                            break;
                    }
                });
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("VidesPage-->OnTransferEvent err, err info:" + e);
            }
        }



        #region OnRemoveHandle
        /// <summary>
        /// Only defers to the base class.
        /// </summary>
        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();
        }
        #endregion

        #region Treeview
        /// <summary>
        /// Rebuilds the list and tree from a full device list. It appends each item to the master
        /// list and to totalSize, counts items under Movies and DCIM, groups items by parent
        /// directory into vedioFolderList, sets each node's DefaultCount, and creates a folder node
        /// under the category whose prefix the folder path matches.
        /// </summary>
        private void SetTreeView(VideoContract vc)
        {
            // Folder and category children are cleared so a refresh does not duplicate nodes; the
            // caller must clear mVideoContract itself.
            vedioFolderList.Clear();
            dcimVedioType.Children.Clear();
            moviesVedioType.Children.Clear();
            othersVedioType.Children.Clear();
            int dc = 0;
            int mv = 0;
            foreach (VideoItem vItem in vc.mVideoList)
            {
                // totalSize is added to, not set; callers reset it to 0 first.
                totalSize += vItem.itemSize;
                mVideoContract.mVideoList.Add(vItem);
                PicFolder pf = new PicFolder();
                // Movies is tested first, so a path that starts with both prefixes counts as
                // Movies.
                if (vItem.szPath.StartsWith(MoviesPath))
                {
                    mv++;
                }
                else if (vItem.szPath.StartsWith(DCIMPath))
                {
                    dc++;
                }
                bool flag = false;
                // Every item path must contain '/', since both this Substring and GetFolderName
                // depend on it.
                string folderPath = vItem.szPath.Substring(0, vItem.szPath.LastIndexOf('/'));
                string folderName = GetFolderName(vItem);
                // Items with an empty parent name are not grouped; for example "/a.mp4" splits
                // into "" and "a.mp4", giving "".
                if (folderName != "")
                {
                    // Folders are matched by full path, so two folders with the same name in
                    // different places stay separate.
                    for (int i = 0; i < vedioFolderList.Count; i++)
                    {
                        if (vedioFolderList[i].PicPath == folderPath)
                        {
                            vedioFolderList[i].Count += 1;
                            flag = true;
                            break;
                        }
                    }
                    if (flag == false)
                    {
                        string[] pn = vItem.szShowPath.Split('/');
                        pf.Name = folderName;
                        pf.Count += 1;
                        pf.PicPath = folderPath;
                        vedioFolderList.Add(pf);
                    }
                }
            }

            // Folders whose path is exactly MoviesPath or DCIMPath (files stored straight in the
            // category root) are moved to the end of the list. ProcessFolderList relies on this,
            // since it treats the last folder under each prefix as the root folder.
            List<PicFolder> moviesList = new List<PicFolder>();
            for (int i = 0; i < vedioFolderList.Count; i++)
            {
                PicFolder pf = vedioFolderList[i];
                // i is decremented after each Remove so the element that shifted into slot i is
                // not skipped.
                if (pf.PicPath.Equals(MoviesPath))
                {
                    moviesList.Add(pf);
                    vedioFolderList.Remove(pf);
                    i--;
                }
               else if (pf.PicPath.Equals(DCIMPath))
                {
                    moviesList.Add(pf);
                    vedioFolderList.Remove(pf);
                    i--;
                }
            }
            // Moved folders are appended in the order they were found.
            foreach(PicFolder foldItem in moviesList)
            {
                vedioFolderList.Add(foldItem);
            }
            // DefaultCounts are set straight from this list; for example 10 videos with 4 under
            // DCIM and 3 under Movies give root 10, DCIM 4, Movies 3, Others 3.
            vedioTypeList[0].DefaultCount = vc.mVideoList.Count;
            vedioTypeList[0].PicPath = MoviesPath;
            vedioTypeList[0].Children[0].DefaultCount = dc;
            vedioTypeList[0].Children[0].PicPath = DCIMPath;
            vedioTypeList[0].Children[1].DefaultCount = mv;
            vedioTypeList[0].Children[1].PicPath = MoviesPath;
            // Others is the remainder, which matches the later per-item tests that put any path
            // outside both prefixes under Others.
            vedioTypeList[0].Children[2].DefaultCount = vc.mVideoList.Count - mv - dc;
            vedioTypeList[0].Children[2].PicPath = DeviceSDCardPath;
            // ProcessFolderList must run before the nodes are built, because it renames or removes
            // folders that should not appear as sub-nodes.
            ProcessFolderList();
            // A folder goes to a category by prefix, in the same Movies-before-DCIM order used for
            // the counts; anything else goes under Others.
            foreach (PicFolder foldItem in vedioFolderList)
            {
                PictureItemType pi = new PictureItemType(foldItem.Name, "3", foldItem.Count, foldItem.PicPath);

                if (foldItem.PicPath.StartsWith(MoviesPath))
                {
                    moviesVedioType.Children.Add(pi);
                }
                else if (foldItem.PicPath.StartsWith(DCIMPath))
                {
                    dcimVedioType.Children.Add(pi);
                }
                else
                {
                    othersVedioType.Children.Add(pi);
                }
            }
            // ItemsSource is set again to the same list.
            this.tvVedio.ItemsSource = vedioTypeList;
        }

        /// <summary>
        /// Tidies folder entries under DCIM and Movies before nodes are built. A category holding
        /// only one folder loses that sub-node, since it would repeat the category. With two or
        /// more, the last one, which is the category root folder when present, is renamed "Others"
        /// if it is still named after the category.
        /// </summary>
        private void ProcessFolderList()
        {
            int dc_num = 0;
            int mo_num = 0;
            // These filtered lists are taken before any removal, so the indexes used below still
            // refer to the folders that were found.
            var dcimFoldList = vedioFolderList.Where(fd => fd.PicPath.StartsWith(DCIMPath)).ToList();
            var moviesFoldList = vedioFolderList.Where(fd => fd.PicPath.StartsWith(MoviesPath)).ToList();
            if(vedioFolderList.Count > 0)
            {
                for (int i = 0; i < vedioFolderList.Count; i++)
                {
                    PicFolder pf = vedioFolderList[i];
                    if (pf.PicPath.StartsWith(MoviesPath))
                    {
                        mo_num++;
                    }
                    else if (pf.PicPath.StartsWith(DCIMPath))
                    {
                        dc_num++;
                    }
                }
                // Example: DCIM holding "Camera" plus files stored straight in DCIM gives two
                // folders, and the root one, named "DCIM", is shown as "Others" under DCIM.
                if (dc_num >= 2)
                {
                    PicFolder last_pf = dcimFoldList[dcimFoldList.Count - 1];

                    if (last_pf.Name == "DCIM")
                    {
                        last_pf.Name = "Others";
                    }
                }
                else if (dc_num == 1)
                {
                    // A single DCIM folder is dropped; its videos stay reachable through the DCIM
                    // category node.
                    vedioFolderList.Remove(dcimFoldList[0]);
                }
                // Applies the same rule to Movies.
                if (mo_num >= 2)
                {
                    PicFolder last_pf = moviesFoldList[moviesFoldList.Count - 1];

                    if (last_pf.Name == "Movies")
                    {
                        last_pf.Name = "Others";
                    }
                }
                else if (mo_num == 1)
                {
                    vedioFolderList.Remove(moviesFoldList[0]);
                }
            }

            

        }

        /// <summary>
        /// Returns the second-to-last path segment, the name of the file's parent directory; for
        /// example ".../Movies/Trip/a.mp4" gives "Trip". The path needs at least one '/'.
        /// </summary>
        private string GetFolderName(VideoItem vi)
        {
            string[] splitPath = vi.szPath.Split('/');
            return splitPath[splitPath.Length - 2];
        }

        /// <summary>
        /// Zeroes the thumbnail progress Count of every node while leaving DefaultCount alone, so
        /// counts can rise again from zero as thumbnails arrive.
        /// </summary>
        private void SetTVCountZero()
        {
            vedioTypeList[0].Count = 0;
            foreach(PictureItemType pt in vedioTypeList[0].Children)
            {
                if (pt.Children != null)
                {
                    foreach (PictureItemType item in pt.Children)
                    {
                        item.Count = 0;
                    }
                }
                pt.Count = 0;
            }
            
        }


        #endregion


        #region Video Get
        /// <summary>
        /// Appends each item and raises the tree counts through AddFileToList.
        /// </summary>
        private void GetFirstVideosInfoDone(VideoContract vc)
        {
            for (int i = 0; i < vc.mVideoList.Count; i++)
            {
                VideoItem item = vc.mVideoList[i];
                AddFileToList(item);
            }
        }

        /// <summary>
        /// Decodes each thumbnail in a reply into a BitmapImage and hands the item to
        /// UpdateFileToList, which places it in the master list and raises the counts.
        /// </summary>
        private void GetVideosInfoDone(VideoContract vc, string memo)
        {
            try
            {
                // It is called from inside OnCommandSuccess, which already runs on the UI thread,
                // and Dispatcher.Invoke on the owning thread runs the delegate straight away.
                this.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < vc.mVideoList.Count; i++)
                    {
                        // The item counts as having a thumbnail even when none was sent or
                        // decoding fails, so it is not requested again.
                        vc.mVideoList[i].hasBitamp = 1;
                        if (vc.mVideoList[i].vedioThumbnail == null)
                        {
                            vc.mVideoList[i].videoThumbnailBitmap = null;
                        }
                        else
                        {
                            try
                            {
                                MemoryStream ms2 = new MemoryStream(vc.mVideoList[i].vedioThumbnail);

                                BitmapImage bmp = new BitmapImage();
                                bmp.BeginInit();
                                bmp.StreamSource = ms2;
                                bmp.EndInit();
                                // The raw bytes are dropped once decoded so only the bitmap stays
                                // with the item.
                                vc.mVideoList[i].vedioThumbnail = null;
                                vc.mVideoList[i].videoThumbnailBitmap = bmp;
                            }
                            catch (Exception ex)
                            {
                                MyDebug.WriteLine("PicsPage convert bytes to bitmap Exception:" + ex.Message);
                            }
                        }
                        // The memo decides whether the item is matched by path or placed by
                        // position.
                        UpdateFileToList(vc.mVideoList[i], memo);
                    }
                });
                
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("VidesPage-->GetVideosInfoDone err, err info:" + e);
            }
        }

        /// <summary>
        /// 把视频添加到List中，并计算tree中的总数
        /// </summary>
        /// <param name="item"></param>
        private void AddFileToList(VideoItem item) 
        {
            mVideoContract.mVideoList.Add(item);
            SetVediosNum(item.szPath);
        }

        /// <summary>
        /// 把视频更新到List中
        /// </summary>
        /// <param name="item"></param>
        private void UpdateFileToList(VideoItem item,string memo)
        {
            // A "refreshget" reply is matched to the list by path and time, because only some
            // items were requested and their order does not follow the list.
            if (string.Equals(memo, "refreshget", StringComparison.OrdinalIgnoreCase))
            {
                foreach (VideoItem Vitem in mVideoContract.mVideoList)
                {
                    if (Vitem.szPath == item.szPath && Vitem.szTime==item.szTime)
                    {
                        Vitem.videoThumbnailBitmap = item.videoThumbnailBitmap;
                        Vitem.hasBitamp = 1;
                        break;
                    }
                }
            }
            else
            {
                // Otherwise the thumbnail goes to the item at videoindex, taking position only;
                // the bounds check ignores replies that arrive after the list has run out.
                if (mVideoContract.mVideoList.Count > videoindex)
                {
                    mVideoContract.mVideoList[videoindex].videoThumbnailBitmap = item.videoThumbnailBitmap;
                    mVideoContract.mVideoList[videoindex].hasBitamp = 1;
                    videoindex++;
                }
            }
            // Counts rise even for an unmatched refresh item, but SetVediosNum stops raising them
            // once the root Count reaches the list size. The list box is rebuilt so the new
            // thumbnail appears.
            SetVediosNum(item.szPath);
            treeview_SelectionChanged(this.tvVedio, null);
        }

        /// <summary>
        /// 刷新后设置TreeView的个数
        /// </summary>
        /// <param name="vi"></param>
        private void SetRefreshPicturesNum(VideoItem vi)
        {
            // Adds one to the root, the matching category and the item's own folder node, but only
            // when the item already has a thumbnail; the counts must be zeroed first by
            // SetTVCountZero.
            string itemPath = vi.szPath;
            string itemDirectory = itemPath.Substring(0, itemPath.LastIndexOf('/'));
            // Items without a thumbnail are left out, so after a refresh the counts show how many
            // items are ready.
            if (vi.hasBitamp == 1)
            {
                vedioTypeList[0].Count += 1;
            }
            foreach (PictureItemType pt in vedioTypeList[0].Children)
            {
                if (pt.Children != null)
                {
                    foreach (PictureItemType item in pt.Children)
                    {
                        if (itemDirectory.Equals(item.PicPath))
                        {
                            if (vi.hasBitamp == 1)
                            {
                                item.Count += 1;
                            }
                        }
                    }
                }
                // Others counts paths outside both the Movies and DCIM prefixes; the other
                // categories count by prefix.
                if (pt.HeadName == "Others")
                {
                    if (!isSpecialFolder(itemPath))
                    {
                        if (vi.hasBitamp == 1)
                        {
                            pt.Count += 1;
                        }
                    }
                }
                else if (itemPath.StartsWith(pt.PicPath))
                {
                    if (vi.hasBitamp == 1)
                    {
                        pt.Count += 1;
                    }
                }
            }
        }

        /// <summary>
        /// 第一次添加、加载设置TreeView的个数
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tag"></param>
        private void SetVediosNum(string path,bool tag = true)
        {
            // Adds one (tag true) or subtracts one (tag false) from the root, the matching
            // category and the item's folder node. Additions happen only while the root Count is
            // below the list size, which stops over-counting; removals always apply. Example: path
            // ".../Movies/Trip/a.mp4" raises root, Movies and the "Trip" node.
            if (vedioTypeList[0].Count < mVideoContract.mVideoList.Count || !tag)
            {
                if (tag)
                {
                    vedioTypeList[0].Count += 1;
                }
                else
                {
                    vedioTypeList[0].Count -= 1;
                }
                // The folder node is found by exact directory match, while categories use a prefix
                // match below.
                string itemDirectory = path.Substring(0, path.LastIndexOf('/'));
                foreach (PictureItemType pt in vedioTypeList[0].Children)
                {
                    if (pt.Children != null)
                    {
                        foreach (PictureItemType item in pt.Children)
                        {
                            if (itemDirectory.Equals(item.PicPath))
                            {
                                if (tag)
                                {
                                    item.Count += 1;
                                }
                                else
                                {
                                    item.Count -= 1;
                                }
                            }
                        }
                    }
                    // The Others category uses isSpecialFolder rather than its own PicPath,
                    // because its path is the whole SD card prefix and would match every item.
                    if (pt.HeadName == "Others")
                    {
                        if (!isSpecialFolder(path))
                        {
                            if (tag)
                            {
                                pt.Count += 1;
                            }
                            else
                            {
                                pt.Count -= 1;
                            }
                            
                        }
                    }
                    else if (path.StartsWith(pt.PicPath))
                    {
                        if (tag)
                        {
                            pt.Count += 1;
                        }
                        else
                        {
                            pt.Count -= 1;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Sets every node's Count back to its DefaultCount; used when a Get is cancelled.
        /// </summary>
        private void SetVedioTVDefault()
        {
            vedioTypeList[0].Count = vedioTypeList[0].DefaultCount;
            foreach (PictureItemType pt in vedioTypeList[0].Children)
            {
                if (pt.Children != null)
                {
                    foreach (PictureItemType item in pt.Children)
                    {
                        item.Count = item.DefaultCount;
                    }
                }
                pt.Count = pt.DefaultCount;
            }
        }

        /// <summary>
        /// Same reset as SetVedioTVDefault, used when an add is cancelled.
        /// </summary>
        private void SetPicTVDefault()
        {
            vedioTypeList[0].Count = vedioTypeList[0].DefaultCount;
            foreach (PictureItemType pt in vedioTypeList[0].Children)
            {
                if (pt.Children != null)
                {
                    foreach (PictureItemType item in pt.Children)
                    {
                        item.Count = item.DefaultCount;
                    }
                }
                pt.Count = pt.DefaultCount;
            }
        }

        /// <summary>
        /// Raises the expected total for the root and for every node whose PicPath starts with the
        /// add destination to its current Count plus num. Example: a root Count of 10 with 3 added
        /// gives DefaultCount 13, and Count reaches 13 as the three thumbnails arrive.
        /// </summary>
        private void SetDefaultNum(int num, string path)
        {
            vedioTypeList[0].DefaultCount = vedioTypeList[0].Count + num;
            foreach (PictureItemType pt in vedioTypeList[0].Children)
            {
                if (pt.Children != null)
                {
                    foreach (PictureItemType item in pt.Children)
                    {
                        if (item.PicPath.StartsWith(path))
                        {
                            item.DefaultCount = item.Count + num;
                        }
                    }
                }
                if (pt.PicPath.StartsWith(path))
                {
                    pt.DefaultCount = pt.Count + num;
                }
            }
        }

        #endregion

        #region Common button click event

        /// <summary>
        /// Lets the user pick local video files and sends them with an Add command to the folder
        /// selected in the tree. The device's replies then drive the "addedvideos" and thumbnail
        /// steps in OnCommandSuccess.
        /// </summary>
        private void AddVideo_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            string selectpath = "";
            // With no tree selection, files go to MoviesPath; otherwise to the selected node's
            // path, which for the root is also MoviesPath.
            PictureItemType pt = this.tvVedio.SelectedItem as PictureItemType;
            if (pt == null)
            {
                selectpath = MoviesPath;
            }
            else
            {
                selectpath = pt.PicPath;
            }
            // The same set of extensions is used for the folder view and the file dialog filter.
            AddLocalFileWin.SetFolderFilter("*.mp4;*.avi;*.3gp;*.m4v;*.flv;*.wmv;*.3g2");
            string filefilter = "(*.mp4;*.avi;*.3gp;*.m4v;*.flv;*.wmv;*.3g2)|*.mp4;*.avi;*.3gp;*.m4v;*.flv;*.wmv;*.3g2";
            AddLocalFileWin.SetFileFilter(string.Format(filefilter, Languages.Resources.AllFile));
            AddLocalFileWin.ShowFileWin(Languages.Resources.AddLocalVideo, Languages.Resources.AddLocalVideoInfo, Languages.Resources.SDCardRoom, selectpath,false);
            if (AddLocalFileWin.GetResult() && AddLocalFileWin.GetFileCount() > 0)
            {
                ObservableCollection<FileItem> vitems = AddLocalFileWin.GetFileList();
                VideoContract vc = new VideoContract();
                for (int i = 0; i < vitems.Count; i++)
                {
                    VideoItem item = new VideoItem();
                    item.szVideoName = vitems[i].szName;
                    item.szPath = vitems[i].szPath;
                    item.itemSize = vitems[i].szSize;
                    vc.mVideoList.Add(item);
                }
                // The file list is passed along with the JSON contract.
                TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = DeviceCmd.Video,
                    CmdParam = CommandParams.Add,
                    Data = JsonUtils.GetJson<VideoContract>(vc),
                    Memo = selectpath
                }, false, null, vitems.ToList());
            }
            
            ChangeButtonsStatus();
        }

        /// <summary>
        /// Deletes the selected videos after confirmation: updates the local list and counts first,
        /// then sends a single Delete command with the removed items.
        /// </summary>
        private void DeleteVideo_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (mVedioListBox.SelectedItems.Count > 0)
            {
                // The message box is modal, and its choice is read from MyMessageBox.mbr
                // afterwards.
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.AreYouSureDeleteThem);

                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    // The selection is copied before removal because, when the list box is bound
                    // to the master list, removing items also shrinks SelectedItems.
                    VideoContract vc = new VideoContract();
                    int i = this.mVedioListBox.SelectedItems.Count;
                    for (int j = 0; j < i; j++)
                    {
                        vc.mVideoList.Add((VideoItem)mVedioListBox.SelectedItems[j]);
                    }
                    for (int j = 0; j < i; j++)
                    {
                        VideoItem item = vc.mVideoList[j];
                        // totalSize is lowered and counts go down through SetVediosNum with tag
                        // false.
                        totalSize -= item.itemSize;
                        DeleteItem(item);
                    }
                    // Rebuilds the list box, since a filtered view holds a snapshot that does not
                    // follow removals.
                    treeview_SelectionChanged(this.tvVedio, null);
                    TcpSendThread.SendCommand(new CommonContract
                    {
                        Cmd = DeviceCmd.Video,
                        CmdParam = CommandParams.Delete,
                        Data = JsonUtils.GetJson<VideoContract>(vc)
                    }, false);
                }
            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectDeleteFile);
            }
            ChangeButtonsStatus();

        }

        private void DeleteItem(VideoItem item)
        {
            this.mVideoContract.mVideoList.Remove(item);
            SetVediosNum(item.szPath, false);
        }

        /// <summary>
        /// Exports the selected videos to a folder the user picks, after checking that the drive
        /// has room for their combined size.
        /// </summary>
        private void ExportVideo_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (mVedioListBox.SelectedItems.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog m_Dialog = new System.Windows.Forms.FolderBrowserDialog();
                m_Dialog.Description = Languages.Resources.PleaseSelectOutputDir;
                string outputpath = "";
                if (m_Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    VideoContract vc = new VideoContract();
                    long size = 0;
                    for (int i = 0; i < mVedioListBox.SelectedItems.Count; i++)
                    {
                        vc.mVideoList.Add((VideoItem)mVedioListBox.SelectedItems[i]);
                        VideoItem item = mVedioListBox.SelectedItems[i] as VideoItem;
                        size += item.itemSize;
                    }
                    outputpath = m_Dialog.SelectedPath;
                    //判断磁盘空间
                    long freeSpace = Utils.GetSysDriveFreeSpace(outputpath);
                    // The check compares bytes needed with bytes free; when the space is short,
                    // nothing is sent.
                    if (freeSpace < size)
                    {
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ErrorDiskFull);
                        return;
                    }
                    // The output folder travels in Memo; progress and completion are handled
                    // through OnTransferEvent and the Export case of OnCommandSuccess.
                    TcpSendThread.SendCommand(new CommonContract
                    {
                        Cmd = DeviceCmd.Video,
                        CmdParam = CommandParams.Export,
                        Data = JsonUtils.GetJson<VideoContract>(vc),
                        Memo = outputpath
                    }, false);
                }
                
            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectExportVideoFile);
            }
        }

        /// <summary>
        /// Asks the device for its current list; replies tagged "refresh" are handled in
        /// OnCommandSuccess, which keeps thumbnails already loaded.
        /// </summary>
        private void RefreshVideo_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;

            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Video,
                CmdParam = CommandParams.Get,
                Memo = "refresh"
            }, false);

        }

        /// <summary>
        /// Updates the hint with the count and size of the selection, or with the whole list when
        /// nothing is selected, then updates the buttons.
        /// </summary>
        private void mVedioListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            long selectedSize = 0;
            if (mVedioListBox.SelectedItems.Count > 0)
            {
                foreach(VideoItem item in mVedioListBox.SelectedItems)
                {
                    selectedSize += item.itemSize;
                }
                this.mVediosHint.Text = string.Format(Languages.Resources.TotalVediosSelected, mVedioListBox.SelectedItems.Count, Utils.ConvertByte(selectedSize.ToString()));
            }
            else
            {
                // With no selection the size shown is totalSize, the whole list's total, while the
                // count is the number of items the list box shows.
                this.mVediosHint.Text = string.Format(Languages.Resources.VediosHint, mVedioListBox.Items.Count, Utils.ConvertByte(totalSize.ToString()));
            }
            ChangeButtonsStatus();
        }

        /// <summary>
        /// 双击播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mVedioListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 不让checkbox 触发dbclick事件
            System.Windows.Controls.Image img = e.OriginalSource as System.Windows.Controls.Image;
            // The tag "cbImage" marks the checkbox image, which must not start playback.
            string tag = "";
            if(img != null && img.Tag != null)
            {
                tag = img.Tag.ToString();
            }

            // Playback starts only from a thumbnail image or a text block, using the source
            // element's type name.
            if ((e.OriginalSource.GetType().Name == "Image" && tag != "cbImage") || e.OriginalSource.GetType().Name == "TextBlock")
            {
                // Throttles playback so a second qualifying double-click within CLICK_INTERVAL of
                // the last one is ignored.
                if (!DesktopAppWPF.Common.Utils.IsDuplicateOperation(ref mLastClickTickets, CLICK_INTERVAL))
                {
                    ListBox lsb = (ListBox)sender;
                    if (lsb != null)
                    {
                        int iSelectedIndex = lsb.SelectedIndex;
                        if (iSelectedIndex < 0)
                        {
                            Debug.WriteLine("invalid SelectedIndex, iSelectedIndex:" + iSelectedIndex);
                            return;
                        }
                        // Plays the first selected item; the SelectedIndex check guards the case
                        // where no row is selected.
                        VideoItem vi = (VideoItem)mVedioListBox.SelectedItems[0];
                        if (vi != null)
                        {
                            // 如果Temp目录下已有此文件就直接打开
                            string localPath = Path.Combine(Constant.VIDEO_TEMP_PATH, VideoCmdProcessor.GetMd5FromString(vi.szPath + vi.itemSize.ToString()) + vi.szVideoName.Substring(vi.szVideoName.LastIndexOf('.')));
                            // The cache name is the MD5 of path plus size with the original
                            // extension, so "clip.mp4" is cached as the hash followed by ".mp4"; a
                            // changed size gives a new name. The video name must contain '.'.
                            if (File.Exists(localPath))
                            {
                                System.Diagnostics.Process.Start(localPath);
                            }
                            else
                            {
                                // Not cached yet: the video is exported to the temp folder, and
                                // the Export success handler opens it.
                                SendExportCmd(vi);
                            }
                        }
                    }
                }

                // Updated after every qualifying double-click, ignored or not, so rapid repeats
                // keep being throttled.
                mLastClickTickets = DateTime.Now.Ticks;
            }
        }


        /// <summary>
        /// Exports one video into the video temp folder and marks it for opening once the export
        /// finishes.
        /// </summary>
        private void SendExportCmd(VideoItem vi)
        {
            // The raw thumbnail bytes are cleared so they are not serialized into the command.
            vi.vedioThumbnail = null;

            VideoContract vc = new VideoContract();
            vc.mVideoList.Add(vi);

            // This flag tells the Export case in OnCommandSuccess to open the file; it is cleared
            // there.
            MainWindow.bIsExportOpen = true;
            DesktopAppWPF.Common.Utils.CreateVideoTempDir();
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Video,
                CmdParam = CommandParams.Export,
                Data = JsonUtils.GetJson<VideoContract>(vc),
                Memo = Constant.VIDEO_TEMP_PATH
            }, false);
        }

        /// <summary>
        /// Selects everything unless everything is already selected, in which case it clears the
        /// selection.
        /// </summary>
        private void SelectAllOrNot_Click(object sender, RoutedEventArgs e)
        {
            if (mVedioListBox.SelectedItems.Count != mVedioListBox.Items.Count)
            {
                mVedioListBox.SelectAll();
            }
            else
            { 
                mVedioListBox.UnselectAll();
            }
        }
        #endregion
        #region TreeView Selection Changed
        /// <summary>
        /// Refills the list box for the selected node and recomputes the hint from the items shown.
        /// Code calls it with e null, since only sender is used. With no node selected, the current
        /// source is kept.
        /// </summary>
        private void treeview_SelectionChanged(Object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            PictureItemType pi = (sender as TreeView).SelectedItem as PictureItemType;
            long selectedSize = 0;
            if (pi != null)
            {
                if (pi.Ptype == "1")
                {
                    // The root binds the live collection, so later adds and removes appear on
                    // their own.
                    this.mVedioListBox.ItemsSource = mVideoContract.mVideoList;
                }
                else if (pi.Ptype == "2")
                {
                    if (pi.HeadName == "Others")
                    {
                        // Category and folder views bind a ToList snapshot, which does not follow
                        // later changes; that is why updates call this method again.
                        this.mVedioListBox.ItemsSource = mVideoContract.mVideoList.Where(pic => (!isSpecialFolder(pic.szPath))).ToList();
                    }
                    else
                    {
                        this.mVedioListBox.ItemsSource = mVideoContract.mVideoList.Where(pic => (pic.szPath.StartsWith(pi.PicPath))).ToList();
                    }
                }
                else
                {
                    // Folder nodes show only files whose parent directory equals the node path
                    // exactly, not subfolders.
                    this.mVedioListBox.ItemsSource = mVideoContract.mVideoList.Where(pic => (pic.szPath.Substring(0, pic.szPath.LastIndexOf('/')).Equals(pi.PicPath))).ToList();
                }

            }
            // The size in the hint covers only the items shown.
            foreach(VideoItem item in mVedioListBox.Items)
            {
                selectedSize += item.itemSize;
            }
            this.mVediosHint.Text = string.Format(Languages.Resources.VediosHint, mVedioListBox.Items.Count,Utils.ConvertByte(selectedSize.ToString()));

            ChangeButtonsStatus();
            // The selection is cleared on every rebuild, which also runs the list box selection
            // handler.
            mVedioListBox.UnselectAll();
        }

        /// <summary>
        /// Expands, focuses and selects the root node; its container must already exist, otherwise
        /// ContainerFromItem returns null.
        /// </summary>
        private void SelectDefaultItem()
        {
            TreeViewItem tvi = (TreeViewItem)this.tvVedio.ItemContainerGenerator.ContainerFromItem(this.tvVedio.Items[0]);

            tvi.IsExpanded = true;
            tvi.Focus();
            tvi.IsSelected = true;
        }


        /// <summary>
        /// After an add, moves focus to the Movies category when no node or the root is selected.
        /// In WPF, focusing a TreeViewItem also selects it, so the list rebuild that follows shows
        /// Movies.
        /// </summary>
        private void SelectTreeViewItem()
        {
            PictureItemType pi = this.tvVedio.SelectedItem as PictureItemType;
            if (pi == null)
            {
                TreeViewItem tvi = (TreeViewItem)this.tvVedio.ItemContainerGenerator.ContainerFromItem(this.tvVedio.Items[0]);
                tvi.IsExpanded = true;
                // Forces a layout pass so the root's child containers exist before they are looked
                // up.
                if (tvi.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    tvi.UpdateLayout();
                }

                foreach (PictureItemType pItem in tvi.Items)
                {
                    if (pItem.HeadName == "Movies")
                    {
                        TreeViewItem itvi = (TreeViewItem)tvi.ItemContainerGenerator.ContainerFromItem(pItem);

                        // The Movies node is left collapsed; only focus, and with it the
                        // selection, moves.
                        itvi.IsExpanded = false;
                        itvi.Focus();
                        break;
                    }
                }
            }
            else if (pi.Ptype == "1")
            {
                TreeViewItem tvi = (TreeViewItem)this.tvVedio.ItemContainerGenerator.ContainerFromItem(this.tvVedio.Items[0]);
                foreach (PictureItemType pItem in tvi.Items)
                {
                    if (pItem.HeadName == "Movies")
                    {
                        TreeViewItem itvi = (TreeViewItem)tvi.ItemContainerGenerator.ContainerFromItem(pItem);

                        itvi.IsExpanded = false;
                        itvi.Focus();
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// True when a path falls under the Movies or DCIM prefix; all other paths belong to
        /// Others.
        /// </summary>
        private bool isSpecialFolder(string path)
        {
            if (path.StartsWith(MoviesPath) || path.StartsWith(DCIMPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables select-all when the list has items, and delete and export only when something is
        /// selected; the null check covers calls made before the list box field is set.
        /// </summary>
        private void ChangeButtonsStatus()
        {
            if (mVedioListBox != null)
            {
                if (mVedioListBox.Items.Count > 0)
                {
                    this.selectAllOrNot.IsEnabled = true;
                    if (mVedioListBox.SelectedItems.Count > 0)
                    {
                        this.deletBtn.IsEnabled = true;
                        this.exportBtn.IsEnabled = true;
                    }
                    else
                    {
                        this.deletBtn.IsEnabled = false;
                        this.exportBtn.IsEnabled = false;
                    }
                }
                else
                {
                    this.deletBtn.IsEnabled = false;
                    this.selectAllOrNot.IsEnabled = false;
                    this.exportBtn.IsEnabled = false;
                }
            }
            
        }
        #endregion
    }

}
