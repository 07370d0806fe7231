using System;
using System.Net;
using System.Net.Sockets;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// The second ("control") connection to the phone agent, for frames that must not wait
    /// behind a running transfer on the send channel, such as Cancel. Same framing as the send
    /// channel (4-byte little-endian length + UTF-8 JSON), with its own write lock. It is opened
    /// once the agent has accepted the send connection.
    /// </summary>
    class TcpControlThread
    {
        private static TcpClient mTcpClient;
        private static NetworkStream mStream;
        private static readonly object SocketWriteLock = new object();

        public static void Connect(string ip)
        {
            lock (SocketWriteLock)
            {
                CloseSocket();
                try
                {
                    TcpClient client = new TcpClient();
                    client.NoDelay = true;
                    client.Connect(new IPEndPoint(IPAddress.Parse(ip), Utils.DvcAdbPortMgr.GetDeviceAdbPort(Utils.DeviceSerial, DeviceAdbPortMgr.PortType.Control, Utils.bIsUsb)));
                    mTcpClient = client;
                    mStream = client.GetStream();
                }
                catch (Exception e)
                {
                    MyDebug.WriteFile("TcpControlThread connect err:" + e.Message, LogType.Normal);
                }
            }
        }

        /// <summary>
        /// Sends the command envelope; obj is not sent, the agent needs only the envelope.
        /// </summary>
        public static void SendCommand(CommonContract cc, object obj)
        {
            lock (SocketWriteLock)
            {
                if (mStream == null)
                {
                    MyDebug.WriteLine("TcpControlThread not connected, dropped:" + cc);
                    return;
                }
                Utils.SendString(mStream, JsonUtils.GetJson(cc), false);
            }
        }

        public static void Stop()
        {
            lock (SocketWriteLock)
            {
                CloseSocket();
            }
        }

        private static void CloseSocket()
        {
            if (mTcpClient != null)
            {
                mTcpClient.Close();
                mTcpClient = null;
                mStream = null;
            }
        }
    }
}
