using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DriverInstaller.Tests
{
    /// <summary>
    /// Runs the built DriverInstaller.exe under Mono against the native driver-store stand-in
    /// (stubs/driverstore), on a store folder and INF files that each test writes.
    /// </summary>
    public class DriverInstallerTests : IDisposable
    {
        private const string HardwareId = @"USB\VID_18D1&PID_4EE2&MI_01";
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "drvtest-" + Guid.NewGuid().ToString("N"));
        private readonly string mStore;

        public DriverInstallerTests()
        {
            mStore = Path.Combine(mDir, "store");
            Directory.CreateDirectory(mStore);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        private string WriteInf(string name, string hardwareId)
        {
            string path = Path.Combine(mDir, name);
            File.WriteAllText(path, "[Version]\r\nSignature=\"$Windows NT$\"\r\n[Google.NTamd64]\r\n%Device%=USB_Install, " + hardwareId + "\r\n");
            return path;
        }

        private int Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriverInstaller.exe");
            string lib = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(lib, "stubs", "driverstore", "lib")))
            {
                lib = Path.GetDirectoryName(lib.TrimEnd('/'));
            }
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false
            };
            psi.EnvironmentVariables["DRIVER_STORE_DIR"] = mStore;
            psi.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(lib, "stubs", "driverstore", "lib");
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void InstallCopiesInfIntoStoreAndServesThePresentDevice()
        {
            File.WriteAllText(Path.Combine(mStore, "devices.txt"), HardwareId + "\n");
            string inf = WriteInf("android_winusb.inf", HardwareId);

            Assert.Equal(0, Run(inf, HardwareId));
            Assert.Equal(File.ReadAllText(inf), File.ReadAllText(Path.Combine(mStore, "oem0.inf")));
            Assert.Equal(HardwareId + "\toem0.inf\n", File.ReadAllText(Path.Combine(mStore, "drivers.txt")));

            // The same INF again reuses its copy in the store.
            Assert.Equal(0, Run(inf, HardwareId));
            Assert.Single(Directory.GetFiles(mStore, "oem*.inf"));
        }

        [Fact]
        public void PreinstallStagesEachExistingInfAndSkipsMissingPaths()
        {
            string a = WriteInf("a.inf", HardwareId);
            string b = WriteInf("b.inf", @"USB\VID_0B05&PID_7770");

            Assert.Equal(0, Run("preinstall", a, Path.Combine(mDir, "missing.inf"), b));
            Assert.Equal(2, Directory.GetFiles(mStore, "oem*.inf").Length);
            Assert.False(File.Exists(Path.Combine(mStore, "drivers.txt")));
        }

        [Fact]
        public void ErrorPathsGiveTheirExitCodes()
        {
            // No arguments: args[0] throws, and the program exits with -1 (255 as a process status here).
            Assert.Equal(255, Run());
            // A missing INF: the copy fails with ERROR_FILE_NOT_FOUND and the device update is skipped.
            Assert.Equal(2, Run(Path.Combine(mDir, "missing.inf"), HardwareId));
            Assert.Empty(Directory.GetFiles(mStore));
            // No device with that ID present: ERROR_NO_SUCH_DEVINST (0xE000020B), whose low byte is the status.
            Assert.Equal(0x0B, Run(WriteInf("c.inf", HardwareId), HardwareId));
            Assert.False(File.Exists(Path.Combine(mStore, "drivers.txt")));
        }
    }
}
