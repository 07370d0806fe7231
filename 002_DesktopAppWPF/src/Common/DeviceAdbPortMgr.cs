using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// Gives the port that reaches the phone agent for each channel. Over Wi-Fi it is the agent's
    /// own port; over USB it is a local port that adb forwards to the agent's port on the device.
    /// </summary>
    class DeviceAdbPortMgr
    {
        public enum PortType
        {
            Send,
            Control
        }

        /// <summary>
        /// The agent's TCP port for commands and their replies.
        /// </summary>
        public const int AGENT_SEND_PORT = 18801;

        /// <summary>
        /// The agent's TCP port for out-of-band frames such as Cancel.
        /// </summary>
        public const int AGENT_CONTROL_PORT = 18802;

        private readonly Dictionary<string, int> mLocalPorts = new Dictionary<string, int>();
        private readonly object mMutexObj = new object();

        public int GetDeviceAdbPort(string serial, PortType type, bool isUsb)
        {
            int agentPort = type == PortType.Send ? AGENT_SEND_PORT : AGENT_CONTROL_PORT;
            if (!isUsb)
            {
                return agentPort;
            }
            lock (mMutexObj)
            {
                // One local port per device and channel, so several phones can be forwarded at once.
                string key = serial + "/" + type;
                int localPort;
                if (!mLocalPorts.TryGetValue(key, out localPort))
                {
                    localPort = GetFreeLocalPort();
                    mLocalPorts[key] = localPort;
                }
                // Forwarded on every call, because a restarted adb server has dropped its forwards.
                AdbMonitor.GetInstance(null).GetDevice(serial).CreateForward(localPort, agentPort);
                return localPort;
            }
        }

        private static int GetFreeLocalPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
