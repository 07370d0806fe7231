using System;
using System.Collections.Concurrent;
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
        private readonly PhoneAgent mPhone = PhoneAgent.Connect();
        private readonly BlockingCollection<TransferEventArgs> mTransfers = new BlockingCollection<TransferEventArgs>();

        public MediaTests()
        {
            TcpSendThread.OnTransferEvent += mTransfers.Add;
        }

        public void Dispose()
        {
            TcpSendThread.OnTransferEvent -= mTransfers.Add;
            mPhone.Dispose();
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
            TransferEventArgs done = PhoneAgent.Next(mTransfers);
            Assert.Equal(TransferEventArgs.TransferEventType.SendCmdDone, done.EventType);
            Assert.Equal(cmd, done.RefCmd.Cmd);
            Assert.Equal(CommandParams.Delete, done.RefCmd.CmdParam);
        }
    }
}
