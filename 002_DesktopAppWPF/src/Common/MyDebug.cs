using System;
using System.Diagnostics;
using System.IO;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// Debug output for the whole program. WriteFile also appends a timestamped line to a log file
    /// in the program's documents folder. Logging never throws.
    /// </summary>
    public static class MyDebug
    {
        private const string LOG_FILE = "log.txt";
        private static readonly object mFileLock = new object();

        public static void WriteLine(string msg)
        {
            try
            {
                Trace.WriteLine(msg);
            }
            catch (Exception)
            {
            }
        }

        public static void WriteFile(string msg, LogType type)
        {
            WriteLine(msg);
            try
            {
                lock (mFileLock)
                {
                    Directory.CreateDirectory(Constant.BRIVERIA_DIR_PATH);
                    File.AppendAllText(Path.Combine(Constant.BRIVERIA_DIR_PATH, LOG_FILE),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
