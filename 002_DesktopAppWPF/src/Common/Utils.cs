/*
 * Holds process-wide device and session state in static properties, plus helpers that the rest of
 * the desktop tool calls directly: hashing, directory setup and cleanup, two small XML key-value
 * stores, time conversions, length-prefixed socket messages, external tool runs, phone-number
 * matching and display formatting. DeviceName and DeviceSerial tag and filter entries in the
 * application config XML, and BackupPath locates the backup XML, so these need to be set before
 * those methods are called. SendString and ReadResultData share one wire format: a 4-byte length
 * written low byte first, followed by UTF-8 text. Many helpers log failures through MyDebug and
 * return an empty or default value instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using BriveriaDdmLib;
using System.Management;
using System.Net.Sockets;
namespace DesktopAppWPF.Common
{
    class Utils
    {
        /// <summary>
        /// Backing fields for the properties below. Because they are static, each value is shared
        /// by the whole process, and every reader sees the last value any caller set.
        /// </summary>
        private static String _SDCardPath;
        private static String _deviceName;
        private static String _deviceSerial;
        private static String _comment;
        private static bool _supportBckup = false;
        private static bool _isUsb = false;
        private static string _realDevicePath;
        private static string _deviceStorage;
        private static string _deviceSDStorage;
        private static string _restorePath;
        private static string _backupPath;
        private static string _appVer;

        public static String SDCardPath
        {
            set { _SDCardPath = value; }
            get { return _SDCardPath; }
        }

        public static String DeviceName
        {
            set { _deviceName = value; }
            get { return _deviceName; }
        }

        public static String DeviceSerial
        {
            set { _deviceSerial = value; }
            get { return _deviceSerial; }
        }

        /// <summary>
        /// Joins name and serial with a hyphen, so "Phone" and "123" give "Phone-123". A null part
        /// concatenates as empty, so an unset name yields "-123".
        /// </summary>
        public static String DeviceNameSerial
        {
            get { return _deviceName + "-" + _deviceSerial; }
        }

        public static String Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public static bool bSupportBckup
        {
            get { return _supportBckup; }
            set { _supportBckup = value; }
        }

        public static bool bIsUsb
        {
            get { return _isUsb; }
            set { _isUsb = value; }
        }

        public static string RealDevicePath
        {
            get { return _realDevicePath; }
            set { _realDevicePath = value; }
        }

        public static string DeviceStorage
        {
            get { return _deviceStorage; }
            set { _deviceStorage = value; }
        }

        public static string DeviceSDStorage
        {
            get { return _deviceSDStorage; }
            set { _deviceSDStorage = value; }
        }


        public static string RestorePath
        {
            set { _restorePath = value; }
            get { return _restorePath; }
        }

        /// <summary>
        /// Directory that holds the backup XML. CreateBackupConfigXml, GetDbName with no path,
        /// AddDbNameToConfigXml and AddItemToConfigXml all combine it with Constant.XML_NAME.
        /// </summary>
        public static string BackupPath
        {
            set { _backupPath = value; }
            get { return _backupPath; }
        }

        public static string AppVersion
        {
            set { _appVer = value; }
            get { return _appVer; }
        }


        /// <summary>
        /// 字符串MD5编码
        /// </summary>
        /// <param name="cont"></param>
        /// <returns></returns>
        public static string GetStringMD5(string cont)
        {
            // Null or empty input returns an empty string, the same value returned when hashing
            // fails, so callers cannot tell the two cases apart.
            if (string.IsNullOrEmpty(cont))
            {
                return "";
            }
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                // Encoding.Default depends on the runtime and system settings, so the bytes hashed
                // for non-ASCII text, and therefore the digest, can differ between machines.
                byte[] result = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(cont));
                // The 16-byte digest becomes 32 uppercase hex characters.
                return ByteArrayToHexString(result);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("GetStringMD5 err:" + ex.Message);
                return string.Empty;
            }
        }


        /// <summary>
        /// 文件MD5编码
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static String GetMd5(String filePath)
        {
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                // FileShare.Read lets other readers keep the file open while it is hashed. Any
                // failure, including a missing file, yields an empty string from the catch below.
                FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                var result = md5.ComputeHash(fileStream);
                fileStream.Close();
                return ByteArrayToHexString(result);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 16进制转字符串
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static string ByteArrayToHexString(byte[] values)
        {
            // Each byte is written as two uppercase hex digits, so {0x0A, 0xFF} becomes "0AFF" and
            // the output is always twice the input length.
            StringBuilder sb = new StringBuilder();
            foreach (byte b in values)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="path"></param>
        /// <param name="clearIfExists"></param>
        public static void CreateDir(string path, bool clearIfExists = false)
        {
            // Creates the full path, including missing parents. Exceptions from CreateDirectory
            // are not caught here and reach the caller.
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                // Only an existing directory is cleared, since a freshly created one is already
                // empty.
                if (clearIfExists)
                {
                    ClearDir(path);
                }
            }
        }

        /// <summary>
        /// 创建PCTool目录
        /// </summary>
        public static void CreatePCToolsDir()
        {
            CreateDir(Constant.BRIVERIA_DIR_PATH);
        }

        /// <summary>
        /// 创建temp目录
        /// </summary>
        public static void CreateTempDir()
        {
            CreateDir(Constant.TEMP_DIR_PATH);
        }

        /// <summary>
        /// 创建Video的缓存目录
        /// </summary>
        public static void CreateVideoTempDir()
        {
            CreateDir(Constant.VIDEO_TEMP_PATH);
        }

        /// <summary>
        /// 创建Picture缓存目录
        /// </summary>
        public static void CreatePictureTempDir()
        {
            CreateDir(Constant.PICTURE_TEMP_PATH);
        }

        /// <summary>
        /// 创建Music的缓存目录
        /// </summary>
        public static void CreateMusicTempDir()
        {
            CreateDir(Constant.MUSIC_TEMP_PATH);
        }

        /// <summary>
        /// 创建Message Dir
        /// </summary>
        public static void CreateMmsDir()
        {
            CreateDir(Constant.MMS_DIR_PATH);
        }

        /// <summary>
        /// 创建设备目录
        /// </summary>
        /// <param name="dir"></param>
        public static void CreateDeviceDir(string dir)
        {
            // Ensures the tool's root directory exists before creating the named subdirectory
            // inside it.
            string PCToolsPath = GetPCToolsDir();
            CreateDir(PCToolsPath);
            string dirPath = Path.Combine(PCToolsPath, dir);
            CreateDir(dirPath);
        }

        public static void CreateBackupDir(string dir)
        {
            // Backup directories live directly under the tool's root directory, the same place
            // CreateDeviceDir uses.
            CreateDeviceDir(dir);
        }

        public static void CreateUpdateDir()
        {
            CreateDir(Constant.UPDATE_DIR_PATH);
        }

        /// <summary>
        /// 创建Outlook联系人临时目录
        /// </summary>
        public static void CreateOutlookContactDir()
        {
            // The parent contact directory is created first, then the import and export
            // directories.
            CreateDir(Constant.OUTLOOK_CONTACT_DIR_PATH);
            CreateDir(Constant.OUTLOOK_CONTACT_IMPORT_DIR_PATH);
            CreateDir(Constant.OUTLOOK_CONTACT_EXPORT_DIR_PATH);
        }


        /// <summary>
        /// 清空OUTLOOK联系人导入临时目录中的VCF文件
        /// </summary>
        public static void ClearOutlookContactImportDir()
        {
            // Only .vcf files at the top level of the import directory are removed; other files
            // and subdirectories stay.
            DeleteSpecialFiles(Constant.OUTLOOK_CONTACT_IMPORT_DIR_PATH, "*.vcf");
        }

        /// <summary>
        /// 清空OUTLOOK联系人导出临时目录中的VCF文件
        /// </summary>
        public static void ClearOutlookContactExportDir()
        {
            DeleteSpecialFiles(Constant.OUTLOOK_CONTACT_EXPORT_DIR_PATH, "*.vcf");
        }



        /// <summary>
        /// delete special files
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileType"></param>
        public static void DeleteSpecialFiles(string path, string fileType)
        {
            try
            {
                if (Directory.Exists(path) == true)
                {
                    // GetFiles searches only the top directory, matching the given wildcard such
                    // as "*.vcf".
                    string[] fs = Directory.GetFiles(path, fileType);
                    foreach (string f in fs)
                    {
                        // The catch sits outside the loop, so the first file that cannot be
                        // deleted stops all remaining deletions.
                        File.Delete(f);
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("DeleteSpecialFiles ex ; " + ex.Message);
            }
        }

        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteFile(String path)
        {
            try
            {
                if (File.Exists(path) == true)
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("DeleteFile " + path + " ex:" + ex.Message);
            }
        }

        /// <summary>
        /// 清空目录下的文件
        /// </summary>
        /// <param name="path"></param>
        public static void ClearDir(string path)
        {
            try
            {
                if (Directory.Exists(path) == true)
                {
                    // A recursive delete followed by a recreate leaves an empty directory at the
                    // same path. A nonexistent path is not created. If deletion fails partway, the
                    // directory may be left partly emptied and is not recreated.
                    Directory.Delete(path, true);
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("clear dir ex ; " + ex.Message);
            }
        }

        /// <summary>
        /// 返回PCTools根目录路径
        /// </summary>
        /// <returns></returns>
        public static string GetPCToolsDir()
        {
            // Every directory helper and the app config XML resolve their paths from this root.
            return (Constant.BRIVERIA_DIR_PATH);
        }

        /// <summary>
        /// 创建备份XML文件
        /// </summary>
        /// <param name="backupDir"></param>
        public static void CreateBackupConfigXml(string backupDir)
        {
            try
            {
                // The file is placed under BackupPath. An existing file is left as it is, so
                // entries added later survive repeated calls.
                String path = Path.Combine(BackupPath, Constant.XML_NAME);
                if (File.Exists(path) == false)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Writes an XML declaration node first. CreateItemElement then adds the empty
                    // <item> element that the readers and writers below select as the document
                    // root.
                    XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "backup_info", "");
                    xmlDoc.AppendChild(rootNode);

                    CreateItemElement(xmlDoc);

                    xmlDoc.Save(Path.Combine(BackupPath, Constant.XML_NAME));
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("CreateBackupConfigXml err:" + ex.Message);
            }
        }

        /// <summary>
        /// Appends &lt;item&gt; as the document element. XmlDocument allows only one root element,
        /// so this must run once, on a document that has no root yet.
        /// </summary>
        private static void CreateItemElement(XmlDocument xmlDoc)
        {
            XmlElement mmsElement = xmlDoc.CreateElement("item");
            xmlDoc.AppendChild(mmsElement);
        }

        /// <summary>
        /// get item value from backup_info xml.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static string GetDbName(string elementName, string path = "")
        {
            // path names a directory, not the file: Constant.XML_NAME is appended in both
            // branches, and an empty path falls back to BackupPath.
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(BackupPath, Constant.XML_NAME);
            }
            else
            {
                path = Path.Combine(path, Constant.XML_NAME);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // There is no catch here, so a missing or malformed file raises its exception to the
            // caller, unlike the writer methods.
            xmlDoc.Load(path);
            // SelectSingleNode treats elementName as an XPath expression relative to <item>, so a
            // plain element name selects the first child with that name.
            XmlNode root = xmlDoc.SelectSingleNode("item");

            if (root != null)
            {
                XmlNode mmsNode = root.SelectSingleNode(elementName);
                if (mmsNode != null)
                {
                    return mmsNode.InnerText;
                }
            }
            // Returns an empty string when either <item> or the requested child is missing.
            return "";
        }


        /// <summary>
        /// Get item value by key from backup_info.xml.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetItemValue(string key)
        {
            return GetDbName(key);
        }

        /// <summary>
        /// add new database to editable config xml
        /// </summary>
        /// <param name="dbName"></param>
        public static void AddDbNameToConfigXml(string elementName, string dbName)
        {
            try
            {
                // Requires the file created by CreateBackupConfigXml. If it is missing, Load
                // throws and the catch only logs, so nothing is written.
                string path = Path.Combine(BackupPath, Constant.XML_NAME);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                XmlNode root = xmlDoc.SelectSingleNode("item");

                if (root != null)
                {
                    XmlElement rootEle = (XmlElement)root;
                    XmlNode mmsNode = rootEle.SelectSingleNode(elementName);
                    if (mmsNode != null)
                    {
                        XmlElement mmsEle = (XmlElement)mmsNode;
                        // The time attribute is refreshed on every update using
                        // DateTime.Now.ToString(), whose format follows the current culture.
                        mmsEle.SetAttribute("time", DateTime.Now.ToString());
                        mmsNode.InnerText = dbName;
                    }
                    else
                    {
                        // A key seen for the first time is appended as a new child, so each key
                        // appears at most once under <item>.
                        XmlElement mmsEle = xmlDoc.CreateElement(elementName);
                        mmsEle.SetAttribute("time", DateTime.Now.ToString());
                        mmsEle.InnerText = dbName;
                        rootEle.AppendChild(mmsEle);
                    }
                }
                // The document is saved even when <item> was not found, which rewrites the file
                // unchanged.
                xmlDoc.Save(path);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("AddNewDbNameToConfigXml err:" + ex.Message);
            }
        }

        /// <summary>
        /// Add a Key-Value item to backup_info.xml 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddItemToConfigXml(string key, string value)
        {
            try
            {
                // Same upsert as AddDbNameToConfigXml but without the time attribute. Values are
                // stored as element text and read back through GetItemValue.
                string path = Path.Combine(BackupPath, Constant.XML_NAME);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                XmlNode root = xmlDoc.SelectSingleNode("item");

                if (root != null)
                {
                    XmlElement rootEle = (XmlElement)root;
                    // key is used as an XPath expression relative to <item>. A name that is not
                    // valid XPath throws, and the catch only logs it.
                    XmlNode node = rootEle.SelectSingleNode(key);
                    if (node != null)
                    {
                        node.InnerText = value;
                    }
                    else
                    {
                        XmlElement ele = xmlDoc.CreateElement(key);
                        ele.InnerText = value;
                        rootEle.AppendChild(ele);
                    }
                }
                xmlDoc.Save(path);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("AddItemToConfigXml err:" + ex.Message);
            }
        }

        public static void CreateAppConfigXml()
        {
            try
            {
                // The app config file lives in the tool's root directory and is created only when
                // absent.
                String path = Path.Combine(GetPCToolsDir(), Constant.APP_CONFIG_XML_NAME);
                if (File.Exists(path) == false)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A declaration node followed by a single <devices> root, which
                    // SaveToAppConfigXml and GetValueFromAppConfigXml select.
                    XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "AppConfig", "");
                    xmlDoc.AppendChild(rootNode);
                    XmlElement deviceElement = xmlDoc.CreateElement("devices");
                    xmlDoc.AppendChild(deviceElement);
                    xmlDoc.Save(Path.Combine(GetPCToolsDir(), Constant.APP_CONFIG_XML_NAME));
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("CreateAppConfigXml err:" + ex.Message);
            }
        }

        /// <summary>
        /// 保存信息到XML
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SaveToAppConfigXml(string key, string value)
        {

            // Creates the file on first use so that the Load below has something to read.
            if (File.Exists(Path.Combine(GetPCToolsDir(), Constant.APP_CONFIG_XML_NAME)) == false)
            {
                CreateAppConfigXml();
            }

            try
            {
                String path = Path.Combine(GetPCToolsDir(), Constant.APP_CONFIG_XML_NAME);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                XmlNode root = xmlDoc.SelectSingleNode("devices");

                if (root != null)
                {
                    XmlElement rootEle = (XmlElement)root;
                    // There is one element per key: a later save from any device overwrites the
                    // value and the DN/SN attributes written by an earlier one.
                    XmlNode deviceNode = rootEle.SelectSingleNode(key);
                    if (deviceNode != null)
                    {
                        ((XmlElement)(deviceNode)).SetAttribute("DN", DeviceName);
                        ((XmlElement)(deviceNode)).SetAttribute("SN", DeviceSerial);
                        // The DN and SN attributes set just above record which device owns this
                        // value. GetValueFromAppConfigXml returns it only while that same device
                        // is current.
                        deviceNode.InnerText = value;
                    }
                    else
                    {
                        XmlElement rootDevice = xmlDoc.CreateElement(key);
                        rootDevice.SetAttribute("DN", DeviceName);
                        rootDevice.SetAttribute("SN", DeviceSerial);
                        rootDevice.InnerText = value;
                        rootEle.AppendChild(rootDevice);
                    }
                }
                xmlDoc.Save(path);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("SaveToXml err:" + ex.Message);
            }
        }

        public static string GetValueFromAppConfigXml(string key)
        {
            // A missing file means no values were ever saved, so an empty string is returned and
            // the file is not created.
            if (File.Exists(Path.Combine(GetPCToolsDir(), Constant.APP_CONFIG_XML_NAME)) == false)
            {
                return "";
            }

            string value = "";
            try
            {
                String path = Path.Combine(GetPCToolsDir(), Constant.APP_CONFIG_XML_NAME);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                XmlNode root = xmlDoc.SelectSingleNode("devices");

                if (root != null)
                {
                    XmlElement rootEle = (XmlElement)root;
                    XmlNode deviceNode = rootEle.SelectSingleNode(key);
                    if (deviceNode != null)
                    {
                        XmlElement nodeEle = (XmlElement)(deviceNode);
                        // Absent attributes read as empty strings.
                        String deviceName = nodeEle.GetAttribute("DN");
                        String deviceSerial = nodeEle.GetAttribute("SN");
                        if (deviceName != null && deviceSerial != null)
                        {
                            // The value is returned only when both stored attributes equal the
                            // current DeviceName and DeviceSerial. For example, a value saved for
                            // "A"/"1" reads as empty while device "B"/"2" is set. It also reads as
                            // empty while DeviceName is null, since CompareTo(null) is nonzero for
                            // any string.
                            if (deviceName.CompareTo(DeviceName) == 0
                                && deviceSerial.CompareTo(DeviceSerial) == 0)
                            {
                                value = deviceNode.InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("SaveToXml err:" + ex.Message);
            }
            return value;
        }

        /// <summary>
        /// C#时间转Java时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long CSharpTimeToJavaTime(DateTime dt)
        {
            // The Unix epoch is expressed in local time so that it can be subtracted from a local
            // dt. For example, in a UTC+8 zone d2 is the epoch shifted to 08:00, and a dt one
            // second later gives 1000.
            DateTime d1 = new DateTime(1970, 1, 1, 0, 0, 0);
            DateTime d2 = TimeZoneInfo.ConvertTimeFromUtc(d1, TimeZoneInfo.Local);
            // Subtracting raw ticks ignores dt.Kind, so dt is taken to be local time; a UTC value
            // would be off by the zone offset.
            TimeSpan ts = new TimeSpan(dt.Ticks - d2.Ticks);
            return (long)ts.TotalMilliseconds;
        }

        public static String convertToDateTimeStr(DateTime dt)
        {
            // Formats to minute precision on a 24-hour clock. In a custom format string, '/'
            // stands for the culture's date separator.
            String s = dt.ToString("yyyy/MM/dd HH:mm");
            return s; ;
        }

        public static String convertLocalTimeToUtcTimeStr(DateTime dt)
        {
            // dt is read as local time. The UTC result is formatted in the same minute-precision
            // form as convertToDateTimeStr.
            return TimeZoneInfo.ConvertTimeToUtc(dt, TimeZoneInfo.Local).ToString("yyyy/MM/dd HH:mm");
        }

        public static DateTime convertUtcTimeToLocalTime(String dtstr)
        {
            // Falls back to the current local time when parsing or conversion fails, so a bad
            // string cannot be told apart from the present moment.
            DateTime loTime = DateTime.Now;
            try
            {
                // DateTime.Parse follows the current culture, and the parsed value is treated as
                // UTC before conversion.
                DateTime utcTime = DateTime.Parse(dtstr);
                loTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, TimeZoneInfo.Local);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("convertToLocalTimeZoneDate ex " + ex.Message);
            }
            return loTime;
        }

        /// <summary>
        /// 执行ADB命令
        /// </summary>
        /// <param name="adbCmd"></param>
        /// <returns></returns>
        public static bool RunAdbCommand(String adbCmd)
        {
            // Runs the executable at Constant.ADB_PATH with adbCmd as its argument string and no
            // console window. Exceptions from Process.Start are not caught here.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(Constant.ADB_PATH, adbCmd);
            processStartInfo.CreateNoWindow = true;
            Process process = Process.Start(processStartInfo);
            //等待adb启动与退出,TIMEOUT 5秒
            if (process.WaitForExit(1000 * 5))
            {
                // True only means the process exited within 5 seconds; its exit code and output
                // are not checked.
                return true;
            }
            else
            {
                // On timeout the process is killed and false is returned.
                process.Kill();
                MyDebug.WriteLine(String.Format("run adb command timeout:{0}", adbCmd));
                return false;
            }
        }

        /// <summary>
        /// 从socket返回的数据流读取字符串, 字符串为前4个字节为数据长度,然后读取实际数据
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static string ReadResultData(Stream stream)
        {
            string result = "";
            // Reads the 4-byte length prefix first, then that many payload bytes, mirroring the
            // frame that SendString writes.
            int length = ReadLength(stream);
            byte[] resultData = ReadReceivedBytes(stream, length);
            // If the stream ended early, the array is shorter than the announced length, and only
            // the bytes actually received are decoded as UTF-8.
            result = System.Text.Encoding.UTF8.GetString(resultData, 0, resultData.Length);
            return result;
        }

        /// <summary>
        /// 读取最多指定长度的数据, 缓冲区随实际收到的数据增长
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static byte[] ReadReceivedBytes(Stream stream, int length)
        {
            // A negative prefix, for example from corrupt data, is rejected before anything is
            // allocated.
            if (length < 0)
            {
                throw new InvalidDataException("Invalid data length: " + length);
            }
            using (MemoryStream received = new MemoryStream())
            {
                // The chunk is capped at 81920 bytes, so a large announced length does not
                // allocate its full size up front; the MemoryStream grows only as data actually
                // arrives. A length of 0 gives a zero-size chunk, skips the loop and returns an
                // empty array.
                byte[] chunk = new byte[Math.Min(length, 81920)];
                int remaining = length;
                while (remaining > 0)
                {
                    int readed = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    // Read returning 0 means end of stream. The loop stops and returns what was
                    // received so far.
                    if (readed <= 0)
                    {
                        break;
                    }
                    received.Write(chunk, 0, readed);
                    remaining -= readed;
                }
                return received.ToArray();
            }
        }

        /// <summary>
        /// int类型转字节数组（4字节）
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static byte[] IntToByte(int num)
        {
            // Writes the value low byte first, so 300 (0x12C) becomes {0x2C, 0x01, 0x00, 0x00}.
            // The 0xFF000000 mask is a uint, so that expression is evaluated as long and the shift
            // yields 0..255.
            return new byte[] {
                (byte)(num & 0xFF),
                (byte)((num & 0xFF00) >> 8),
                (byte)((num & 0xFF0000) >> 16),
                (byte)((num & 0xFF000000) >> 24)
            };
        }

        /// <summary>
        /// 从stream中读取长度(PC的长度word)
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static int ReadLength(Stream stream)
        {
            // Reads 4 bytes when they are available. If the stream ends early, the unread bytes
            // stay zero.
            byte[] data = ReadBytes(stream, 4);
            // BitConverter uses the host byte order, which matches IntToByte's low-byte-first
            // layout on little-endian machines: {0x2C, 0x01, 0x00, 0x00} reads back as 300.
            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// 读取指定长度数据
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] ReadBytes(Stream stream, int length)
        {
            // Unlike ReadReceivedBytes, this buffer always has the requested length. Bytes not
            // received before end of stream remain zero, so a short read cannot be detected from
            // the result.
            byte[] buffer = new byte[length];
            int readedLength = 0;
            int readed = 0;
            while (readedLength < length)
            {
                readed = stream.Read(buffer, readedLength, length - readedLength);
                if (readed <= 0)
                {
                    break;
                }
                readedLength += readed;
            }
            return buffer;
        }

        /// <summary>
        /// 发送数据到socket流上,格式为:数据长度+数据
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="strData"></param>
        /// <param name="raiseEvt"></param>
        public static void SendString(NetworkStream stream, string strData, bool raiseEvt = true)
        {
            try
            {
                // The prefix counts UTF-8 bytes, not characters, so "中" is sent with length 3.
                var bResult = Encoding.UTF8.GetBytes(strData);
                var iBuff = IntToByte(bResult.Length);
                stream.Write(iBuff, 0, iBuff.Length);                //先发送数据的长度
                stream.Write(bResult, 0, bResult.Length);            //再发送数据
                stream.Flush();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("SendString err:" + ex);
                // Failures are logged. When raiseEvt is true, a ConnectError event carrying the
                // exception message is also raised through TcpSendThread.
                if (raiseEvt)
                {
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectError, ex.Message, null);
                }
            }
        }


        /// <summary>
        /// 获取GUID
        /// </summary>
        /// <returns></returns>
        public static string getGUID()
        {

            // Returns a fresh random GUID in its default 36-character hyphenated form.
            System.Guid guid = new Guid();
            guid = Guid.NewGuid();
            string str = guid.ToString();
            return str;
        }

        /// <summary>
        /// 将数据写到文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="data"></param>
        public static void writeDataToFile(String fileName, String data)
        {
            try
            {
                // FileInfo.Create creates the file or truncates an existing one, so earlier
                // contents are replaced.
                FileInfo fs = new FileInfo(fileName);
                Stream fos = fs.Create();
                // GetBytes does not emit a byte-order mark, even though this encoding instance is
                // built with one enabled, so the file holds plain UTF-8 bytes.
                byte[] d = new System.Text.UTF8Encoding(true).GetBytes(data);
                fos.Write(d, 0, d.Length);
                fos.Close();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("WriteDataToFile err:" + ex.Message);
            }
        }

        /// <summary>
        /// Byte[]转换成BitmapImage
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;
            try
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                // Both decode dimensions are set, so the image is decoded to 30 by 30 pixels
                // regardless of its aspect ratio.
                bmp.DecodePixelHeight = 30;
                bmp.DecodePixelWidth = 30;
                bmp.StreamSource = new MemoryStream(byteArray);
                bmp.EndInit();
            }
            catch (Exception ex)
            {
                // Any decode error yields null, so callers need to handle a missing image.
                bmp = null;
                MyDebug.WriteLine("ByteArrayToBitmapImage err:" + ex.Message);
            }
            return bmp;
        }

        /// <summary>
        /// 比较2个手机号码是否相同
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="msgnum"></param>
        /// <returns></returns>
        public static bool ComparePhoneNum(string phonenum, string msgnum)
        {
            // Hyphens and spaces are removed from both numbers before comparing, so "138-0000
            // 0000" and "13800000000" match.
            phonenum = phonenum.Replace("-", "");
            phonenum = phonenum.Replace(" ", "");

            msgnum = msgnum.Replace("-", "");
            msgnum = msgnum.Replace(" ", "");
            int length1 = phonenum.Length;
            int length2 = msgnum.Length;

            // Otherwise, the longer number must end with the shorter one, and the leftover front
            // part must be a listed country code, with '+' added if it is absent.
            if (phonenum == msgnum)
            {
                return true;
            }
            else if (length1 > length2)
            {
                // For example, "+8613800000000" (14 characters) against "13800000000" (11) takes
                // the last 11 characters, which match, leaving the prefix "+86". The result is
                // true only if that prefix is in Constant.COUNTRY_PHONE_CODE.
                string str1 = phonenum.Substring(length1 - length2, length2);
                if (str1 == msgnum)
                {
                    string preStr = phonenum.Substring(0, length1 - length2);
                    preStr = preStr.StartsWith("+") ? preStr : "+" + preStr;
                    if (Constant.COUNTRY_PHONE_CODE.Contains(preStr))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // Mirror of the branch above with the roles swapped. Equal-length numbers that
                // differ also land here: the whole-string comparison fails and the result is
                // false.
                string str1 = msgnum.Substring(length2 - length1, length1);
                if (str1 == phonenum)
                {
                    string preStr = msgnum.Substring(0, length2 - length1);
                    preStr = preStr.StartsWith("+") ? preStr : "+" + preStr;
                    if (Constant.COUNTRY_PHONE_CODE.Contains(preStr))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static String GetRealPhoneNum(String phnum)
        {
            // Numbers without a leading '+' are returned unchanged.
            if (phnum.StartsWith("+"))
            {
                // Tries the longest prefix first and shortens it one character at a time, so the
                // longest listed country code wins. For example, with "+86" listed and no longer
                // match, "+8613800000000" becomes "13800000000". If no prefix is listed, the
                // number is returned as it is.
                for (int i = phnum.Length - 1; i > 0; i--)
                {
                    String countryCode = phnum.Substring(0, i);
                    if (Constant.COUNTRY_PHONE_CODE.Contains(countryCode))
                    {
                        phnum = phnum.Substring(i);
                        break;
                    }
                }
            }
            return phnum;
        }
        /// <summary>
        /// 获取电脑的UUID
        /// </summary>
        /// <returns></returns>
        public static string GetUUID()
        {
            try
            {
                // Queries WMI's Win32_ComputerSystemProduct class for the machine's hardware UUID.
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                ManagementObjectCollection moc = mc.GetInstances();

                MyDebug.WriteLine("ManagementObjectCollection " + moc.Count);
                foreach (ManagementObject mo in moc)
                {
                    // Only the first instance is used. A null UUID value throws and is caught,
                    // which gives an empty string.
                    return mo.Properties["UUID"].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("GetUUID err:" + ex.Message);
            }
            // Reached when there are no instances or the query failed.
            return string.Empty;
        }

        public static bool IsDuplicateOperation(ref long lastOpTickets, long operationIntervalMillSeconds)
        {
            // Returns true when less than operationIntervalMillSeconds has passed since the last
            // accepted operation; the stored time is updated only on acceptance. Example with 500
            // ms: after an operation accepted at 0, a call at 300 is rejected and leaves the
            // stored time at 0, and a call at 600 is accepted and stores 600. A stored value of 0
            // lets the first call pass.
            long thisOpTickets = DateTime.Now.Ticks;
            TimeSpan ts = TimeSpan.FromTicks(thisOpTickets - lastOpTickets);
            if (ts.TotalMilliseconds < operationIntervalMillSeconds)
            {
                return true;
            }
            else
            {
                lastOpTickets = thisOpTickets;
                return false;
            }
        }

        /// <summary>
        /// get volumn C free space
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static long GetSysDriveFreeSpace(String path)
        {
            try
            {
                // The first two characters are taken as the drive id, such as "C:" from C:\Temp. A
                // path shorter than two characters throws and yields 0.
                string drive = path.Substring(0, 2);
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + "\"");

                disk.Get();
                // FreeSpace is reported in bytes. Any WMI or parse failure returns 0, which reads
                // the same as a full disk.
                return long.Parse(disk["FreeSpace"].ToString());
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("GetSysDriveFreeSpace err:" + ex.Message);
                return 0;
            }
        }




        /// <summary>
        /// Convert Byte (Kb, Mb, Gb).
        /// </summary>
        /// <param name="value">long value</param>
        /// <returns>Convert string(Kb, Mb, Gb)</returns>
        public static string ConvertByte(string value)
        {
            double showValue = 0;
            string unit = "KB";
            // Null, non-numeric, zero or negative input skips the scaling and prints as "0.00 KB".
            if (value != null && double.TryParse(value.ToString(), out showValue) && showValue > 0)
            {
                // The value is always divided once, so bytes are never shown as bytes, and each
                // further step needs the value to exceed 1024 of the current unit. For example,
                // "5242880" gives 5120 KB, then 5 MB, printed as "5.00 MB". "1048576" gives
                // exactly 1024 KB and stays "1024.00 KB".
                showValue = showValue / 1024;
                if (showValue > 1024)
                {
                    showValue = showValue / 1024;
                    unit = "MB";
                    if (showValue > 1024)
                    {
                        showValue = showValue / 1024;
                        unit = "GB";
                    }
                }
            }
            // Two decimals, using the current culture's decimal separator.
            return String.Format("{0:f2} {1}", showValue, unit);
        }

        /// <summary>
        /// Empty temp dir.
        /// </summary>
        public static void EmputyTempDir(string tempPath)
        {
            try
            {
                // Empties tempPath recursively but keeps tempPath itself.
                foreach (string path in Directory.GetFileSystemEntries(tempPath))
                {
                    if (File.Exists(path))
                    {
                        FileInfo file = new FileInfo(path);
                        // Read-only files cannot be deleted, so the flag is cleared first. Setting
                        // Normal also drops every other attribute.
                        if (file.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        {
                            file.Attributes = FileAttributes.Normal;
                        }

                        // A file that still cannot be deleted is logged and skipped, and the loop
                        // continues.
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteFile("EmputyTempDir File.Delete Exception:" + ex.ToString(), LogType.Normal);
                        }
                    }
                    else
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(path);
                        // Nested contents are emptied by the recursive call, which has its own
                        // catch, before the now-empty directory is removed.
                        if (directoryInfo.GetFileSystemInfos().Length > 0)
                        {
                            EmputyTempDir(directoryInfo.FullName);
                        }

                        // A non-recursive Delete fails if anything is left inside. That exception
                        // reaches the outer catch and stops processing of the remaining entries at
                        // this level.
                        Directory.Delete(path);
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteFile("EmputyTempDir Exception:" + ex.ToString(), LogType.Normal);
            }
        }

        /// <summary>
        /// Check whether the string is numeric.
        /// </summary>
        /// <param name="_string">string to be checked</param>
        /// <returns>true:the string is numeric, false:the string is not numeric</returns>
        public static bool isNumberic(string _string)
        {
            // Null or empty input is not numeric.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }

            foreach (char c in _string)
            {
                // Char.IsDigit accepts any Unicode decimal digit. Signs, decimal points and spaces
                // fail, so "-1" and "1.5" return false.
                if (!Char.IsDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Remove special character from string.
        /// </summary>
        /// <param name="str">string to be removed</param>
        /// <param name="remove">remove character define</param>
        /// <returns></returns>
        public static string RemoveChar(string str, string remove)
        {
            // remove is placed inside a regex character class, so each of its characters is
            // removed individually: RemoveChar("a-b c", "- ") gives "abc". Characters with meaning
            // inside a class, such as ']', '\' or '^', change the pattern, and IgnoreCase makes a
            // letter also remove its other case.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[" + remove + "]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return reg.Replace(str, "");
        }

        /// <summary>
        /// Get apk versionName.
        /// </summary>
        /// <param name="apkpath">apk file full path</param>
        /// <returns>versionName</returns>
        public static String getApkversion(String apkpath)
        {
            String version = null;
            try
            {
                // Runs the tool at Constant.AAPT_PATH with Constant.AAPTCMD followed by the quoted
                // apk path. UseShellExecute must be false for standard output to be redirected and
                // read here.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(Constant.AAPT_PATH, Constant.AAPTCMD + "\"" + apkpath + "\"");
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardOutput = true;
                Process process = Process.Start(processStartInfo);
                StreamReader reader = process.StandardOutput;
                string strLine = reader.ReadLine();
                Match match = Regex.Match(strLine, "versionName='([^']*)'");
                // Reads line by line until a line contains versionName='...'. When no line does,
                // the method returns null.
                while (match.Length == 0 && strLine != null)
                {
                    strLine = reader.ReadLine();
                    match = Regex.Match(strLine, "versionName='([^']*)'");
                }
                // Group 1 holds the text between the quotes, so versionName='2.1.0' yields
                // "2.1.0".
                if (match.Groups.Count == 2)
                {
                    version = match.Groups[1].Value;
                }

                // The version found is returned in both outcomes; a process still running after 5
                // seconds is killed first.
                if (process.WaitForExit(1000 * 5))
                {
                    return version;
                }
                else
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {

            }
            return version;
        }

        /// <summary>
        /// 得到当前连接的手机对应的UI图片
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string GetDeviceImage(string model, bool isDockMode = false)
        {
            String imgPath = "";
            try
            {
                if (isDockMode)
                {
                    if (String.IsNullOrEmpty(model))
                    {
                        return Constant.DefaultModelImg[0];
                    }
                    // DeviceDockModelList is a two-column table of model name and image path. The
                    // first row whose name matches case-insensitively wins.
                    for (int i = 0; i < Constant.DeviceDockModelList.GetLength(0); ++i)
                    {
                        if (String.Compare(model, Constant.DeviceDockModelList[i, 0], true) == 0)
                        {
                            imgPath = Constant.DeviceDockModelList[i, 1];
                            return imgPath;
                        }
                    }

                    // Unlisted models whose name contains "PAD" in any case get the second default
                    // image; everything else falls through to the first.
                    if (model.ToUpper().Contains("PAD"))
                    {
                        imgPath = Constant.DefaultModelImg[1];
                        return imgPath;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(model))
                    {
                        return Constant.DefaultModelImg[0];
                    }
                    // Same lookup against DeviceModelList for non-dock mode.
                    for (int i = 0; i < Constant.DeviceModelList.GetLength(0); ++i)
                    {
                        if (String.Compare(model, Constant.DeviceModelList[i, 0], true) == 0)
                        {
                            imgPath = Constant.DeviceModelList[i, 1];
                            return imgPath;
                        }
                    }

                    if (model.ToUpper().Contains("PAD"))
                    {
                        imgPath = Constant.DefaultModelImg[1];
                        return imgPath;
                    }
                }

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("GetDeviceImage ex: " + ex.Message);
            }
            // The first default image is returned for unmatched models and whenever the lookup
            // throws.
            return Constant.DefaultModelImg[0];
        }



        /// <summary>
        /// A single instance, created when Utils is initialized and shared by all callers.
        /// </summary>
        public static DeviceAdbPortMgr DvcAdbPortMgr = new DeviceAdbPortMgr();
    }
}
