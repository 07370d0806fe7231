/*
 * Gathers application-wide settings as static members: tags, timeouts, batch sizes, folder and
 * file names, and full paths combined from them under the user's Documents folder. It also holds
 * the update server address read from the app config. Static field initializers run in declaration
 * order, so each combined path must stay below the fields it uses. The static constructor then
 * fills the executable, ADB_PATH and AAPT_PATH values from the WPF resource assembly's location.
 * The first access to any member runs all of this, and an exception there makes every later access
 * throw TypeInitializationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DesktopAppWPF.Common
{
    internal class Constant
    {
        public const long BACKUP_MIN_REQUIRE_SPACE = 1073741824L;
        public const string NO_SPACE_TAG = "nospace";
        public const string RESTORE_SD_FILE = "restoresdfile";
        public const string RESTORE_START = "restorego";
        public const ushort VENDOR_ID = 0x0B05;
        public const string APK_FILE_NAME = "MelriTec.apk";
        public const string LOCAL_HOST_IP = "127.0.0.1";
        public const int ADB_COMMAND_TIMEOUT = 5000;
        public const int TCP_CONNECT_TIMEOUT = 10000;
        public const int TCP_RECV_TIMEOUT = 0;
        public const int PIC_BATCH_COUNT = 10;
        public const int VIDEO_BATCH_COUNT = 5;
        public const int Msg_BATCH_COUNT = 100;
        public const int MSG_DEL_BATCH = 10;
        /// <summary>
        /// 1440 is 24 × 60, and the week value below is 7 × 1440 = 10080, matching the minute
        /// counts the names give.
        /// </summary>
        public const long MIN_DAY_MINUTE_COUNT = 1440L;
        public const long MIN_WEEK_MINUTE_COUNT = 10080L;
        public const string OTHERS = "Others";
        public const string DCIM = "DCIM";
        public const string SCREENSHOTS = "Screenshots";
        public const string PICTURES = "Pictures";
        public const string MOVIES = "Movies";
        public const string SDCARD = "sdcard";
        public const string PORTABLE_DEVICES_GUID_XP = "{49BF5420-FA7F-11cf-8011-00A0C90A8F78}";
        public const string PORTABLE_DEVICES_GUID_VISTA = "{35786D3C-B075-49B9-88DD-029876E11C01}";
        public const string PORTABLE_DEVICES_INTERFACE_CLASS_GUID = "{6ac27878-a6fa-4155-ba85-f98f491d4f33}";
        /// <summary>
        /// The update server, from the app config's "UpdateServer" setting; it ends with a slash.
        /// </summary>
        public static readonly string UPDATE_SERVER_ADDR = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];
        public static string UPDATE_SERVER_PING_ADDR { get { return new Uri(UPDATE_SERVER_ADDR).Host; } }
        /// <summary>
        /// This relative path has no leading slash, so joining it by plain concatenation depends on
        /// the server address ending in one.
        /// </summary>
        public const string UPDATE_SERVER_IDX_FILE_ADDR = "pub/BRIVERIA/LiveUpdate/Release/Eee Pad/MelriTecs.xml";
        /// <summary>
        /// Built once when the type loads. If the setting is absent, this is just the relative
        /// path, because string concatenation treats null as empty.
        /// </summary>
        public static readonly string UPDATE_SERVER_LOADURL = UPDATE_SERVER_ADDR + UPDATE_SERVER_IDX_FILE_ADDR;
        public const string UPDATE_UNZIP_DEFAULT_EXE = "MelriTecSetup.exe";
        public const string LANGUAGE_DEFAULT_ID = "Default";
        public const string LANGUAGE_DEFAULT_DES = "1033";
        /// <summary>
        /// In .NET custom formats the '/' is replaced by the formatting culture's date separator,
        /// and HH is the 24-hour clock, so output differs by culture unless an invariant culture is
        /// passed.
        /// </summary>
        public const string DATETIME_FORMAT = "yyyy/MM/dd HH:mm";
        public const string DATETIME_ALLDAY_FORMAT = "yyyy/MM/dd";

        /// <summary>
        /// Unlike the three class identifiers above, which stay plain strings, this one is parsed
        /// into a Guid when the type loads.
        /// </summary>
        public static readonly Guid ADB_INTERFACE_CLASS_GUID = new Guid("{3F966BD9-FA04-4ec5-991C-D326973B5128}");

        /// <summary>
        /// SpecialFolder.Personal resolves to the current user's Documents folder; the root folder
        /// and every combined path below start here.
        /// </summary>
        private static string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// These are public mutable statics, not constants. Assigning one later does not update the
        /// paths below that were already combined from it when the type loaded.
        /// </summary>
        public static string BACKUP = "backup";
        public static string DB_NAME = "5240b903-9176-4ca0-8cb0-bd0fa764c2f9";
        /// <summary>
        /// The root folder for everything the tool writes. PC_TOOLS_DIR holds the same text but is
        /// a separate field, so changing one leaves the other as it was.
        /// </summary>
        public static string BRIVERIA_DIR_PATH = Path.Combine(path, "BRIVERIA PC Tool");
        /// <summary>
        /// These three stay null until the static constructor runs; any access to the class runs
        /// that constructor first.
        /// </summary>
        public static string APP_PATH;
        public static string ADB_PATH;
        public static string AAPT_PATH;
        public static string PC_TOOLS_DIR = "BRIVERIA PC Tool";
        public static string CALENDAR_DIR = "calendar";
        public static string CONTACT_DIR = "contacts";
        public static string CALLLOG_DIR = "calllogs";
        public static string SIMCARD = "briveria.local.simcard";
        public static string GOOGLEACCOUNT = "com.google";
        public static string SYSTEMIDCONTACTS = "Contacts";
        public static string OUTLOOK_CONTACT_DIR = "outlookcontacts";
        public static string OUTLOOK_CONTACT_IMPORT_DIR = "outlook_contact_import";
        public static string OUTLOOK_CONTACT_EXPORT_DIR = "outlook_contact_export";
        public static string OUTLOOK_CONTACT_IMPORT_FILE = "outlook_contact_import";
        public static string OUTLOOK_CONTACT_IMPORT_IMAGE = "outlook_contact_import_image.png";
        public static string OUTLOOK_CONTACT_EXPORT_FILE = "outlook_contact_export.vcf";
        public static string UPDATE_DIR = "update";
        public static string UPDATE_IDX_FILE = "MelriTecUpdate.idx";
        public static string MESSAGE_DIR = "messages";
        public static string APK_DIR = "apks";
        public static string MUSIC_DIR = "musics";
        public static string VIDEO_DIR = "videos";
        public static string PICTURE_DIR = "pictures";
        public static string TEMP_DIR = "temp";
        public static string TEMPPIC_FILE = "temppic.jpg";
        public static string TEMPPIC_FILE_ADD = "temppicadd.jpg";
        public static string TEMPVCF_FILE = "tempvcf.vcf";
        public static string MMS_DIR = "mms";
        public static string CALENDAR_FILE = "calendar";
        public static string CONTACT_FILE = "contacts.vcf";
        public static string CALLLOG_FILE = "calllogs.txt";
        public static string MESSAGE_FILE = "messages";
        public static string APK_FILE = "apks_config";
        public static string MUSIC_FILE = "musics_config";
        public static string VIDEO_FILE = "videos_config";
        public static string PICTURE_FILE = "pictures_config";
        public static string BATCH_CMD_TAG = "BATCH_CMD";
        public static string RAISE_EVT_TAG = "raiseEvt";
        public static string BACKUP_PATH = "backupPath";
        /// <summary>
        /// At run time this holds two backslashes, a slash, a colon, two no-break spaces, then * ?
        /// &lt; &gt; | and a double quote, which covers the characters Windows forbids in file
        /// names.
        /// </summary>
        public static string REMOVE_CHAR = "\\\\/:\u00A0\u00A0*?<>|\"";
        public static string RETURN = "\r\n";

        /// <summary>
        /// Path.Combine throws ArgumentNullException on a null part, which is what a field read
        /// before its own initializer would supply. For that reason each line here must stay below
        /// the fields it combines. For example, this gives Documents\&lt;root&gt;\calendar.
        /// </summary>
        public static string CALENDAR_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, CALENDAR_DIR);
        public static string CONTACT_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, CONTACT_DIR);
        public static string MESSAGE_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, MESSAGE_DIR);
        public static string APK_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, APK_DIR);
        public static string MUSIC_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, MUSIC_DIR);
        public static string VIDEO_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, VIDEO_DIR);
        public static string PICTURE_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, PICTURE_DIR);
        public static string TEMP_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, TEMP_DIR);
        /// <summary>
        /// Nested one level deeper, under the temp folder, so it depends on TEMP_DIR_PATH being
        /// initialized on the line above.
        /// </summary>
        public static string MMS_DIR_PATH = Path.Combine(TEMP_DIR_PATH, MMS_DIR);
        public static string TEMPPIC_FILE_PATH = Path.Combine(TEMP_DIR_PATH, TEMPPIC_FILE);
        public static string TEMPPIC_ADDCON_FILE_PATH = Path.Combine(TEMP_DIR_PATH, TEMPPIC_FILE_ADD);
        public static string TEMPVCF_FILE_PATH = Path.Combine(TEMP_DIR_PATH, TEMPVCF_FILE);
        /// <summary>
        /// The temp subfolders reuse the permanent folder names, so "videos" exists both directly
        /// under the root and under temp.
        /// </summary>
        public static string VIDEO_TEMP_PATH = Path.Combine(TEMP_DIR_PATH, VIDEO_DIR);
        public static string PICTURE_TEMP_PATH = Path.Combine(TEMP_DIR_PATH, PICTURE_DIR);
        public static string MUSIC_TEMP_PATH = Path.Combine(TEMP_DIR_PATH, MUSIC_DIR);
        public static string OUTLOOK_CONTACT_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, OUTLOOK_CONTACT_DIR);
        /// <summary>
        /// Two levels below the root: the contact folder, then its import or export subfolder.
        /// </summary>
        public static string OUTLOOK_CONTACT_IMPORT_DIR_PATH = Path.Combine(OUTLOOK_CONTACT_DIR_PATH, OUTLOOK_CONTACT_IMPORT_DIR);
        public static string OUTLOOK_CONTACT_EXPORT_DIR_PATH = Path.Combine(OUTLOOK_CONTACT_DIR_PATH, OUTLOOK_CONTACT_EXPORT_DIR);
        /// <summary>
        /// The import file name has the same text as its folder, so the path ends in
        /// outlook_contact_import\outlook_contact_import.
        /// </summary>
        public static string OUTLOOK_CONTACT_IMPORT_FILE_PATH = Path.Combine(OUTLOOK_CONTACT_IMPORT_DIR_PATH, OUTLOOK_CONTACT_IMPORT_FILE);
        public static string OUTLOOK_CONTACT_IMPORT_IMAGE_PATH = Path.Combine(OUTLOOK_CONTACT_IMPORT_DIR_PATH, OUTLOOK_CONTACT_IMPORT_IMAGE);
        public static string OUTLOOK_CONTACT_EXPORT_FILE_PATH = Path.Combine(OUTLOOK_CONTACT_EXPORT_DIR_PATH, OUTLOOK_CONTACT_EXPORT_FILE);
        public static string UPDATE_DIR_PATH = Path.Combine(BRIVERIA_DIR_PATH, UPDATE_DIR);
        public static string UPDATE_IDX_FILE_PATH = Path.Combine(UPDATE_DIR_PATH, UPDATE_IDX_FILE);
        public static string CALENDAR_FILE_PATH = Path.Combine(CALENDAR_DIR_PATH, CALENDAR_FILE);
        public static string CONTACT_FILE_PATH = Path.Combine(CONTACT_DIR_PATH, CONTACT_FILE);
        public static string MESSAGE_FILE_PATH = Path.Combine(MESSAGE_DIR_PATH, MESSAGE_FILE);
        public static string APK_FILE_PATH = Path.Combine(APK_DIR_PATH, APK_FILE);
        public static string MUSIC_FILE_PATH = Path.Combine(MUSIC_DIR_PATH, MUSIC_FILE);
        public static string VIDEO_FILE_PATH = Path.Combine(VIDEO_DIR_PATH, VIDEO_FILE);
        public static string PICTURE_FILE_PATH = Path.Combine(PICTURE_DIR_PATH, PICTURE_FILE);

        /// <summary>
        /// A mutable List of dialing prefixes kept in a fixed order. Entries can repeat, and
        /// callers can add or remove items at run time, which every later reader then sees.
        /// </summary>
        public static List<string> COUNTRY_PHONE_CODE = new List<string>
        {
            "+86", "+93", "+355", "+213", "+376", "+244", "+1264", "+1268", "+54", "+374", "+297", "+247", "+61", "+43", "+994", "+1242",
            "+973", "+880", "+1246", "+375", "+32", "+501", "+229", "+1441", "+975", "+591", "+267", "+55", "+673", "+359", "+226", "+257",
            "+237", "+1", "+34", "+238", "+235", "+236", "+56", "+1345", "+619164", "+619162", "+57", "+1767", "+269", "+242", "+682", "+506",
            "+385", "+53", "+357", "+420", "+45", "+246", "+298", "+299", "+253", "+1809", "+593", "+20", "+503", "+240", "+372", "+251",
            "+291", "+500", "+679", "+358", "+33", "+594", "+241", "+220", "+995", "+49", "+233", "+350", "+30", "+1473", "+1671", "+502",
            "+245", "+590", "+224", "+592", "+509", "+504", "+36", "+354", "+353", "+91", "+62", "+98", "+964", "+972", "+39", "+225",
            "+1876", "+81", "+962", "+355", "+7", "+254", "+996", "+686", "+850", "+965", "+856", "+371", "+961", "+266", "+231", "+218",
            "+4175", "+370", "+352", "+261", "+265", "+60", "+960", "+223", "+356", "+1670", "+692", "+596", "+230", "+269", "+222", "+691",
            "+52", "+1808", "+373", "+377", "+212", "+258", "+95", "+389", "+976", "+264", "+674", "+977", "+31", "+64", "+505", "+227",
            "+234", "+683", "+672", "+47", "+968", "+92", "+680", "+507", "+595", "+51", "+63", "+48", "+351", "+35196", "+35191", "+1787",
            "+974", "+262", "+40", "+7", "+250", "+684", "+685", "+378", "+966", "+221", "+248", "+232", "+65", "+421", "+386", "+677",
            "+27", "+252", "+82", "+34", "+94", "+290", "+1758", "+1784", "+249", "+597", "+268", "+46", "+41", "+963", "+7", "+255",
            "+66", "+228", "+690", "+676", "+216", "+90", "+993", "+688", "+256", "+44", "+380", "+598", "+1", "+1808", "+907", "+998",
            "+678", "+3906698", "+58", "+84", "+1284", "+1340", "+1808", "967", "+381", "+243", "+260", "+263", "+259", "+969", "+689", "+675",
            "+1681", "+852", "+853", "+239", "+306", "+971", "+689", "967", "+387", "+1649", "+1868", "+508", "+64672", "+599", "+687", "+886",
            "+1664", "+1869"
        };

        public static string FIRST_PAGE_TAG = "F";

        /// <summary>
        /// Eight commands in a fixed order; anything iterating this array handles them in the order
        /// listed.
        /// </summary>
        public static DeviceCmd[] CMDS = new DeviceCmd[]
        {
            DeviceCmd.Calendar, DeviceCmd.Message, DeviceCmd.APK, DeviceCmd.Music,
            DeviceCmd.Video, DeviceCmd.Picture, DeviceCmd.Contact, DeviceCmd.CallLog
        };

        public static string XML_OTHERDB_KEY = "otherName";
        public static string XML_NAME = "7a245d9b-ed8c-4bb8-b80e-ad5d55c8a872";
        public static string APP_CONFIG_XML_NAME = "config.xml";
        public static string AAPTCMD = "dump badging ";
        /// <summary>
        /// Captured once when the type loads, so a later change to the UI culture does not update
        /// it.
        /// </summary>
        public static string LANGUAGE_ID = CultureInfo.CurrentUICulture.LCID.ToString();
        /// <summary>
        /// Built from the Windows folder rather than from the root folder, so it does not depend on
        /// the paths above.
        /// </summary>
        public static string EXPLORE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");

        /// <summary>
        /// Each row pairs a model name in column 0 with a pack URI for its image in column 1.
        /// GetLength(0) gives the row count, which is 5 here.
        /// </summary>
        public static string[,] DeviceModelList = new string[,]
        {
            { "PadFone 2", "pack://application:,,,/resources/devices/phone_03.png" },
            { "PadFone Infinity", "pack://application:,,,/resources/devices/PadFone Infinity_phone.png" },
            { "ME371MG", "pack://application:,,,/resources/devices/briveria_pctool_me371.png" },
            { "TX201LA", "pack://application:,,,/resources/devices/TX201LA.png" },
            { "TRIO", "pack://application:,,,/resources/devices/TX201LA.png" }
        };

        /// <summary>
        /// Same two-column shape, with 3 rows covering only some of the model names in the list
        /// above.
        /// </summary>
        public static string[,] DeviceDockModelList = new string[,]
        {
            { "PadFone Infinity", "pack://application:,,,/resources/devices/PadFone Infinity_pad.png" },
            { "TX201LA", "pack://application:,,,/resources/devices/TX201LA.png" },
            { "TRIO", "pack://application:,,,/resources/devices/TX201LA.png" }
        };

        /// <summary>
        /// Both entries are the same image, so either index yields the same picture.
        /// </summary>
        public static string[] DefaultModelImg = new string[]
        {
            "pack://application:,,,/resources/devices/default_device.png",
            "pack://application:,,,/resources/devices/default_device.png"
        };

        /// <summary>
        /// Runs after every static field initializer above has finished, and before the first use
        /// of the class.
        /// </summary>
        static Constant()
        {
            string location = System.Windows.Application.ResourceAssembly.Location;
            // Keeps everything before the last backslash, so a location of C:\Tool\app.exe gives
            // C:\Tool. A location with no backslash makes LastIndexOf return -1, and Substring
            // then throws ArgumentOutOfRangeException.
            APP_PATH = location.Substring(0, location.LastIndexOf("\\"));
            // Joined with literal backslashes rather than Path.Combine, so C:\Tool becomes
            // C:\Tool\adb\adb.exe.
            ADB_PATH = string.Format("{0}\\adb\\adb.exe", APP_PATH);
            AAPT_PATH = string.Format("{0}\\adb\\aapt.exe", APP_PATH);
        }

        public static Version AppVersion
        {
            get
            {
                // This is the assembly that contains Constant, not necessarily the one that
                // started the process. The version is read again on every access.
                Assembly assembly = Assembly.GetExecutingAssembly();
                AssemblyName assemblyName = assembly.GetName();
                return assemblyName.Version;
            }
        }
    }
}
