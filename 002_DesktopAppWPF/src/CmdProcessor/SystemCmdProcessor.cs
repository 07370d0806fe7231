/*
 * Handles system commands that carry nothing beyond the JSON contract. DoSend writes the contract
 * under the shared socket lock, and DoReceive raises a success event only for Get replies.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.CmdProcessor
{
    internal class SystemCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Returns false without writing when base.DoSend refuses. On any exception it reports
        /// SendCmdError with a null contract and returns false.
        /// </summary>
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, json, true);
                    }
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                MyDebug.WriteLine("Exception during system cmd DoSend:" + e.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// A non-Success status returns false. A Success reply returns true, but only a Get reply
        /// raises an event; other CmdParam values raise nothing.
        /// </summary>
        public override bool DoReceive()
        {
            try
            {
                if (base.DoReceive())
                {
                    if (mCommonContract.CmdStatus == CommandStatus.Success)
                    {
                        switch (mCommonContract.CmdParam)
                        {
                            case CommandParams.Get:
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                break;
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception e)
            {
                MyDebug.WriteLine("Exception during system cmd DoReceive:" + e.Message);
                return false;
            }
        }
    }
}
