/*
 * Handles contact-favourite commands. DoSend writes mCommonContract as a JSON string under the
 * shared socket write lock. DoReceive accepts a successful reply for Get, Import or Export without
 * unpacking it or raising a result event.
 */
using System;

using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.CmdProcessor
{
    /// <summary>
    /// 联系人收藏Cmd处理类
    /// </summary>
    class ContactFavCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Unlike ContactGroupCmdProcessor and DesktopCmdProcessor, no SendCmdDone event is raised
        /// after the write; only failures produce an event, and that event carries a null contract.
        /// </summary>
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    CommandParams cmdParam = mCommonContract.CmdParam;
                    switch (cmdParam)
                    {
                        case CommandParams.Get:
                            break;
                    }
                    String str = JsonUtils.GetJson(mCommonContract);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, str);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during ContactFav cmd DoSend:" + e.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Returns true for any successful reply. It returns false when the base read fails, the
        /// status is not Success, or an exception is caught, and it raises no event either way.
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
                        case CommandParams.Get:
                            break;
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
                MyDebug.WriteLine("Exception during ContactFav cmd DoReceive:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the status flag to Canceled; nothing in this class reads it.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            mCmdStatus = CommandStatus.Canceled;
        }
    }
}
