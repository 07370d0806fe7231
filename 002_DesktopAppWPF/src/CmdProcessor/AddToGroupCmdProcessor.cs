/*
 * Sends the current command contract to the device as a JSON string and checks the status of its
 * reply. DoSend and DoReceive first run the base connection checks. The switch branches are empty,
 * so every parameter is handled the same way. A send error raises SendCmdError and returns false;
 * a receive error is only logged.
 */
using System;
using System.Net.Sockets;

using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.CmdProcessor
{
    class AddToGroupCmdProcessor : CommandProcessor
    {
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg) == false)
                    return false;

                CommandParams cmdParam = mCommonContract.CmdParam;
                switch (cmdParam)
                {
                    case CommandParams.Get:
                        break; 
                    default:
                        break;
                }

                string inString = JsonUtils.GetJson<CommonContract>(mCommonContract);
                // The shared write lock keeps this string from interleaving with bytes that other
                // senders write to the same stream.
                lock (TcpSendThread.SocketWriteLock)
                {
                    Common.Utils.SendString(this.mStream, inString);
                }

                return true;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during AddtoGroup cmd DoSend:" + ex.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message);
                return false;
            }
        }

        public override bool DoReceive()
        {
            try
            {
                if (base.DoReceive())
                {
                    // The base has already returned false, with an event, on Fail. Any other
                    // non-Success status also returns false here, but without an event.
                    if (mCommonContract.CmdStatus != CommandStatus.Success)
                        return false;

                    switch (mCommonContract.CmdParam)
                    {
                        case CommandParams.Get:
                            break;
                        case CommandParams.Import:
                            break;
                        case CommandParams.Export:
                            break;
                        default:
                            break;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during AddtoGroup cmd DoReceive:" + ex.Message);
            }

            return false;
        }
        public override void CancelCurrentCmdProcessor()
        {
            // Only sets the flag; DoSend and DoReceive in this class do not read it.
            mCmdStatus = CommandStatus.Canceled;
        }
    }
}
