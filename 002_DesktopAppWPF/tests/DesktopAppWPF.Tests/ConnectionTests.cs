using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The app's two connections to the phone agent: the send channel's handshake and the
    /// control channel's cancel.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void WifiConnectAnnouncesThePcAndAsksForThePhonesDetailsOnceAccepted()
        {
            Utils.bIsUsb = false;
            using (PhoneAgent phone = new PhoneAgent(PhoneAgent.Ip, DeviceAdbPortMgr.AGENT_SEND_PORT))
            {
                TcpSendThread.Connect(PhoneAgent.Ip);
                phone.Accept();
                CommonContract hello = phone.ReadCommand();
                Assert.Equal(DeviceCmd.Connecting, hello.Cmd);
                Assert.False(JsonUtils.ParseFromJson<DeviceBuildInfo>(hello.Data).IsUSBMode);
                Assert.False(TcpSendThread.IsConnected());

                phone.SendCommand(new CommonContract { Cmd = DeviceCmd.AcceptConnect });

                CommonContract ask = phone.ReadCommand();
                Assert.Equal(DeviceCmd.System, ask.Cmd);
                Assert.Equal(CommandParams.Get, ask.CmdParam);
                Assert.True(TcpSendThread.IsConnected());
            }
        }

        [Fact]
        public void CancelReachesThePhoneOnTheControlChannelWithTheRunningCommandsGuid()
        {
            Utils.bIsUsb = false;
            using (PhoneAgent phone = new PhoneAgent(PhoneAgent.Ip, DeviceAdbPortMgr.AGENT_CONTROL_PORT))
            {
                TcpControlThread.Connect(PhoneAgent.Ip);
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
