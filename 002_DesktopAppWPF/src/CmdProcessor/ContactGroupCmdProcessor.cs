/*
 * Handles contact-group commands. DoSend puts the argument for the current CmdParam into
 * mCommonContract.Data: a serialised GroupItem for Add and Edit, or a group id for Delete. It then
 * writes the contract as JSON under the socket write lock and raises SendCmdDone. DoReceive, after
 * a successful reply, raises a success event carrying the parsed GroupItem for Add and null for
 * Delete and Edit.
 */
using System;

using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.CmdProcessor
{
    /// <summary>
    /// 联系人群组Cmd处理类
    /// </summary>
    class ContactGroupCmdProcessor : CommandProcessor
    {
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    CommandParams cmdParam = mCommonContract.CmdParam;
                    switch (cmdParam)
                    {
                        case CommandParams.Add:
                            {
                                GroupItem group = arg as GroupItem;
                                mCommonContract.Data = JsonUtils.GetJson(group);
                                break;
                            }
                        case CommandParams.Delete:
                            {
                                // The id travels as decimal text in Data. A null arg converts to
                                // 0, and an arg that Convert cannot turn into a long throws, which
                                // the catch reports as SendCmdError.
                                long groupid = Convert.ToInt64(arg);
                                mCommonContract.Data = groupid.ToString();
                                break;
                            }
                        case CommandParams.Edit:
                            {
                                GroupItem group = arg as GroupItem;
                                mCommonContract.Data = JsonUtils.GetJson(group);
                                break;
                            }
                        case CommandParams.Get:
                            // Get sends the contract with whatever Data it already holds.
                            break;
                    }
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
                MyDebug.WriteLine("Exception during ContactGroup cmd DoSend:" + e.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Returns false without an event when the base read fails or the status is not Success.
        /// Get replies return true with no event.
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
                        case CommandParams.Add:
                            {
                                // The reply's Data holds the group as JSON, and it is passed on
                                // parsed.
                                GroupItem contacts = JsonUtils.ParseFromJson<GroupItem>(mCommonContract.Data);
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, contacts);
                                break;
                            }
                        case CommandParams.Delete:
                            {
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                break;
                            }
                        case CommandParams.Edit:
                            {
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                break;
                            }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during ContactGroup cmd DoReceive:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the status flag only; nothing in this class reads it.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            mCmdStatus = CommandStatus.Canceled;
        }
    }

}
