using System;
using System.Collections.Concurrent;
using System.Threading;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The music, video and picture jobs as their tabs send them, with the phone played on
    /// loopback. Import sends List&lt;FileItem&gt;, and every reply (list, thumbnails, export
    /// frames) is parsed into MusicItem, VideoItem or PictureItem, which hold WPF images and so do
    /// not load under Mono: those paths are checked by compiling and reading. What loads is the
    /// command each tab sends.
    /// </summary>
    public class MediaTests : IDisposable
    {
        private const string PhoneIp = "127.0.0.2";
        private readonly PhoneAgent mPhone;
        private readonly BlockingCollection<TransferEventArgs> mTransfers = new BlockingCollection<TransferEventArgs>();

        public MediaTests()
        {
            Utils.bIsUsb = false;
            mPhone = new PhoneAgent(PhoneIp, DeviceAdbPortMgr.AGENT_SEND_PORT);
            TcpSendThread.Connect(PhoneIp);
            mPhone.Accept();
            Assert.Equal(DeviceCmd.Connecting, mPhone.ReadCommand().Cmd);
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.AcceptConnect });
            // The app asks for the phone's details once it is accepted.
            Assert.Equal(DeviceCmd.System, mPhone.ReadCommand().Cmd);
            TcpSendThread.OnTransferEvent += OnTransfer;
        }

        public void Dispose()
        {
            TcpSendThread.OnTransferEvent -= OnTransfer;
            TcpSendThread.Stop();
            mPhone.Dispose();
            // Lets the app's receive thread see the stop and end before the next test connects.
            Thread.Sleep(300);
        }

        private void OnTransfer(TransferEventArgs args)
        {
            mTransfers.Add(args);
        }

        /// <summary>
        /// Delete on each tab: the phone gets the selected items' list as the page wrote it, and
        /// the page hears that the command went out (no reply comes for a delete).
        /// </summary>
        [Theory]
        [InlineData(DeviceCmd.Music, "{\"ls\":[{\"na\":\"a.mp3\",\"pa\":\"\\/storage\\/Music\\/a.mp3\",\"sz\":3}]}")]
        [InlineData(DeviceCmd.Video, "{\"ls\":[{\"na\":\"b.mp4\",\"pa\":\"\\/storage\\/Movies\\/b.mp4\",\"sz\":5}]}")]
        [InlineData(DeviceCmd.Picture, "{\"ls\":[{\"na\":\"c.jpg\",\"pa\":\"\\/storage\\/DCIM\\/Camera\\/c.jpg\",\"sz\":7}]}")]
        public void DeleteSendsTheSelectedListToThePhone(DeviceCmd cmd, string list)
        {
            TcpSendThread.SendCommand(new CommonContract { Cmd = cmd, CmdParam = CommandParams.Delete, Data = list }, false);

            CommonContract sent = mPhone.ReadCommand();
            Assert.Equal(cmd, sent.Cmd);
            Assert.Equal(CommandParams.Delete, sent.CmdParam);
            Assert.Equal(list, sent.Data);
            // Events of the connection (ConnectDone, the details request) may come first.
            TransferEventArgs done;
            do
            {
                Assert.True(mTransfers.TryTake(out done, 10000), "no transfer event for " + cmd);
            } while (done.RefCmd == null || done.RefCmd.Cmd == DeviceCmd.System);
            Assert.Equal(TransferEventArgs.TransferEventType.SendCmdDone, done.EventType);
            Assert.Equal(cmd, done.RefCmd.Cmd);
            Assert.Equal(CommandParams.Delete, done.RefCmd.CmdParam);
        }
    }
}
