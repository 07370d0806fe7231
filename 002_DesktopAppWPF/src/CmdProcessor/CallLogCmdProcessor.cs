/*
 * Sends and receives call-log commands. DoSend lets the base class prepare the contract and sends
 * Get and other params as one JSON message. Import instead streams a local backup file: first the
 * JSON contract, then a 4-byte payload length, then payload chunks each followed by one mark byte,
 * all under SocketWriteLock. DoReceive turns a successful Get reply into CallLogData and raises
 * success for non-batch Import replies. CancelCurrentCmdProcessor sets mCmdStatus to Canceled,
 * which importCallLogs checks after every chunk to end the transfer. exportCallLogs reads the same
 * chunk-and-mark format back into a file.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using System;
using System.IO;

namespace DesktopAppWPF.CmdProcessor
{
    class CallLogCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Import returns right after importCallLogs, which raises its own done or error events, so
        /// the JSON send and SendCmdDone below are skipped for it.
        /// </summary>
        public override bool DoSend(Object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    switch (mCommonContract.CmdParam)
                    {
                        case CommandParams.Get:
                            break;
                        case CommandParams.Import:

                            importCallLogs(arg.ToString());
                            return true;
                    }
                    string msg = JsonUtils.GetJson(mCommonContract);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, msg, true);
                    }
                    // SendCmdDone is raised only after the message has been written.
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // An exception returns false and raises SendCmdError with a null contract.
                MyDebug.WriteLine("Exception during ContactGroup cmd DoSend:" + ex.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, null);
                return false;
            }
        }

        public override bool DoReceive()
        {
            try
            {
                if (base.DoReceive() && mCommonContract.CmdStatus == CommandStatus.Success)
                {
                    switch (mCommonContract.CmdParam)
                    {
                        case CommandParams.Get:

                            CallLogData callLogData = JsonUtils.ParseFromJson<CallLogData>(mCommonContract.Data);
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, callLogData);

                            break;
                        case CommandParams.Import:
                            {
                                // In batch mode the per-command success event is suppressed, so
                                // only single imports notify listeners.
                                if (!IsBatchCmd)
                                {
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                }
                                break;
                            }                        
                        case CommandParams.Export:
                            break;
                    }
                    // Any param returns true once the status is Success, including Export, which
                    // does nothing here.
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during ContactGroup cmd DoReceive:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The file layout is a 4-byte title length, the title bytes, a 4-byte payload length, then
        /// the payload. Only the payload is forwarded, preceded by its length.
        /// </summary>
        private void importCallLogs(string path)
        {
            try
            {
                string json = JsonUtils.GetJson(mCommonContract);
                // The whole transfer stays inside the lock, so no other message can be written
                // between the contract and its chunks.
                lock (TcpSendThread.SocketWriteLock)
                {
                    
                    byte[] buff = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
                    Utils.SendString(mStream, json, true);
                    FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read);

                    f.Read(buff, 0, 4);
                    int titleLen = BitConverter.ToInt32(buff, 0);
                    // The title is read into buff and discarded; titleLen must not exceed the
                    // buffer size.
                    f.Read(buff, 0, titleLen);

                    f.Read(buff, 0, 4);
                    int length = BitConverter.ToInt32(buff, 0);

                    // The length is re-encoded with Utils.IntToByte rather than copying the file's
                    // four bytes.
                    byte[] lengh = Utils.IntToByte(length);
                    mStream.Write(lengh, 0, lengh.Length);
                    int count = 0;
                    int n;

                    // A mark byte follows every chunk: 1 means more data follows, 3 means the
                    // sender canceled, matching the check in exportCallLogs.
                    byte cancel_mark = 3;
                    byte normal_mark = 1;

                    ProgressArg pa = BatchCmdProgress;
                    while (count < length)
                    {
                        // For example, a length of 10000 with a 4096-byte buffer sends chunks of
                        // 4096, 4096 and 1808, each followed by a mark.
                        n = (length - count) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (length - count);

                        int pos = 0;
                        int nn = 0;
                        while (pos < n)
                        {
                            nn = f.Read(buff, pos, n - pos);
                            if (nn <= 0)
                            {
                                f.Close();
                                throw new EndOfStreamException("Call-log backup file ended before the stated length.");
                            }
                            pos += nn;
                        }


                        mStream.Write(buff, 0, n);
                        // Cancel is checked after the chunk is written, so that chunk still goes
                        // out, followed by mark 3, and the loop stops without updating count or
                        // progress.
                        if (mCmdStatus == CommandStatus.Canceled)
                        {
                            mStream.WriteByte(cancel_mark);
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 22");
                            break;
                        }
                        else
                            mStream.WriteByte(normal_mark);

                        count += n;
                        {

                            pa.CurrentItemProgressRate = count * 1.0 / length;
                            TcpSendThread.RaiseCmdProgressChangedEvent(pa);
                        }
                    }
                    f.Close();
                    // Flushing inside the lock pushes every written byte out before another sender
                    // can write.
                    mStream.Flush();

                }
                if (!IsBatchCmd)
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
            }
            catch (Exception ex)
            {
                // Batch runs rethrow so the batch caller handles the failure; single imports
                // report SendCmdError with the contract.
                if (IsBatchCmd)
                    throw ex;

                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, mCommonContract);
                MyDebug.WriteLine("ImportCallLogs err, reason:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads a length via Utils.ReadLength, then chunks of at most
        /// SOCKET_BUFFER_WITH_MARK_SIZE, each followed by a mark byte, into a newly created or
        /// truncated file. On mark 3 the file is closed and deleted, and a delete failure is only
        /// logged. The non-batch success event is raised even after a cancel.
        /// </summary>
        private void exportCallLogs(string filename)
        {
            try
            {
                FileStream f = new FileStream(filename, FileMode.Create);

                int length = Utils.ReadLength(mStream);

                int count = 0;
                int n;

                byte[] buffer;
                int end = 1;
                while (count < length)
                {
                    n = (length - count) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (length - count);
                    buffer = Utils.ReadBytes(mStream, n);

                    f.Write(buffer, 0, buffer.Length);
                    count += n;
                    // ReadByte returns -1 at end of stream; only the value 3 stops the loop, and
                    // any other value continues.
                    end = mStream.ReadByte();
                    if (end == 3)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                        break;
                    }
                }
                f.Flush();
                f.Close();
                if (end == 3)
                {
                    try
                    {
                        System.IO.File.Delete(filename);
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine("sendApks err:" + ex.Message);
                    }
                }
                if (!IsBatchCmd)
                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
            }
            catch (Exception ex)
            {
                if (!IsBatchCmd)
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, ex.Message);
                MyDebug.WriteLine("exportContacts err, reason:" + ex.Message);
            }
        }
        /// <summary>
        /// This only sets the flag; importCallLogs sees it after its next chunk.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            mCmdStatus = CommandStatus.Canceled;
        }
    }
}
