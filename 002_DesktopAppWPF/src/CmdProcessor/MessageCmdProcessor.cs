/*
 * Sends message commands to the device and handles its replies. DoSend serialises the shared
 * contract and writes it under TcpSendThread.SocketWriteLock, except for an MMS import, which
 * streams a local backup file instead. DoReceive parses successful replies by sub-command. It
 * saves MMS attachments to disk and turns message JSON into MessageContract events. For import and
 * delete it computes progress from static counters that other code must set before the batch
 * starts.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Pages;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DesktopAppWPF.CmdProcessor
{
    class MessageCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Expected total for an import; the denominator of the import progress rate.
        /// </summary>
        public static int importedMsgCount; //恢复的消息数
        ProgressArg progress;
        /// <summary>
        /// Running count of imported messages the device has acknowledged; the numerator of the
        /// import progress rate.
        /// </summary>
        public static int rsvMsgCount;   //接收到的恢复的消息总数
        public static int delmsgTotal;//选中要删除的消息总数
        /// <summary>
        /// Running count of deleted messages, advanced by the size of each reply's SmsList and
        /// divided by delmsgTotal.
        /// </summary>
        public static int currentIndex;
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    // An MMS import does not send the contract as JSON; arg is taken as the path
                    // of a backup file, whose own header and data are forwarded.
                    if (mCommonContract.CmdParam == CommandParams.Import && "MMS".Equals(mCommonContract.Memo, StringComparison.OrdinalIgnoreCase))
                    {
                        // The whole MMS transfer runs inside the socket write lock, so no other
                        // command's bytes can be interleaved with the data chunks.
                        lock (TcpSendThread.SocketWriteLock)
                        {
                            restoreMmsData(arg.ToString());
                        }
                        return true;
                    }
                    String sendBuf = JsonUtils.GetJson<CommonContract>(mCommonContract);
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, sendBuf, true);
                    }
                    // SendCmdDone is raised only for the plain JSON path; the MMS path returns
                    // before reaching it.
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during Message cmd DoSend:" + ex.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, null);
                return false;
            }
        }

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
                                // An attachment reply carries the file name in Data, followed on
                                // the stream by a length and the raw bytes.
                                if (mCommonContract.Cmd == DeviceCmd.MmsAttachment)
                                {
                                    Utils.CreateMmsDir();
                                    String mmsFile = Path.Combine(Constant.MMS_DIR_PATH, mCommonContract.Data);
                                    // Guards against a name such as "..\x" resolving outside the
                                    // MMS folder; such a file is read but not stored.
                                    bool inMmsDir = IsInsideDirectory(Constant.MMS_DIR_PATH, mmsFile);
                                    // Stream.Null discards writes, so the attachment bytes are
                                    // still drained from the socket and the stream stays aligned
                                    // for the next command.
                                    Stream fs = Stream.Null;
                                    if (inMmsDir)
                                    {
                                        if (File.Exists(mmsFile))
                                        {
                                            File.Delete(mmsFile);
                                        }
                                        fs = new FileStream(mmsFile, FileMode.Create);
                                    }
                                    else
                                    {
                                        MyDebug.WriteLine("MMS attachment name outside MMS folder: " + mCommonContract.Data);
                                    }
                                    int fileLen = Utils.ReadLength(mStream);
                                    for (int i = 0; i < fileLen; )
                                    {
                                        // Reads in chunks of at most SOCKET_BUFFER_SIZE; e.g. with
                                        // a buffer of 4096 and fileLen 10000, the chunks are 4096,
                                        // 4096 and 1808.
                                        int length = ((fileLen - i) > SOCKET_BUFFER_SIZE) ? SOCKET_BUFFER_SIZE : (fileLen - i);
                                        byte[] buf = Utils.ReadBytes(mStream, length);
                                        fs.Write(buf, 0, buf.Length);
                                        i += length;
                                    }
                                    fs.Flush();
                                    fs.Close();
                                    if (inMmsDir)
                                    {
                                        // Opens Explorer with the saved file selected; this is
                                        // skipped when the name fell outside the MMS folder.
                                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + mmsFile + "\"");
                                    }
                                }
                                else
                                {
                                    getMessage();
                                }

                                break;
                            case CommandParams.Import:
                                {
                                    if (progress == null)
                                    {
                                        progress = new ProgressArg();
                                    }

                                    // A "dpmsg" reply reports a batch, so Data holds a count to
                                    // add; any other reply counts as one message.
                                    if (string.Equals(mCommonContract.Memo, "dpmsg", StringComparison.OrdinalIgnoreCase))
                                    {
                                        rsvMsgCount += Int32.Parse(mCommonContract.Data);
                                    }
                                    else
                                    {
                                        rsvMsgCount ++;
                                    }
                                    
                                    // E.g. 30 received of 120 expected gives 0.25. If
                                    // importedMsgCount is 0, the double division yields Infinity
                                    // (or NaN when both are 0) rather than throwing.
                                    double rate = rsvMsgCount * 1.0 / importedMsgCount;
                                    MessageContract ctn = JsonUtils.ParseFromJson<MessageContract>(mCommonContract.Data);
                                    progress.CurrentItemProgressRate = rate;
                                    progress.TotalProgressRate = rate;
                                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);

                                    // In a batch the success event is left to the batch handler,
                                    // so only progress is reported here.
                                    if (!IsBatchCmd)
                                    {
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, ctn);
                                    }
                                    break;
                                }
                            case CommandParams.Delete:
                                {
                                    if (progress == null)
                                    {
                                        progress = new ProgressArg();
                                    }
                                    MessageContract ctn = JsonUtils.ParseFromJson<MessageContract>(mCommonContract.Data);
                                    // E.g. with delmsgTotal 50 and replies of 20 and 30 messages,
                                    // the rate goes 0.4 and then 1.0.
                                    currentIndex += ctn.SmsList.Count;
                                    double rate = currentIndex * 1.0 / delmsgTotal;
                                    progress.CurrentItemProgressRate = rate;
                                    progress.TotalProgressRate = rate;
                                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, ctn);
                                    break;
                                }
                            case CommandParams.Add:
                                {
                                    MessageContract ctn = JsonUtils.ParseFromJson<MessageContract>(mCommonContract.Data);
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, ctn);
                                    break;
                                }
                            case CommandParams.Export:
                                break;
                            default:
                                break;
                        }
                        return true;
                    }
                    else if (mCommonContract.CmdStatus == CommandStatus.Canceled)
                    {
                        switch (mCommonContract.CmdParam)
                        {
                            case CommandParams.Export:
                                break;
                            case CommandParams.Delete:
                                break;
                            case CommandParams.Import:
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Reached for a failed base receive, for any status other than Success, and after
                // the Canceled branch, so a canceled reply returns false.
                return false;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during Message cmd DoReceive:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Both paths are made absolute before the prefix test. The root gets exactly one trailing
        /// separator, so "C:\mms" does not accept "C:\mms2\a.jpg". The comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void getMessage()
        {
            try
            {
                MessageContract ctn = null;
                ctn = JsonUtils.ParseFromJson<MessageContract>(mCommonContract.Data);
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, ctn);
            }
            catch (Exception ex)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, ex.Message);
                MyDebug.WriteLine("GetMessage err, reason:" + ex.Message);
            }
        }

        /// <summary>
        /// Backup file layout: a 4-byte header length, that many bytes of CommonContract JSON, a
        /// 4-byte data size, then the MMS data. The lengths are read with BitConverter in the
        /// machine's byte order.
        /// </summary>
        private void restoreMmsData(String path)
        {
            Byte[] buf = new Byte[SOCKET_BUFFER_WITH_MARK_SIZE];
            FileStream fs = new FileStream(path, FileMode.Open);
            //read cmd header
            fs.Read(buf, 0, 4);
            int headerLen = BitConverter.ToInt32(buf, 0);
            int readLen = fs.Read(buf, 0, headerLen);
            String header = Encoding.UTF8.GetString(buf, 0, headerLen);
            CommonContract cmd = JsonUtils.ParseFromJson<CommonContract>(header);
            // Only a header whose Memo is "MMS" is rewritten as a Message/Import command and sent;
            // any other file is dropped silently.
            if ("MMS".Equals(cmd.Memo, StringComparison.OrdinalIgnoreCase))
            {
                cmd.Cmd = DeviceCmd.Message;
                cmd.CmdParam = CommandParams.Import;
            }
            else
            {
                return;
            }
            fs.Read(buf, 0, 4);
            int mmsDataSize = BitConverter.ToInt32(buf, 0);
            // The data size must equal the file length minus the two 4-byte lengths and the header
            // bytes actually read. E.g. a 1000-byte file with a 92-byte header needs a size of
            // 900; otherwise nothing is sent.
            if (mmsDataSize != (fs.Length - 8 - readLen))
            {
                return;
            }
            String sendBuf = JsonUtils.GetJson<CommonContract>(cmd);

            lock (TcpSendThread.SocketWriteLock)
            {
                Utils.SendString(mStream, sendBuf, true);
                //send mms data size
                byte[] buff = Utils.IntToByte(mmsDataSize);
                MyDebug.WriteLine("mmsdatasize:" + mmsDataSize);
                mStream.Write(buff, 0, buff.Length);
                String srcFile = path;
                int srcFileSize = mmsDataSize;
                int readBytes = 0;
                // After each chunk one mark byte follows: 0x01 means more data may follow, and
                // 0x03 tells the device the transfer was canceled.
                byte END_MARK = 0x03;
                byte ENV_MARK = 0x01;
                ProgressArg progress = BatchCmdProgress;
                while (readBytes < srcFileSize)
                {
                    // Each chunk is at most SOCKET_BUFFER_WITH_MARK_SIZE, which is also the size
                    // of buf.
                    int length = ((srcFileSize - readBytes) > SOCKET_BUFFER_WITH_MARK_SIZE) ? SOCKET_BUFFER_WITH_MARK_SIZE : (srcFileSize - readBytes);
                    int Len = 0;
                    int Temp = 0;
                    // FileStream.Read may return fewer bytes than asked for, so it loops until the
                    // whole chunk is in buf.
                    while (Len < length)
                    {
                        Temp = fs.Read(buf, Len, length - Len);
                        Len += Temp;
                    }
                    mStream.Write(buf, 0, length);

                    // Cancellation is checked after a chunk has been written, so the end mark
                    // replaces that chunk's continue mark and the loop stops.
                    if (mCmdStatus == CommandStatus.Canceled)
                    {
                        mStream.WriteByte(END_MARK);
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                        break;
                    }
                    mStream.WriteByte(ENV_MARK);
                    mStream.Flush();
                    readBytes += length;
                    progress.CurrentItemProgressRate = 1.0 * readBytes / srcFileSize;
                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                }
                mStream.Flush();
            }
            fs.Close();
        }
    }
}
