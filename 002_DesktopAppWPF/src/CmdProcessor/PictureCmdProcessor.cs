/*
 * Handles picture commands on the desktop side of a socket link to a device. DoSend either uploads
 * files through the base class's sendFile or writes the command as JSON. DoReceive dispatches on
 * the reply's CmdParam and Memo. Some replies carry more than JSON: thumbnail lists are followed
 * by length-prefixed byte blocks, and exports by file data in chunks, each trailed by a status
 * byte, all read in order from the shared mStream. Results reach the UI through TcpSendThread
 * events, and path replies update static fields on PicsPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Pages;

namespace DesktopAppWPF.CmdProcessor
{
    class PictureCmdProcessor : CommandProcessor
    {
        public override bool DoSend(object arg)
        {
            try
            {
                // base.DoSend decides whether the command goes out; when it returns false nothing
                // is written and false is returned.
                if (base.DoSend(arg))
                {
                    if (mCommonContract.CmdParam == CommandParams.Add)
                    {
                        // The as-cast gives null when arg is not a List<FileItem>, and that null
                        // is passed to sendFile as it is.
                        List<FileItem> fileList = arg as List<FileItem>;
                        sendPicture(mCommonContract, fileList);
                    }
                    else
                    {
                        string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                        // The lock keeps this JSON frame from interleaving with bytes from other
                        // writers on the shared socket stream.
                        lock (TcpSendThread.SocketWriteLock)
                        {
                            Utils.SendString(mStream, json, true);
                        }
                        TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during Picture cmd DoSend:" + e.Message);
                // On any exception a SendCmdError is raised with the message and a null contract,
                // and the method returns false.
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when base.DoReceive succeeds and the reply status is Success; any
        /// other status, or an exception, gives false. For a Success reply, its CmdParam and Memo
        /// decide what else must be read from the stream before returning.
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
                                // A null Memo matches no case and falls to default, which reads
                                // thumbnails.
                                switch (mCommonContract.Memo)
                                {
                                    case "picPath":
                                        // Data holds three paths joined by '*': for "a*b*c",
                                        // CameraPath is a, DeviceSDCardPath is b, ScreenShotPath
                                        // is b/Screenshots and PicturesPath is c. Any other count
                                        // of parts leaves all four fields untouched.
                                        string[] paths = mCommonContract.Data.Split('*');
                                        if (paths != null && paths.Length == 3)
                                        {
                                            PicsPage.CameraPath = paths[0];
                                            PicsPage.DeviceSDCardPath = paths[1];
                                            PicsPage.ScreenShotPath = paths[1] + "/Screenshots";
                                            PicsPage.PicturesPath = paths[2];
                                        }
                                        break;
                                    case "picstart":
                                    case "refresh":
                                        // These memos carry only JSON, so no further bytes are
                                        // read from the stream.
                                        PictureContract temPictureList = JsonUtils.ParseFromJson<PictureContract>(mCommonContract.Data);
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, temPictureList);
                                        break;
                                    case "picsdone":
                                    case "picscancel":
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                        break;
                                    default://picsgetdone     
                                        // Any other memo means thumbnail bytes follow the JSON,
                                        // and they must be consumed now so the stream stays
                                        // aligned for the next reply.
                                        getPics2();
                                        break;
                                }
                                break;
                            case CommandParams.Add:
                                // The comparisons ignore case. The static string.Equals also
                                // accepts a null Memo, which ends in the last branch.
                                if (mCommonContract.Memo != null && string.Equals(mCommonContract.Memo, "sdCardFull", StringComparison.OrdinalIgnoreCase))
                                {
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                }
                                else if (string.Equals(mCommonContract.Memo, "addedpics", StringComparison.OrdinalIgnoreCase))
                                {
                                    PictureContract addedPictureContract = JsonUtils.ParseFromJson<PictureContract>(mCommonContract.Data);
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, addedPictureContract);
                                }
                                else if (string.Equals(mCommonContract.Memo, "addcancel", StringComparison.OrdinalIgnoreCase))
                                {
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                }
                                else//addedDone
                                {
                                    // As in Get's default case, any memo not matched above reads
                                    // the list together with its thumbnails.
                                    getPics2();
                                }
                                break;
                            case CommandParams.Export://export success
                                // Export replies are followed by the file contents themselves,
                                // which exportPicture streams to disk before this method returns
                                // true.
                                exportPicture(new ProgressArg());
                                break;
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during Picture cmd DoReceive:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses the picture list from Data. It then reads, for each entry in list order, a length
        /// and that many thumbnail bytes; a length of 0 leaves the thumbnail null. The number of
        /// reads must match what the device sent, or later reads on the stream start mid-block. Any
        /// exception raises a fail event with its message instead of propagating.
        /// </summary>
        private void getPics2()
        {
            try
            {
                PictureContract temPictureList = null;
                temPictureList = JsonUtils.ParseFromJson<PictureContract>(mCommonContract.Data); 

                for (int i = 0; i < temPictureList.mPictureList.Count; i++)
                {
                    int length = Utils.ReadLength(mStream);
                    if (length == 0)
                        temPictureList.mPictureList[i].thumbnail = null;
                    else
                        temPictureList.mPictureList[i].thumbnail = Utils.ReadBytes(mStream, length);
                }
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, temPictureList);
            }
            catch (Exception e)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
            }
        }

        /// <summary>
        /// Like getPics2, but reads thumbnails only for the first 10 entries, or fewer when the
        /// list is shorter: a 25-entry list gives 10 reads. It has no zero-length branch and passes
        /// every length straight to ReadBytes.
        /// </summary>
        private void getPics()
        {
            try
            {
                PictureContract temPictureList = null;
                int piclistcount = 0;
                temPictureList = JsonUtils.ParseFromJson<PictureContract>(mCommonContract.Data);
                if (temPictureList.mPictureList.Count < 10)
                {
                    piclistcount = temPictureList.mPictureList.Count;
                }
                else
                    piclistcount = 10;
                for (int i = 0; i < piclistcount; i++)
                {
                    int length = Utils.ReadLength(mStream);
                    temPictureList.mPictureList[i].thumbnail = Utils.ReadBytes(mStream, length);
                }
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, temPictureList);
            }
            catch (Exception e)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
            }
        }

        /// <summary>
        /// Only sets the status field. The export loop below stops on the cancel byte it reads from
        /// the stream, not on this field.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            this.mCmdStatus = CommandStatus.Canceled; 
        }

        /// <summary>
        /// Writes each picture listed in Data into the folder named by Memo. For each file it reads
        /// a length, then the bytes in chunks from mStream, with one status byte after every chunk.
        /// A cancel byte ends the current file, deletes its partial copy and stops the loop before
        /// the next file. Progress goes out through ProgressArg events, and non-batch commands get
        /// a final success or fail event.
        /// </summary>
        private void exportPicture(ProgressArg progress)
        {
            try
            {
                string path = mCommonContract.Memo;
                try
                {
                    // Folder creation errors are only logged, and the export goes on with the same
                    // path.
                    if (!System.IO.Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine("exportPicture err:" + e.Message);
                }
                PictureContract temPictureList = null;
                temPictureList = JsonUtils.ParseFromJson<PictureContract>(mCommonContract.Data);
                int listCount = temPictureList.mPictureList.Count;
                bool isSingleFile = (listCount == 1);
                int cmdCancel = 1;
                long ticks = DateTime.Now.Ticks;
                for (int i = 0; i < listCount; i++)
                {
                    // The numbering suffix restarts at 0 for each file. cmdCancel still holds the
                    // last status byte of the previous file, so a cancel during that file stops
                    // the loop here.
                    int index = 0;
                    if (cmdCancel == (int)ResCmdStatus.Cancel)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 1");
                        break;
                    }
                    string picName = temPictureList.mPictureList[i].szPictureName;
                    // Keeps only the part after the last '/', so "/sdcard/DCIM/a.jpg" becomes
                    // "a.jpg"; a name without '/' is kept whole because LastIndexOf returns -1.
                    picName = picName.Substring(picName.LastIndexOf("/") + 1);

                    picName = Utils.RemoveChar(picName, Constant.REMOVE_CHAR);
                    string tempPicName = picName;
                    progress.CurrentItemName = picName;
                    // Overall progress is the fraction of files already done: with 4 files, the
                    // third starts at 2/4 = 0.5.
                    progress.TotalProgressRate = i * 1.0 / listCount;
                    //修复开启预览按钮F, 产生文件名相同的错误;
                    while (File.Exists(Path.Combine(path, picName)) && !MainWindow.bIsExportOpen)
                    {
                        // Each pass rebuilds the name from the unchanged tempPicName, so a clash
                        // on "a.jpg" tries "a(1).jpg", then "a(2).jpg", never "a(1)(2).jpg". A
                        // name with no '.' makes LastIndexOf return -1, and Substring throws into
                        // the outer catch. While bIsExportOpen is set this renaming is skipped.
                        index++;
                        int lastPoint = tempPicName.LastIndexOf('.');
                        string name = tempPicName.Substring(0, lastPoint);
                        string type = tempPicName.Substring(lastPoint + 1);
                        name = name + "(" + index + ")";

                        picName = name + '.' + type;
                    }

                    // FileMode.Create truncates any file already at this path, which happens in
                    // preview mode when names clash.
                    FileStream fs = new FileStream(Path.Combine(path, picName), FileMode.Create);
                    //数据流
                    int fileLength = Utils.ReadLength(mStream);
                    // The length prefix for this file's data is read right before its chunks.
                    int curReadLength = 0;
                    while (curReadLength < fileLength)//不相等
                    {
                        // Each read is capped at SOCKET_BUFFER_WITH_MARK_SIZE; if that were 4096,
                        // a 10000-byte file would arrive as 4096, 4096 and 1808 bytes.
                        int need = (fileLength - curReadLength) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (fileLength - curReadLength);
                        byte[] picstream = Utils.ReadBytes(mStream, need);
                        fs.Write(picstream, 0, picstream.Length);
                        curReadLength += need;
                        // One status byte follows every chunk, including the last, so it is read
                        // even when the file is complete; skipping it would misalign the next
                        // length prefix.
                        cmdCancel = this.mStream.ReadByte();
                        if (cmdCancel == (int)ResCmdStatus.Cancel)
                        {
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                            // On cancel the success event is raised with no payload and the chunk
                            // loop ends; the partial file is deleted after it is closed.
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                            break;
                        }
                        if (curReadLength == fileLength)
                            ProgressWindow.SetMediaCancel();
                        progress.CurrentItemProgressRate = curReadLength * 1.0 / fileLength;

                        // Only a non-batch export of exactly one file lets the item's progress
                        // stand for the overall rate.
                        if (!IsBatchCmd)
                        {
                            if (isSingleFile)
                                progress.TotalProgressRate = progress.CurrentItemProgressRate;
                        }
                        // A progress event is raised when the total rate equals 100 or when
                        // NeedUpdate, given the shared tick count by reference, returns true.
                        if (progress.TotalProgressRate == 100 || this.NeedUpdate(ref ticks))
                            TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                    }
                    fs.Flush();
                    fs.Close();
                    // The delete comes after Close, so this method holds no open handle on the
                    // file.
                    if (cmdCancel == (int)ResCmdStatus.Cancel)
                    {
                        System.IO.File.Delete(Path.Combine(path, picName));
                    }
                    // In preview mode the written file is renamed to the MD5 hex of its device
                    // path plus item size, keeping the original extension. If that name already
                    // exists, the new copy stays under its written name. mExportOpenPath is built
                    // from PICTURE_TEMP_PATH, not from the export folder.
                    if (MainWindow.bIsExportOpen && cmdCancel != (int)ResCmdStatus.Cancel)
                    {
                        string tempPicPath = System.IO.Path.Combine(path, picName);
                        string md5Str = VideoCmdProcessor.GetMd5FromString(temPictureList.mPictureList[i].szPath + temPictureList.mPictureList[i].itemSize.ToString()) + (picName.Substring(picName.LastIndexOf('.')));
                        string newpicName = System.IO.Path.Combine(path, md5Str);

                        if (!System.IO.File.Exists(newpicName))
                            System.IO.Directory.Move(tempPicPath, newpicName);
                        MainWindow.mExportOpenPath = System.IO.Path.Combine(Constant.PICTURE_TEMP_PATH, md5Str);
                    }
                }
                // Non-batch commands get a final success event after the loop, whether it finished
                // every file or stopped on a cancel.
                if (!IsBatchCmd)
                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
            }
            catch (Exception e)
            {
                // Batch commands only log the failure here and raise no event.
                if (!IsBatchCmd)
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
                MyDebug.WriteLine("ExportMusics exception:" + e.Message);
            }
        }

        /// <summary>
        /// Uploads go through the base class's sendFile with the same contract and list.
        /// </summary>
        public void sendPicture(CommonContract cmd, List<FileItem> fileList)
        {
            sendFile(cmd, fileList);
        }
    }
}
