/*
 * Hosts one page per category in a single frame and switches between them from a side menu. The
 * scan window and device info passed to the constructor or SetParam decide which menus are enabled
 * and whether the SMS entry is shown. The eight pages are created once in InitWnd and reused on
 * every tab click. Closing goes through CloseWnd, which empties the temp folder and cache and
 * closes the scan window; bIsWndClose stops the Closed event from running it a second time.
 * ReSelectDevice instead hands control back to the scan window, detaching page handlers and
 * resetting page data before this window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DesktopAppWPF.Common;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Controls;
using DesktopAppWPF.Pages;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Common.NativeWin32;
using System.Windows.Forms;
using DesktopAppWPF.Languages;

namespace DesktopAppWPF
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Values start at 1. mCurrentPage holds one of them, and only NavOrAddHandleToHome reads
        /// it, to tell whether the home page is already showing.
        /// </summary>
        private enum PagesEnum
        {
            HomePage = 1,
            CalendarPage,
            ContactsPage,
            MessagePage,
            AppPage,
            MusicPage,
            VideosPage,
            PicsPage,
            BackupPage,
            RestorePage,
		    FMPage,             
            UnknowPage,
        }

        #region private fileds
        public static bool bIsExportOpen = false;
        public static string mExportOpenPath = "";
        /// <summary>
        /// Starts as UnknowPage even though InitWnd shows the home page, so until Home_Click runs,
        /// NavOrAddHandleToHome navigates to home instead of re-adding its handlers.
        /// </summary>
        private PagesEnum mCurrentPage = PagesEnum.UnknowPage;
        /// <summary>
        /// Primary screen width in pixels above which a maximized window gets the LARGE_THICK side
        /// margins on the frame; see SetMainFrameMargin.
        /// </summary>
        private const int SCREEN_WIDTH = 1280;

        private static Thickness LARGE_THICK = new Thickness(8,0,8,0);
        private static Thickness DEFAULT_THICK = new Thickness(0,0,0,0);

        private HomePage mHomePage;
        private CalendarPage mCalendarPage;
        private ContactsPage mContactsPage;
        private MessagePage mMessagePage;
        private ApplicationPage mAppPage;
        private MusicPage mMusicPage;
        private VideosPage mVideosPage;
        private PicsPage mPicsPage;
        private GuideWindow mGuideWindow = null;
       
        /// <summary>
        /// Height of the top band in which a left-button drag moves the window and a double click
        /// toggles maximize.
        /// </summary>
        private int nTitleHeight = 50;      //the height of the title
        /// <summary>
        /// CloseButton_Click and ReSelectDevice set this to true before they close the window, so
        /// MainWindow_Closed skips CloseWnd; any other close leaves it false and CloseWnd runs from
        /// the Closed event.
        /// </summary>
        private bool bIsWndClose;

        //Resource to display main body
        private ScanDeviceWnd mScanDeviceWnd = null;
        private SysInfoClass mSystemInfo    = null;
        private System.Drawing.Rectangle mScreenRect;
        /// <summary>
        /// Maximize toggle state; only MaximizeButton_Click changes it in this code, and
        /// SetMainFrameMargin reads it.
        /// </summary>
        private bool bIsMaximize = false;
        #endregion

        #region constructor

        /// <summary>
        /// The fields are assigned before InitWnd runs, so HomePage is built with the given device
        /// info. InitWnd leaves the category menus disabled and HideOtherMenu(true) then enables
        /// them; the parameterless constructor skips that step, so its menus stay disabled.
        /// </summary>
        public MainWindow(Window wnd, SysInfoClass si)
        {
            this.mScanDeviceWnd = (ScanDeviceWnd)wnd;
            this.mSystemInfo = si;

            this.InitWnd();
            this.HideOtherMenu(true);
            this.ShowSMS(si.supportSMS);
            Common.Utils.bSupportBckup = si.supportBackup;
            this.bIsWndClose = false;
        }

        /// <summary>
        /// Swaps in a new scan window and device info for an existing window and refreshes only the
        /// home page; menu enabling and SMS visibility are not redone here.
        /// </summary>
        public void SetParam(Window wnd, SysInfoClass si)
        {
            this.mScanDeviceWnd = (ScanDeviceWnd)wnd;
            this.mSystemInfo = si;
            this.mHomePage.InitAndShowDeviceInfo(si);
        }

        public MainWindow()
        {
            InitWnd();
        }

        private void InitWnd()
        {
            // InitializeComponent must run first because it creates the named controls (mHome,
            // mMainFrm, mVersion) that the following lines use.
            InitializeComponent();
            OperatingSystem OS=Environment.OSVersion;

			if(OS.Version.Minor>0)
            {
                Uri turi = new Uri("pack://application:,,,/pctool.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(turi);
            }

            this.mHome.SetBtStatus(true);
            // Pages are built once and kept in fields, so switching tabs reuses the same instances
            // along with whatever they have already loaded.
            this.mHomePage = new HomePage(mSystemInfo);
            this.mCalendarPage = new CalendarPage();
            this.mContactsPage = new ContactsPage();
            this.mMessagePage = new MessagePage();
            this.mAppPage = new ApplicationPage();
            this.mMusicPage = new MusicPage();
            this.mVideosPage = new VideosPage();
            this.mPicsPage = new PicsPage();
            HideOtherMenu(false);
            // Shows home without setting mCurrentPage.
            this.mMainFrm.Navigate(this.mHomePage); //show home

            MaximizeHelper.RepairWindowBehavior(this);
             string s = Assembly.GetExecutingAssembly().GetName().Version.ToString();
             mVersion.Content = Languages.Resources.Version + ' ' + s;
             Utils.AppVersion = s;
                
        }
        #endregion

        #region private methods

        /// <summary>
        /// true enables and false disables the seven category menus; mHome is not touched, so home
        /// stays reachable either way.
        /// </summary>
        public void HideOtherMenu(bool enable)
        {
            this.mCalendar.IsEnabled = enable;
            this.mContacts.IsEnabled = enable;
            this.mSMS.IsEnabled = enable;
            this.mApps.IsEnabled = enable;
            this.mMusics.IsEnabled = enable;
            this.mVideos.IsEnabled = enable;
            this.mPics.IsEnabled = enable;
        }

        /// <summary>
        /// true shows mSMS, hides the mSMSDis placeholder and gives griditem3 the width of
        /// griditem2. false swaps the two and sets griditem3 to zero width, so the hidden entry
        /// takes no space.
        /// </summary>
        public void ShowSMS(bool bIsHidden)
        {
            if (bIsHidden)
            {
                this.mSMS.Visibility = Visibility.Visible;
                this.mSMSDis.Visibility = System.Windows.Visibility.Hidden;
                this.griditem3.Width = this.griditem2.Width;
            }
            else
            {
                this.mSMS.Visibility = System.Windows.Visibility.Hidden;
                this.mSMSDis.Visibility = Visibility.Visible;
                this.griditem3.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Runs on every close; the flag check keeps CloseWnd from running again after
        /// CloseButton_Click or ReSelectDevice.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (!bIsWndClose)
            {
                CloseWnd();
            }
        }

        private void MainWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only a left-button move inside the top nTitleHeight units starts DragMove: with a
            // height of 50, Y=30 drags and Y=60 does not.
            if (e.LeftButton == MouseButtonState.Pressed)
                if (e.GetPosition(this).Y < nTitleHeight)
                    this.DragMove();
        }

        private void MainWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            if ((p.Y > 0) && (p.Y < nTitleHeight))
            {
                // MouseButtonEventArgs derives from RoutedEventArgs, so it can be passed straight
                // to the maximize handler.
                MaximizeButton_Click(sender, e);
            }
        }

        public void CloseWnd()
        {
            // Steps run in order: empty the temp folder, clear the cache, close the guide, then
            // mark the scan window for closing and close it. Nulling mScanDeviceWnd makes a repeat
            // call skip the scan window step; mGuideWindow stays assigned.
            Utils.EmputyTempDir(Constant.TEMP_DIR_PATH);
            CacheManager.Instance.Clear();
            if (mGuideWindow != null)
            {
                mGuideWindow.GuidePageClose();
            }

            if(mScanDeviceWnd != null)
            {
                this.mScanDeviceWnd.SetClose(true);
                this.mScanDeviceWnd.CloseWnd();
                this.mScanDeviceWnd = null;
            }
        }

        #region EventHandler

        /// <summary>
        /// The flag is set before closing so the Closed event does not repeat CloseWnd after this
        /// handler has run it.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Boolean bclose = false;
            
            // Cancel exit if data is transporting.
            if (!TcpSendThread.IsConnected())
            {
                bclose = true;
            }
            else
            {
                MyMessageBox.ShowOkCancelMsgBox(Languages.Resources.Exit,string.Format(Languages.Resources.CloseMainWindow), true);
                if (MyMessageBox.mbr == MessageBoxResult.OK)
                {
                    bclose = true;
                }
            }

            if (bclose)
            {
                this.bIsWndClose = true;
                this.CloseWnd();
                this.Close();
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts on Application.Current.MainWindow rather than on this instance.
            System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
            System.Windows.Application.Current.MainWindow.WindowStyle = WindowStyle.None;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.bIsMaximize)
            {
                this.bIsMaximize = true;
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Maximized;
                this.MaximizeButton2.Visibility = Visibility.Visible;
                this.MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.bIsMaximize = false;
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
                this.MaximizeButton2.Visibility = Visibility.Collapsed;
                this.MaximizeButton.Visibility = Visibility.Visible;
            }

            // The frame height follows the window height less a fixed 157 units; a window height
            // of 757 gives a 600 frame.
            this.mMainFrm.Height = this.Height  - 157;
        }

        private void GuideButton_Click(object sender, RoutedEventArgs e)
        {
            // Any open guide is closed and replaced, so mGuideWindow tracks at most one guide.
            if (mGuideWindow != null)
            {
                mGuideWindow.Close();
                mGuideWindow = null;
            }

            string sType = "";
            // When a button raises this, the sender is a control, the cast throws and sType stays
            // empty. OpenHelpWin passes a string, so there the cast yields the guide type.
            try
            {
                sType = (string)sender;
            }
            catch
            { }

            mGuideWindow = new GuideWindow(Utils.bIsUsb, sType);
            mGuideWindow.Owner = System.Windows.Application.Current.MainWindow;
            mGuideWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            mGuideWindow.Show();
            // The owner is set only so CenterOwner can position the guide at Show. Clearing it
            // afterwards leaves the guide unowned, so it is not minimized or closed with the main
            // window.
            mGuideWindow.Owner = null;
        }

        public void OpenHelpWin(string type)
        {
            GuideButton_Click(type, null);
        }

        private void ResetMenuBtStatus()
        {
            // Clears the selected state of all eight menu buttons.
            this.mHome.SetBtStatus(false);
            this.mCalendar.SetBtStatus(false);
            this.mContacts.SetBtStatus(false);
            this.mSMS.SetBtStatus(false);
            this.mApps.SetBtStatus(false);
            this.mMusics.SetBtStatus(false);
            this.mVideos.SetBtStatus(false);
            this.mPics.SetBtStatus(false);
        }

        public void ResetGet()
        {
            // Has every category page except home reset its own fetched state, then clears the
            // shared cache.
            mCalendarPage.ResetGet();
            mContactsPage.ResetGet();
            mMessagePage.ResetGet();
            mAppPage.ResetGet();
            mMusicPage.ResetGet();
            mVideosPage.ResetGet();
            mPicsPage.ResetGet();
            CacheManager.Instance.Clear();
        }

        public void ReSelectDevice()
        {
            // The flag stops MainWindow_Closed from calling CloseWnd, which would close the scan
            // window that is being shown again. The scan window becomes the application main
            // window and is made visible before handlers are removed, pages reset and this window
            // closed.
            this.bIsWndClose = true;
            this.mHomePage.CloseTimer();
            System.Windows.Application.Current.MainWindow = this.mScanDeviceWnd;
            this.mScanDeviceWnd.Visibility = Visibility.Visible;
            this.RemoveAllPagesHandle();
            this.ResetGet();
            mScanDeviceWnd.ReSelectDevice();
            this.Close();
        }

        public void RemoveAllPagesHandle()
        {
            // Detaches handlers from all eight pages; NavOrAddHandleToHome re-adds the home page's
            // handlers when home is already current.
            mHomePage.OnRemoveHandle();
            mCalendarPage.OnRemoveHandle();
            mContactsPage.OnRemoveHandle();
            mMessagePage.OnRemoveHandle();
            mAppPage.OnRemoveHandle();
            mMusicPage.OnRemoveHandle();
            mVideosPage.OnRemoveHandle();
            mPicsPage.OnRemoveHandle();
        }

        public void NavOrAddHandleToHome()
        {
            // Neither branch changes mCurrentPage or the tab label.
            if (mCurrentPage == PagesEnum.HomePage)
            {
                mHomePage.AddEventHandle();
            }
            else
            {
                HideAllLines();
                mHomeLine.Visibility = Visibility.Visible;
                mMainFrm.Navigate(mHomePage);
            }
        }

        private void HideAllLines()
        {
            // Hides the underline marker of every menu item; each click handler then shows only
            // its own.
            this.mHomeLine.Visibility = Visibility.Hidden;
            this.mCalendarLine.Visibility = Visibility.Hidden;
            this.mContactLine.Visibility = Visibility.Hidden;
            this.mMsgLine.Visibility = Visibility.Hidden;
            this.mAppLine.Visibility = Visibility.Hidden;
            this.mVideoLine.Visibility = Visibility.Hidden;
            this.mPicLine.Visibility = Visibility.Hidden;
            this.mMusicLine.Visibility = Visibility.Hidden;
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            // Each tab handler follows the same order: record the page, set the tab label, move
            // the underline, then navigate the frame to the stored page instance.
            mCurrentPage = PagesEnum.HomePage;
            this.mMenuTabName.Content = Languages.Resources.Home;
            HideAllLines();
            mHomeLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mHomePage);
        }

        private void Calendar_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.CalendarPage;
            this.mMenuTabName.Content = Languages.Resources.Calendar;
            HideAllLines();
            mCalendarLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mCalendarPage);
        }

        private void Contacts_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.ContactsPage;
            this.mMenuTabName.Content = Languages.Resources.Contacts;
            HideAllLines();
            mContactLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mContactsPage);
        }

        private void SMS_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.MessagePage;
            this.mMenuTabName.Content = Languages.Resources.SMS;
            HideAllLines();
            mMsgLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mMessagePage);
        }

        private void Apps_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.AppPage;
            this.mMenuTabName.Content = Languages.Resources.Application;
            HideAllLines();
            mAppLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mAppPage);
        }

        private void Videos_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.VideosPage;
            this.mMenuTabName.Content = Languages.Resources.Video;
            HideAllLines();
            mVideoLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mVideosPage);
        }

        private void Musics_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.MusicPage;
            this.mMenuTabName.Content = Languages.Resources.Music;
            HideAllLines();
            mMusicLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mMusicPage);
        }

        private void Pics_Click(object sender, RoutedEventArgs e)
        {
            mCurrentPage = PagesEnum.PicsPage;
            this.mMenuTabName.Content = Languages.Resources.Picture;
            HideAllLines();
            mPicLine.Visibility = Visibility.Visible;
            mMainFrm.Navigate(mPicsPage);
        }

        private void SetMainFrameMargin()
        {
            // The margin is reset to zero each time and widened only when the window is maximized
            // and the primary screen is wider than SCREEN_WIDTH. A 1920-wide screen gives 8,0,8,0;
            // a 1280-wide screen keeps zero, because the comparison is strict.
            mMainFrm.Margin = DEFAULT_THICK;
            if (this.bIsMaximize)
            {
                this.mScreenRect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                if (mScreenRect.Width > SCREEN_WIDTH)
                {
                    mMainFrm.Margin = LARGE_THICK;
                }
            }
        }


        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the margin on every size change, including maximize and restore.
            this.SetMainFrameMargin();
        }
        #endregion

        [DllImport(@"Kernel32.dll", EntryPoint = "GetCommandLine")]
        private static extern string GetCommandLine();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern MessageBoxResult MessageBox(IntPtr hWnd, string text, string caption, int options);

        #endregion

    }
}
