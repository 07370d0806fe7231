using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// Plays the phone agent's side of one channel (send or control) on a loopback address:
    /// accepts the app's connection and reads or writes its frames. JSON frames are a 4-byte
    /// little-endian length + UTF-8 JSON; a file is a 4-byte length, then frames of at most 8191
    /// bytes, each followed by a flag byte (1 go on, 3 cancel).
    /// </summary>
    internal sealed class PhoneAgent : IDisposable
    {
        public const int FileFrameSize = 8191;
        public const byte FlagGoOn = 1;
        public const byte FlagCancel = 3;

        public const string Ip = "127.0.0.2";
        public readonly BlockingCollection<CommandProcessArgs> Successes = new BlockingCollection<CommandProcessArgs>();
        public readonly BlockingCollection<CommandProcessArgs> Failures = new BlockingCollection<CommandProcessArgs>();

        private readonly TcpListener mListener;
        private TcpClient mClient;
        private NetworkStream mStream;
        private TcpClient mApp;

        /// <summary>
        /// Listens on ip:port, e.g. "127.0.0.2" and DeviceAdbPortMgr.AGENT_SEND_PORT for Wi-Fi.
        /// </summary>
        public PhoneAgent(string ip, int port)
        {
            mListener = new TcpListener(IPAddress.Parse(ip), port);
            mListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            mListener.Start();
        }

        /// <summary>
        /// A fresh phone on Wi-Fi with the app connected to it as TcpSendThread stands once the
        /// phone has accepted it: the app's commands go out on this connection. The app's receive
        /// loop doesn't run (for a reply it reads Constant, whose start-up needs WPF): Receive()
        /// does what the loop does with a reply. The app's success and fail events are collected.
        /// Dispose ends both sides, so a failed test leaves nothing behind for the next.
        /// </summary>
        public static PhoneAgent Connect()
        {
            Utils.bIsUsb = false;
            PhoneAgent phone = new PhoneAgent(Ip, DeviceAdbPortMgr.AGENT_SEND_PORT);
            try
            {
                phone.mApp = new TcpClient();
                phone.mApp.Connect(Ip, DeviceAdbPortMgr.AGENT_SEND_PORT);
                phone.mApp.ReceiveTimeout = 10000;
                phone.Accept();
            }
            catch
            {
                phone.Dispose();
                throw;
            }
            typeof(TcpSendThread).GetField("mStream", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, phone.mApp.GetStream());
            TcpSendThread.SetConnect(true);
            TcpSendThread.OnCommandSuccess += phone.Successes.Add;
            TcpSendThread.OnCommandFail += phone.Failures.Add;
            return phone;
        }

        /// <summary>
        /// The app reads the phone's next frame and hands it to its processor, as the receive
        /// loop does for a reply that isn't part of a batch; the processor reads what follows.
        /// </summary>
        public void Receive()
        {
            NetworkStream app = mApp.GetStream();
            int length = Utils.ReadLength(app);
            CommonContract cc = JsonUtils.ParseFromJson<CommonContract>(Encoding.UTF8.GetString(Utils.ReadBytes(app, length)));
            TcpSendThread.GetProcessor(cc).DoReceive();
        }

        /// <summary>
        /// The next event of the collection, e.g. Successes; fails after 10 s.
        /// </summary>
        public static T Next<T>(BlockingCollection<T> events)
        {
            T args;
            Assert.True(events.TryTake(out args, 10000), "no event");
            return args;
        }

        /// <summary>
        /// Waits for the app's connection; reads then time out after 10 s instead of hanging.
        /// </summary>
        public void Accept()
        {
            IAsyncResult ar = mListener.BeginAcceptTcpClient(null, null);
            if (!ar.AsyncWaitHandle.WaitOne(10000))
            {
                throw new TimeoutException("the app did not connect");
            }
            mClient = mListener.EndAcceptTcpClient(ar);
            mClient.ReceiveTimeout = 10000;
            mStream = mClient.GetStream();
        }

        public string ReadFrame()
        {
            int length = BitConverter.ToInt32(ReadExactly(4), 0);
            return Encoding.UTF8.GetString(ReadExactly(length));
        }

        public CommonContract ReadCommand()
        {
            return JsonUtils.ParseFromJson<CommonContract>(ReadFrame());
        }

        public void SendFrame(string json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json);
            mStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            mStream.Write(data, 0, data.Length);
        }

        public void SendCommand(CommonContract cc)
        {
            SendFrame(JsonUtils.GetJson(cc));
        }

        /// <summary>
        /// Reads one file as the app sends it; stops early at a cancel flag.
        /// </summary>
        public byte[] ReadFile(out bool canceled)
        {
            int length = BitConverter.ToInt32(ReadExactly(4), 0);
            MemoryStream file = new MemoryStream();
            canceled = false;
            while (file.Length < length && !canceled)
            {
                byte[] frame = ReadExactly((int)Math.Min(FileFrameSize, length - file.Length));
                file.Write(frame, 0, frame.Length);
                canceled = ReadExactly(1)[0] == FlagCancel;
            }
            return file.ToArray();
        }

        /// <summary>
        /// Sends one file to the app; with cancelAtFrame >= 0 that frame carries the cancel flag
        /// and the file ends there.
        /// </summary>
        public void SendFile(byte[] data, int cancelAtFrame = -1)
        {
            mStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            for (int offset = 0, frame = 0; offset < data.Length; offset += FileFrameSize, frame++)
            {
                mStream.Write(data, offset, Math.Min(FileFrameSize, data.Length - offset));
                mStream.WriteByte(frame == cancelAtFrame ? FlagCancel : FlagGoOn);
                if (frame == cancelAtFrame)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sends one file whose frames the app acknowledges, as in a backup's file pull: after each
        /// frame the app's flag is read and handed to onFlag; the file ends at a cancel flag.
        /// </summary>
        public void SendFileReadingFlags(byte[] data, Action<byte> onFlag)
        {
            mStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            for (int offset = 0; offset < data.Length; offset += FileFrameSize)
            {
                mStream.Write(data, offset, Math.Min(FileFrameSize, data.Length - offset));
                byte flag = ReadExactly(1)[0];
                onFlag(flag);
                if (flag == FlagCancel)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The phone goes away and the app stops; a receive loop the app started ends on the
        /// hang-up before the app closes its side.
        /// </summary>
        public void Dispose()
        {
            TcpSendThread.OnCommandSuccess -= Successes.Add;
            TcpSendThread.OnCommandFail -= Failures.Add;
            if (mClient != null)
            {
                mClient.Close();
            }
            if (mApp == null)
            {
                Thread.Sleep(300);
            }
            TcpSendThread.Stop();
            if (mApp != null)
            {
                mApp.Close();
            }
            mListener.Stop();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = mStream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("the app closed the connection");
                }
                read += n;
            }
            return buffer;
        }
    }
}
