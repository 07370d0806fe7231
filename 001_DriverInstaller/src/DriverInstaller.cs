/*
 * Installs Windows driver packages by calling SetupAPI and the device installation library through
 * P/Invoke. InstallDriver copies one INF into the driver store, then updates the device with the
 * given hardware ID and returns the Win32 last error as its result. PreInstallDriver only stages
 * each existing INF in a list, without binding it to a device. The two private enums supply the
 * numeric media-type and copy-style values that the native calls expect.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace DriverInstaller
{
    class DriverInstaller
    {
        /// <summary>
        /// SetLastError lets GetLastWin32Error read the failure code after the call; no buffer is
        /// passed for the destination INF name.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupCopyOEMInf(
            string SourceInfFileName,
            string OEMSourceMediaLocation,
            int OEMSourceMediaType,
            int CopyStyle,
            string DestinationInfFileName,
            int DestinationInfFileNameSize,
            int RequiredSize,
            string DestinationInfFileNameComponent);

        [DllImport("newdev.dll", SetLastError = true)]
        static extern bool UpdateDriverForPlugAndPlayDevices(
            [In] IntPtr hwndParent,
            [In] string HardwareId,
            [In] string FullInfPath,
            [In] uint InstallFlags,
            out bool bRebootRequired);

        /// <summary>
        /// Returns the last Win32 error of whichever native call ran last: the staging call's code
        /// if staging fails, otherwise the code left by the device update, whose own boolean result
        /// and reboot flag are discarded.
        /// </summary>
        public static int InstallDriver(string infPath, string deviceHardwareID)
        {
            // Install driver package
            if (SetupCopyOEMInf(
                infPath,
                null,
                (int)OemSourceMediaType.SPOST_PATH,
                (int)OemCopyStyle.SP_COPY_NEWER,
                null,
                0,
                0,
                null))
            {
                // Install/Update driver for device
                UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, deviceHardwareID, infPath, 0, out _);
            }
            return Marshal.GetLastWin32Error();
        }

        public static void PreInstallDriver(string[] infPaths)
        {
            // A null list does nothing, and paths that do not name an existing file are skipped
            // without notice.
            if (infPaths is null) { return; }
            foreach (string infPath in infPaths)
            {
                // Install driver package
                if (File.Exists(infPath))
                {
                    // Failures are ignored, so one bad INF does not stop the rest.
                    SetupCopyOEMInf(
                        infPath,
                        null,
                        (int)OemSourceMediaType.SPOST_PATH,
                        (int)OemCopyStyle.SP_COPY_NEWER,
                        null,
                        0,
                        0,
                        null);
                }
            }
        }

        private enum OemSourceMediaType
        {
            SPOST_NONE = 0,
            SPOST_PATH = 0x00000001,
            SPOST_URL = 0x00000002,
            SPOST_MAX = 0x00000003
        }

        private enum OemCopyStyle
        {
            SP_COPY_DELETESOURCE = 0x00000001,
            SP_COPY_REPLACEONLY = 0x00000002,
            SP_COPY_NEWER = 0x00000004,
            SP_COPY_NEWER_OR_SAME = 0x00000004,
            SP_COPY_NOOVERWRITE = 0x00000008,
            SP_COPY_NODECOMP = 0x00000010,
            SP_COPY_LANGUAGEAWARE = 0x00000020,
            SP_COPY_SOURCE_ABSOLUTE = 0x00000040,
            SP_COPY_SOURCEPATH_ABSOLUTE = 0x00000080,
            SP_COPY_IN_USE_NEEDS_REBOOT = 0x00000100,
            SP_COPY_FORCE_IN_USE = 0x00000200,
            SP_COPY_NOSKIP = 0x00000400,
            SP_FLAG_CABINETCONTINUATION = 0x00000800,
            SP_COPY_FORCE_NOOVERWRITE = 0x00001000,
            SP_COPY_FORCE_NEWER = 0x00002000,
            SP_COPY_WARNIFSKIP = 0x00004000,
            SP_COPY_NOBROWSE = 0x00008000,
            SP_COPY_NEWER_ONLY = 0x00010000,
            SP_COPY_SOURCE_SIS_MASTER = 0x00020000,
            SP_COPY_OEMINF_CATALOG_ONLY = 0x00040000,
            SP_COPY_REPLACE_BOOT_FILE = 0x00080000,
            SP_COPY_NOPRUNE = 0x00100000,
        }
    }
}
