using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    public class TcpControlThreadTests
    {
        [Fact]
        public void CancelReachesThePhoneOnTheControlChannelWithTheRunningCommandsGuid()
        {
            Utils.bIsUsb = false;
            using (PhoneAgent phone = new PhoneAgent("127.0.0.2", DeviceAdbPortMgr.AGENT_CONTROL_PORT))
            {
                TcpControlThread.Connect("127.0.0.2");
                phone.Accept();
                CommonContract running = new CommonContract { Cmd = DeviceCmd.Music, CmdParam = CommandParams.Export, Data = "{}" };
                TcpSendThread.GetProcessor(running);

                TcpSendThread.SendCancelCmdToDevice();

                CommonContract cancel = phone.ReadCommand();
                Assert.Equal(running.GUID, cancel.GUID);
                Assert.Equal(DeviceCmd.Music, cancel.Cmd);
                Assert.Equal(CommandStatus.Canceled, cancel.CmdStatus);
                Assert.Equal("", cancel.Data);
                TcpControlThread.Stop();
            }
        }
    }
}
