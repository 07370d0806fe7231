/*
 * Handles calendar commands on the desktop side, sending requests to the device and processing its
 * replies. DoSend first lets the base class prepare mCommonContract and raises SendCmdDone. It
 * then fills the contract's Data according to CmdParam and writes it as JSON to mStream under
 * TcpSendThread.SocketWriteLock. Export is handled locally through Outlook and writes nothing to
 * the stream, and an Import that finds no Outlook items also returns before sending. DoReceive
 * turns the device's successful reply into CalendarEventDataStepByStep payloads or empty success
 * events. The Outlook helper is created on first use and shared by the import and export paths.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DesktopAppWPF.CmdProcessor
{
    class CalendarCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Created lazily by processCalendarImport or processCalendarExport, then kept for the life
        /// of this processor so later commands reuse the same instance.
        /// </summary>
        UserOutlook.OutlookUtil outlookUtil;
        /// <summary>
        /// Returns false when base.DoSend rejects the argument or any step throws; thrown
        /// exceptions are reported as SendCmdError with a null contract.
        /// </summary>
        public override bool DoSend(Object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    // Raised before the switch, so listeners get SendCmdDone even for Export and
                    // for an Import that ends without sending anything.
                    TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                    switch (mCommonContract.CmdParam)
                    {
                        // Export copies the device data into Outlook through ImportCalendar; the
                        // method returns here, so no message is written to the stream.
                        case CommandParams.Export:
                            processCalendarExport(arg);
                            return true;

                        case CommandParams.Import:
                            // processCalendarImport returns false only in the non-batch path when
                            // Outlook yields no items; returning true then skips the send while
                            // still reporting the command as handled.
                            if (!processCalendarImport(arg))
                            {
                                return true;
                            }
                            break;
                        case CommandParams.Delete:
                            processCalendarDelete(arg);
                            break;
                        case CommandParams.RemoveDuplicate:
                            processCalendarRemoveDuplicate(arg);
                            break;
                        case CommandParams.Sync:
                            processCalendarSync(arg);
                            break;
                        // Get, Add and Edit send the contract exactly as base.DoSend prepared it.
                        case CommandParams.Get:
                            break;
                        case CommandParams.Add:
                            break;
                        case CommandParams.Edit:
                            break;
                    }
                    string msg = JsonUtils.GetJson(mCommonContract);
                    // The same lock guards every write to the socket stream, so this JSON message
                    // cannot interleave with another sender's bytes.
                    lock (TcpSendThread.SocketWriteLock)
                    {
                        Utils.SendString(mStream, msg, true);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during calendar cmd DoSend:" + ex.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Acts only when base.DoReceive succeeded and the device reported Success. Add, Edit and
        /// Export still return true with no event. A parse failure lands in the catch and returns
        /// false with only a debug log and no fail event.
        /// </summary>
        public override bool DoReceive()
        {
            try
            {
                if (base.DoReceive() && mCommonContract.CmdStatus == CommandStatus.Success)
                {
                    switch (mCommonContract.CmdParam)
                    {
                        case CommandParams.Get:

                            CalendarEventDataStepByStep calendarData = JsonUtils.ParseFromJson<CalendarEventDataStepByStep>(mCommonContract.Data);
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, calendarData);

                            break;
                        case CommandParams.RemoveDuplicate:
                            CalendarEventDataStepByStep calendarData2 = JsonUtils.ParseFromJson<CalendarEventDataStepByStep>(mCommonContract.Data);
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, calendarData2);
                            break;
                        case CommandParams.Import:

                            CalendarEventDataStepByStep calendarData1 = JsonUtils.ParseFromJson<CalendarEventDataStepByStep>(mCommonContract.Data);
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, calendarData1);
                            break;
                        case CommandParams.Delete:
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                            break;
                        case CommandParams.Sync:
                            CalendarEventDataStepByStep calendarData3 = JsonUtils.ParseFromJson<CalendarEventDataStepByStep>(mCommonContract.Data);
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, calendarData3);
                            break;
                        case CommandParams.Add:
                            break;
                        case CommandParams.Edit:
                            break;
                        case CommandParams.Export:
                            break;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during calendar cmd DoReceive:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Batch mode treats arg as a file path. The file holds a 4-byte length header and then
        /// that many UTF-8 bytes of a serialized CommonContract, which replaces mCommonContract
        /// entirely. Otherwise arg is a CalendarBindUserItem whose Outlook calendar is serialized
        /// into Data.
        /// </summary>
        private bool processCalendarImport(Object arg)
        {
            if (IsBatchCmd)
            {
                byte[] buff = new byte[SOCKET_BUFFER_SIZE];
                FileStream f = new FileStream(arg.ToString(), FileMode.Open, FileAccess.Read);

                // BitConverter reads the header in the machine's byte order.
                f.Read(buff, 0, 4);
                int length = BitConverter.ToInt32(buff, 0);

                int count = 0;
                int n;
                MemoryStream dataStream = new MemoryStream();
                ProgressArg pa = BatchCmdProgress;
                while (count < length)
                {
                    // Each chunk is the smaller of the remaining length and the buffer size; for
                    // example, a length of 10000 with a 4096-byte buffer reads 4096, 4096, then
                    // 1808.
                    n = (length - count) > SOCKET_BUFFER_SIZE ? SOCKET_BUFFER_SIZE : (length - count);
                    int pos = 0;
                    int nn = 0;
                    // FileStream.Read may return fewer bytes than requested, so the loop keeps
                    // reading until the chunk is full; a zero return means the file ended before
                    // the header's length.
                    while (pos < n)
                    {
                        nn = f.Read(buff, pos, n - pos);
                        if (nn == 0)
                        {
                            f.Close();
                            throw new EndOfStreamException("Batch file is shorter than its length header.");
                        }
                        pos += nn;
                    }
                    count += n;
                    dataStream.Write(buff, 0, n);
                    // The fraction of payload bytes read, from 0 to 1, is reported after each
                    // chunk through the shared BatchCmdProgress object.
                    pa.CurrentItemProgressRate = count * 1.0 / length;
                    TcpSendThread.RaiseCmdProgressChangedEvent(pa);
                }
                string data = System.Text.Encoding.UTF8.GetString(dataStream.ToArray());
                // Because the whole contract comes from the file, Cmd, CmdParam and Memo are
                // overwritten afterwards to mark it as a batch calendar import, whatever the file
                // held.
                mCommonContract = JsonUtils.ParseFromJson<CommonContract>(data);
                mCommonContract.Cmd = DeviceCmd.Calendar;
                mCommonContract.CmdParam = CommandParams.Import;
                mCommonContract.Memo = Constant.BATCH_CMD_TAG;
                f.Close();
            }
            else
            {
                CalendarBindUserItem userItem = arg as CalendarBindUserItem;
                CalendarEventDataStepByStep calendarData = new CalendarEventDataStepByStep();
                calendarData.eventItemsList = new List<CalendarItem>();
                if (outlookUtil == null)
                {
                    outlookUtil = new UserOutlook.OutlookUtil();
                }
                // This replaces the empty list assigned above; a null or empty result hides the
                // calendar page's import progress and makes DoSend skip sending.
                calendarData.eventItemsList = outlookUtil.ExportCalendar(userItem.id, userItem.name);
                if (calendarData.eventItemsList == null || calendarData.eventItemsList.Count == 0)
                {
                    DesktopAppWPF.Pages.CalendarPage.calendarPage.HideImportProgress();
                    return false;
                }
                mCommonContract.Data = JsonUtils.GetJson(calendarData);
            }
            return true;
        }
        private void processCalendarExport(Object arg)
        {
            if (outlookUtil == null)
            {
                outlookUtil = new UserOutlook.OutlookUtil();
            }
            // arg is cast with as, so an argument that is not a List<CalendarBindItem> is passed
            // on as null.
            outlookUtil.ImportCalendar(arg as List<CalendarBindItem>, mCommonContract);
        }
        private void processCalendarDelete(Object arg)
        {
            // Delete and RemoveDuplicate only serialize the caller's contract into Data; a wrongly
            // typed arg becomes null before serialization.
            mCommonContract.Data = JsonUtils.GetJson(arg as CalendarDeleteContract);
        }
        private void processCalendarRemoveDuplicate(Object arg)
        {
            mCommonContract.Data = JsonUtils.GetJson(arg as CalendarRemoveDuplicateContract);
        }
        private void processCalendarSync(Object arg)
        {

        }
    }
}
