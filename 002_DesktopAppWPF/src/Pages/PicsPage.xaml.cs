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
    /// Interaction logic for PicsPage.xaml
    /// </summary>
    public partial class PicsPage : PageBase
    {
        /// <summary>
        /// Written by PictureCmdProcessor from the "picPath" reply, before the list arrives.
        /// </summary>
        public static string CameraPath = "";
        public static string DeviceSDCardPath = "";
        public static string ScreenShotPath = "";
        public static string PicturesPath = "";
        const long CLICK_INTERVAL = 2000;
        private bool isGet;
        private PictureContract mPictureContract = new PictureContract();
        private PictureContract alladdedpics = new PictureContract();
        private List<PictureItemType> picTypeList = new List<PictureItemType>();

        private int picindex = 0;
        private int addindex = 0;

        private PictureItemType allPicType;
        private PictureItemType othersPicType;

        private long mLastClickTickets;

        public PicsPage()
        {
            this.InitializeComponent();
            this.Loaded += this.PicsPage_Loaded;
            this.mPicListBox.ItemsSource = mPictureContract.mPictureList;
            // Ptype "1" is the root, "2" a category and "3" a folder. The first three categories
            // match by path prefix; Others takes every picture they leave.
            this.allPicType = new PictureItemType(Languages.Resources.AllPictures, "1", 0, PicturesPath);
            picTypeList.Add(this.allPicType);
            this.allPicType.Children.Add(new PictureItemType(Constant.DCIM, "2", 0, CameraPath));
            this.allPicType.Children.Add(new PictureItemType(Constant.SCREENSHOTS, "2", 0, ScreenShotPath));
            this.allPicType.Children.Add(new PictureItemType(Constant.PICTURES, "2", 0, PicturesPath));
            this.othersPicType = new PictureItemType(Constant.OTHERS, "2", 0, DeviceSDCardPath);
            this.allPicType.Children.Add(this.othersPicType);
            this.tvPic.ItemsSource = picTypeList;
        }

        private void PicsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the page is shown; isGet limits the fetch to once until
            // ResetGet clears it.
            if (isGet == false && TcpSendThread.IsConnected())
            {
                TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = DeviceCmd.Picture,
                    CmdParam = CommandParams.Get
                }, false);

                isGet = true;
            }
        }

        /// <summary>
        /// Lets the next Loaded request the list again.
        /// </summary>
        public void ResetGet()
        {
            isGet = false;
        }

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
                MyDebug.WriteLine("PicsPage-->OnCommandFail err, err info:" + e);
            }
        }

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
                MyDebug.WriteLine("PicsPage-->OnCommandProgressChanged err, err info:" + e);
            }
        }

        public override void OnCommandSuccess(CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    base.OnCommandSuccess(args);
                    if (args.Cmd.Cmd != DeviceCmd.Picture)
                    {
                        return;
                    }
                    PictureContract pc = args.Obj as PictureContract;
                    switch (args.Cmd.CmdParam)
                    {
                        case CommandParams.Get:
                            // "picstart" carries the list without thumbnails, "refresh" the list
                            // again, "picsdone" ends loading; any other memo is a thumbnail batch.
                            if (string.Equals(args.Cmd.Memo, "picstart", StringComparison.OrdinalIgnoreCase))
                            {
                                ProgressIndeterminate.EnableCancelBtn();
                                mPictureContract.mPictureList.Clear();
                                picindex = 0;
                                if (pc != null)
                                {
                                    foreach (PictureItem item in pc.mPictureList)
                                    {
                                        mPictureContract.mPictureList.Add(item);
                                    }
                                }
                                SetTreeView();
                            }
                            else if (string.Equals(args.Cmd.Memo, "refresh", StringComparison.OrdinalIgnoreCase))
                            {
                                ProgressIndeterminate.EnableCancelBtn();
                                List<PictureItem> oldList = mPictureContract.mPictureList.ToList();
                                mPictureContract.mPictureList.Clear();
                                if (pc != null)
                                {
                                    // Thumbnails already shown are carried over by path, time and
                                    // size; only the others are asked for again.
                                    foreach (PictureItem item in pc.mPictureList)
                                    {
                                        PictureItem old = oldList.FirstOrDefault(o => o.szPath == item.szPath && o.szTime == item.szTime && o.itemSize == item.itemSize);
                                        if (old != null)
                                        {
                                            item.picThumbnail = old.picThumbnail;
                                            item.hasBitmap = old.hasBitmap;
                                            oldList.Remove(old);
                                        }
                                        mPictureContract.mPictureList.Add(item);
                                    }
                                }
                                SetTreeView();
                                SendEmptyPics();
                            }
                            else if (string.Equals(args.Cmd.Memo, "picsdone", StringComparison.OrdinalIgnoreCase))
                            {
                                CloseProgressWindow(ProgressType.Indeterminate);
                            }
                            else if (pc != null)
                            {
                                foreach (PictureItem item in pc.mPictureList)
                                {
                                    SetThumbnail(item);
                                    if (string.Equals(args.Cmd.Memo, "refreshget", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Only the items lacking a thumbnail were asked for, so
                                        // the replies are matched by path and time.
                                        PictureItem shown = mPictureContract.mPictureList.FirstOrDefault(p => p.szPath == item.szPath && p.szTime == item.szTime);
                                        if (shown != null)
                                        {
                                            shown.picThumbnail = item.picThumbnail;
                                            shown.hasBitmap = 1;
                                        }
                                    }
                                    else if (mPictureContract.mPictureList.Count > picindex)
                                    {
                                        // Batches come in the order of the "picstart" list.
                                        mPictureContract.mPictureList[picindex].picThumbnail = item.picThumbnail;
                                        mPictureContract.mPictureList[picindex].hasBitmap = 1;
                                        picindex++;
                                    }
                                }
                            }
                            break;
                        case CommandParams.Add:
                            if (string.Equals(args.Cmd.Memo, "sdCardFull", StringComparison.OrdinalIgnoreCase))
                            {
                                CloseProgressWindow(ProgressType.Two);
                                MyMessageBox.CloseMsgBox();
                                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SDCardFullPrompt);
                            }
                            else if (string.Equals(args.Cmd.Memo, "addedpics", StringComparison.OrdinalIgnoreCase))
                            {
                                addindex = 0;
                                alladdedpics = pc;
                                foreach (PictureItem item in alladdedpics.mPictureList)
                                {
                                    mPictureContract.mPictureList.Add(item);
                                }
                                CloseProgressWindow(ProgressType.Two);
                                SetTreeView();
                                // Reopened for the thumbnail replies that follow; it closes when
                                // addindex reaches the added count.
                                ShowProgressWindow(ProgressType.Indeterminate, true, false);
                            }
                            else if (pc != null)
                            {
                                // Thumbnails come in the order of the "addedpics" list.
                                foreach (PictureItem item in pc.mPictureList)
                                {
                                    SetThumbnail(item);
                                    alladdedpics.mPictureList[addindex].picThumbnail = item.picThumbnail;
                                    alladdedpics.mPictureList[addindex].hasBitmap = 1;
                                    addindex++;
                                }
                                if (addindex == alladdedpics.mPictureList.Count)
                                {
                                    CloseProgressWindow(ProgressType.Indeterminate);
                                }
                            }
                            break;
                        case CommandParams.Export:
                            if (ProgressWindow.GetCancelValue())
                            {
                                CloseProgressWindow(ProgressType.Wait);
                            }
                            CloseProgressWindow(ProgressType.Two);
                            // Set by a double-click that had to fetch the picture first: once it
                            // is in the temp folder it is opened.
                            if (MainWindow.bIsExportOpen && !string.IsNullOrEmpty(MainWindow.mExportOpenPath))
                            {
                                if (File.Exists(MainWindow.mExportOpenPath))
                                {
                                    try
                                    {
                                        Process.Start(MainWindow.mExportOpenPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        MyDebug.WriteLine("StartPicture err:" + ex.Message);
                                    }
                                }
                                MainWindow.mExportOpenPath = "";
                            }
                            // Cleared after a cancelled open too, so the next folder export
                            // keeps the "(n)" names.
                            MainWindow.bIsExportOpen = false;
                            break;
                    }
                    ChangeButtonsStatus();
                });
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("PicsPage-->OnCommandSuccess err, err info:" + e);
            }
        }

        /// <summary>
        /// Decodes the thumbnail bytes of a reply item. The item counts as done even when there
        /// are no bytes or they do not decode, so a refresh does not ask for it again.
        /// </summary>
        private void SetThumbnail(PictureItem item)
        {
            item.hasBitmap = 1;
            if (item.thumbnail == null)
            {
                item.picThumbnail = null;
                return;
            }
            try
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = new MemoryStream(item.thumbnail);
                bmp.EndInit();
                item.thumbnail = null;
                item.picThumbnail = bmp;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("PicsPage convert bytes to bitmap Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Asks the device only for the pictures still lacking a thumbnail; the "refreshget" memo
        /// keeps OnTransferEvent from opening a second progress window.
        /// </summary>
        private void SendEmptyPics()
        {
            PictureContract pc = new PictureContract();
            foreach (PictureItem item in mPictureContract.mPictureList)
            {
                if (item.hasBitmap == 0)
                {
                    pc.mPictureList.Add(item);
                }
            }
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Picture,
                CmdParam = CommandParams.Get,
                Data = JsonUtils.GetJson<PictureContract>(pc),
                Memo = "refreshget"
            }, false);
        }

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
                            if (args.RefCmd != null && args.RefCmd.Cmd == DeviceCmd.Picture)
                            {
                                switch (args.RefCmd.CmdParam)
                                {
                                    case CommandParams.Add:
                                        ShowProgressWindow(ProgressType.Two, false, false);
                                        break;
                                    case CommandParams.Export:
                                        ShowProgressWindow(ProgressType.Two, false, false, true);
                                        break;
                                    case CommandParams.Get:
                                        if (args.RefCmd.Memo != "refreshget")
                                            ShowProgressWindow(ProgressType.Indeterminate, true, true);
                                        break;
                                }
                            }
                            break;
                        case TransferEventArgs.TransferEventType.SendCmdError:
                            MyMessageBox.CloseMsgBox();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent);
                            break;
                    }
                });
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("PicsPage-->OnTransferEvent err, err info:" + e);
            }
        }

        #region Treeview
        /// <summary>
        /// Returns the category node of a picture: the first of DCIM, Screenshots and Pictures
        /// whose path begins it, else Others.
        /// </summary>
        private PictureItemType GetCategory(string path)
        {
            for (int i = 0; i < 3; i++)
            {
                PictureItemType pt = allPicType.Children[i];
                if (pt.PicPath != "" && path.StartsWith(pt.PicPath))
                    return pt;
            }
            return othersPicType;
        }

        private static string GetFolder(PictureItem item)
        {
            return item.szPath.Substring(0, item.szPath.LastIndexOf('/'));
        }

        /// <summary>
        /// Rebuilds the counts and the folder nodes from the list, then shows the selected node.
        /// A category holding a single folder gets no folder node, as it already lists them.
        /// </summary>
        private void SetTreeView()
        {
            allPicType.PicPath = PicturesPath;
            allPicType.Children[0].PicPath = CameraPath;
            allPicType.Children[1].PicPath = ScreenShotPath;
            allPicType.Children[2].PicPath = PicturesPath;
            othersPicType.PicPath = DeviceSDCardPath;
            allPicType.Count = mPictureContract.mPictureList.Count;
            foreach (PictureItemType pt in allPicType.Children)
            {
                List<PictureItem> items = mPictureContract.mPictureList.Where(p => GetCategory(p.szPath) == pt).ToList();
                pt.Count = items.Count;
                pt.Children.Clear();
                var folders = items.GroupBy(GetFolder).ToList();
                if (folders.Count > 1)
                {
                    foreach (var folder in folders)
                    {
                        pt.Children.Add(new PictureItemType(folder.Key.Substring(folder.Key.LastIndexOf('/') + 1), "3", folder.Count(), folder.Key));
                    }
                }
            }
            treeview_SelectionChanged(this.tvPic, null);
        }

        private void treeview_SelectionChanged(Object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            PictureItemType pi = this.tvPic.SelectedItem as PictureItemType;
            if (pi == null || pi.Ptype == "1")
            {
                this.mPicListBox.ItemsSource = mPictureContract.mPictureList;
            }
            else if (pi.Ptype == "2")
            {
                this.mPicListBox.ItemsSource = mPictureContract.mPictureList.Where(p => GetCategory(p.szPath) == pi).ToList();
            }
            else
            {
                // Folder nodes show only the pictures directly in that folder.
                this.mPicListBox.ItemsSource = mPictureContract.mPictureList.Where(p => GetFolder(p) == pi.PicPath).ToList();
            }
            mPicListBox.UnselectAll();
            ShowHint();
            ChangeButtonsStatus();
        }
        #endregion

        #region Common button click event
        private void AddPic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            // Pictures go to the selected node's folder; the root holds the Pictures folder.
            PictureItemType pt = this.tvPic.SelectedItem as PictureItemType;
            string selectpath = pt == null ? PicturesPath : pt.PicPath;
            // The music and video pages overwrite the picker's filters, so the picture ones are
            // set again.
            AddLocalFileWin.SetFolderFilter("*.jpg;*.png;*.gIf;*.bmp");
            AddLocalFileWin.SetFileFilter(string.Format("(*.jpg;*.png;*.gIf;*.bmp)|*.jpg;*.png;*.gIf;*.bmp|{0}(*.*)|*.*", Languages.Resources.AllFile));
            AddLocalFileWin.ShowFileWin(Languages.Resources.AddLocalPic, Languages.Resources.AddLocalPicInfo, Languages.Resources.SDCardRoom, selectpath, false);
            if (AddLocalFileWin.GetResult() && AddLocalFileWin.GetFileCount() > 0)
            {
                ObservableCollection<FileItem> pitems = AddLocalFileWin.GetFileList();
                PictureContract pc = new PictureContract();
                foreach (FileItem fi in pitems)
                {
                    pc.mPictureList.Add(new PictureItem { szPictureName = fi.szName, szPath = fi.szPath, itemSize = fi.szSize });
                }
                TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = DeviceCmd.Picture,
                    CmdParam = CommandParams.Add,
                    Data = JsonUtils.GetJson<PictureContract>(pc),
                    Memo = selectpath
                }, false, null, pitems.ToList());
            }
        }

        private void DeletePic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (mPicListBox.SelectedItems.Count > 0)
            {
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.AreYouSureDeleteThem);
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    PictureContract pc = new PictureContract();
                    foreach (PictureItem item in mPicListBox.SelectedItems.Cast<PictureItem>().ToList())
                    {
                        item.thumbnail = null;
                        pc.mPictureList.Add(item);
                        mPictureContract.mPictureList.Remove(item);
                    }
                    SetTreeView();
                    TcpSendThread.SendCommand(new CommonContract
                    {
                        Cmd = DeviceCmd.Picture,
                        CmdParam = CommandParams.Delete,
                        Data = JsonUtils.GetJson<PictureContract>(pc)
                    }, false);
                }
            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectDeleteFile);
            }
        }

        private void ExportPic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (mPicListBox.SelectedItems.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog m_Dialog = new System.Windows.Forms.FolderBrowserDialog();
                m_Dialog.Description = Languages.Resources.PleaseSelectOutputDir;
                if (m_Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    PictureContract pc = new PictureContract();
                    long size = 0;
                    foreach (PictureItem item in mPicListBox.SelectedItems)
                    {
                        pc.mPictureList.Add(item);
                        size += item.itemSize;
                    }
                    string outputpath = m_Dialog.SelectedPath;
                    if (Utils.GetSysDriveFreeSpace(outputpath) < size)
                    {
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ErrorDiskFull);
                        return;
                    }
                    TcpSendThread.SendCommand(new CommonContract
                    {
                        Cmd = DeviceCmd.Picture,
                        CmdParam = CommandParams.Export,
                        Data = JsonUtils.GetJson<PictureContract>(pc),
                        Memo = outputpath
                    }, false);
                }
            }
            else
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectExportPicFile);
            }
        }

        private void RefreshPic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;

            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Picture,
                CmdParam = CommandParams.Get,
                Memo = "refresh"
            }, false);
        }

        private void SelectAllOrNot_Click(object sender, RoutedEventArgs e)
        {
            if (mPicListBox.SelectedItems.Count != mPicListBox.Items.Count)
            {
                mPicListBox.SelectAll();
            }
            else
            {
                mPicListBox.UnselectAll();
            }
        }

        private void mPicListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowHint();
            ChangeButtonsStatus();
        }

        /// <summary>
        /// Double-click opens the picture, from the temp folder if it was fetched before.
        /// </summary>
        private void mPicListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is System.Windows.Controls.Image || e.OriginalSource is TextBlock))
                return;
            if (!Utils.IsDuplicateOperation(ref mLastClickTickets, CLICK_INTERVAL) && mPicListBox.SelectedItems.Count > 0)
            {
                PictureItem pi = (PictureItem)mPicListBox.SelectedItems[0];
                // The cache name is the MD5 of path plus size, with the original extension, as
                // PictureCmdProcessor names the exported file.
                string localPath = Path.Combine(Constant.PICTURE_TEMP_PATH, VideoCmdProcessor.GetMd5FromString(pi.szPath + pi.itemSize.ToString()) + Path.GetExtension(pi.szPictureName));
                if (File.Exists(localPath))
                {
                    Process.Start(localPath);
                }
                else
                {
                    SendExportCmd(pi);
                }
            }
            mLastClickTickets = DateTime.Now.Ticks;
        }

        private void SendExportCmd(PictureItem pi)
        {
            pi.thumbnail = null;
            PictureContract pc = new PictureContract();
            pc.mPictureList.Add(pi);
            MainWindow.bIsExportOpen = true;
            Utils.CreatePictureTempDir();
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Picture,
                CmdParam = CommandParams.Export,
                Data = JsonUtils.GetJson<PictureContract>(pc),
                Memo = Constant.PICTURE_TEMP_PATH
            }, false);
        }
        #endregion

        private void ShowHint()
        {
            long size = 0;
            if (mPicListBox.SelectedItems.Count > 0)
            {
                foreach (PictureItem item in mPicListBox.SelectedItems)
                {
                    size += item.itemSize;
                }
                mPicsHint.Text = string.Format(Languages.Resources.TotalPhotosSelected, mPicListBox.SelectedItems.Count, Utils.ConvertByte(size.ToString()));
            }
            else
            {
                foreach (PictureItem item in mPicListBox.Items)
                {
                    size += item.itemSize;
                }
                mPicsHint.Text = string.Format(Languages.Resources.PicturesHint, mPicListBox.Items.Count, Utils.ConvertByte(size.ToString()));
            }
        }

        /// <summary>
        /// Select-all needs at least one picture; delete and export also need a selection.
        /// </summary>
        private void ChangeButtonsStatus()
        {
            bool selected = mPicListBox.SelectedItems.Count > 0;
            this.selectAllOrNot.IsEnabled = mPicListBox.Items.Count > 0;
            this.deleteBtn.IsEnabled = selected;
            this.exportBtn.IsEnabled = selected;
        }
    }
}
