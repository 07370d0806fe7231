/*
 * Handles desktop commands that carry no payload of their own. DoSend writes mCommonContract as
 * JSON under the shared socket write lock and raises SendCmdDone. DoReceive accepts a successful
 * reply without reading more data or raising an event.
 */
using System;

using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.CmdProcessor
{
    /// <summary>
    /// 桌面Cmd处理类
    /// </summary>
    class DesktopCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// An exception during the send is logged and reported as SendCmdError with a null
        /// contract.
        /// </summary>
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    String str = JsonUtils.GetJson(mCommonContract);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, str);
                    }
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during Desktop cmd DoSend:" + e.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Returns true for any successful reply; Import, Export and any other param are accepted
        /// with no further handling.
        /// </summary>
        public override bool DoReceive()
        {
            try
            {
                //mCommonContract Already has CmdParams etc
                if (base.DoReceive() && mCommonContract.CmdStatus == CommandStatus.Success)
                {
                    CommandParams cmdParam = mCommonContract.CmdParam;
                    switch (cmdParam)
                    {
                        case CommandParams.Import:
                            break;
                        case CommandParams.Export:
                            break;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during Desktop cmd DoReceive:" + e.Message);
                return false;
            }
        }
    }

}
