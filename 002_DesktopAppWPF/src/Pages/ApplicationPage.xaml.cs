/*
 * Shows the apps on a connected Android device in one grid, split into user apps and system apps,
 * and lets the user install, uninstall and export APKs. Every device action is a CommonContract
 * with Cmd DeviceCmd.APK and a CommandParams value, sent through TcpSendThread.SendCommand. The
 * replies come back through the overridden OnTransferEvent, OnCommandSuccess, OnCommandFail and
 * OnCommandProgressChanged callbacks, and each callback runs its work on the UI thread. A
 * SendCmdDone event opens a progress window for the command, and the matching success branch
 * closes it. Each Get reply rebuilds appCollection and sysAppCollection, and mCvsApks.Source
 * points at whichever list the Yingyong selection asks for.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Controls;
using DesktopAppWPF.Languages;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using Forms = System.Windows.Forms;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// ApplicationPage.xaml 的交互逻辑
    /// </summary>
    public partial class ApplicationPage : PageBase
    {
        /// <summary>
        /// User apps (bSysApp false) from the latest Get reply. It stays null until the first reply
        /// and is replaced, not updated, by each later reply. Uninstalls remove items here locally
        /// at the moment the Delete command is sent.
        /// </summary>
        private ObservableCollection<AndroidApp> appCollection;
        /// <summary>
        /// System apps from the latest Get reply. They are only displayed and totalled; no action
        /// on this page changes this list.
        /// </summary>
        private ObservableCollection<AndroidApp> sysAppCollection;
        /// <summary>
        /// The instance created here is replaced in the constructor by the "cvsApks" resource, so
        /// setting Source on that resource is what changes the list the page shows.
        /// </summary>
        private System.Windows.Data.CollectionViewSource mCvsApks = new System.Windows.Data.CollectionViewSource();
        public ApplicationPage()
        {
            InitializeComponent();
            mCvsApks = this.FindResource("cvsApks") as System.Windows.Data.CollectionViewSource;
            // Starts on the first entry of Yingyong. GetApksInfoDone treats every index other than
            // 1 as the user-app list.
            Yingyong.SelectedIndex = 0;
            this.Loaded += ApplicationPage_Loaded;
        }
        /// <summary>
        /// Set once a Get request has gone out from the Loaded handler, so that reloading the page
        /// does not ask the device again.
        /// </summary>
        private bool isGet = false;

        /// <summary>
        /// Clears the flag, so the next Loaded event sends a fresh Get request.
        /// </summary>
        public void ResetGet()
        {
            isGet = false;
        }
        /// <summary>
        /// Loaded can fire each time the page enters the visual tree. The request is sent only
        /// while isGet is false and the device is connected. When the device is not connected the
        /// flag stays false, so a later Loaded tries again.
        /// </summary>
        private void ApplicationPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!isGet)
            {
                if (TcpSendThread.IsConnected())
                {
                    CommonContract com = new CommonContract();
                    com.Cmd = DeviceCmd.APK;
                    com.CmdParam = CommandParams.Get;
                    TcpSendThread.SendCommand(com, false, null, null, true);
                    isGet = true;
                }               
            }
        }

        /// <summary>
        /// After the base handling, this page reacts to just one failure: an Add command whose Memo
        /// is "nospace" shows the SD-card-full prompt. Any exception raised while handling the
        /// failure is logged and not rethrown.
        /// </summary>
        public override void OnCommandFail(DesktopAppWPF.CommandProcessArgs args)
        {
            try
            {
                // Dispatcher.Invoke runs the body on the page's UI thread and waits for it to
                // finish, so the body can touch controls and message boxes.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandFail(args);
                    if (args.Cmd != null)
                    {
                        if ("nospace".Equals(args.Cmd.Memo) && args.Cmd.CmdParam == CommandParams.Add)
                        {
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.SDCardFullPrompt, true);
                            // This return only leaves the lambda; nothing follows it anyway.
                            return;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ApplicationPage-->OnCommandFail err, err info:" + ex);
            }
        }
        public override void OnCommandProgressChanged(DesktopAppWPF.ProgressArg arg)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandProgressChanged(arg);
                    // mProgress comes from the base class. When it is set, it takes a copy of the
                    // new progress values.
                    if (mProgress != null)
                        mProgress.Copy(arg);
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ApplicationPage-->OnCommandProgressChanged err, err info:" + ex);
            }
        }
        /// <summary>
        /// Replies for any command other than DeviceCmd.APK are ignored after the base handling.
        /// For APK replies, each CommandParams case closes the progress window that OnTransferEvent
        /// opened for it, and Get and Add also update the lists.
        /// </summary>
        public override void OnCommandSuccess(DesktopAppWPF.CommandProcessArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnCommandSuccess(args);

                    if (args.Cmd.Cmd != DeviceCmd.APK)
                        return;
                    switch (args.Cmd.CmdParam)
                    {
                        case CommandParams.Get:
                            // Closes the Wait window shown when the Get command was sent, then
                            // rebuilds both lists from the reply object when it is an
                            // ApksInfoContract.
                            CloseProgressWindow(ProgressType.Wait);
                            ApksInfoContract appsinfo = args.Obj as ApksInfoContract;
                            if (appsinfo != null)
                                GetApksInfoDone(appsinfo);
                            break;
                        case CommandParams.Add:
                            // In this mode the device reports one result per APK as text in Data,
                            // and the page counts the matches of ":true" and ":false". For
                            // example, Data "a:true,b:false,c:true" is reported as 2 installed and
                            // 1 failed.
                            if(Utils.bSupportBckup)
                            {
                                string memo = args.Cmd.Data;
                                Regex rSuccess = new Regex(":true");
                                Regex rFalse = new Regex(":false");
                                MatchCollection mcSuccess = rSuccess.Matches(memo);
                                MatchCollection mcFalse = rFalse.Matches(memo);
                                MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, string.Format(Languages.Resources.SuccessInstallFailInstall, mcSuccess.Count.ToString(), mcFalse.Count.ToString()), true);
                                // The app list is asked for again only when at least one install
                                // succeeded, because only then can it have changed.
                                if (mcSuccess.Count != 0)
                                {
                                    CommonContract com = new CommonContract();
                                    com.Cmd = DeviceCmd.APK;
                                    com.CmdParam = CommandParams.Get;
                                    TcpSendThread.SendCommand(com, false, null, null, true);
                                }
                                // Closes the WaitApkInstall window that OnTransferEvent opens when
                                // an Add send reports "Wait" in this mode.
                                CloseProgressWindow(ProgressType.WaitApkInstall);
                            }
                            else
                            {
                                // Over USB, Data is expected to hold two counts separated by ";".
                                // For example, "3;1" reports 3 installed and 1 failed and triggers
                                // a refresh because "3" is not "0". Data of any other shape shows
                                // no message, but the progress window is still closed.
                                if (Utils.bIsUsb)
                                {
                                    if (!String.IsNullOrWhiteSpace(args.Cmd.Data))
                                    {
                                        string[] installInfo = args.Cmd.Data.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                        if (installInfo.Length == 2)
                                        {
                                            MyMessageBox.ShowOkMsgBox(Languages.Resources.Complete, string.Format(Languages.Resources.SuccessInstallFailInstall, installInfo[0], installInfo[1]), true);
                                            if (installInfo[0] != "0")
                                            {
                                                CommonContract com = new CommonContract();
                                                com.Cmd = DeviceCmd.APK;
                                                com.CmdParam = CommandParams.Get;
                                                TcpSendThread.SendCommand(com, false, null, null, true);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When the connection is not USB, only a general install hint
                                    // is shown; no counts are read from the reply.
                                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.InstallHint, true);
                                }
                                // Both sub-branches close the Two window, which OnTransferEvent
                                // opens for an Add send that is not in the "Wait" state.
                                CloseProgressWindow(ProgressType.Two);
                            }                           
                            break;
                        case CommandParams.Export:
                            CloseProgressWindow(ProgressType.Two);
                            break;
                        // Closes the Wait window only. The uninstall handlers already removed the
                        // apps from appCollection before sending, so no refresh is requested here.
                        case CommandParams.Delete:
                            CloseProgressWindow(ProgressType.Wait);
                            break;
                        case CommandParams.Edit:
                        case CommandParams.Import:
                            break;
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ApplicationPage-->OnCommandSuccess err, err info:" + ex);
            }
        }
        /// <summary>
        /// For APK commands, SendCmdDone opens the progress window that the matching
        /// OnCommandSuccess branch later closes. SendCmdError is handled for every command and
        /// shows the error text.
        /// </summary>
        public override void OnTransferEvent(DesktopAppWPF.TransferEventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    base.OnTransferEvent(args);
                    switch (args.EventType)
                    {
                        case DesktopAppWPF.TransferEventArgs.TransferEventType.SendCmdDone:
                            if (args.RefCmd == null)
                                return;
                            if (args.RefCmd.Cmd != DeviceCmd.APK)
                                return;
                            switch (args.RefCmd.CmdParam)
                            {
                                case CommandParams.Get:
                                case CommandParams.Delete:
                                    ShowProgressWindow(ProgressType.Wait, false, false, false, 3600);
                                    break;
                                case CommandParams.Add:
                                    // An Add send goes through two stages. While the files are
                                    // sent, the Two window is shown. When the event content is
                                    // "Wait", that window is closed, and with bSupportBckup the
                                    // WaitApkInstall window takes its place until the result
                                    // arrives.
                                    if(args.EventContent.Equals("Wait"))
                                    {
                                        CloseProgressWindow(ProgressType.Two);
                                        if (Utils.bSupportBckup)
                                            ShowProgressWindow(ProgressType.WaitApkInstall, false, false, false, 3600);
                                    }
                                    else
                                        ShowProgressWindow(ProgressType.Two, false, false, false, 3600);
                                    break;
                                case CommandParams.Export:
                                    ShowProgressWindow(ProgressType.Two, false, false, false, 3600);
                                    break;
                                case CommandParams.Edit:
                                case CommandParams.Import:
                                    break;
                            }
                            break;
                        case DesktopAppWPF.TransferEventArgs.TransferEventType.SendCmdError:
                            // Any open message box is closed first, so that the error box is the
                            // one the user sees.
                            MyMessageBox.CloseMsgBox();
                            MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.RunCmdFailed + Constant.RETURN + args.EventContent, true);
                            break;
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ApplicationPage-->OnTransferEvent err, err info:" + ex);
            }
        }
        public override void OnRemoveHandle()
        {
            base.OnRemoveHandle();

        }
        /// <summary>
        /// Converts each short to a byte of the same position. Negative values get 256 added, so -1
        /// becomes 255 and -128 becomes 128. The cast keeps only the low 8 bits, so 300 becomes 44.
        /// </summary>
        private byte[] Int16Tobyte(short[] get)
        {
            byte[] buffers = new byte[get.Length];

            for (int i = 0; i < get.Length; i++)
            {

                if (get[i] < 0)
                {
                    buffers[i] = (byte)(get[i] + 256);
                }
                else
                {
                    buffers[i] = (byte)get[i];

                }
            }
            return buffers;
        }

        /// <summary>
        /// Keeps a reference to the header check box so that selection changes can keep it in step.
        /// When IsChecked is null, the selection is left as it is.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            mSelectAllCB = sender as CheckBox;

            if (mSelectAllCB != null && mSelectAllCB.IsChecked == true)
            {
                this.mydataGrid.SelectAll();
            }
            else if (mSelectAllCB != null && mSelectAllCB.IsChecked == false)
            {
                this.mydataGrid.UnselectAll();
            }
        }

        /// <summary>
        /// Header select-all check box. It is set by the first click, or looked up inside the grid
        /// by mydataGrid_SelectionChanged_1.
        /// </summary>
        private CheckBox mSelectAllCB;

        /// <summary>
        /// Called from inside OnCommandSuccess, which already runs on the UI thread, so this Invoke
        /// runs the body directly. Each call builds new collections, so items from an earlier reply
        /// are no longer in the lists.
        /// </summary>
        private void GetApksInfoDone(ApksInfoContract apks)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (apks != null)
                    {
                        ObservableCollection<AndroidApp> collection = new ObservableCollection<AndroidApp>(apks.AppList);
                        appCollection = new ObservableCollection<AndroidApp>();
                        sysAppCollection = new ObservableCollection<AndroidApp>();
                        foreach (AndroidApp app in collection)
                        {
                            // Turns the raw logo bytes into a BitmapImage for display and then
                            // drops the bytes. Apps with no logo bytes keep appLogoImage
                            // unchanged.
                            if (app.appLogo != null && app.appLogo.Length > 0)
                            {
                                MemoryStream ms = new MemoryStream(app.appLogo);
                                BitmapImage bmp = new BitmapImage();
                                bmp.BeginInit();
                                bmp.StreamSource = ms;
                                bmp.EndInit();
                                app.appLogo = null;
                                app.appLogoImage = bmp;
                            }
                            if (app.bSysApp)
                                sysAppCollection.Add(app);
                            else
                                appCollection.Add(app);
                        }
                        // Index 1 is the system list. For the user list, SetExUnIsenable also
                        // brings the button states and the total text in line with the current
                        // selection.
                        if(Yingyong.SelectedIndex == 1)
                            mCvsApks.Source = sysAppCollection;
                        else
                        {
                            mCvsApks.Source = appCollection;
                            SetExUnIsenable();
                        }
                        this.Installedapp.Text = appCollection.Count.ToString();
                        // Writes the count and total size of the user apps into TotalApks.
                        SetAllApksize();

                        this.SystemApp.Text = sysAppCollection.Count.ToString();
                        this.mydataGrid.SelectedIndex = -1;
                    }
                }));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("ApplicationPage-->GetApksInfoDone err, err info:" + ex);
            }
        }

        /// <summary>
        /// Adds up apkSize over the user apps as a long, so large totals do not overflow an int.
        /// For example, sizes 1048576 and 2097152 give 3145728, which Utils.ConvertByte formats.
        /// Nothing is written before the first Get reply, while appCollection is null.
        /// </summary>
        private void SetAllApksize()
        {
            long all = 0;
            if(appCollection != null)
            {
                foreach (AndroidApp app in appCollection)
                {
                    all += app.apkSize;
                }
                TotalApks.Text = string.Format(Languages.Resources.TotalApks, appCollection.Count.ToString(), Utils.ConvertByte(all.ToString()));
            }           
        }

        private void UninstallOne(object sender, RoutedEventArgs e)
        {
            // The row's own item is matched when the button carries it as DataContext; otherwise
            // the Tag's appName is matched and the first match wins. Only user apps are searched,
            // because the action column is hidden for system apps.
            string str = (sender as myButton2).Tag.ToString();
            AndroidApp rowApp = (sender as myButton2).DataContext as AndroidApp;
            AndroidApp appInfo = new AndroidApp();
            foreach (AndroidApp obj in appCollection)
            {
                if (rowApp != null ? obj == rowApp : str.Equals(obj.appName))
                {
                    appInfo = obj;
                    mydataGrid.SelectedIndex = -1;
                    mydataGrid.SelectedItem = obj;
                    break;
                }
            }
            // The answer is read from the static MyMessageBox.mbr after the call. The wording
            // variant ending in 2 is used when the connection is USB or backup is supported.
            MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, string.Format((Utils.bIsUsb || Utils.bSupportBckup) ? Languages.Resources.AreYouSureUninstallApk2 : Languages.Resources.AreYouSureUninstallApk, appInfo.appName), true);
            if (MyMessageBox.mbr == MessageBoxResult.OK)
            {
                ApkNames NameList = new ApkNames();
                NameList.ApkNameslist.Add(appInfo.pkgName);
                // The app leaves the grid and the totals at once, before the device has handled
                // the Delete. The command carries the package name in an ApkNames list serialized
                // as JSON.
                appCollection.Remove(appInfo);
                Installedapp.Text = appCollection.Count.ToString();
                SetAllApksize();
                mydataGrid.SelectedIndex = -1;
                CommonContract com = new CommonContract();
                com.Cmd = DeviceCmd.APK;
                com.CmdParam = CommandParams.Delete;
                com.Data = JsonUtils.GetJson<ApkNames>(NameList);
                TcpSendThread.SendCommand(com, false, null, null, true);
            }
        }
        /// <summary>
        /// Uninstalls every selected row after confirmation. It does nothing when the device is not
        /// connected, and asks the user to select apps when nothing is selected.
        /// </summary>
        private void UninstallSome(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (this.mydataGrid.SelectedItems.Count > 0)
            {
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.WarmPrompt, string.Format((Utils.bIsUsb || Utils.bSupportBckup) ? Languages.Resources.UninstallNItemApks2 : Languages.Resources.UninstallNItemApks, mydataGrid.SelectedItems.Count), true);
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    ApkNames NameList = new ApkNames();

                    // The selected items are copied with ToList before the loop, because removing
                    // an item from the bound collection also changes SelectedItems, and
                    // enumerating a collection while it changes fails. BeginInit and EndInit group
                    // the removals into one grid update.
                    mydataGrid.BeginInit();

                    foreach (AndroidApp appinfo in mydataGrid.SelectedItems.Cast<AndroidApp>().ToList())
                    {
                        NameList.ApkNameslist.Add(appinfo.pkgName);
                        appCollection.Remove(appinfo);

                    }
                    Installedapp.Text = appCollection.Count.ToString();
                    SetAllApksize();
                    mydataGrid.EndInit();
                    mydataGrid.SelectedIndex = -1;
                    CommonContract com = new CommonContract();
                    com.Cmd = DeviceCmd.APK;
                    com.CmdParam = CommandParams.Delete;
                    com.Data = JsonUtils.GetJson<ApkNames>(NameList);
                    TcpSendThread.SendCommand(com, false, null, null, true);
                }
            }
            else
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectUninstallApk, true);
        }

        /// <summary>
        /// Exports the selected APKs to a folder chosen on the PC. Cancelling the folder dialog
        /// sends nothing. The command's Data lists each app's apkDir, appName and pkgName as JSON,
        /// and Memo carries the destination path.
        /// </summary>
        private void ExportApks(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            if (this.mydataGrid.SelectedItems.Count > 0)
            {
                Forms.FolderBrowserDialog dirdig = new Forms.FolderBrowserDialog();
                dirdig.Description = Languages.Resources.PleaseSelectOutputDir;
                string path = "";
                if (dirdig.ShowDialog() == Forms.DialogResult.OK)
                {
                    path = dirdig.SelectedPath;
                    ApkNamePathContract ApkNamePathList = new ApkNamePathContract();
                    int total = mydataGrid.SelectedItems.Count;
                    long allSize = 0;

                    for (int i = 0; i < total; i++)
                    {
                        AndroidApp appinfo = (AndroidApp)mydataGrid.SelectedItems[i];
                        ApkNamePathList.AppNamePathList.Add(new NamePathItem { apkDir = appinfo.apkDir, appName = appinfo.appName, pkgName = appinfo.pkgName });
                        allSize += appinfo.apkSize;
                    }

                    // The summed APK sizes are checked against the free space reported for the
                    // chosen path. For example, 40 MB of selected APKs with 30 MB free shows the
                    // disk-full message, and nothing is sent.
                    long Device = Utils.GetSysDriveFreeSpace(path);
                    if (Device < allSize)
                    {
                        MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ErrorDiskFull, true);
                        return;
                    }
                    CommonContract com = new CommonContract();
                    com.Cmd = DeviceCmd.APK;
                    com.CmdParam = CommandParams.Export;
                    com.Data = JsonUtils.GetJson<ApkNamePathContract>(ApkNamePathList);
                    com.Memo = path;
                    TcpSendThread.SendCommand(com, false, null, null, true);
                }
            }
            else
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseSelectExportApk, true);

        }
        /// <summary>
        /// Requests the app list again. The reply goes through OnCommandSuccess and
        /// GetApksInfoDone, which replace both collections.
        /// </summary>
        private void RefreshApks(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            CommonContract com = new CommonContract();
            com.Cmd = DeviceCmd.APK;
            com.CmdParam = CommandParams.Get;
            TcpSendThread.SendCommand(com, false, null, null, true);
        }

        /// <summary>
        /// Also called with null arguments by SetExUnIsenable, so it must not read sender or e. It
        /// first keeps the header check box in step: the box is unchecked when not every row is
        /// selected, and checked when every row is selected and the grid is not empty. Then it
        /// refreshes the totals and the button states.
        /// </summary>
        private void mydataGrid_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (mSelectAllCB == null)
                mSelectAllCB = UIHelper.TryFindChild<CheckBox>(mydataGrid);
            if (mSelectAllCB != null)
            {
                if (mSelectAllCB.IsChecked.Value == true)
                {
                    if (mydataGrid.SelectedItems.Count != mydataGrid.Items.Count)
                        mSelectAllCB.IsChecked = false;
                }
                else
                {
                    if (mydataGrid.SelectedItems.Count == mydataGrid.Items.Count && mydataGrid.SelectedItems.Count != 0)
                        mSelectAllCB.IsChecked = true;
                }
            }

            // On the user-app entry, a non-empty selection shows the selected count and size and
            // enables Uninstall and Export. For example, apps of 5 MB and 7 MB show as 2 items and
            // 12 MB. An empty selection shows the full totals and disables both buttons.
            if (this.InstalledApps.IsSelected)
            {
                if (this.mydataGrid.SelectedItems.Count > 0)
                {
                    long selectSize = 0;
                    for (int i = 0; i < this.mydataGrid.SelectedItems.Count; i++)
                    {
                        AndroidApp appinfo = this.mydataGrid.SelectedItems[i] as AndroidApp;
                        selectSize += appinfo.apkSize;
                    }
                    TotalApks.Text = String.Format(Languages.Resources.TotalApksSelected, mydataGrid.SelectedItems.Count, Utils.ConvertByte(selectSize.ToString()));
                    UninstallBtn.IsEnabled = true;
                    ExportBtn.IsEnabled = true;
                }
                else
                {
                    SetAllApksize();
                    UninstallBtn.IsEnabled = false;
                    ExportBtn.IsEnabled = false;
                }
            }
            else
            {
                // Otherwise the system-app totals are shown and the buttons are left as they are.
                long all = 0;

                if (sysAppCollection != null)
                {
                    foreach (AndroidApp app in sysAppCollection)
                    {
                        all += app.apkSize;
                    }
                    TotalApks.Text = String.Format(Languages.Resources.TotalApks, sysAppCollection.Count, Utils.ConvertByte(all.ToString()));
                }

            }
        }

        /// <summary>
        /// Opens the local file picker filtered to .apk files. It sends an Add command with one
        /// AndroidApp per chosen file, holding its path and size. The list goes in the fourth
        /// SendCommand argument, not in Data. Progress and results come back through
        /// OnTransferEvent and OnCommandSuccess.
        /// </summary>
        private void InstallApks(object sender, RoutedEventArgs e)
        {
            if (!IsDeviceConnected())
                return;
            AddLocalFileWin.SetFolderFilter("*.apk");
            string strFilter = "(*.apk)|*.apk";
            strFilter = string.Format(strFilter, Languages.Resources.AllFile);
            AddLocalFileWin.SetFileFilter(strFilter);
            AddLocalFileWin.ShowFileWin(Languages.Resources.InstallNewApp, Languages.Resources.AddFile, Languages.Resources.AddFolder, "", true);
            if (AddLocalFileWin.GetResult() && AddLocalFileWin.GetFileCount() > 0)
            {
                ObservableCollection<FileItem> collection = AddLocalFileWin.GetFileList();
                List<AndroidApp> appslist = new List<AndroidApp>();
                for (int i = 0; i < collection.Count; i++)
                {
                    AndroidApp appinfo = new AndroidApp();
                    // Uses the picker's apkName for the file when it has one, and the file name
                    // otherwise.
                    if (!string.IsNullOrEmpty(collection[i].apkName))
                        appinfo.appName = collection[i].apkName;
                    else
                        appinfo.appName = collection[i].szName;
                    appinfo.apkDir = collection[i].szPath;
                    appinfo.apkSize = collection[i].szSize;

                    appslist.Add(appinfo);
                }
                CommonContract com = new CommonContract();
                com.Cmd = DeviceCmd.APK;
                com.CmdParam = CommandParams.Add;
                TcpSendThread.SendCommand(com, false, null, appslist, true);
            }
        }

        /// <summary>
        /// Switches the grid's source by the Name of the selected list item. For the user list, the
        /// buttons are first enabled and SetExUnIsenable then sets Uninstall and Export from the
        /// actual selection. For the system list, the action, install time, location and check box
        /// columns are hidden and all three buttons are disabled. For "MoveApps", only the source
        /// changes.
        /// </summary>
        private void Yingyong_SelectionChange(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem temp = (sender as ListBox).SelectedItem as ListBoxItem;
            switch (temp.Name)
            {
                case "InstalledApps":
                    mCvsApks.Source = appCollection;               
                    try
                    {
                        ActionColumn.Visibility = Visibility.Visible;
                        InstallTimeColumn.Visibility = Visibility.Visible;
                        LocationColumn.Visibility = Visibility.Visible;
                        checkboxcolumn.Visibility = Visibility.Visible;
                        UninstallBtn.IsEnabled = true;
                        ExportBtn.IsEnabled = true;
                        InstallBtn.IsEnabled = true;
                        SetExUnIsenable();
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine("InstalledApps2 err:" + ex.Message);
                    }
                    break;
                case "SystemApps":
                    mCvsApks.Source = sysAppCollection;
                    UninstallBtn.IsEnabled = false;
                    ExportBtn.IsEnabled = false;
                    InstallBtn.IsEnabled = false;
                    ActionColumn.Visibility = Visibility.Collapsed;
                    InstallTimeColumn.Visibility = Visibility.Collapsed;
                    LocationColumn.Visibility = Visibility.Collapsed;
                    checkboxcolumn.Visibility = Visibility.Collapsed;
                    SetExUnIsenable();
                    break;
                case "MoveApps":
                    mCvsApks.Source = appCollection;
                    break;

            }
            // The selection is cleared after every switch, because the rows selected before belong
            // to the other list.
            mydataGrid.SelectedIndex = -1;
        }

        /// <summary>
        /// Reuses the grid's selection handler to recompute the header check box, the totals and
        /// the button states without a real selection event.
        /// </summary>
        private void SetExUnIsenable()
        {
            mydataGrid_SelectionChanged_1(mydataGrid, null);
        }
    }
}
