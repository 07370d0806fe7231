/*
 * Sends and receives contact commands over the shared TCP stream. DoSend takes the caller's
 * argument for the current CmdParam and does one of two things: it hands the argument to a helper
 * (add, edit, import), or it folds it into mCommonContract and writes that as one JSON string.
 * DoReceive runs after base.DoReceive has filled mCommonContract with a successful reply; it
 * unpacks the result and raises success or failure events through TcpSendThread. Binary parts
 * follow the JSON. Avatar images go as a 4-byte length plus raw bytes. Files go as a 4-byte total
 * length and then chunks of at most SOCKET_BUFFER_WITH_MARK_SIZE bytes, each followed by a mark
 * byte: 1 to go on, 3 to stop. All writes hold TcpSendThread.SocketWriteLock, so another writer
 * using that lock cannot slip data between a JSON header and its binary tail.
 */
using System;
using System.IO;

using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.CmdProcessor
{
    /// <summary>
    /// 联系人Cmd处理类
    /// </summary>
    class ContactCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Returns false only when base.DoSend refuses or an exception is caught. Add, Edit and
        /// Import return true even when the argument has the wrong type, because those helpers do
        /// their own send and report through their own transfer events. Export and any other
        /// CmdParam continue to the shared send at the end of the method.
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
                        case CommandParams.Add:
                            {
                                ContactData con = arg as ContactData;
                                if (con != null)
                                {
                                    // addContact writes the JSON and the avatar itself, so this
                                    // case returns before the generic send below; a wrong-typed
                                    // arg sends nothing.
                                    addContact(con);
                                }
                                return true;
                            }
                        case CommandParams.Edit:
                            {
                                if ((arg as UserContactItems) != null)
                                {
                                    editContact(arg as UserContactItems);
                                }
                                return true;
                            }
                        case CommandParams.Import:
                            {
                                if (arg != null)
                                {
                                    // The argument is taken as a local file path; importContacts
                                    // streams that file's bytes after the header.
                                    String fileName = arg.ToString();
                                    importContacts(fileName);
                                }
                                return true;
                            }
                        case CommandParams.Export:
                            {
                                ExpInfo info = arg as ExpInfo;
                                if (info != null)
                                {
                                    // Both the whole ExpInfo and a "type;filename" Memo are sent,
                                    // and DoReceive splits the reply's Memo in that form to
                                    // rebuild ExpInfo. For example, expType 2 and filename out.vcf
                                    // give the Memo 2;out.vcf.
                                    mCommonContract.Data = JsonUtils.GetJson(info);
                                    mCommonContract.Memo = string.Format("{0};{1}", info.expType, info.filename);
                                }
                                else
                                {
                                    // Without an ExpInfo nothing is sent, yet the method still
                                    // returns true.
                                    return true;
                                }
                                break;
                            }
                    }
                    // Generic path: the contract, with any Data and Memo set above, goes out as
                    // one JSON string under the write lock, and then SendCmdDone is raised.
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
                MyDebug.WriteLine("Exception during apk cmd DoSend:" + e.Message);
                // This error event carries null instead of the contract, unlike the helpers' error
                // events.
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// The switch runs only when base.DoReceive succeeded and the reply's CmdStatus is Success;
        /// otherwise this returns false without raising an event. Any CmdParam not listed below
        /// still returns true with no event.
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
                            // getContacts reads the avatar bytes that follow the JSON before
                            // reporting.
                            getContacts();
                            break;
                        case CommandParams.Add:
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, mCommonContract.Data);
                            break;
                        case CommandParams.Edit:
                        case CommandParams.Delete:
                        case CommandParams.Import:
                        case CommandParams.RemoveDuplicate:
                            {
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                break;
                            }
                        case CommandParams.Sync:
                            // For the getcon memo, the JSON list is followed by image blobs. One
                            // length-prefixed blob is read for each contact whose pUri is
                            // non-empty, in list order, and a length of 0 or less leaves IMAGE
                            // unset. Other Sync replies pass the raw Data string on.
                            if (mCommonContract.Memo == "getcon")
                            {
                                UserOutlookContactList outlookConList = JsonUtils.ParseFromJson<UserOutlookContactList>(mCommonContract.Data);
                                for (int k = 0; k < outlookConList.contactList.Count; k++)
                                {
                                    if (!string.IsNullOrEmpty(outlookConList.contactList[k].pUri))
                                    {
                                        int length = Utils.ReadLength(mStream);
                                        if (length > 0)
                                        {
                                            outlookConList.contactList[k].IMAGE = Utils.ReadBytes(mStream, length);
                                        }
                                    }
                                }
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, outlookConList);
                            }
                            else
                            {
                                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, mCommonContract.Data);
                            }
                            break;
                        case CommandParams.Export:
                            {
                                ExpInfo info = null;

                                // A null Memo throws here, and the catch returns false. Two parts
                                // mean "expType;filename", so exportContacts saves the file bytes
                                // that follow; for example, 2;out.vcf becomes expType 2 and
                                // filename out.vcf. Any other count, such as one part, makes the
                                // first part an error code followed by an Outlook contact list
                                // with images.
                                string[] memos = mCommonContract.Memo.Split(new char[] { ';' });
                                if (memos != null)
                                {
                                    if (memos.Length == 2)
                                    {
                                        int expType = -1;
                                        // If the type does not parse, no event is raised and
                                        // nothing more is read.
                                        if (int.TryParse(memos[0], out expType))
                                        {
                                            info = new ExpInfo();
                                            info.expType = expType;
                                            info.filename = memos[1];
                                            exportContacts(info);
                                        }
                                    }
                                    else
                                    {
                                        int errCode = -1;
                                        if (int.TryParse(memos[0], out errCode))
                                        {
                                            // Uses the same image-reading rule as the getcon Sync
                                            // case. The error code then replaces Data, so the
                                            // success handler gets it as text alongside the list.
                                            UserOutlookContactList outlookConList = JsonUtils.ParseFromJson<UserOutlookContactList>(mCommonContract.Data);
                                            for (int k = 0; k < outlookConList.contactList.Count; k++)
                                            {
                                                if (!string.IsNullOrEmpty(outlookConList.contactList[k].pUri))
                                                {
                                                    int length = Utils.ReadLength(mStream);
                                                    if (length > 0)
                                                    {
                                                        outlookConList.contactList[k].IMAGE = Utils.ReadBytes(mStream, length);
                                                    }
                                                }
                                            }
                                            mCommonContract.Data = errCode.ToString();
                                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, outlookConList);
                                        }
                                    }
                                }
                                else
                                {
                                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
                                }
                                break;
                            }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // No failure event is raised here, unlike in DoSend.
                MyDebug.WriteLine("Exception during system cmd DoReceive:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses the ContactData JSON, then reads one length-prefixed avatar blob for each local
        /// contact whose IMAGE_URI is non-empty, in list order. Errors go out through
        /// RaiseCmdFailEvent rather than being thrown, so DoReceive still returns true.
        /// </summary>
        private void getContacts()
        {
            try
            {
                ContactData contacts = JsonUtils.ParseFromJson<ContactData>(mCommonContract.Data);
                for (int i = 0; i < contacts.localContacts.Count; i++)
                {
                    if (!string.IsNullOrEmpty(contacts.localContacts[i].mAvatorInfo.IMAGE_URI))
                    {
                        int length = Utils.ReadLength(mStream);
                        if (length > 0)
                        {
                            contacts.localContacts[i].mAvatorInfo.IMAGE = Utils.ReadBytes(mStream, length);
                        }
                    }
                }
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, contacts);
            }
            catch (Exception e)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
                MyDebug.WriteLine("getContacts err, reason:" + e.Message);
            }
        }

        /// <summary>
        /// Sends one edited contact. The avatar bytes are detached before serialising so they stay
        /// out of the JSON, then sent after it as a 4-byte length plus raw bytes. The caller's
        /// object gets its IMAGE back once the bytes are written.
        /// </summary>
        private void editContact(UserContactItems con)
        {
            try
            {
                byte[] image = null;
                if (con.mAvatorInfo != null)
                {//更改塞联系人头像
                    if (con.mAvatorInfo.IMAGE != null)
                    {
                        image = con.mAvatorInfo.IMAGE;
                    }
                    // Cleared even when it was already null, so the JSON never carries the image
                    // array.
                    con.mAvatorInfo.IMAGE = null;
                }
                mCommonContract.Data = JsonUtils.GetJson(con);
                String str = JsonUtils.GetJson(mCommonContract);
                // The JSON, the optional image and the flush share one lock so the receiver gets
                // them back to back.
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, str);
                    if (image != null)
                    {
                        byte[] imgsizebyte = Utils.IntToByte(image.Length);
                        mStream.Write(imgsizebyte, 0, imgsizebyte.Length);
                        mStream.Write(image, 0, image.Length);
                        con.mAvatorInfo.IMAGE = image;
                    }
                    mStream.Flush();
                }
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
            }
            catch (Exception e)
            {
                // Failures are reported as events, so DoSend still returns true.
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, mCommonContract);
                MyDebug.WriteLine("editContacts err, reason:" + e.Message);
            }
        }

        /// <summary>
        /// Streams a local file to the other side after the contract JSON. For a batch command the
        /// file holds a 4-byte info length, that many info bytes, a 4-byte payload length and the
        /// payload, and only the payload is sent. For a single command the whole file is the
        /// payload. The payload goes out as its 4-byte length and then chunks, each followed by
        /// mark 1, or by mark 3 once the command is cancelled, which ends the transfer.
        /// </summary>
        private void importContacts(String path)
        {
            try
            {
                // Serialised here but only written after the batch layout has been validated.
                String str = JsonUtils.GetJson(mCommonContract);
                lock (TcpSendThread.SocketWriteLock)
                {
                    FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    byte[] mbuff = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
                    int numBytesToRead = 0;
                    ProgressArg arg;


                    if (IsBatchCmd)
                    {
                        arg = BatchCmdProgress;
                        int numBytesRead = 0;
                        // Reads the info length, then reads past the info bytes so the file
                        // position lands on the payload length.
                        fs.Read(mbuff, 0, 4);
                        int contactsinfoLength = BitConverter.ToInt32(mbuff, 0);
                        fs.Read(mbuff, 0, contactsinfoLength);
                        numBytesRead = fs.Read(mbuff, 0, 4);
                        // A file that ends after the info section has no payload, so zero bytes
                        // will be sent.
                        if (numBytesRead == 0)
                        {
                            numBytesToRead = 0;
                            //nobackup
                        }
                        else
                        {
                            numBytesToRead = BitConverter.ToInt32(mbuff, 0);
                        }

                        // The two length fields and the two sections must add up to the file size:
                        // 100 info bytes and 5000 payload bytes need a file of 100 + 5000 + 8 =
                        // 5108 bytes. On a mismatch the method returns without sending anything or
                        // raising an event.
                        if (contactsinfoLength + numBytesToRead + 8 != fs.Length)
                        {
                            return;
                        }
                    }
                    else // list of UserContactItems
                    {
                        arg = new ProgressArg();
                        // Convert.ToInt32 throws for files larger than Int32.MaxValue bytes, and
                        // the catch reports it.
                        numBytesToRead = Convert.ToInt32(fs.Length);
                    }

                    Utils.SendString(mStream, str);
                    // The receiver reads this length first to know how many chunk bytes follow.
                    byte[] imgsizebyte = Utils.IntToByte(numBytesToRead);
                    mStream.Write(imgsizebyte, 0, imgsizebyte.Length);
                    int numBytesReadTotal = 0;
                    int numBytesRemained = numBytesToRead;
                    byte markErr = 3;
                    byte markOk = 1;

                    while (numBytesReadTotal < numBytesToRead)
                    {
                        // Each chunk is a full buffer except the last. If the buffer were 4096
                        // bytes, a 10000-byte payload would go as 4096, 4096 and 1808.
                        int numOfBytesToRead = numBytesRemained > SOCKET_BUFFER_WITH_MARK_SIZE ?
                                             SOCKET_BUFFER_WITH_MARK_SIZE : numBytesRemained;
                        int n = 0;
                        int numBytesRead = 0;
                        // FileStream.Read may return fewer bytes than asked for, so this loops
                        // until the chunk is full.
                        while (n < numOfBytesToRead)
                        {
                            numBytesRead = fs.Read(mbuff, n, numOfBytesToRead - n);
                            n += numBytesRead;
                        }
                        mStream.Write(mbuff, 0, numOfBytesToRead);

                        // Cancellation is checked after the chunk is written, so the receiver
                        // always gets the chunk and then the mark byte that tells it to stop.
                        if (mCmdStatus == CommandStatus.Canceled)
                        {
                            mStream.WriteByte(markErr);
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 22");
                            break;
                        }
                        else
                        {
                            mStream.WriteByte(markOk);
                        }

                        numBytesReadTotal += numOfBytesToRead;
                        numBytesRemained -= numOfBytesToRead;
                        // Progress is bytes sent over payload length; the loop never runs for a
                        // zero payload, so this never divides by zero.
                        arg.CurrentItemProgressRate = numBytesReadTotal * 1.0 / numBytesToRead;
                        TcpSendThread.RaiseCmdProgressChangedEvent(arg);
                    }

                    fs.Close();
                    mStream.Flush();
                }

                if (IsBatchCmd == false)
                {
                    //Ignore single cmd, it will be conducted by parent batch cmd class.
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                }
            }
            catch (Exception e)
            {
                // In a batch the exception is rethrown for the batch command to handle; a single
                // command reports SendCmdError itself.
                if (IsBatchCmd)
                {
                    throw e;
                }

                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, mCommonContract);
                MyDebug.WriteLine("ImportContacts err, reason:" + e.Message);
            }
        }

        /// <summary>
        /// Receives the file that follows an export reply and writes it to info.filename. It reads
        /// a 4-byte total length, then chunks of up to SOCKET_BUFFER_WITH_MARK_SIZE bytes, each
        /// followed by a mark byte. Mark 3 stops the transfer, and the partial file is deleted.
        /// </summary>
        private void exportContacts(ExpInfo info)
        {
            try
            {
                ProgressArg arg = new ProgressArg();
                // FileMode.Create creates or truncates the target before the space check runs.
                FileStream fs = new FileStream(info.filename, FileMode.Create);
                int fileTotalBytesToRead = Utils.ReadLength(mStream);
                int numBytesReadTotal = 0;
                long sysDriveFreeSpace = Utils.GetSysDriveFreeSpace(info.filename);
                // When free space on the target's drive is below the announced size, failure is
                // reported at once. The bytes and marks are still read and dropped so the stream
                // stays aligned for the next message, and then the empty file is deleted.
                if (sysDriveFreeSpace < Convert.ToInt64(fileTotalBytesToRead))
                {
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, Languages.Resources.ErrorDiskFull);

                    while (numBytesReadTotal < fileTotalBytesToRead)
                    {
                        int numBytesToRead = fileTotalBytesToRead - numBytesReadTotal > SOCKET_BUFFER_WITH_MARK_SIZE ?
                                             SOCKET_BUFFER_WITH_MARK_SIZE : fileTotalBytesToRead - numBytesReadTotal;
                        byte[] mbuff = Utils.ReadBytes(mStream, numBytesToRead);
                        numBytesReadTotal += numBytesToRead;
                        mStream.ReadByte();
                    }

                    fs.Flush();
                    fs.Close();

                    try
                    {
                        File.Delete(info.filename);
                    }
                    catch (Exception e1)
                    {
                        MyDebug.WriteLine("sendContacts err:" + e1.Message);
                    }
                    // Returns without a success event after the disk-full failure.
                    return;
                }

                int flagx = 1; //OK.
                while (numBytesReadTotal < fileTotalBytesToRead)
                {
                    int numBytesToRead = fileTotalBytesToRead - numBytesReadTotal > SOCKET_BUFFER_WITH_MARK_SIZE ?
                                         SOCKET_BUFFER_WITH_MARK_SIZE : fileTotalBytesToRead - numBytesReadTotal;
                    byte[] mbuff = Utils.ReadBytes(mStream, numBytesToRead);
                    fs.Write(mbuff, 0, mbuff.Length);
                    numBytesReadTotal += numBytesToRead;

                    //read terminal mark
                    flagx = mStream.ReadByte();

                    // There is only one file, so overall and current-item progress are the same
                    // value.
                    double processrate = numBytesReadTotal * 1.0 / fileTotalBytesToRead;

                    arg.TotalProgressRate = processrate;
                    arg.CurrentItemProgressRate = processrate;
                    TcpSendThread.RaiseCmdProgressChangedEvent(arg);

                    if (flagx == 3)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                        break;
                    }
                }

                fs.Flush();
                fs.Close();

                // A cancelled transfer leaves a partial file, so it is removed; success is still
                // raised below.
                if (flagx == 3)
                {
                    try
                    {
                        File.Delete(info.filename);
                    }
                    catch (Exception e1)
                    {
                        MyDebug.WriteLine("sendContacts err:" + e1.Message);
                    }
                }

                if (!IsBatchCmd)
                {
                    //If batch export ignore data.
                    mCommonContract.Data = info.expType.ToString(); //传回导出类型
                }
                // Raised both after a full transfer and after a cancelled one.
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
            }
            catch (Exception e)
            {
                if (!IsBatchCmd)
                {
                    //ignore single timeout err. Let the outer batch timer deal it with and cancel all of the sub cmd.
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
                }
                MyDebug.WriteLine("exportContacts err, reason:" + e.Message);
            }
        }

        /// <summary>
        /// 新增联系人
        /// </summary>
        /// <param name="con"></param>
        private void addContact(ContactData con)
        {
            try
            {
                // Only the first contact in localContacts is sent; an empty list or a null
                // mAvatorInfo throws and is reported as SendCmdError. The image is detached for
                // serialising, sent after the JSON as a 4-byte length plus bytes, then put back.
                byte[] image = null;
                if (con.localContacts[0].mAvatorInfo.IMAGE != null)
                { //头像存在
                    image = con.localContacts[0].mAvatorInfo.IMAGE;
                }
                con.localContacts[0].mAvatorInfo.IMAGE = null;
                mCommonContract.Data = JsonUtils.GetJson(con);
                String str = JsonUtils.GetJson(mCommonContract);
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, str);
                    if (image != null)
                    {
                        byte[] imgsizebyte = Utils.IntToByte(image.Length);
                        mStream.Write(imgsizebyte, 0, imgsizebyte.Length);
                        mStream.Write(image, 0, image.Length);
                    }
                    mStream.Flush();
                }
                // Restored after the lock is released, so the caller's object keeps its avatar.
                con.localContacts[0].mAvatorInfo.IMAGE = image;
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
            }
            catch (Exception e)
            {
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, mCommonContract);
                MyDebug.WriteLine("addContacts err, reason:" + e.Message);
            }
        }

        /// <summary>
        /// Only sets the flag, which importContacts checks between chunks. Incoming transfers stop
        /// on mark byte 3 instead.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            mCmdStatus = CommandStatus.Canceled;
        }
    }
}
