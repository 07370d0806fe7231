namespace DesktopAppWPF.Languages {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DesktopAppWPF.Languages.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboveFolderNotCorrectBrowsing {
            get {
                return ResourceManager.GetString("AboveFolderNotCorrectBrowsing", resourceCulture);
            }
        }
        
        public static string AcceptConnectAndGetInfo {
            get {
                return ResourceManager.GetString("AcceptConnectAndGetInfo", resourceCulture);
            }
        }
        
        public static string Account {
            get {
                return ResourceManager.GetString("Account", resourceCulture);
            }
        }
        
        public static string AddContact {
            get {
                return ResourceManager.GetString("AddContact", resourceCulture);
            }
        }
        
        public static string AddFav {
            get {
                return ResourceManager.GetString("AddFav", resourceCulture);
            }
        }
        
        public static string AddFile {
            get {
                return ResourceManager.GetString("AddFile", resourceCulture);
            }
        }
        
        public static string AddFolder {
            get {
                return ResourceManager.GetString("AddFolder", resourceCulture);
            }
        }
        
        public static string AddGroup {
            get {
                return ResourceManager.GetString("AddGroup", resourceCulture);
            }
        }
        
        public static string AddLocalMusic {
            get {
                return ResourceManager.GetString("AddLocalMusic", resourceCulture);
            }
        }
        
        public static string AddLocalMusicInfo {
            get {
                return ResourceManager.GetString("AddLocalMusicInfo", resourceCulture);
            }
        }
        
        public static string AddLocalPic {
            get {
                return ResourceManager.GetString("AddLocalPic", resourceCulture);
            }
        }
        
        public static string AddLocalPicInfo {
            get {
                return ResourceManager.GetString("AddLocalPicInfo", resourceCulture);
            }
        }
        
        public static string AddLocalVideo {
            get {
                return ResourceManager.GetString("AddLocalVideo", resourceCulture);
            }
        }
        
        public static string AddLocalVideoInfo {
            get {
                return ResourceManager.GetString("AddLocalVideoInfo", resourceCulture);
            }
        }
        
        public static string AddOtherContactInfo {
            get {
                return ResourceManager.GetString("AddOtherContactInfo", resourceCulture);
            }
        }
        
        public static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        public static string Addressee {
            get {
                return ResourceManager.GetString("Addressee", resourceCulture);
            }
        }
        
        public static string AddToContact {
            get {
                return ResourceManager.GetString("AddToContact", resourceCulture);
            }
        }
        
        public static string AddToGroups {
            get {
                return ResourceManager.GetString("AddToGroups", resourceCulture);
            }
        }
        
        public static string AIM {
            get {
                return ResourceManager.GetString("AIM", resourceCulture);
            }
        }
        
        public static string Album {
            get {
                return ResourceManager.GetString("Album", resourceCulture);
            }
        }
        
        public static string AllAccount {
            get {
                return ResourceManager.GetString("AllAccount", resourceCulture);
            }
        }
        
        public static string AllBackup {
            get {
                return ResourceManager.GetString("AllBackup", resourceCulture);
            }
        }
        
        public static string AllCancel {
            get {
                return ResourceManager.GetString("AllCancel", resourceCulture);
            }
        }
        
        public static string AllContact {
            get {
                return ResourceManager.GetString("AllContact", resourceCulture);
            }
        }
        
        public static string AllFile {
            get {
                return ResourceManager.GetString("AllFile", resourceCulture);
            }
        }
        
        public static string AllMMS {
            get {
                return ResourceManager.GetString("AllMMS", resourceCulture);
            }
        }
        
        public static string AllMusic {
            get {
                return ResourceManager.GetString("AllMusic", resourceCulture);
            }
        }
        
        public static string AllPictures {
            get {
                return ResourceManager.GetString("AllPictures", resourceCulture);
            }
        }
        
        public static string AllProgress {
            get {
                return ResourceManager.GetString("AllProgress", resourceCulture);
            }
        }
        
        public static string AllSelect {
            get {
                return ResourceManager.GetString("AllSelect", resourceCulture);
            }
        }
        
        public static string AllSMS {
            get {
                return ResourceManager.GetString("AllSMS", resourceCulture);
            }
        }
        
        public static string AllVideos {
            get {
                return ResourceManager.GetString("AllVideos", resourceCulture);
            }
        }
        
        public static string ApIsRunning {
            get {
                return ResourceManager.GetString("ApIsRunning", resourceCulture);
            }
        }
        
        public static string ApkFile {
            get {
                return ResourceManager.GetString("ApkFile", resourceCulture);
            }
        }
        
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        public static string ApplicationMgr {
            get {
                return ResourceManager.GetString("ApplicationMgr", resourceCulture);
            }
        }
        
        public static string AppMove {
            get {
                return ResourceManager.GetString("AppMove", resourceCulture);
            }
        }
        
        public static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }
        
        public static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }
        
        public static string AreYouSureDeleteThem {
            get {
                return ResourceManager.GetString("AreYouSureDeleteThem", resourceCulture);
            }
        }
        
        public static string AreYouSureUninstallApk {
            get {
                return ResourceManager.GetString("AreYouSureUninstallApk", resourceCulture);
            }
        }
        
        public static string AreYouSureUninstallApk2 {
            get {
                return ResourceManager.GetString("AreYouSureUninstallApk2", resourceCulture);
            }
        }
        
        public static string AssignPath {
            get {
                return ResourceManager.GetString("AssignPath", resourceCulture);
            }
        }
        
        public static string AssignPath1 {
            get {
                return ResourceManager.GetString("AssignPath1", resourceCulture);
            }
        }
        
        public static string Assistant {
            get {
                return ResourceManager.GetString("Assistant", resourceCulture);
            }
        }
        
        public static string AvailableSpace {
            get {
                return ResourceManager.GetString("AvailableSpace", resourceCulture);
            }
        }
        
        public static string Backup {
            get {
                return ResourceManager.GetString("Backup", resourceCulture);
            }
        }
        
        public static string BackupingAppDatas {
            get {
                return ResourceManager.GetString("BackupingAppDatas", resourceCulture);
            }
        }
        
        public static string BackupingApps {
            get {
                return ResourceManager.GetString("BackupingApps", resourceCulture);
            }
        }
        
        public static string BackupingCalendar {
            get {
                return ResourceManager.GetString("BackupingCalendar", resourceCulture);
            }
        }
        
        public static string BackupingCalllog {
            get {
                return ResourceManager.GetString("BackupingCalllog", resourceCulture);
            }
        }
        
        public static string BackupingContact {
            get {
                return ResourceManager.GetString("BackupingContact", resourceCulture);
            }
        }
        
        public static string BackupingDesktop {
            get {
                return ResourceManager.GetString("BackupingDesktop", resourceCulture);
            }
        }
        
        public static string BackupingMms {
            get {
                return ResourceManager.GetString("BackupingMms", resourceCulture);
            }
        }
        
        public static string BackupingMsg {
            get {
                return ResourceManager.GetString("BackupingMsg", resourceCulture);
            }
        }
        
        public static string BackupingPleaseWait {
            get {
                return ResourceManager.GetString("BackupingPleaseWait", resourceCulture);
            }
        }
        
        public static string BackupingSdData {
            get {
                return ResourceManager.GetString("BackupingSdData", resourceCulture);
            }
        }
        
        public static string BackupIsNotFull {
            get {
                return ResourceManager.GetString("BackupIsNotFull", resourceCulture);
            }
        }
        
        public static string BackupSetting {
            get {
                return ResourceManager.GetString("BackupSetting", resourceCulture);
            }
        }
        
        public static string BackupSetting1 {
            get {
                return ResourceManager.GetString("BackupSetting1", resourceCulture);
            }
        }
        
        public static string BackupSuccess {
            get {
                return ResourceManager.GetString("BackupSuccess", resourceCulture);
            }
        }
        
        public static string BackupTime {
            get {
                return ResourceManager.GetString("BackupTime", resourceCulture);
            }
        }
        
        public static string BackupWarnning {
            get {
                return ResourceManager.GetString("BackupWarnning", resourceCulture);
            }
        }
        
        public static string BatteryInfo {
            get {
                return ResourceManager.GetString("BatteryInfo", resourceCulture);
            }
        }
        
        public static string BatteryStatus {
            get {
                return ResourceManager.GetString("BatteryStatus", resourceCulture);
            }
        }
        
        public static string Browser {
            get {
                return ResourceManager.GetString("Browser", resourceCulture);
            }
        }
        
        public static string Cable {
            get {
                return ResourceManager.GetString("Cable", resourceCulture);
            }
        }
        
        public static string Calendar {
            get {
                return ResourceManager.GetString("Calendar", resourceCulture);
            }
        }
        
        public static string CalendarAccount {
            get {
                return ResourceManager.GetString("CalendarAccount", resourceCulture);
            }
        }
        
        public static string CalendarAll {
            get {
                return ResourceManager.GetString("CalendarAll", resourceCulture);
            }
        }
        
        public static string CalendarAllDay {
            get {
                return ResourceManager.GetString("CalendarAllDay", resourceCulture);
            }
        }
        
        public static string CalendarAttendee {
            get {
                return ResourceManager.GetString("CalendarAttendee", resourceCulture);
            }
        }
        
        public static string CalendarBusy {
            get {
                return ResourceManager.GetString("CalendarBusy", resourceCulture);
            }
        }
        
        public static string CalendarDay {
            get {
                return ResourceManager.GetString("CalendarDay", resourceCulture);
            }
        }
        
        public static string CalendarDescription {
            get {
                return ResourceManager.GetString("CalendarDescription", resourceCulture);
            }
        }
        
        public static string CalendarEnd {
            get {
                return ResourceManager.GetString("CalendarEnd", resourceCulture);
            }
        }
        
        public static string CalendarExpired {
            get {
                return ResourceManager.GetString("CalendarExpired", resourceCulture);
            }
        }
        
        public static string CalendarFree {
            get {
                return ResourceManager.GetString("CalendarFree", resourceCulture);
            }
        }
        
        public static string CalendarFrom {
            get {
                return ResourceManager.GetString("CalendarFrom", resourceCulture);
            }
        }
        
        public static string CalendarHour {
            get {
                return ResourceManager.GetString("CalendarHour", resourceCulture);
            }
        }
        
        public static string CalendarIndex {
            get {
                return ResourceManager.GetString("CalendarIndex", resourceCulture);
            }
        }
        
        public static string CalendarIsAllDay {
            get {
                return ResourceManager.GetString("CalendarIsAllDay", resourceCulture);
            }
        }
        
        public static string CalendarLocation {
            get {
                return ResourceManager.GetString("CalendarLocation", resourceCulture);
            }
        }
        
        public static string CalendarMinute {
            get {
                return ResourceManager.GetString("CalendarMinute", resourceCulture);
            }
        }
        
        public static string CalendarNoAccount {
            get {
                return ResourceManager.GetString("CalendarNoAccount", resourceCulture);
            }
        }
        
        public static string CalendarNoAccount1 {
            get {
                return ResourceManager.GetString("CalendarNoAccount1", resourceCulture);
            }
        }
        
        public static string CalendarNoRule {
            get {
                return ResourceManager.GetString("CalendarNoRule", resourceCulture);
            }
        }
        
        public static string CalendarNotAllDay {
            get {
                return ResourceManager.GetString("CalendarNotAllDay", resourceCulture);
            }
        }
        
        public static string CalendarPleaseSelectDeleteFile {
            get {
                return ResourceManager.GetString("CalendarPleaseSelectDeleteFile", resourceCulture);
            }
        }
        
        public static string CalendarPleaseSelectExportItem {
            get {
                return ResourceManager.GetString("CalendarPleaseSelectExportItem", resourceCulture);
            }
        }
        
        public static string CalendarPrivacy {
            get {
                return ResourceManager.GetString("CalendarPrivacy", resourceCulture);
            }
        }
        
        public static string CalendarPrivacyDefault {
            get {
                return ResourceManager.GetString("CalendarPrivacyDefault", resourceCulture);
            }
        }
        
        public static string CalendarPrivacyPrivate {
            get {
                return ResourceManager.GetString("CalendarPrivacyPrivate", resourceCulture);
            }
        }
        
        public static string CalendarPrivacyPublic {
            get {
                return ResourceManager.GetString("CalendarPrivacyPublic", resourceCulture);
            }
        }
        
        public static string CalendarReminder {
            get {
                return ResourceManager.GetString("CalendarReminder", resourceCulture);
            }
        }
        
        public static string CalendarRepeat {
            get {
                return ResourceManager.GetString("CalendarRepeat", resourceCulture);
            }
        }
        
        public static string CalendarRrule {
            get {
                return ResourceManager.GetString("CalendarRrule", resourceCulture);
            }
        }
        
        public static string CalendarRuleDay {
            get {
                return ResourceManager.GetString("CalendarRuleDay", resourceCulture);
            }
        }
        
        public static string CalendarRuleMonth {
            get {
                return ResourceManager.GetString("CalendarRuleMonth", resourceCulture);
            }
        }
        
        public static string CalendarRuleMonthFirst {
            get {
                return ResourceManager.GetString("CalendarRuleMonthFirst", resourceCulture);
            }
        }
        
        public static string CalendarRuleMonthFouth {
            get {
                return ResourceManager.GetString("CalendarRuleMonthFouth", resourceCulture);
            }
        }
        
        public static string CalendarRuleMonthRi {
            get {
                return ResourceManager.GetString("CalendarRuleMonthRi", resourceCulture);
            }
        }
        
        public static string CalendarRuleMonthSecond {
            get {
                return ResourceManager.GetString("CalendarRuleMonthSecond", resourceCulture);
            }
        }
        
        public static string CalendarRuleMonthThird {
            get {
                return ResourceManager.GetString("CalendarRuleMonthThird", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeek {
            get {
                return ResourceManager.GetString("CalendarRuleWeek", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekFri {
            get {
                return ResourceManager.GetString("CalendarRuleWeekFri", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekMon {
            get {
                return ResourceManager.GetString("CalendarRuleWeekMon", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekSat {
            get {
                return ResourceManager.GetString("CalendarRuleWeekSat", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekSun {
            get {
                return ResourceManager.GetString("CalendarRuleWeekSun", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekThu {
            get {
                return ResourceManager.GetString("CalendarRuleWeekThu", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekTue {
            get {
                return ResourceManager.GetString("CalendarRuleWeekTue", resourceCulture);
            }
        }
        
        public static string CalendarRuleWeekWed {
            get {
                return ResourceManager.GetString("CalendarRuleWeekWed", resourceCulture);
            }
        }
        
        public static string CalendarRuleYear {
            get {
                return ResourceManager.GetString("CalendarRuleYear", resourceCulture);
            }
        }
        
        public static string CalendarRuleYearYue {
            get {
                return ResourceManager.GetString("CalendarRuleYearYue", resourceCulture);
            }
        }
        
        public static string CalendarStart {
            get {
                return ResourceManager.GetString("CalendarStart", resourceCulture);
            }
        }
        
        public static string CalendarStatus {
            get {
                return ResourceManager.GetString("CalendarStatus", resourceCulture);
            }
        }
        
        public static string CalendarThisMonth {
            get {
                return ResourceManager.GetString("CalendarThisMonth", resourceCulture);
            }
        }
        
        public static string CalendarTimeZone {
            get {
                return ResourceManager.GetString("CalendarTimeZone", resourceCulture);
            }
        }
        
        public static string CalendarTitle {
            get {
                return ResourceManager.GetString("CalendarTitle", resourceCulture);
            }
        }
        
        public static string CalendarTo {
            get {
                return ResourceManager.GetString("CalendarTo", resourceCulture);
            }
        }
        
        public static string CalendarUnExpired {
            get {
                return ResourceManager.GetString("CalendarUnExpired", resourceCulture);
            }
        }
        
        public static string CalendarUnit {
            get {
                return ResourceManager.GetString("CalendarUnit", resourceCulture);
            }
        }
        
        public static string CalendarUnit1 {
            get {
                return ResourceManager.GetString("CalendarUnit1", resourceCulture);
            }
        }
        
        public static string CalendarWeek {
            get {
                return ResourceManager.GetString("CalendarWeek", resourceCulture);
            }
        }
        
        public static string CallLog {
            get {
                return ResourceManager.GetString("CallLog", resourceCulture);
            }
        }
        
        public static string CallTime {
            get {
                return ResourceManager.GetString("CallTime", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CancelCurrentTaskAreYouSure {
            get {
                return ResourceManager.GetString("CancelCurrentTaskAreYouSure", resourceCulture);
            }
        }
        
        public static string CancelFav {
            get {
                return ResourceManager.GetString("CancelFav", resourceCulture);
            }
        }
        
        public static string CantEditSystemGroup {
            get {
                return ResourceManager.GetString("CantEditSystemGroup", resourceCulture);
            }
        }
        
        public static string CarTel {
            get {
                return ResourceManager.GetString("CarTel", resourceCulture);
            }
        }
        
        public static string ChargeFull {
            get {
                return ResourceManager.GetString("ChargeFull", resourceCulture);
            }
        }
        
        public static string Charging {
            get {
                return ResourceManager.GetString("Charging", resourceCulture);
            }
        }
        
        public static string ChatTool {
            get {
                return ResourceManager.GetString("ChatTool", resourceCulture);
            }
        }
        
        public static string CheckBackupDirFollowing {
            get {
                return ResourceManager.GetString("CheckBackupDirFollowing", resourceCulture);
            }
        }
        
        public static string CheckForUpdate {
            get {
                return ResourceManager.GetString("CheckForUpdate", resourceCulture);
            }
        }
        
        public static string ChooseOtherPath {
            get {
                return ResourceManager.GetString("ChooseOtherPath", resourceCulture);
            }
        }
        
        public static string ChooseOtherPathAgain {
            get {
                return ResourceManager.GetString("ChooseOtherPathAgain", resourceCulture);
            }
        }
        
        public static string ClickDownload {
            get {
                return ResourceManager.GetString("ClickDownload", resourceCulture);
            }
        }
        
        public static string ClickReply {
            get {
                return ResourceManager.GetString("ClickReply", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CloseMainWindow {
            get {
                return ResourceManager.GetString("CloseMainWindow", resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        public static string Comment2 {
            get {
                return ResourceManager.GetString("Comment2", resourceCulture);
            }
        }
        
        public static string Comment21 {
            get {
                return ResourceManager.GetString("Comment21", resourceCulture);
            }
        }
        
        public static string Company {
            get {
                return ResourceManager.GetString("Company", resourceCulture);
            }
        }
        
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        public static string ConfirmPassword {
            get {
                return ResourceManager.GetString("ConfirmPassword", resourceCulture);
            }
        }
        
        public static string ConfirmPassword1 {
            get {
                return ResourceManager.GetString("ConfirmPassword1", resourceCulture);
            }
        }
        
        public static string ConnectBusy {
            get {
                return ResourceManager.GetString("ConnectBusy", resourceCulture);
            }
        }
        
        public static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        public static string ConnectErrPleaseTry {
            get {
                return ResourceManager.GetString("ConnectErrPleaseTry", resourceCulture);
            }
        }
        
        public static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        public static string ConnectTimeout {
            get {
                return ResourceManager.GetString("ConnectTimeout", resourceCulture);
            }
        }
        
        public static string ContactInfo {
            get {
                return ResourceManager.GetString("ContactInfo", resourceCulture);
            }
        }
        
        public static string Contacts {
            get {
                return ResourceManager.GetString("Contacts", resourceCulture);
            }
        }
        
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        public static string CopySuccess {
            get {
                return ResourceManager.GetString("CopySuccess", resourceCulture);
            }
        }
        
        public static string CurrentAccount {
            get {
                return ResourceManager.GetString("CurrentAccount", resourceCulture);
            }
        }
        
        public static string CurrentAddedPath {
            get {
                return ResourceManager.GetString("CurrentAddedPath", resourceCulture);
            }
        }
        
        public static string CurrentRestorePath {
            get {
                return ResourceManager.GetString("CurrentRestorePath", resourceCulture);
            }
        }
        
        public static string CurrentSelectContact {
            get {
                return ResourceManager.GetString("CurrentSelectContact", resourceCulture);
            }
        }
        
        public static string CurrentSelectSMS {
            get {
                return ResourceManager.GetString("CurrentSelectSMS", resourceCulture);
            }
        }
        
        public static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        public static string DefaultBackupPath {
            get {
                return ResourceManager.GetString("DefaultBackupPath", resourceCulture);
            }
        }
        
        public static string DefaultRestorePath {
            get {
                return ResourceManager.GetString("DefaultRestorePath", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteContactAreYouSure {
            get {
                return ResourceManager.GetString("DeleteContactAreYouSure", resourceCulture);
            }
        }
        
        public static string DeleteGroup {
            get {
                return ResourceManager.GetString("DeleteGroup", resourceCulture);
            }
        }
        
        public static string DeleteGroupAreYouSure {
            get {
                return ResourceManager.GetString("DeleteGroupAreYouSure", resourceCulture);
            }
        }
        
        public static string DeleteHeadImg {
            get {
                return ResourceManager.GetString("DeleteHeadImg", resourceCulture);
            }
        }
        
        public static string DeleteNSessionAreYouSure {
            get {
                return ResourceManager.GetString("DeleteNSessionAreYouSure", resourceCulture);
            }
        }
        
        public static string DeleteOneMsgPrompt {
            get {
                return ResourceManager.GetString("DeleteOneMsgPrompt", resourceCulture);
            }
        }
        
        public static string DeleteOthersPicsPrompt {
            get {
                return ResourceManager.GetString("DeleteOthersPicsPrompt", resourceCulture);
            }
        }
        
        public static string DeleteSMS {
            get {
                return ResourceManager.GetString("DeleteSMS", resourceCulture);
            }
        }
        
        public static string DetailDeviceInfo {
            get {
                return ResourceManager.GetString("DetailDeviceInfo", resourceCulture);
            }
        }
        
        public static string DetailDeviceInfo1 {
            get {
                return ResourceManager.GetString("DetailDeviceInfo1", resourceCulture);
            }
        }
        
        public static string DetectDotNet {
            get {
                return ResourceManager.GetString("DetectDotNet", resourceCulture);
            }
        }
        
        public static string DeviceInfo {
            get {
                return ResourceManager.GetString("DeviceInfo", resourceCulture);
            }
        }
        
        public static string DeviceName {
            get {
                return ResourceManager.GetString("DeviceName", resourceCulture);
            }
        }
        
        public static string DeviceNotConnect {
            get {
                return ResourceManager.GetString("DeviceNotConnect", resourceCulture);
            }
        }
        
        public static string DeviceNotSupportBackupRestore {
            get {
                return ResourceManager.GetString("DeviceNotSupportBackupRestore", resourceCulture);
            }
        }
        
        public static string DeviceNotSupportSMS {
            get {
                return ResourceManager.GetString("DeviceNotSupportSMS", resourceCulture);
            }
        }
        
        public static string DeviceOffline {
            get {
                return ResourceManager.GetString("DeviceOffline", resourceCulture);
            }
        }
        
        public static string DeviceResource {
            get {
                return ResourceManager.GetString("DeviceResource", resourceCulture);
            }
        }
        
        public static string DeviceResource1 {
            get {
                return ResourceManager.GetString("DeviceResource1", resourceCulture);
            }
        }
        
        public static string DontFindFileToBrowser {
            get {
                return ResourceManager.GetString("DontFindFileToBrowser", resourceCulture);
            }
        }
        
        public static string DontSelectItem {
            get {
                return ResourceManager.GetString("DontSelectItem", resourceCulture);
            }
        }
        
        public static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string EditGroup {
            get {
                return ResourceManager.GetString("EditGroup", resourceCulture);
            }
        }
        
        public static string EditGroupAs {
            get {
                return ResourceManager.GetString("EditGroupAs", resourceCulture);
            }
        }
        
        public static string EditHeadImg {
            get {
                return ResourceManager.GetString("EditHeadImg", resourceCulture);
            }
        }
        
        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        public static string EnableUsbDebugging {
            get {
                return ResourceManager.GetString("EnableUsbDebugging", resourceCulture);
            }
        }
        
        public static string ErrorApkVersionLow {
            get {
                return ResourceManager.GetString("ErrorApkVersionLow", resourceCulture);
            }
        }
        
        public static string ErrorDiskFull {
            get {
                return ResourceManager.GetString("ErrorDiskFull", resourceCulture);
            }
        }
        
        public static string ErrorDiskFull2 {
            get {
                return ResourceManager.GetString("ErrorDiskFull2", resourceCulture);
            }
        }
        
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportContact {
            get {
                return ResourceManager.GetString("ExportContact", resourceCulture);
            }
        }
        
        public static string ExportFormat {
            get {
                return ResourceManager.GetString("ExportFormat", resourceCulture);
            }
        }
        
        public static string ExportMsg {
            get {
                return ResourceManager.GetString("ExportMsg", resourceCulture);
            }
        }
        
        public static string ExportToOutlook {
            get {
                return ResourceManager.GetString("ExportToOutlook", resourceCulture);
            }
        }
        
        public static string ExportToOutlookFinish {
            get {
                return ResourceManager.GetString("ExportToOutlookFinish", resourceCulture);
            }
        }
        
        public static string ExternalCard {
            get {
                return ResourceManager.GetString("ExternalCard", resourceCulture);
            }
        }
        
        public static string ExternalCardInfo {
            get {
                return ResourceManager.GetString("ExternalCardInfo", resourceCulture);
            }
        }
        
        public static string FamilyMail {
            get {
                return ResourceManager.GetString("FamilyMail", resourceCulture);
            }
        }
        
        public static string FavoriteContacts {
            get {
                return ResourceManager.GetString("FavoriteContacts", resourceCulture);
            }
        }
        
        public static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        public static string FileManager {
            get {
                return ResourceManager.GetString("FileManager", resourceCulture);
            }
        }
        
        public static string FolderName {
            get {
                return ResourceManager.GetString("FolderName", resourceCulture);
            }
        }
        
        public static string Full {
            get {
                return ResourceManager.GetString("Full", resourceCulture);
            }
        }
        
        public static string FullFull {
            get {
                return ResourceManager.GetString("FullFull", resourceCulture);
            }
        }
        
        public static string FullNot {
            get {
                return ResourceManager.GetString("FullNot", resourceCulture);
            }
        }
        
        public static string GetingDeviceInfo {
            get {
                return ResourceManager.GetString("GetingDeviceInfo", resourceCulture);
            }
        }
        
        public static string Grouping {
            get {
                return ResourceManager.GetString("Grouping", resourceCulture);
            }
        }
        
        public static string GroupName {
            get {
                return ResourceManager.GetString("GroupName", resourceCulture);
            }
        }
        
        public static string Guide {
            get {
                return ResourceManager.GetString("Guide", resourceCulture);
            }
        }
        
        public static string GuideStepFour {
            get {
                return ResourceManager.GetString("GuideStepFour", resourceCulture);
            }
        }
        
        public static string GuideStepOne {
            get {
                return ResourceManager.GetString("GuideStepOne", resourceCulture);
            }
        }
        
        public static string GuideStepThree {
            get {
                return ResourceManager.GetString("GuideStepThree", resourceCulture);
            }
        }
        
        public static string GuideStepTwo {
            get {
                return ResourceManager.GetString("GuideStepTwo", resourceCulture);
            }
        }
        
        public static string GuideTitle {
            get {
                return ResourceManager.GetString("GuideTitle", resourceCulture);
            }
        }
        
        public static string GuidHead {
            get {
                return ResourceManager.GetString("GuidHead", resourceCulture);
            }
        }
        
        public static string GuidInfo {
            get {
                return ResourceManager.GetString("GuidInfo", resourceCulture);
            }
        }
        
        public static string Hangouts {
            get {
                return ResourceManager.GetString("Hangouts", resourceCulture);
            }
        }
        
        public static string HardwareSerial {
            get {
                return ResourceManager.GetString("HardwareSerial", resourceCulture);
            }
        }
        
        public static string HardwareSerial1 {
            get {
                return ResourceManager.GetString("HardwareSerial1", resourceCulture);
            }
        }
        
        public static string HasNotPassword {
            get {
                return ResourceManager.GetString("HasNotPassword", resourceCulture);
            }
        }
        
        public static string HasNotPassword1 {
            get {
                return ResourceManager.GetString("HasNotPassword1", resourceCulture);
            }
        }
        
        public static string HasPassword {
            get {
                return ResourceManager.GetString("HasPassword", resourceCulture);
            }
        }
        
        public static string HasPassword1 {
            get {
                return ResourceManager.GetString("HasPassword1", resourceCulture);
            }
        }
        
        public static string HaveNoContactToExport {
            get {
                return ResourceManager.GetString("HaveNoContactToExport", resourceCulture);
            }
        }
        
        public static string Havetelcon {
            get {
                return ResourceManager.GetString("Havetelcon", resourceCulture);
            }
        }
        
        public static string Hint {
            get {
                return ResourceManager.GetString("Hint", resourceCulture);
            }
        }
        
        public static string Hint1 {
            get {
                return ResourceManager.GetString("Hint1", resourceCulture);
            }
        }
        
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        public static string HomeAddress {
            get {
                return ResourceManager.GetString("HomeAddress", resourceCulture);
            }
        }
        
        public static string HomeFax {
            get {
                return ResourceManager.GetString("HomeFax", resourceCulture);
            }
        }
        
        public static string HomeTel {
            get {
                return ResourceManager.GetString("HomeTel", resourceCulture);
            }
        }
        
        public static string HowOpen {
            get {
                return ResourceManager.GetString("HowOpen", resourceCulture);
            }
        }
        
        public static string ICQ {
            get {
                return ResourceManager.GetString("ICQ", resourceCulture);
            }
        }
        
        public static string ImgFile {
            get {
                return ResourceManager.GetString("ImgFile", resourceCulture);
            }
        }
        
        public static string ImgFormat {
            get {
                return ResourceManager.GetString("ImgFormat", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string ImportFromFile {
            get {
                return ResourceManager.GetString("ImportFromFile", resourceCulture);
            }
        }
        
        public static string ImportFromOutlook {
            get {
                return ResourceManager.GetString("ImportFromOutlook", resourceCulture);
            }
        }
        
        public static string ImportFromOutlookFinish {
            get {
                return ResourceManager.GetString("ImportFromOutlookFinish", resourceCulture);
            }
        }
        
        public static string ImportMethod {
            get {
                return ResourceManager.GetString("ImportMethod", resourceCulture);
            }
        }
        
        public static string ImportMsgFail {
            get {
                return ResourceManager.GetString("ImportMsgFail", resourceCulture);
            }
        }
        
        public static string ImportTo {
            get {
                return ResourceManager.GetString("ImportTo", resourceCulture);
            }
        }
        
        public static string InputedChar {
            get {
                return ResourceManager.GetString("InputedChar", resourceCulture);
            }
        }
        
        public static string InputPassword {
            get {
                return ResourceManager.GetString("InputPassword", resourceCulture);
            }
        }
        
        public static string InputPassword1 {
            get {
                return ResourceManager.GetString("InputPassword1", resourceCulture);
            }
        }
        
        public static string InputPhoneNum {
            get {
                return ResourceManager.GetString("InputPhoneNum", resourceCulture);
            }
        }
        
        public static string InstallDriver {
            get {
                return ResourceManager.GetString("InstallDriver", resourceCulture);
            }
        }
        
        public static string InstalledApps {
            get {
                return ResourceManager.GetString("InstalledApps", resourceCulture);
            }
        }
        
        public static string InstallFile {
            get {
                return ResourceManager.GetString("InstallFile", resourceCulture);
            }
        }
        
        public static string InstallHint {
            get {
                return ResourceManager.GetString("InstallHint", resourceCulture);
            }
        }
        
        public static string InstallHint1 {
            get {
                return ResourceManager.GetString("InstallHint1", resourceCulture);
            }
        }
        
        public static string InstallNewApp {
            get {
                return ResourceManager.GetString("InstallNewApp", resourceCulture);
            }
        }
        
        public static string InstallPos {
            get {
                return ResourceManager.GetString("InstallPos", resourceCulture);
            }
        }
        
        public static string InstallTime {
            get {
                return ResourceManager.GetString("InstallTime", resourceCulture);
            }
        }
        
        public static string InternalCard {
            get {
                return ResourceManager.GetString("InternalCard", resourceCulture);
            }
        }
        
        public static string ISDN {
            get {
                return ResourceManager.GetString("ISDN", resourceCulture);
            }
        }
        
        public static string IsGroupExist {
            get {
                return ResourceManager.GetString("IsGroupExist", resourceCulture);
            }
        }
        
        public static string Jabber {
            get {
                return ResourceManager.GetString("Jabber", resourceCulture);
            }
        }
        
        public static string LeaveTime {
            get {
                return ResourceManager.GetString("LeaveTime", resourceCulture);
            }
        }
        
        public static string LeaveTime1 {
            get {
                return ResourceManager.GetString("LeaveTime1", resourceCulture);
            }
        }
        
        public static string LiveUpdateLoad {
            get {
                return ResourceManager.GetString("LiveUpdateLoad", resourceCulture);
            }
        }
        
        public static string LiveUpdateTitle {
            get {
                return ResourceManager.GetString("LiveUpdateTitle", resourceCulture);
            }
        }
        
        public static string LoadingPleaseWait {
            get {
                return ResourceManager.GetString("LoadingPleaseWait", resourceCulture);
            }
        }
        
        public static string Manage {
            get {
                return ResourceManager.GetString("Manage", resourceCulture);
            }
        }
        
        public static string ManageAccountGroup {
            get {
                return ResourceManager.GetString("ManageAccountGroup", resourceCulture);
            }
        }
        
        public static string ManageGroup {
            get {
                return ResourceManager.GetString("ManageGroup", resourceCulture);
            }
        }
        
        public static string MediaArtist {
            get {
                return ResourceManager.GetString("MediaArtist", resourceCulture);
            }
        }
        
        public static string MemoryInfo {
            get {
                return ResourceManager.GetString("MemoryInfo", resourceCulture);
            }
        }
        
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        public static string MMS {
            get {
                return ResourceManager.GetString("MMS", resourceCulture);
            }
        }
        
        public static string MMSContent {
            get {
                return ResourceManager.GetString("MMSContent", resourceCulture);
            }
        }
        
        public static string MMSSubject {
            get {
                return ResourceManager.GetString("MMSSubject", resourceCulture);
            }
        }
        
        public static string MobileMail {
            get {
                return ResourceManager.GetString("MobileMail", resourceCulture);
            }
        }
        
        public static string MobilePhone {
            get {
                return ResourceManager.GetString("MobilePhone", resourceCulture);
            }
        }
        
        public static string MoveOutGroups {
            get {
                return ResourceManager.GetString("MoveOutGroups", resourceCulture);
            }
        }
        
        public static string MovePos {
            get {
                return ResourceManager.GetString("MovePos", resourceCulture);
            }
        }
        
        public static string MoveToInterCard {
            get {
                return ResourceManager.GetString("MoveToInterCard", resourceCulture);
            }
        }
        
        public static string MoveToSDCard {
            get {
                return ResourceManager.GetString("MoveToSDCard", resourceCulture);
            }
        }
        
        public static string MsgFormer {
            get {
                return ResourceManager.GetString("MsgFormer", resourceCulture);
            }
        }
        
        public static string MsgFrom {
            get {
                return ResourceManager.GetString("MsgFrom", resourceCulture);
            }
        }
        
        public static string MsgImportPrompt {
            get {
                return ResourceManager.GetString("MsgImportPrompt", resourceCulture);
            }
        }
        
        public static string MsgNext {
            get {
                return ResourceManager.GetString("MsgNext", resourceCulture);
            }
        }
        
        public static string MSN {
            get {
                return ResourceManager.GetString("MSN", resourceCulture);
            }
        }
        
        public static string MultiUserHint {
            get {
                return ResourceManager.GetString("MultiUserHint", resourceCulture);
            }
        }
        
        public static string MultiUserHint1 {
            get {
                return ResourceManager.GetString("MultiUserHint1", resourceCulture);
            }
        }
        
        public static string Music {
            get {
                return ResourceManager.GetString("Music", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NameForFile {
            get {
                return ResourceManager.GetString("NameForFile", resourceCulture);
            }
        }
        
        public static string NewContact {
            get {
                return ResourceManager.GetString("NewContact", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string Nodata {
            get {
                return ResourceManager.GetString("Nodata", resourceCulture);
            }
        }
        
        public static string NoEnoughSpaceToBackup {
            get {
                return ResourceManager.GetString("NoEnoughSpaceToBackup", resourceCulture);
            }
        }
        
        public static string NoEnoughSpaceToRestore {
            get {
                return ResourceManager.GetString("NoEnoughSpaceToRestore", resourceCulture);
            }
        }
        
        public static string NoGrouping {
            get {
                return ResourceManager.GetString("NoGrouping", resourceCulture);
            }
        }
        
        public static string NoMsgForExport {
            get {
                return ResourceManager.GetString("NoMsgForExport", resourceCulture);
            }
        }
        
        public static string NoNamedContact {
            get {
                return ResourceManager.GetString("NoNamedContact", resourceCulture);
            }
        }
        
        public static string NoSelCon {
            get {
                return ResourceManager.GetString("NoSelCon", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string OpenMelriTecs {
            get {
                return ResourceManager.GetString("OpenMelriTecs", resourceCulture);
            }
        }
        
        public static string OpenDeveloper {
            get {
                return ResourceManager.GetString("OpenDeveloper", resourceCulture);
            }
        }
        
        public static string Openwifi {
            get {
                return ResourceManager.GetString("Openwifi", resourceCulture);
            }
        }
        
        public static string Operator {
            get {
                return ResourceManager.GetString("Operator", resourceCulture);
            }
        }
        
        public static string Organization {
            get {
                return ResourceManager.GetString("Organization", resourceCulture);
            }
        }
        
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        public static string OtherAddress {
            get {
                return ResourceManager.GetString("OtherAddress", resourceCulture);
            }
        }
        
        public static string OtherFax {
            get {
                return ResourceManager.GetString("OtherFax", resourceCulture);
            }
        }
        
        public static string OtherMail {
            get {
                return ResourceManager.GetString("OtherMail", resourceCulture);
            }
        }
        
        public static string OtherPhone {
            get {
                return ResourceManager.GetString("OtherPhone", resourceCulture);
            }
        }
        
        public static string Pager {
            get {
                return ResourceManager.GetString("Pager", resourceCulture);
            }
        }
        
        public static string PasswordIsWrong {
            get {
                return ResourceManager.GetString("PasswordIsWrong", resourceCulture);
            }
        }
        
        public static string PasswordIsWrong1 {
            get {
                return ResourceManager.GetString("PasswordIsWrong1", resourceCulture);
            }
        }
        
        public static string PasswordWrong {
            get {
                return ResourceManager.GetString("PasswordWrong", resourceCulture);
            }
        }
        
        public static string PasswordWrong1 {
            get {
                return ResourceManager.GetString("PasswordWrong1", resourceCulture);
            }
        }
        
        public static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }
        
        public static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }
        
        public static string PhoneAddressBook {
            get {
                return ResourceManager.GetString("PhoneAddressBook", resourceCulture);
            }
        }
        
        public static string PhoneContacts {
            get {
                return ResourceManager.GetString("PhoneContacts", resourceCulture);
            }
        }
        
        public static string PhoneMemory {
            get {
                return ResourceManager.GetString("PhoneMemory", resourceCulture);
            }
        }
        
        public static string PhonePic {
            get {
                return ResourceManager.GetString("PhonePic", resourceCulture);
            }
        }
        
        public static string Picture {
            get {
                return ResourceManager.GetString("Picture", resourceCulture);
            }
        }
        
        public static string PicturesHint {
            get {
                return ResourceManager.GetString("PicturesHint", resourceCulture);
            }
        }
        
        public static string PicturesHint1 {
            get {
                return ResourceManager.GetString("PicturesHint1", resourceCulture);
            }
        }
        
        public static string PleaseGoCellOrPadToSure {
            get {
                return ResourceManager.GetString("PleaseGoCellOrPadToSure", resourceCulture);
            }
        }
        
        public static string PleaseInputGroupName {
            get {
                return ResourceManager.GetString("PleaseInputGroupName", resourceCulture);
            }
        }
        
        public static string PleaseSelectBackupContent {
            get {
                return ResourceManager.GetString("PleaseSelectBackupContent", resourceCulture);
            }
        }
        
        public static string PleaseSelectDeleteContact {
            get {
                return ResourceManager.GetString("PleaseSelectDeleteContact", resourceCulture);
            }
        }
        
        public static string PleaseSelectDeleteFile {
            get {
                return ResourceManager.GetString("PleaseSelectDeleteFile", resourceCulture);
            }
        }
        
        public static string PleaseSelectDeleteMsg {
            get {
                return ResourceManager.GetString("PleaseSelectDeleteMsg", resourceCulture);
            }
        }
        
        public static string PleaseSelectExportApk {
            get {
                return ResourceManager.GetString("PleaseSelectExportApk", resourceCulture);
            }
        }
        
        public static string PleaseSelectExportMusicFile {
            get {
                return ResourceManager.GetString("PleaseSelectExportMusicFile", resourceCulture);
            }
        }
        
        public static string PleaseSelectExportPicFile {
            get {
                return ResourceManager.GetString("PleaseSelectExportPicFile", resourceCulture);
            }
        }
        
        public static string PleaseSelectExportVideoFile {
            get {
                return ResourceManager.GetString("PleaseSelectExportVideoFile", resourceCulture);
            }
        }
        
        public static string PleaseSelectOutputDir {
            get {
                return ResourceManager.GetString("PleaseSelectOutputDir", resourceCulture);
            }
        }
        
        public static string PleaseSelectUninstallApk {
            get {
                return ResourceManager.GetString("PleaseSelectUninstallApk", resourceCulture);
            }
        }
        
        public static string PleleaseConDevice {
            get {
                return ResourceManager.GetString("PleleaseConDevice", resourceCulture);
            }
        }
        
        public static string PressDeveloper {
            get {
                return ResourceManager.GetString("PressDeveloper", resourceCulture);
            }
        }
        
        public static string PressSetting {
            get {
                return ResourceManager.GetString("PressSetting", resourceCulture);
            }
        }
        
        public static string Prev {
            get {
                return ResourceManager.GetString("Prev", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string QQ {
            get {
                return ResourceManager.GetString("QQ", resourceCulture);
            }
        }
        
        public static string ReadyToBkSdData {
            get {
                return ResourceManager.GetString("ReadyToBkSdData", resourceCulture);
            }
        }
        
        public static string RecallPhone {
            get {
                return ResourceManager.GetString("RecallPhone", resourceCulture);
            }
        }
        
        public static string Reconnect {
            get {
                return ResourceManager.GetString("Reconnect", resourceCulture);
            }
        }
        
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string RefuseConnect {
            get {
                return ResourceManager.GetString("RefuseConnect", resourceCulture);
            }
        }
        
        public static string Remark {
            get {
                return ResourceManager.GetString("Remark", resourceCulture);
            }
        }
        
        public static string RemoveDuplicate {
            get {
                return ResourceManager.GetString("RemoveDuplicate", resourceCulture);
            }
        }
        
        public static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        public static string Reply {
            get {
                return ResourceManager.GetString("Reply", resourceCulture);
            }
        }
        
        public static string Resend {
            get {
                return ResourceManager.GetString("Resend", resourceCulture);
            }
        }
        
        public static string ReSendFail {
            get {
                return ResourceManager.GetString("ReSendFail", resourceCulture);
            }
        }
        
        public static string ReSendSuccess {
            get {
                return ResourceManager.GetString("ReSendSuccess", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestoreCalendar {
            get {
                return ResourceManager.GetString("RestoreCalendar", resourceCulture);
            }
        }
        
        public static string RestoreCalllog {
            get {
                return ResourceManager.GetString("RestoreCalllog", resourceCulture);
            }
        }
        
        public static string RestoreContacts {
            get {
                return ResourceManager.GetString("RestoreContacts", resourceCulture);
            }
        }
        
        public static string RestoreDesktop {
            get {
                return ResourceManager.GetString("RestoreDesktop", resourceCulture);
            }
        }
        
        public static string RestoreDone {
            get {
                return ResourceManager.GetString("RestoreDone", resourceCulture);
            }
        }
        
        public static string RestoreHint {
            get {
                return ResourceManager.GetString("RestoreHint", resourceCulture);
            }
        }
        
        public static string RestoreHint1 {
            get {
                return ResourceManager.GetString("RestoreHint1", resourceCulture);
            }
        }
        
        public static string RestoreHintEnd {
            get {
                return ResourceManager.GetString("RestoreHintEnd", resourceCulture);
            }
        }
        
        public static string RestoreHintHead {
            get {
                return ResourceManager.GetString("RestoreHintHead", resourceCulture);
            }
        }
        
        public static string RestoreInfo {
            get {
                return ResourceManager.GetString("RestoreInfo", resourceCulture);
            }
        }
        
        public static string RestoreInfo1 {
            get {
                return ResourceManager.GetString("RestoreInfo1", resourceCulture);
            }
        }
        
        public static string RestoreInternalCardData {
            get {
                return ResourceManager.GetString("RestoreInternalCardData", resourceCulture);
            }
        }
        
        public static string RestoreMms {
            get {
                return ResourceManager.GetString("RestoreMms", resourceCulture);
            }
        }
        
        public static string RestoreMsg {
            get {
                return ResourceManager.GetString("RestoreMsg", resourceCulture);
            }
        }
        
        public static string RestorePwWrongHint {
            get {
                return ResourceManager.GetString("RestorePwWrongHint", resourceCulture);
            }
        }
        
        public static string RestorePwWrongHint1 {
            get {
                return ResourceManager.GetString("RestorePwWrongHint1", resourceCulture);
            }
        }
        
        public static string RestoreSystemApkData {
            get {
                return ResourceManager.GetString("RestoreSystemApkData", resourceCulture);
            }
        }
        
        public static string RestoreSystemSetting {
            get {
                return ResourceManager.GetString("RestoreSystemSetting", resourceCulture);
            }
        }
        
        public static string RestoreUserApks {
            get {
                return ResourceManager.GetString("RestoreUserApks", resourceCulture);
            }
        }
        
        public static string RetoringPleaseWait {
            get {
                return ResourceManager.GetString("RetoringPleaseWait", resourceCulture);
            }
        }
        
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        public static string RomInfo {
            get {
                return ResourceManager.GetString("RomInfo", resourceCulture);
            }
        }
        
        public static string RunCmdFailed {
            get {
                return ResourceManager.GetString("RunCmdFailed", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        public static string Scaning {
            get {
                return ResourceManager.GetString("Scaning", resourceCulture);
            }
        }
        
        public static string Scaning1 {
            get {
                return ResourceManager.GetString("Scaning1", resourceCulture);
            }
        }
        
        public static string ScaningDevice {
            get {
                return ResourceManager.GetString("ScaningDevice", resourceCulture);
            }
        }
        
        public static string SDCard {
            get {
                return ResourceManager.GetString("SDCard", resourceCulture);
            }
        }
        
        public static string SDCardFullPrompt {
            get {
                return ResourceManager.GetString("SDCardFullPrompt", resourceCulture);
            }
        }
        
        public static string SDCardInfo {
            get {
                return ResourceManager.GetString("SDCardInfo", resourceCulture);
            }
        }
        
        public static string SDCardRoom {
            get {
                return ResourceManager.GetString("SDCardRoom", resourceCulture);
            }
        }
        
        public static string SearchContact {
            get {
                return ResourceManager.GetString("SearchContact", resourceCulture);
            }
        }
        
        public static string Second {
            get {
                return ResourceManager.GetString("Second", resourceCulture);
            }
        }
        
        public static string SelectAllOrNot {
            get {
                return ResourceManager.GetString("SelectAllOrNot", resourceCulture);
            }
        }
        
        public static string SelectBackupFile {
            get {
                return ResourceManager.GetString("SelectBackupFile", resourceCulture);
            }
        }
        
        public static string SelectBackupItem {
            get {
                return ResourceManager.GetString("SelectBackupItem", resourceCulture);
            }
        }
        
        public static string SelectContact {
            get {
                return ResourceManager.GetString("SelectContact", resourceCulture);
            }
        }
        
        public static string SelectDevice {
            get {
                return ResourceManager.GetString("SelectDevice", resourceCulture);
            }
        }
        
        public static string SelectDir {
            get {
                return ResourceManager.GetString("SelectDir", resourceCulture);
            }
        }
        
        public static string SelectDirNotRight {
            get {
                return ResourceManager.GetString("SelectDirNotRight", resourceCulture);
            }
        }
        
        public static string SelectedContact {
            get {
                return ResourceManager.GetString("SelectedContact", resourceCulture);
            }
        }
        
        public static string SelectExportContact {
            get {
                return ResourceManager.GetString("SelectExportContact", resourceCulture);
            }
        }
        
        public static string SelectExportSMS {
            get {
                return ResourceManager.GetString("SelectExportSMS", resourceCulture);
            }
        }
        
        public static string SelectOtherPic {
            get {
                return ResourceManager.GetString("SelectOtherPic", resourceCulture);
            }
        }
        
        public static string Selectwifi {
            get {
                return ResourceManager.GetString("Selectwifi", resourceCulture);
            }
        }
        
        public static string Selectyourdevice {
            get {
                return ResourceManager.GetString("Selectyourdevice", resourceCulture);
            }
        }
        
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        public static string SendContent {
            get {
                return ResourceManager.GetString("SendContent", resourceCulture);
            }
        }
        
        public static string SendFailed {
            get {
                return ResourceManager.GetString("SendFailed", resourceCulture);
            }
        }
        
        public static string SendFailedNum {
            get {
                return ResourceManager.GetString("SendFailedNum", resourceCulture);
            }
        }
        
        public static string SendingAndWait {
            get {
                return ResourceManager.GetString("SendingAndWait", resourceCulture);
            }
        }
        
        public static string SendingPrompt {
            get {
                return ResourceManager.GetString("SendingPrompt", resourceCulture);
            }
        }
        
        public static string SendMsg {
            get {
                return ResourceManager.GetString("SendMsg", resourceCulture);
            }
        }
        
        public static string SendPrompt {
            get {
                return ResourceManager.GetString("SendPrompt", resourceCulture);
            }
        }
        
        public static string SendSuccess {
            get {
                return ResourceManager.GetString("SendSuccess", resourceCulture);
            }
        }
        
        public static string SendSuccessedNum {
            get {
                return ResourceManager.GetString("SendSuccessedNum", resourceCulture);
            }
        }
        
        public static string SentContentPrompt {
            get {
                return ResourceManager.GetString("SentContentPrompt", resourceCulture);
            }
        }
        
        public static string Serial {
            get {
                return ResourceManager.GetString("Serial", resourceCulture);
            }
        }
        
        public static string SettingPWHint {
            get {
                return ResourceManager.GetString("SettingPWHint", resourceCulture);
            }
        }
        
        public static string SettingPWHint1 {
            get {
                return ResourceManager.GetString("SettingPWHint1", resourceCulture);
            }
        }
        
        public static string SetUsbMode {
            get {
                return ResourceManager.GetString("SetUsbMode", resourceCulture);
            }
        }
        
        public static string SimAccount {
            get {
                return ResourceManager.GetString("SimAccount", resourceCulture);
            }
        }
        
        public static string Singer {
            get {
                return ResourceManager.GetString("Singer", resourceCulture);
            }
        }
        
        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        public static string Skype {
            get {
                return ResourceManager.GetString("Skype", resourceCulture);
            }
        }
        
        public static string SMS {
            get {
                return ResourceManager.GetString("SMS", resourceCulture);
            }
        }
        
        public static string SNprompt {
            get {
                return ResourceManager.GetString("SNprompt", resourceCulture);
            }
        }
        
        public static string Sound {
            get {
                return ResourceManager.GetString("Sound", resourceCulture);
            }
        }
        
        public static string StartApkForConnect {
            get {
                return ResourceManager.GetString("StartApkForConnect", resourceCulture);
            }
        }
        
        public static string StartInstall {
            get {
                return ResourceManager.GetString("StartInstall", resourceCulture);
            }
        }
        
        public static string SubjectDevice {
            get {
                return ResourceManager.GetString("SubjectDevice", resourceCulture);
            }
        }
        
        public static string SubjectPc {
            get {
                return ResourceManager.GetString("SubjectPc", resourceCulture);
            }
        }
        
        public static string SuccessDelCon {
            get {
                return ResourceManager.GetString("SuccessDelCon", resourceCulture);
            }
        }
        
        public static string SuccessInstallFailInstall {
            get {
                return ResourceManager.GetString("SuccessInstallFailInstall", resourceCulture);
            }
        }
        
        public static string Sync {
            get {
                return ResourceManager.GetString("Sync", resourceCulture);
            }
        }
        
        public static string SyncCancel {
            get {
                return ResourceManager.GetString("SyncCancel", resourceCulture);
            }
        }
        
        public static string SyncConflict {
            get {
                return ResourceManager.GetString("SyncConflict", resourceCulture);
            }
        }
        
        public static string SyncConflictRemainHint {
            get {
                return ResourceManager.GetString("SyncConflictRemainHint", resourceCulture);
            }
        }
        
        public static string SyncConflictTitleHint {
            get {
                return ResourceManager.GetString("SyncConflictTitleHint", resourceCulture);
            }
        }
        
        public static string SyncDeviceToPc {
            get {
                return ResourceManager.GetString("SyncDeviceToPc", resourceCulture);
            }
        }
        
        public static string SyncPcToDevice {
            get {
                return ResourceManager.GetString("SyncPcToDevice", resourceCulture);
            }
        }
        
        public static string SyncRules {
            get {
                return ResourceManager.GetString("SyncRules", resourceCulture);
            }
        }
        
        public static string System {
            get {
                return ResourceManager.GetString("System", resourceCulture);
            }
        }
        
        public static string SystemApp {
            get {
                return ResourceManager.GetString("SystemApp", resourceCulture);
            }
        }
        
        public static string SystemVersion {
            get {
                return ResourceManager.GetString("SystemVersion", resourceCulture);
            }
        }
        
        public static string SystemVersion1 {
            get {
                return ResourceManager.GetString("SystemVersion1", resourceCulture);
            }
        }
        
        public static string Tel {
            get {
                return ResourceManager.GetString("Tel", resourceCulture);
            }
        }
        
        public static string TextFile {
            get {
                return ResourceManager.GetString("TextFile", resourceCulture);
            }
        }
        
        public static string ThisTimeBackup {
            get {
                return ResourceManager.GetString("ThisTimeBackup", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string TotalApks {
            get {
                return ResourceManager.GetString("TotalApks", resourceCulture);
            }
        }
        
        public static string TotalApks1 {
            get {
                return ResourceManager.GetString("TotalApks1", resourceCulture);
            }
        }
        
        public static string TotalApksSelected {
            get {
                return ResourceManager.GetString("TotalApksSelected", resourceCulture);
            }
        }
        
        public static string TotalCalenderItems {
            get {
                return ResourceManager.GetString("TotalCalenderItems", resourceCulture);
            }
        }
        
        public static string TotalCalenderItemsSelected {
            get {
                return ResourceManager.GetString("TotalCalenderItemsSelected", resourceCulture);
            }
        }
        
        public static string TotalContacts {
            get {
                return ResourceManager.GetString("TotalContacts", resourceCulture);
            }
        }
        
        public static string TotalContactSelected {
            get {
                return ResourceManager.GetString("TotalContactSelected", resourceCulture);
            }
        }
        
        public static string TotalMsgs {
            get {
                return ResourceManager.GetString("TotalMsgs", resourceCulture);
            }
        }
        
        public static string TotalMusics {
            get {
                return ResourceManager.GetString("TotalMusics", resourceCulture);
            }
        }
        
        public static string TotalMusics1 {
            get {
                return ResourceManager.GetString("TotalMusics1", resourceCulture);
            }
        }
        
        public static string TotalMusicsSelected {
            get {
                return ResourceManager.GetString("TotalMusicsSelected", resourceCulture);
            }
        }
        
        public static string TotalPhotosSelected {
            get {
                return ResourceManager.GetString("TotalPhotosSelected", resourceCulture);
            }
        }
        
        public static string TotalSMSSelected {
            get {
                return ResourceManager.GetString("TotalSMSSelected", resourceCulture);
            }
        }
        
        public static string TotalVediosSelected {
            get {
                return ResourceManager.GetString("TotalVediosSelected", resourceCulture);
            }
        }
        
        public static string Transmit {
            get {
                return ResourceManager.GetString("Transmit", resourceCulture);
            }
        }
        
        public static string TTYTDD {
            get {
                return ResourceManager.GetString("TTYTDD", resourceCulture);
            }
        }
        
        public static string UninstallApk {
            get {
                return ResourceManager.GetString("UninstallApk", resourceCulture);
            }
        }
        
        public static string UninstallApp {
            get {
                return ResourceManager.GetString("UninstallApp", resourceCulture);
            }
        }
        
        public static string UninstallNItemApks {
            get {
                return ResourceManager.GetString("UninstallNItemApks", resourceCulture);
            }
        }
        
        public static string UninstallNItemApks2 {
            get {
                return ResourceManager.GetString("UninstallNItemApks2", resourceCulture);
            }
        }
        
        public static string UninstallNItemApks21 {
            get {
                return ResourceManager.GetString("UninstallNItemApks21", resourceCulture);
            }
        }
        
        public static string UnionSync {
            get {
                return ResourceManager.GetString("UnionSync", resourceCulture);
            }
        }
        
        public static string UnKnown {
            get {
                return ResourceManager.GetString("UnKnown", resourceCulture);
            }
        }
        
        public static string UnknownAccount {
            get {
                return ResourceManager.GetString("UnknownAccount", resourceCulture);
            }
        }
        
        public static string unReadSMS {
            get {
                return ResourceManager.GetString("unReadSMS", resourceCulture);
            }
        }
        
        public static string UpdateApk {
            get {
                return ResourceManager.GetString("UpdateApk", resourceCulture);
            }
        }
        
        public static string UpdateFirmware {
            get {
                return ResourceManager.GetString("UpdateFirmware", resourceCulture);
            }
        }
        
        public static string UpdateFirmware1 {
            get {
                return ResourceManager.GetString("UpdateFirmware1", resourceCulture);
            }
        }
        
        public static string UsbCableConect {
            get {
                return ResourceManager.GetString("UsbCableConect", resourceCulture);
            }
        }
        
        public static string UsbConnection {
            get {
                return ResourceManager.GetString("UsbConnection", resourceCulture);
            }
        }
        
        public static string UsbDeviceHint {
            get {
                return ResourceManager.GetString("UsbDeviceHint", resourceCulture);
            }
        }
        
        public static string UsingDeviceData {
            get {
                return ResourceManager.GetString("UsingDeviceData", resourceCulture);
            }
        }
        
        public static string UsingPCData {
            get {
                return ResourceManager.GetString("UsingPCData", resourceCulture);
            }
        }
        
        public static string VCardFile {
            get {
                return ResourceManager.GetString("VCardFile", resourceCulture);
            }
        }
        
        public static string VediosHint {
            get {
                return ResourceManager.GetString("VediosHint", resourceCulture);
            }
        }
        
        public static string VediosHint1 {
            get {
                return ResourceManager.GetString("VediosHint1", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string VersionInfo {
            get {
                return ResourceManager.GetString("VersionInfo", resourceCulture);
            }
        }
        
        public static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        
        public static string WaitApkInstall {
            get {
                return ResourceManager.GetString("WaitApkInstall", resourceCulture);
            }
        }
        
        public static string WaitDel {
            get {
                return ResourceManager.GetString("WaitDel", resourceCulture);
            }
        }
        
        public static string WaitForDeviceRestoreOK {
            get {
                return ResourceManager.GetString("WaitForDeviceRestoreOK", resourceCulture);
            }
        }
        
        public static string WarmPrompt {
            get {
                return ResourceManager.GetString("WarmPrompt", resourceCulture);
            }
        }
        
        public static string WIFIConnect {
            get {
                return ResourceManager.GetString("WIFIConnect", resourceCulture);
            }
        }
        
        public static string WifiConnection {
            get {
                return ResourceManager.GetString("WifiConnection", resourceCulture);
            }
        }
        
        public static string WIFIMode {
            get {
                return ResourceManager.GetString("WIFIMode", resourceCulture);
            }
        }
        
        public static string WirelessDevices {
            get {
                return ResourceManager.GetString("WirelessDevices", resourceCulture);
            }
        }
        
        public static string WorkAddress {
            get {
                return ResourceManager.GetString("WorkAddress", resourceCulture);
            }
        }
        
        public static string WorkFax {
            get {
                return ResourceManager.GetString("WorkFax", resourceCulture);
            }
        }
        
        public static string WorkMail {
            get {
                return ResourceManager.GetString("WorkMail", resourceCulture);
            }
        }
        
        public static string WorkMobilePhone {
            get {
                return ResourceManager.GetString("WorkMobilePhone", resourceCulture);
            }
        }
        
        public static string WorkOperator {
            get {
                return ResourceManager.GetString("WorkOperator", resourceCulture);
            }
        }
        
        public static string WorkPager {
            get {
                return ResourceManager.GetString("WorkPager", resourceCulture);
            }
        }
        
        public static string WorkPhone {
            get {
                return ResourceManager.GetString("WorkPhone", resourceCulture);
            }
        }
        
        public static string Yahoo {
            get {
                return ResourceManager.GetString("Yahoo", resourceCulture);
            }
        }
    }
}
