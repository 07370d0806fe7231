/*
 * Tests the app's connection start-up against a PhoneAgent listening on loopback, and its Wi-Fi
 * search over UDP. The connect tests build the PhoneAgent directly, not through
 * PhoneAgent.Connect, so TcpSendThread.Connect opens the socket itself and the app handles the
 * phone's answers on its own. Each test adds a BlockingCollection to OnTransferEvent and waits on
 * it for the event the phone's answer should raise. The finally blocks unsubscribe and stop
 * TcpSendThread before the PhoneAgent is disposed, because the connection state is static and
 * shared by every test.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The start window's jobs as far as they load under Mono: connecting to the phone (its
    /// answers to the connection request) and finding phones over Wi-Fi. The reply to System/Get,
    /// the phone closing the socket and the update XML go through Constant or ScanDeviceWnd,
    /// which need WPF.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// In milliseconds, the limit for each single take from an event or answer collection.
        /// </summary>
        private const int WAIT = 10000;

        /// <summary>
        /// Connects as the start window does, with the phone on Wi-Fi.
        /// </summary>
        private static void Connect(PhoneAgent phone)
        {
            Utils.bIsUsb = false;
            Utils.DeviceSerial = "S1";
            // Accept then picks up the connection this call opened, waiting at most 10 s for it.
            TcpSendThread.Connect(PhoneAgent.Ip);
            phone.Accept();
        }

        private static void WaitFor(BlockingCollection<TransferEventArgs> events, TransferEventArgs.TransferEventType type)
        {
            TransferEventArgs e;
            // Events of other types are dropped. The limit applies to each take, so a steady
            // stream of other events can keep this waiting past 10 s in total.
            while (events.TryTake(out e, WAIT))
            {
                if (e.EventType == type)
                {
                    return;
                }
            }
            throw new TimeoutException("no " + type);
        }

        [Fact]
        public void ConnectAccepted_AppIsConnectedAndAsksForTheDeviceInfo()
        {
            BlockingCollection<TransferEventArgs> events = new BlockingCollection<TransferEventArgs>();
            TcpSendThread.OnTransferEvent += events.Add;
            using (PhoneAgent phone = new PhoneAgent(PhoneAgent.Ip, DeviceAdbPortMgr.AGENT_SEND_PORT))
            {
                try
                {
                    Connect(phone);
                    // The first frame the phone reads is the connection request, whose Data
                    // describes this PC.
                    CommonContract request = phone.ReadCommand();
                    Assert.Equal(DeviceCmd.Connecting, request.Cmd);
                    DeviceBuildInfo pc = JsonUtils.ParseFromJson<DeviceBuildInfo>(request.Data);
                    Assert.Equal(Dns.GetHostName(), pc.Model);
                    Assert.False(pc.IsUSBMode);

                    phone.SendCommand(new CommonContract { Cmd = DeviceCmd.AcceptConnect });

                    // The app sends System/Get only after it has handled AcceptConnect, so that
                    // request is the next frame read.
                    WaitFor(events, TransferEventArgs.TransferEventType.AcceptConnect);
                    CommonContract get = phone.ReadCommand();
                    Assert.Equal(DeviceCmd.System, get.Cmd);
                    Assert.Equal(CommandParams.Get, get.CmdParam);
                    Assert.True(TcpSendThread.IsConnected());
                    Assert.False(TcpSendThread.IsUSBMode());
                }
                finally
                {
                    TcpSendThread.OnTransferEvent -= events.Add;
                    // Stopping here, before the phone is disposed, brings the static connection
                    // down even when an assertion failed.
                    TcpSendThread.Stop();
                }
            }
        }

        /// <summary>
        /// Each row gives the phone's answer command and status, and the event the app should raise
        /// for it.
        /// </summary>
        [Theory]
        [InlineData(DeviceCmd.RefuseConnect, CommandStatus.Unknown, TransferEventArgs.TransferEventType.RefuseConnect)]
        [InlineData(DeviceCmd.Connecting, CommandStatus.Fail, TransferEventArgs.TransferEventType.ConnectBusy)]
        [InlineData(DeviceCmd.AcceptConnectTimeout, CommandStatus.Unknown, TransferEventArgs.TransferEventType.ConnectTimeout)]
        public void ConnectNotAccepted_RaisesTheEventOfThePhonesAnswer(DeviceCmd answer, CommandStatus status, TransferEventArgs.TransferEventType expected)
        {
            BlockingCollection<TransferEventArgs> events = new BlockingCollection<TransferEventArgs>();
            TcpSendThread.OnTransferEvent += events.Add;
            using (PhoneAgent phone = new PhoneAgent(PhoneAgent.Ip, DeviceAdbPortMgr.AGENT_SEND_PORT))
            {
                try
                {
                    Connect(phone);
                    // This discards the connection request, because only the answer to it is under
                    // test.
                    phone.ReadCommand();

                    phone.SendCommand(new CommonContract { Cmd = answer, CmdStatus = status });

                    WaitFor(events, expected);
                }
                finally
                {
                    TcpSendThread.OnTransferEvent -= events.Add;
                    TcpSendThread.Stop();
                }
            }
        }

        [Fact]
        public void WifiSearch_FramedAnswerReachesTheWindow_EchoAndCloseSkipped()
        {
            BlockingCollection<UdpReceiveDataContract> answers = new BlockingCollection<UdpReceiveDataContract>();
            UdpReceiveThread udp = new UdpReceiveThread();
            udp.SendMsgToUI += answers.Add;
            udp.Start();
            try
            {
                // The broadcast address points at loopback: the search comes back as its own echo.
                udp.SendSearch(IPAddress.Loopback);
                using (UdpClient phone = new UdpClient(new IPEndPoint(IPAddress.Parse(PhoneAgent.Ip), 0)))
                {
                    IPEndPoint pc = new IPEndPoint(IPAddress.Loopback, LocalInfo.mLocalUpdPort);
                    byte[] close = Encoding.UTF8.GetBytes(LocalInfo.mCloseStr);
                    phone.Send(close, close.Length, pc);
                    byte[] text = Encoding.UTF8.GetBytes("{\"mdl\":\"Pad\",\"ser\":\"S1\"}");
                    // The prefix is the 4-byte length from BitConverter: the 24-byte JSON goes out
                    // as 28 bytes, and the window receives only the JSON.
                    byte[] framed = BitConverter.GetBytes(text.Length).Concat(text).ToArray();
                    phone.Send(framed, framed.Length, pc);
                }

                UdpReceiveDataContract answer;
                Assert.True(answers.TryTake(out answer, WAIT));
                Assert.Equal("{\"mdl\":\"Pad\",\"ser\":\"S1\"}", answer.recvData);
                Assert.Equal(PhoneAgent.Ip, answer.remoteIpInfo.Address.ToString());
                // No second answer arrives within 500 ms, so neither the echo nor the close string
                // reached the window.
                Assert.False(answers.TryTake(out answer, 500));
            }
            finally
            {
                udp.Stop();
            }
        }
    }
}
