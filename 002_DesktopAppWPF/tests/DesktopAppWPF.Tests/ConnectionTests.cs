/*
 * Checks that a cancel travels over the control channel. A fake phone listens on the control port
 * and the control thread connects to it. A Music export is then made the running command. The
 * cancel the phone reads must carry that command's GUID and Cmd, with Canceled status and empty
 * Data.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The control channel: a cancel from any progress window reaches the phone (the send
    /// channel's handshake is in StartTests).
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void CancelReachesThePhoneOnTheControlChannelWithTheRunningCommandsGuid()
        {
            Utils.bIsUsb = false;
            using (PhoneAgent phone = new PhoneAgent(PhoneAgent.Ip, DeviceAdbPortMgr.AGENT_CONTROL_PORT))
            {
                TcpControlThread.Connect(PhoneAgent.Ip);
                phone.Accept();
                CommonContract running = new CommonContract { Cmd = DeviceCmd.Music, CmdParam = CommandParams.Export, Data = "{}" };
                // The export is made the running command before the cancel, so the send side has a
                // GUID for the cancel to carry.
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
