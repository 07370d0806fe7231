using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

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

        private readonly TcpListener mListener;
        private TcpClient mClient;
        private NetworkStream mStream;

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
        /// Closes the connection, as a phone that goes away does.
        /// </summary>
        public void Dispose()
        {
            if (mClient != null)
            {
                mClient.Close();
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
