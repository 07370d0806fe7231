/*
 * Pairs the text of one UDP datagram from a device with the endpoint it arrived from.
 */
using System.Net;

namespace DesktopAppWPF.Common.Contracts
{
    //用于封装设备端发送过来的udp数据
    public class UdpReceiveDataContract
    {
        public string recvData;

        /// <summary>
        /// 只针对设备发送的EVENT_BACK_CONNECT事件
        /// 这个地址和设备端传来的数据不同，数据里面的地址是设备端自己的，这里获取的是连接到的客户端的。
        /// 之所以需要设备端的地址，是因为如果连接的设备太多，每个设备都没办法确定哪一个是当前正连接的设备。
        /// 对于android SocketServer接入的开发工具，这个地方应作为设备的唯一ID添加到设备的相关信息中，用来区分设备之间的唯一性
        /// </summary>
        public IPEndPoint remoteIpInfo;
    }
}
