/*
 * Sends music commands and handles the device's replies. Add uploads local files through the base
 * sendFile. Every other command is sent as contract JSON under the socket write lock. Get replies
 * are dispatched on Memo to store the music list, a cover image or a default path. Export replies
 * are streamed into a local folder file by file, with a device mark byte after each chunk that can
 * end the transfer. Cancellation only flips mCmdStatus, which the base transfer code is expected
 * to read.
 */
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace DesktopAppWPF.CmdProcessor
{
    class MusicCmdProcessor : CommandProcessor
    {
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {

                    
                    // For Add, arg must be a List<FileItem>. The "as" cast yields null for any
                    // other type, and that null is passed on.
                    if (mCommonContract.CmdParam == CommandParams.Add)
                    {
                        List<FileItem> fileList = arg as List<FileItem>;
                        sendMusic(mCommonContract, fileList);
                    }
                    else
                    {
                        String sendBuf = JsonUtils.GetJson<CommonContract>(mCommonContract);
                        lock (TcpSendThread.SocketWriteLock)
                        {
                            Utils.SendString(mStream, sendBuf, true);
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
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during apk cmd DoSend:" + ex.Message);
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
                                {
                                    // The Memo strings are compared case-sensitively; an unknown
                                    // Memo is ignored, but DoReceive still returns true.
                                    if ("startGetMusic".Equals(mCommonContract.Memo))
                                    {
                                        MusicPage.musicList = JsonUtils.ParseFromJson<MusicInfoList>(mCommonContract.Data);
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, MusicPage.musicList);
                                    }
                                    else if ("musicCover".Equals(mCommonContract.Memo))
                                    {
                                        GetMusicPic();
                                    }
                                    else if ("defaultPath".Equals(mCommonContract.Memo))
                                    {
                                        // Stores the device path and derives RootPath from it by
                                        // dropping the last element. E.g.
                                        // "/storage/emulated/0/Music/" splits into "", storage,
                                        // emulated, 0, Music, "" and gives
                                        // "/storage/emulated/0/Music". "/sdcard/Music" gives
                                        // "/sdcard". A path with fewer than three parts leaves
                                        // RootPath empty.
                                        MusicPage.MusicDefaultPath = mCommonContract.Data;
                                        char[] seperator = { '/' };
                                        String[] path = MusicPage.MusicDefaultPath.Split(seperator);
                                        MusicPage.RootPath = "";
                                        for (int i = 1; i < path.Length - 1; i++)
                                        {
                                            if (MusicPage.RootPath.Length == 0)
                                            {
                                                MusicPage.RootPath = "/";
                                            }
                                            MusicPage.RootPath += path[i];
                                            if (i != path.Length - 2)
                                            {
                                                MusicPage.RootPath += "/";
                                            }
                                        }
                                    }
                                    else if ("end".Equals(mCommonContract.Memo))
                                    {
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                    }
                                    break;
                                }
                            case CommandParams.Add:
                                {

                                    // On "sdCardFull" the Data field holds an error code. It is
                                    // passed to listeners as a success payload, not through the
                                    // fail event.
                                    if (mCommonContract.Memo != null && mCommonContract.Memo.Equals("sdCardFull"))
                                    {
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, mCommonContract.Data);//mCommonContract.Data stores error code
                                    }
                                    else
                                    {
                                        getAddMusic();
                                    }
                                    break;
                                }
                            case CommandParams.Export:
                                // Each export reply gets a fresh ProgressArg, so progress never
                                // carries over between replies.
                                ProgressArg progress = new ProgressArg();
                                exportMusic(progress);
                                break;
                            default:
                                break;
                        }
                        return true;
                    }

                }
                return false;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("Exception during system cmd DoReceive:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// An empty Data returns before the image length is read. A reply whose Data is empty is
        /// therefore expected to send no image bytes. A non-positive length raises no event.
        /// </summary>
        private void GetMusicPic()
        {
            string data = mCommonContract.Data;

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            int dataSize = Utils.ReadLength(mStream);

            if (dataSize > 0)
            {
                byte[] imgData = Utils.ReadBytes(mStream, dataSize);

                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, imgData);
            }
        }

        private void getAddMusic()
        {
            try
            {
                MusicInfoList ctn = null;
                ctn = JsonUtils.ParseFromJson<MusicInfoList>(mCommonContract.Data);
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, ctn);
            }
            catch (Exception ex)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, ex.Message);
            }

        }

        /// <summary>
        /// Only records the cancel; exportMusic learns of a cancel from the device's mark byte, not
        /// from this field.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            mCmdStatus = CommandStatus.Canceled;
        }

        private void sendMusic(CommonContract cmd, List<FileItem> fileList)
        {
            sendFile(cmd, fileList);
        }

        /// <summary>
        /// Memo holds the local target folder and Data the MusicInfoList to receive. For each entry
        /// the stream carries a length, then chunks of up to SOCKET_BUFFER_WITH_MARK_SIZE, each
        /// followed by one mark byte where 3 means canceled. A failure to create the folder is only
        /// logged, and the first file open then fails into the outer catch.
        /// </summary>
        private void exportMusic(ProgressArg progress)
        {
            try
            {
                String local = mCommonContract.Memo;
                try
                {
                    if (!Directory.Exists(local))
                    {
                        Directory.CreateDirectory(local);
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("exportMusic err:" + ex.Message);
                }
                MusicInfoList musicList = JsonUtils.ParseFromJson<MusicInfoList>(mCommonContract.Data);
                FileStream fs;
                int fileLen, readbytes, length;
                Byte[] buff;
                int fileCount = musicList.mMusicList.Count;
                String shortName;
                bool isOneFile = (fileCount == 1);

                // Any value other than 3 means continue; it keeps the last mark read, so a cancel
                // inside one file also stops the outer loop.
                int canceledFlag = 1;

                long lastTime = DateTime.Now.Ticks;

                for (int i = 0; i < fileCount; i++)
                {
                    int repeat = 0;
                    if (canceledFlag == 3)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 1");
                        break;
                    }
                    shortName = musicList.mMusicList[i].szMusicName;
                    // Keeps only the part after the last '/' of the device path. RemoveChar and
                    // GetFileName then strip further characters from the name.
                    shortName = shortName.Substring(shortName.LastIndexOf("/") + 1);
                    shortName = Utils.RemoveChar(shortName, Constant.REMOVE_CHAR);
                    shortName = Path.GetFileName(shortName);

                    String nowName = shortName;
                    progress.CurrentItemName = shortName;
                    // Overall rate counts finished files only, e.g. starting the third of four
                    // files gives 0.5.
                    progress.TotalProgressRate = i * 1.0 / fileCount;

                    // In normal export an existing name gets a counter: "a.mp3" becomes
                    // "a(1).mp3", then "a(2).mp3". Each try is built from the original name, not
                    // the last try. In open-after-export mode the file is overwritten instead.
                    while (File.Exists(Path.Combine(local, shortName)) && !MainWindow.bIsExportOpen)
                    {
                        repeat++;
                        int lastIndex = nowName.LastIndexOf('.');
                        String nameStr = nowName.Substring(0, lastIndex);
                        String extStr = nowName.Substring(lastIndex + 1);
                        nameStr = nameStr + "(" + repeat + ")";
                        shortName = nameStr + "." + extStr;
                    }

                    fs = new FileStream(Path.Combine(local, shortName), FileMode.Create);
                    fileLen = Utils.ReadLength(mStream);

                    for (readbytes = 0; readbytes < fileLen; )
                    {
                        length = ((fileLen - readbytes) > SOCKET_BUFFER_WITH_MARK_SIZE) ? SOCKET_BUFFER_WITH_MARK_SIZE : (fileLen - readbytes);
                        buff = Utils.ReadBytes(mStream, length);
                        fs.Write(buff, 0, buff.Length);
                        readbytes += length;
                        // The mark byte is read after the chunk has been written, so a canceled
                        // file keeps the partial chunk until it is deleted below.
                        canceledFlag = mStream.ReadByte();
                        if (canceledFlag == 3)
                        {
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                            break;
                        }
                        progress.CurrentItemProgressRate = 1.0 * readbytes / fileLen;

                        // A single file in a non-batch export mirrors its own rate into the total,
                        // since the file count tells nothing.
                        if (!IsBatchCmd)
                        {
                            if (isOneFile)
                            {
                                progress.TotalProgressRate = progress.CurrentItemProgressRate;
                            }
                        }
                        // Progress events are throttled by NeedUpdate, which gets lastTime by
                        // reference to track when the last event was raised.
                        if (progress.TotalProgressRate == 100 || NeedUpdate(ref lastTime))
                        {
                            TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                        }
                    }
                    fs.Flush();
                    fs.Close();

                    // A canceled file is removed, so no partial output remains; files finished
                    // earlier are kept.
                    if (canceledFlag == 3)
                    {
                        File.Delete(Path.Combine(local, shortName));
                    }
                    else
                    {
                        // For open-after-export the file is renamed to an MD5 of its device path
                        // plus its size, keeping the extension. The same track then maps to one
                        // stable name. An existing file with that name is left in place and the
                        // new copy keeps its plain name.
                        if (MainWindow.bIsExportOpen)
                        {
                            string fileUrl = Path.Combine(local, shortName);
                            string tempName = VideoCmdProcessor.GetMd5FromString(musicList.mMusicList[i].szPath+musicList.mMusicList[i].itemSize) + shortName.Substring(shortName.LastIndexOf('.'));
                            string tempUrl = Path.Combine(local, tempName);
                            if (!File.Exists(tempUrl))
                            {
                                Directory.Move(fileUrl, tempUrl);
                            }

                            // The open path is built from MUSIC_TEMP_PATH, not from the local
                            // folder the file was written to.
                            MainWindow.mExportOpenPath = Path.Combine(Constant.MUSIC_TEMP_PATH, tempName);
                        }
                    }
                }

                if (!IsBatchCmd)
                {
                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                }
            }
            catch (Exception ex)
            {
                // In a batch, failures are only logged; the batch handler reports the result.
                if (!IsBatchCmd)
                {
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, ex.Message);
                }
                MyDebug.WriteLine("ExportMusics exception:" + ex.Message);
            }
        }
    }
}
