using System;
using System.Diagnostics;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// Opens a USB phone's storage in Explorer through the shell. The phone shows in the Computer
    /// folder as a portable device whose shell path names it; each of its storages reports its
    /// capacity, which tells the internal storage from the SD card. False sends the caller to the
    /// phone's FTP server instead.
    /// </summary>
    static class DeviceMan
    {
        /// <summary>
        /// The shell's Computer folder (ssfDRIVES).
        /// </summary>
        private const int SHELL_COMPUTER_FOLDER = 17;

        public static bool OpenDeviceWithWindowsExplore(string realDevicePath, string storage)
        {
            return OpenStorage(realDevicePath, storage);
        }

        public static bool OpenDeviceSDCardWithWindowsExplore(string realDevicePath, string sdStorage)
        {
            return OpenStorage(realDevicePath, sdStorage);
        }

        /// <summary>
        /// realDevicePath: text in the device's shell path (its serial); capacity: the storage's
        /// size in bytes, as the phone reports it.
        /// </summary>
        private static bool OpenStorage(string realDevicePath, string capacity)
        {
            if (string.IsNullOrEmpty(realDevicePath) || string.IsNullOrEmpty(capacity))
            {
                return false;
            }
            try
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                foreach (dynamic device in shell.NameSpace(SHELL_COMPUTER_FOLDER).Items())
                {
                    if (((string)device.Path).IndexOf(realDevicePath, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    foreach (dynamic storage in device.GetFolder.Items())
                    {
                        if (capacity == Convert.ToString(storage.ExtendedProperty("System.Capacity")))
                        {
                            Process.Start(Constant.EXPLORE_PATH, (string)storage.Path);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("DeviceMan open storage err:" + e.Message);
            }
            return false;
        }
    }
}
