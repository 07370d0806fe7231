/*
 * Listens on the local UDP port on a background thread and turns each datagram into a
 * UdpReceiveDataContract holding the text and the sender's endpoint, passed to SendMsgToUI
 * subscribers. Each datagram is read as a four-byte length followed by UTF-8 text. Start releases
 * any earlier socket before binding. Stop clears the loop flag and sends the close text to the
 * socket's own port so that a blocked Receive returns before the socket is closed. SendSearch
 * sends from the same socket, so the replies arrive at the receive loop.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DesktopAppWPF
{
    class UdpReceiveThread
    {
        public delegate void SendDataToUI(UdpReceiveDataContract rdc);
        /// <summary>
        /// Raised on the receive thread, not the UI thread, once for each datagram that is neither
        /// the search text nor the close text.
        /// </summary>
        public event SendDataToUI SendMsgToUI;

        /// <summary>
        /// Static, so all instances share one socket, and Start on any instance closes the current
        /// one before binding a new one.
        /// </summary>
        private static UdpClient mUdpReceiveClient;
        private Thread mUdpReceiveThread;
        /// <summary>
        /// Volatile so that the receive loop sees the false written by Stop from another thread.
        /// </summary>
        private volatile bool mCtlThreads = true;

        public void Start()
        {
            try
            {
                // Frees any earlier socket first so that the port can be bound again.
                ReleaseSource();

                mUdpReceiveClient = new UdpClient(LocalInfo.mLocalUpdPort);
                mCtlThreads = true;

                mUdpReceiveThread = new Thread(UdpReceiveThreadProc);
                // A background thread, so it does not keep the process alive at exit.
                mUdpReceiveThread.IsBackground = true;
                mUdpReceiveThread.Start();
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("(mUdpReceiveClient)UDP port err:" + e.Message);
            }
        }

        //UDP广播接收
        private void UdpReceiveThreadProc()
        {
            //用作发送消息的对象
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);
            while (mCtlThreads)
            {
                try
                {
                    byte[] recePBytes = mUdpReceiveClient.Receive(ref ip);
                    String recvStr = Encoding.UTF8.GetString(recePBytes);
                    // Skips the echo of our own search and the wake-up datagram sent by
                    // ReleaseSource.
                    if (recvStr == LocalInfo.mBroadcastStr || recvStr == LocalInfo.mCloseStr)
                    {
                        continue;
                    }

                    UdpReceiveDataContract rdc = new UdpReceiveDataContract();
                    // The first four bytes give the text length in host byte order, e.g. 05 00 00
                    // 00 then "hello" gives len 5 and "hello" on a little-endian machine; a
                    // datagram shorter than four bytes or a length past its end throws, which is
                    // logged, and the loop goes on.
                    int len = BitConverter.ToInt32(recePBytes, 0);
                    rdc.recvData = Encoding.UTF8.GetString(recePBytes, 4, len);
                    rdc.remoteIpInfo = ip;
                    //通知UI显示数据
                    if (SendMsgToUI != null)
                    {
                        SendMsgToUI(rdc);
                    }
                }
                catch (System.Exception e)
                {
                    // Errors, including the one Receive throws once the socket is closed, are only
                    // logged, and the loop ends when the flag is false.
                    MyDebug.WriteLine("UdpReceiveThreadProc ex:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Asks the phone agents to answer: the search text goes out from the listening socket, so
        /// the answers, and the echo of a broadcast, come back to it.
        /// </summary>
        public void SendSearch(IPAddress address)
        {
            try
            {
                byte[] searchBytes = Encoding.UTF8.GetBytes(LocalInfo.mBroadcastStr);
                // Broadcast must be enabled before a broadcast address is accepted; the datagram
                // goes to the same port number this socket listens on.
                mUdpReceiveClient.EnableBroadcast = true;
                mUdpReceiveClient.Send(searchBytes, searchBytes.Length, new IPEndPoint(address, LocalInfo.mLocalUpdPort));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("UDP search err:" + e.Message);
            }
        }

        public void Stop()
        {
            ReleaseSource();
        }

        private void ReleaseSource()
        {
            // Cleared before the wake-up datagram so that the loop exits once Receive returns.
            mCtlThreads = false;

            if (mUdpReceiveClient != null)
            {
                try
                {
                    byte[] recePBytes = Encoding.UTF8.GetBytes(LocalInfo.mCloseStr);
                    // Sends the close text to this socket's own port over loopback so that a
                    // blocked Receive returns and the loop can see the cleared flag.
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, LocalInfo.mLocalUpdPort);
                    mUdpReceiveClient.Send(recePBytes, recePBytes.Length, endPoint);
                    // Any failure in sending or closing is ignored, so Stop does not throw.
                    mUdpReceiveClient.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
