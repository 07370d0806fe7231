/*
 * Base for command processors that talk to the device over a shared NetworkStream. DoSend and
 * DoReceive check the connection, DoReceive also turns a Fail reply into a fail event, and
 * subclasses such as AddToGroupCmdProcessor call them first. sendFile writes a JSON command, then
 * for each file a length header and the body in chunks of up to 8191 bytes, each chunk followed by
 * one marker byte meaning go on or cancel. Cancel is signalled through mCmdStatus, and NeedUpdate
 * throttles progress events to one every 0.25 s.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net.Sockets;

using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.CmdProcessor
{
    public class CommandProcessor
    {
        protected int SOCKET_BUFFER_SIZE = 8192; //8K
        /// <summary>
        /// One byte less than the 8K buffer, so each chunk plus its marker byte is at most 8192
        /// bytes.
        /// </summary>
        protected int SOCKET_BUFFER_WITH_MARK_SIZE = 8191; //8K-1

        private const long PROGRESS_UPDATE_INTERVAL_TICKETS = 2500000;// 0.25s in ticks
        
        public NetworkStream mStream;
        public Common.Contracts.CommonContract mCommonContract;
        public bool mCancelCmd = false;
        /// <summary>
        /// Volatile so that a cancel set from another thread is seen by the sending loop, which
        /// reads it before each file and after each chunk.
        /// </summary>
        public volatile CommandStatus mCmdStatus;

        /// <summary>
        /// In batch mode sendFile uses BatchCmdProgress, raises no done or success event, and
        /// rethrows errors to the caller.
        /// </summary>
        public bool IsBatchCmd { get; set; }
        public ProgressArg BatchCmdProgress { get; set; }

        public virtual void Run()
        {
        }

        public virtual void CancelCurrentCmdProcessor()
        {

        }
        
        public virtual bool DoSend(object arg)
        {
            if (TcpSendThread.IsConnected() == false)
            {
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectError, "not connect");
                return false;
            }

            return true;
        }

        public virtual bool DoReceive()
        {
            if (TcpSendThread.IsConnected() == false)
            {
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.ConnectError, "not connect");
                return false;
            }

            // Reads mCommonContract, so it must be set before this call.
            if (mCommonContract.CmdStatus == CommandStatus.Fail)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
                return false;
            }

            return true;
        }

        protected void sendFile(Common.Contracts.CommonContract cc, List<Common.Contracts.FileItem> fileList)
        {
            // The lock is held for the whole transfer, so no other writer can slip bytes between
            // headers, chunks and markers.
            lock (TcpSendThread.SocketWriteLock)
            {
                string inString = Common.JsonUtils.GetJson<CommonContract>(cc);
                Common.Utils.SendString(this.mStream, inString);
                if (IsBatchCmd == false)
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", cc);

                try
                {
                    int fileCnt = fileList.Count;
                    int FilesSendCount = 0;
                    ProgressArg _cmdProgress;
                    if (IsBatchCmd)
                        _cmdProgress = BatchCmdProgress;
                    else
                        _cmdProgress = new ProgressArg();

                    // With a single file outside batch mode, total progress follows the file's own
                    // progress.
                    bool onlyOneFile = fileCnt == 1;
                    byte[] buffer = new byte[SOCKET_BUFFER_WITH_MARK_SIZE]; //1字节用来作Cancel标识
                    byte CancelFlag = 3;
                    byte NoCancelFlag1 = 1;

                    long lastUpdateTickets = DateTime.Now.Ticks;
                    foreach (FileItem fi in fileList)
                    {
                        bool headerSent = false;
                        try
                        {
                            // A cancel seen before a file stops the loop, and no header is sent
                            // for that file or any later one.
                            if (mCmdStatus == CommandStatus.Canceled)
                            {
                                MyDebug.WriteLine(cc.Cmd + " canceled 11");
                                break;
                            }

                            FileStream fs = new FileStream(fi.szPath, FileMode.Open, FileAccess.Read);
                            BinaryReader br = new BinaryReader(fs, System.Text.Encoding.Default);
                            int fileLength = (int)fs.Length;
                            byte[] fileInBytes = Common.Utils.IntToByte(fileLength);

                            mStream.Write(fileInBytes, 0, fileInBytes.Length);
                            // Records whether the receiver already expects this file's bytes. The
                            // catch below uses it to choose between sending a zero length and
                            // failing the command.
                            headerSent = true;

                            int isSent = 0;
                            _cmdProgress.CurrentItemName = fi.szName;
                            // Counts only completed files. For example, with 2 of 4 sent the total
                            // is 0.5 at the start of the third file.
                            _cmdProgress.TotalProgressRate = FilesSendCount * 1.0 / fileCnt;

                            while (isSent < fileLength)
                            {
                                // A 20000-byte file goes out as frames of 8191, 8191 and 3618
                                // bytes.
                                int frameSize = (fileLength - isSent) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (fileLength - isSent);

                                int byteRead = 0;
                                int bytesTotalRead = 0;

                                // Read may return fewer bytes than asked, so this loops until the
                                // frame is full. A zero read means the file ended early.
                                while (bytesTotalRead < frameSize)
                                {
                                    byteRead = br.Read(buffer, bytesTotalRead, frameSize - bytesTotalRead);
                                    if (byteRead == 0)
                                        throw new EndOfStreamException("file shorter than its recorded length");
                                    bytesTotalRead += byteRead;
                                }

                                mStream.Write(buffer, 0, frameSize);

                                // Marker 3 after a chunk tells the receiver to stop; marker 1
                                // tells it to go on. On cancel the loop exits before isSent grows,
                                // the file is flushed, counted and closed, and the next iteration
                                // stops at the check above.
                                if (mCmdStatus == CommandStatus.Canceled)
                                {
                                    mStream.WriteByte(CancelFlag);
                                    MyDebug.WriteLine(cc.Cmd + " canceled 22");
                                    break;
                                }
                                else
                                {
                                    mStream.WriteByte(NoCancelFlag1);
                                }

                                isSent += frameSize;

                                // For example, after the first 8191-byte frame of a 20000-byte
                                // file the rate is 0.40955.
                                _cmdProgress.CurrentItemProgressRate = isSent * 1.0 / fileLength;
                                if (!IsBatchCmd)
                                    if (onlyOneFile)
                                        _cmdProgress.TotalProgressRate = _cmdProgress.CurrentItemProgressRate;

                                if (_cmdProgress.TotalProgressRate == 100 || NeedUpdate(ref lastUpdateTickets))
                                    TcpSendThread.RaiseCmdProgressChangedEvent(_cmdProgress);
                            }

                            mStream.Flush();
                            FilesSendCount++;
                            br.Close();
                            fs.Close();
                        }
                        catch (System.IO.FileNotFoundException e)
                        {
                            // FileStream throws for a missing file before the header goes out, so
                            // a zero length is sent in its place. The file is not counted, and the
                            // loop goes on.
                            byte[] fileInBytes = Common.Utils.IntToByte(0);
                            mStream.Write(fileInBytes, 0, fileInBytes.Length);
                            MyDebug.WriteLine("FileNotFoundException err:" + e.Message);
                        }
                        catch (Exception ex)
                        {
                            // Other per-file errors are logged. Before the header a zero length is
                            // sent and the loop goes on; after it the command fails.
                            MyDebug.WriteLine("sendFile11 err:" + ex.Message);
                            if (headerSent)
                                throw;
                            byte[] fileInBytes = Common.Utils.IntToByte(0);
                            mStream.Write(fileInBytes, 0, fileInBytes.Length);
                        }
                    }

                    // No success event is raised after a cancel.
                    if (!IsBatchCmd && mCmdStatus != CommandStatus.Canceled)
                        TcpSendThread.RaiseCmdSucessEvent(cc);
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine("sendFile err:" + e.Message);
                    // Rethrown so the batch caller handles the failure; outside batch mode a fail
                    // event ends the command. Exceptions rethrown after a header was sent land
                    // here too.
                    if (IsBatchCmd)
                        throw e;

                    TcpSendThread.RaiseCmdFailEvent(cc, e.Message);
                }
            }
        }

        /// <summary>
        /// Returns true and moves lastUpdateTickets to now once at least 0.25 s has passed since
        /// the last true, for example 3000000 ticks after it. Otherwise it leaves lastUpdateTickets
        /// unchanged.
        /// </summary>
        protected bool NeedUpdate(ref long lastUpdateTickets)
        {
            long curTickets = DateTime.Now.Ticks;

            if (curTickets - lastUpdateTickets >= PROGRESS_UPDATE_INTERVAL_TICKETS)
            {
                lastUpdateTickets = curTickets;
                return true;
            }

            return false;
        }
    }
}
