using System;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The applications jobs whose path loads under Mono. Checked by compiling and reading: the
    /// app list and the install, which carry AndroidApp (it holds a BitmapImage); the export, which
    /// names each file through Constant.REMOVE_CHAR; and the uninstall over USB without backup
    /// support, which runs Constant.ADB_PATH (Constant's start-up needs WPF).
    /// </summary>
    public class AppsTests : IDisposable
    {
        private readonly PhoneAgent mPhone = PhoneAgent.Connect();

        public void Dispose()
        {
            mPhone.Dispose();
        }

        [Fact]
        public void Uninstall_SendsThePackagesToThePhone_AndItsAnswerEndsTheJob()
        {
            ApkNames names = new ApkNames();
            names.ApkNameslist.AddRange(new[] { "com.maps", "com.notes" });
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.APK, CmdParam = CommandParams.Delete, Data = JsonUtils.GetJson(names) });

            CommonContract asked = mPhone.ReadCommand();
            Assert.Equal(DeviceCmd.APK, asked.Cmd);
            Assert.Equal(CommandParams.Delete, asked.CmdParam);
            Assert.Equal(names.ApkNameslist, JsonUtils.ParseFromJson<ApkNames>(asked.Data).ApkNameslist);
            asked.CmdStatus = CommandStatus.Success;
            mPhone.SendCommand(asked);
            mPhone.Receive();

            Assert.Equal(CommandParams.Delete, PhoneAgent.Next(mPhone.Successes).Cmd.CmdParam);
        }
    }
}
