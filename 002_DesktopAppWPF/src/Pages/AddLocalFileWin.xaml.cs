/*
 * A modal dialog that lets the user pick local files or a whole folder, collects details for each
 * file on a worker thread, and lists them in a grid where rows can be selected. AddFile_Click and
 * AddFolder_Click leave their dialog result in static fields (ofd, fdbPath) and start
 * GetFileInfoThread, which fills the shared static list and then raises the static OnDone event.
 * The window's OnDone handler moves to the UI thread, merges the items into mFileContract by path,
 * binds the grid and selects rows. When GName2 is visible, each file is also run through aapt to
 * read its label, version and icon. Ok copies the selected rows into mSelectedFiles and sets the
 * result to true, which callers read through the static getters after ShowFileWin returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DesktopAppWPF.Common;
using DesktopAppWPF.Controls;
using DesktopAppWPF.Languages;
using DesktopAppWPF.Common.Contracts;
using System.IO;
using System.Windows.Media.Imaging;
using Ionic.Zip;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for AddLocalFileWin.xaml
    /// </summary>
    public partial class AddLocalFileWin : Window
    {
        #region variable
        /// <summary>
        /// The single live window; GetInstance closes any existing one before creating a new one,
        /// and the Closed handler resets this field.
        /// </summary>
        private static AddLocalFileWin _instance = null;
        private CheckBox mSelectAllRow = null;
        private CheckBox mSelectAllCB = null;
        /// <summary>
        /// Semicolon-separated patterns, each expected in the form "*.ext", because the folder scan
        /// compares Substring(1) of a pattern with the file extension: "*.jpg" gives ".jpg".
        /// </summary>
        private static String mFolderFilter = "*.jpg;*.png;*.gIf;*.bmp";
        /// <summary>
        /// {0} is filled with the localized all-files label; the string follows the OpenFileDialog
        /// description|pattern pairing.
        /// </summary>
        private static String filter = "(*.jpg;*.png;*.gIf;*.bmp)|*.jpg;*.png;*.gIf;*.bmp|{0}(*.*)|*.*";
        private static String mFileFilter = string.Format(filter,Languages.Resources.AllFile);
        /// <summary>
        /// Rows currently shown in the grid; every close path clears it.
        /// </summary>
        private static FileContract mFileContract = new FileContract();
        /// <summary>
        /// The last confirmed selection; only Ok rewrites it, so it outlives the window for
        /// GetFileList and GetFileCount.
        /// </summary>
        private static FileContract mSelectedFiles = new FileContract();
        /// <summary>
        /// Set to true only by Ok; reset to false by the constructor and by both cancel paths.
        /// </summary>
        private static FileFolderResult fileFolderResult = new FileFolderResult();
        private static string fdbPath;
        /// <summary>
        /// Taken from GName2's visibility at click time and read later by the worker thread and by
        /// OnDone.
        /// </summary>
        private static bool isApkPage = false;
        /// <summary>
        /// Static so the worker thread can read FileNames and SafeFileNames after the dialog has
        /// closed.
        /// </summary>
        public static System.Windows.Forms.OpenFileDialog ofd;
        /// <summary>
        /// Scratch list that the worker fills and OnDone reads on the UI thread; each scan clears
        /// it first.
        /// </summary>
        private static List<FileItem> list = new List<FileItem>();
        #endregion
        /// <summary>
        /// instance
        /// </summary>
        /// <returns></returns>
        private static AddLocalFileWin GetInstance()
        {
            if (null != _instance)
            {
                _instance.Close();
                _instance = null;
            }

            if (null == _instance)
            {
                _instance = new AddLocalFileWin();
            }
            return _instance;
        }
        public AddLocalFileWin()
        {
            InitializeComponent();
            // Removing before adding keeps this window subscribed at most once to the static
            // event.
            GetFileInfoThread.OnDone -= new GetFileInfoThread.DoneHandler(OnDone);
            GetFileInfoThread.OnDone += new GetFileInfoThread.DoneHandler(OnDone);
            // Clears any true value left by an earlier dialog, so GetResult reflects only this
            // window.
            fileFolderResult.result = false;
            // On close, the handler is detached so later scans never call into a closed window,
            // and _instance is cleared only if it still refers to this window.
            this.Closed += (s, e) =>
            {
                GetFileInfoThread.OnDone -= new GetFileInfoThread.DoneHandler(OnDone);
                mFileContract.mFileList.Clear();
                if (_instance == this)
                {
                    _instance = null;
                }
            };
        }

        /// <summary>
        /// path is expected to start with Utils.SDCardPath; that prefix is replaced by "sdcard", so
        /// SDCardPath + "/DCIM" displays as CurrentAddedPath + "sdcard/DCIM". A shorter path makes
        /// Substring throw, and the catch logs it without showing the window.
        /// </summary>
        public static void ShowFileWin(string title, string hintText, string sizeText, String path = "",bool istemplatename = false)
        {
            try
            {
                AddLocalFileWin win = GetInstance();
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                
                win.WinTitle.Content = title;
                win.HintText.Content = hintText;
                if (istemplatename)
                {
                    win.GName.Visibility = Visibility.Collapsed;
                    win.GName2.Visibility = Visibility.Visible;
                }
                if (path != "")
                {
                    win.currentPath.Text = Languages.Resources.CurrentAddedPath + "sdcard" + path.Substring(Utils.SDCardPath.Length);
                }

                // Blocks until the window closes, after which callers read GetResult and
                // GetFileList.
                win.ShowDialog();
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("ShowCancelBox err:" + e.Message);
            }
        }
        /// <summary>
        /// Get selected files
        /// </summary>
        /// <returns></returns>
        public static int GetFileCount()
        {
            // Counts the last Ok selection; cancelling does not clear it, so callers check
            // GetResult first.
            return mSelectedFiles.mFileList.Count;
        }

        public static bool GetResult()
        {
            return fileFolderResult.result;
        }

        public static ObservableCollection<FileItem> GetFileList()
        {
            return mSelectedFiles.mFileList;
        }

        /// <summary>
        /// Applies to later folder scans in any window, since the field is static.
        /// </summary>
        public static void SetFolderFilter(String filter)
        {
            mFolderFilter = filter;
        }

        /// <summary>
        /// Takes an OpenFileDialog filter string and replaces the localized default for later file
        /// picks.
        /// </summary>
        public static void SetFileFilter(String filter)
        {

            mFileFilter = filter;
        }


        /// <summary>
        /// Select or Unselect all checkbox when start of manual Select and Unselect checkbox 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileDataGrid_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // The header checkbox is looked up once, as the first CheckBox found inside the grid.
            if (null == mSelectAllCB)
            {
                mSelectAllCB = UIHelper.TryFindChild<CheckBox>(this.mFileDataGrid);
            }
            if (null != mSelectAllCB)
            {
                // Keeps the header checkbox in step with the rows: deselecting any row while it is
                // checked unchecks it.
                if (true == mSelectAllCB.IsChecked)
                {
                    if (mFileDataGrid.SelectedItems.Count != mFileDataGrid.Items.Count)
                    {
                        mSelectAllCB.IsChecked = false;
                    }
                    return;
                }
            }
            // Selecting every row by hand checks the header box.
            if (null != mSelectAllCB)
            {
                if (mFileDataGrid.SelectedItems.Count == mFileDataGrid.Items.Count)
                {
                    mSelectAllCB.IsChecked = true;
                }
            }
        }
        #region cancel button
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Same teardown as Cancel_Button_Click: detach, mark the result false and empty the
            // grid list.
            GetFileInfoThread.OnDone -= new GetFileInfoThread.DoneHandler(OnDone);
            fileFolderResult.result = false;
            mFileContract.mFileList.Clear();
            
            this.Close();
            _instance = null;
        }

        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            // Detaching first means a scan that finishes after the window closes does not touch
            // it.
            GetFileInfoThread.OnDone -= new GetFileInfoThread.DoneHandler(OnDone);
            fileFolderResult.result = true;
            // The previous selection is replaced by the grid's currently selected rows.
            mSelectedFiles.mFileList.Clear();
            for (int k = 0; k < mFileDataGrid.SelectedItems.Count; k++)
            {
                mSelectedFiles.mFileList.Add((FileItem)mFileDataGrid.SelectedItems[k]);
            }
            // Only the working list is emptied; the FileItem objects remain referenced by
            // mSelectedFiles.
            mFileContract.mFileList.Clear();
            this.Close();
            _instance = null;
        }

        /*
         * Cancel button respond function
         * 
         * */
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            GetFileInfoThread.OnDone -= new GetFileInfoThread.DoneHandler(OnDone);
            fileFolderResult.result = false;
            mFileContract.mFileList.Clear();
            this.Close();
            _instance = null;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            // Captured before the folder browser opens, so the worker sees the mode that was
            // current at the click.
            isApkPage = GName2.Visibility == Visibility.Visible;
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fdbPath = fbd.SelectedPath;
                // false selects folder mode, in which the worker scans fdbPath.
                GetFileInfoThread thread = new GetFileInfoThread(false);
                thread.Start();
                // The wait indicator is hidden by OnDone once the worker signals completion.
                ProgressIndeterminate.ShowWaitProgress();
            }
        }

        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Multiselect = true;
            ofd.Filter = mFileFilter;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                isApkPage = GName2.Visibility == Visibility.Visible;
                // true selects file mode, in which the worker reads the files chosen in ofd.
                GetFileInfoThread thread = new GetFileInfoThread(true);
                thread.Start();
                ProgressIndeterminate.ShowWaitProgress();
            }
        }

        /// <summary>
        /// Invoked on a thread-pool thread through BeginInvoke, so Dispatcher.Invoke is needed
        /// before touching the grid. Items are merged without duplicates, ItemsSource is rebound,
        /// and the rows are selected according to the header checkbox.
        /// </summary>
        private void OnDone()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (FileItem apkinfo in list)
                    {
                        if (isApkPage)
                        {
                            // Converts the raw icon bytes into an image; when no icon was
                            // extracted, icon2 is null and ByteArrayToBitmapImage returns the
                            // default icon.
                            apkinfo.icon = ByteArrayToBitmapImage(apkinfo.icon2);
                        }
                        AddFileToList(apkinfo);
                    }
                    mFileDataGrid.ItemsSource = mFileContract.mFileList;
                    SelectAllDataRow();
                    ProgressIndeterminate.HideProgress();
                }));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("AddLocalFileWin-->OnDone err, err info:" + e);
            }
        }
        #endregion
        /// <summary>
        /// Worker that builds FileItem entries off the UI thread and announces completion through
        /// the static OnDone event shared by all instances.
        /// </summary>
        public class GetFileInfoThread
        {
            public delegate void DoneHandler();
            public static event DoneHandler OnDone;

            Thread mThread;
            /// <summary>
            /// true reads the files chosen in ofd; false recursively scans the folder in fdbPath.
            /// </summary>
            bool type;

            public GetFileInfoThread(bool t)
            {
                this.type = t;
            }

            public void Start()
            {
                mThread = new Thread(GetFileInfoThreadProc);
                mThread.Start();
            }

            public void Stop()
            {
                mThread.Abort();
            }

            /*
             * Get all files path
             * 
             * */
            private void GetFileInfoThreadProc()
            {
                try
                {
                    if (type)
                    {
                        GetFileInfoByFiles();
                    }
                    else
                    {
                        GetFileInfoByFolder(fdbPath);
                    }
                   if (OnDone != null)
			        {
                        // Each subscriber is started asynchronously on the thread pool; a failure
                        // to start one is logged and does not stop the others.
                        Delegate[] delArray = OnDone.GetInvocationList();
                        for (int i = 0; i < delArray.Length; i++)
                        {
                            try
                            {
                                ((DoneHandler)delArray[i]).BeginInvoke(null, null);
                            }
                            catch (Exception e)
                            {
                                MyDebug.WriteFile("DoneHandler, e=" + e, LogType.Normal);
                            }
                        }
                        
			        }
                }

               

                catch (Exception ep)
                {
                    MyDebug.WriteFile("ParseFolderThreadProc, e=" + ep, LogType.Normal);
                }
            }

            private void GetFileInfoByFiles()
            {
                // Reading from ofd here relies on the dialog having already returned OK.
                list.Clear();
                for(int i=0;i<ofd.FileNames.Length;i++)
                {
                    FileItem file = new FileItem();
                    // SafeFileNames and FileNames share indexes, so entry i pairs a bare name with
                    // its full path.
                    file.szName = ofd.SafeFileNames[i];
                    file.szPath = ofd.FileNames[i];
                    FileInfo fileinfo = new FileInfo(file.szPath);
                    // The stored extension has no dot: "photo.JPG" gives "JPG".
                    file.szExt = fileinfo.Extension.TrimStart('.');
                    file.szSize = fileinfo.Length;
                    if (isApkPage)
                    {
                        file = GetApkInfo(file);
                    }
                    list.Add(file);
                }
            }
            private void GetFileInfoByFolder(String folder)
            {
                list.Clear();
                DirectoryInfo dir = new DirectoryInfo(folder);
 				try
                {
                // Each pattern is searched recursively in turn. A three-letter extension pattern
                // can also match longer extensions such as ".jpgx", so the exact check below drops
                // those, comparing case-insensitively so "*.gIf" still matches ".GIF". Any
                // exception ends the scan but keeps the items already added, and OnDone still
                // fires.
                String[] mFilterGroup = mFolderFilter.Split(';');
                foreach (String filter in mFilterGroup)
                {                   
                    foreach (FileInfo fileInfo in dir.GetFiles(filter, SearchOption.AllDirectories))
                    {
                        if (fileInfo.Extension.ToUpper().Equals(filter.Substring(1).ToUpper()))
                        {
                            FileItem file = new FileItem();
                            file.szName = fileInfo.Name;
                            file.szPath = fileInfo.FullName;
                            file.szExt = fileInfo.Extension.Substring(1);
                            file.szSize = fileInfo.Length;
                            if (isApkPage)
                            {
                                file = GetApkInfo(file);
                            }
                            list.Add(file);
                        }
                    }

                }
                }
            catch (Exception ef)
            {
                MyDebug.WriteLine("listFile err:" + ef.Message);
            }
            }

            /// <summary>
            /// Run aapt on an apk and return its output.
            /// </summary>
            /// <param name="command"></param>
            /// <returns></returns>
            private string RunCommand(String command)
            {
                // Launches aapt with Constant.AAPTCMD followed by the quoted apk path, and returns
                // its whole standard output decoded as UTF-8.
                Process p = Process.Start(new ProcessStartInfo(
                    "\"" + Constant.AAPT_PATH + "\"", Constant.AAPTCMD+"\""+command + "\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    StandardOutputEncoding = Encoding.UTF8,
                    RedirectStandardOutput = true
                });
                return p.StandardOutput.ReadToEnd();
            }

            private FileItem GetApkInfo(FileItem file)
            {
                try
                {
                    // Per-device folder where the icon entry is extracted temporarily.
                    String dir = Path.Combine(Constant.BRIVERIA_DIR_PATH, Utils.DeviceNameSerial);
                    String str = RunCommand(file.szPath);
                    if (!string.IsNullOrEmpty(str))
                    {
                        string[] cStrZ1 = str.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        String iconpath = "";
                        foreach (string s in cStrZ1)
                        {
                            // Only the first icon= line is used, and the value must run to the
                            // line end inside quotes: for "icon='res/a.png'", the start is 0+6 and
                            // the length is 16-7-0=9, giving "res/a.png".
                            if(s.IndexOf("icon=")!=-1 && "".Equals(iconpath))
                            {
                                iconpath = s.Substring(s.IndexOf("icon") + 6, s.Length - 7 - s.IndexOf("icon"));
                            }
                            else if (s.IndexOf("application-label:") != -1 && file.apkName==null)
                            {
                                // Skips the label prefix and its opening quote, then drops the
                                // closing quote: "application-label:'Cam'" (23 chars) gives start
                                // 19, length 3, "Cam".
                                file.apkName = s.Substring(s.IndexOf("application-label:") + 19, s.Length - 20 - s.IndexOf("application-label:"));
                            }
                            else if (s.IndexOf("versionName=") != -1 && file.apkVersion == null)
                            {
                                // Takes the value between versionName=' and its closing quote;
                                // other fields may follow it on the line.
                                file.apkVersion = Languages.Resources.Version + " " + s.Substring(s.IndexOf("versionName=") + 13).Split('\'')[0];
                            }
                        }
                        // Extraction happens only if iconpath resolves inside dir. An empty
                        // iconpath resolves to dir itself, which lacks the trailing separator, so
                        // it is skipped.
                        if (IsInsideFolder(dir, iconpath))
                        {
                            using (ZipFile zip = ZipFile.Read(file.szPath))
                            {
                                // The entry keeps its relative path, so the file lands at
                                // dir/iconpath, where it is read back next.
                                zip[iconpath].Extract(dir);
                            }
                            file.icon2 = GetPictureData(Path.Combine(dir, iconpath));
                            // Removes the extracted res subtree once the bytes are in memory; this
                            // matches icon paths beginning with "res".
                            Directory.Delete(Path.Combine(dir, "res"),true);
                        }
                    }
                    else
                    {
                        // With no aapt output, the file name stands in for the label and the
                        // version is shown as unknown.
                        file.apkName = file.szName;
                        file.apkVersion = Languages.Resources.Version + " " + Languages.Resources.UnKnown;
                    }
                    return file;
                }
                catch (Exception ex)
                {
                    // Returns the item with whatever fields were filled before the error.
                    MyDebug.WriteLine("GetApkInfo err:" + ex.Message);
                    return file;
                }

                
            } 

            /// <summary>
            /// Both paths are made absolute, and the base gets a trailing separator, so "C:\ab"
            /// does not count as inside "C:\a". With base "C:\x", "..\y\i.png" resolves to
            /// "C:\y\i.png" and is rejected.
            /// </summary>
            private static bool IsInsideFolder(string baseDir, string relativePath)
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string target = Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(baseDir) ? "." : baseDir, relativePath));
                return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Reads the whole file into a buffer sized to the stream length.
            /// </summary>
            public byte[] GetPictureData(string imagepath)
            {
                FileStream fs = new FileStream(imagepath, FileMode.Open);//根据Byte[]来获取文件，就用FileStream
                byte[] byData = new byte[fs.Length];//创建ByData[]
                fs.Read(byData, 0, byData.Length);//读取图片内容到byData中
                fs.Close();
                return byData;
            }
        }
        /// <summary>
        /// Decodes at 72×72 pixels; null or undecodable bytes fall back to the packaged default APK
        /// icon.
        /// </summary>
        public BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;
            try
            {
                 bmp = new BitmapImage();
                 bmp.BeginInit();
                 bmp.DecodePixelHeight = 72;
                 bmp.DecodePixelWidth = 72;
                 bmp.StreamSource = new MemoryStream(byteArray);
                 bmp.EndInit();
             }
            catch (Exception ex)
            {
                bmp = new BitmapImage(new Uri("pack://application:,,,/resources/apkdefult_icon.png"));
                MyDebug.WriteLine("apk ByteArrayToBitmapImage 4 err:" + ex.Message);
            }
            return bmp;
        }

        /// <summary>
        /// select all data row
        /// </summary>
        private void SelectAllDataRow()
        {
            // mSelectAllRow stays null until the header is clicked, so new rows start fully
            // selected; after a click, rows follow its checked state.
            if (null != mSelectAllRow)
            {
                if (true == mSelectAllRow.IsChecked)
                {
                    mFileDataGrid.SelectAll();
                    return;
                }
            }
            if (null == mSelectAllRow)
            {
                mFileDataGrid.SelectAll();
            }
            else
            {
                mFileDataGrid.UnselectAll();
            }
        }

        /// <summary>
        /// add file to list
        /// </summary>
        /// <param name="fi"></param>
        private void AddFileToList(FileItem fi)
        {
            // Duplicates are detected by exact, case-sensitive path comparison, and the entry
            // already in the list is kept.
            if (0 == mFileContract.mFileList.Count)
            {
                mFileContract.mFileList.Add(fi);
                return;
            }
            bool same = false;
            for (int i = 0; i < mFileContract.mFileList.Count; i++)
            {
                if (fi.szPath == mFileContract.mFileList[i].szPath)
                {
                    same = true;
                }
            }
            if (!same)
            {
                mFileContract.mFileList.Add(fi);
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // The clicked header checkbox is remembered so SelectAllDataRow can apply its state
            // after later scans.
            mSelectAllRow = (CheckBox)sender;
            if (null != mSelectAllRow)
            {
                if (true == mSelectAllRow.IsChecked)
                {
                    mFileDataGrid.SelectAll();
                    return;
                }
            }
            if (null != mSelectAllRow)
            {
                if (false == mSelectAllRow.IsChecked)
                {
                    mFileDataGrid.UnselectAll();
                }
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Pressing the left button within the top 40 pixels drags the borderless window.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }
    }
}
