/*
 * Handles video commands the same way as the picture processor. For Add, DoSend uploads through
 * sendFile; otherwise it writes the JSON contract under the socket lock. DoReceive dispatches
 * replies by CmdParam and Memo, reading thumbnail lists as length-prefixed blocks after the JSON.
 * Exports stream file data in chunks from the shared mStream, each chunk followed by a status
 * byte. The class also offers GetMd5FromString, whose uppercase hex hash names preview copies here
 * and in the picture processor, plus helpers that hash files and write one XML record per video.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Pages;
using System.Xml;
using System.Security.Cryptography;

namespace DesktopAppWPF.CmdProcessor
{
    class VideoCmdProcessor : CommandProcessor
    {
        public override bool DoSend(object arg)
        {
            try
            {
                // When base.DoSend returns false nothing is sent and false is returned.
                if (base.DoSend(arg))
                {
                    if (mCommonContract.CmdParam == CommandParams.Add)
                    {
                        // A non-list arg becomes null through the as-cast and is handed to
                        // sendFile that way.
                        List<FileItem> fileList = arg as List<FileItem>;
                        sendVideo(mCommonContract, fileList);
                    }
                    else
                    {
                        string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                        // Holding SocketWriteLock keeps this frame whole on a stream that other
                        // threads also write.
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
                MyDebug.WriteLine("Exception during Video cmd DoSend:" + e.Message);
                // Failures are reported as SendCmdError with a null contract, and the method
                // returns false.
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Returns true only for a Success reply after base.DoReceive succeeds. Before returning,
        /// any bytes that follow the JSON for that reply type are read, so the stream is positioned
        /// at the next reply.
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
                                // A null Memo matches no case and goes to default.
                                switch (mCommonContract.Memo)
                                {
                                    case "videopath":
                                        // The three '*'-separated parts map in order to
                                        // DeviceSDCardPath, MoviesPath and DCIMPath, so "a*b*c"
                                        // sets them to a, b and c. Any other count leaves the
                                        // fields as they were.
                                        string[] paths = mCommonContract.Data.Split('*');
                                        if (paths != null && paths.Length == 3)
                                        {
                                            VideosPage.DeviceSDCardPath = paths[0];
                                            VideosPage.MoviesPath = paths[1];
                                            VideosPage.DCIMPath = paths[2];
                                        }
                                        break;
                                    case "videostart":
                                    case "refresh":
                                        // Start and refresh replies are JSON only; nothing more is
                                        // read from the stream.
                                        VideoContract temVideoList = JsonUtils.ParseFromJson<VideoContract>(mCommonContract.Data);
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, temVideoList);
                                        break;
                                    case "videosdone":
                                    case "videoscancel":
                                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                        break;
                                    default:
                                        // Unmatched memos mean one thumbnail block per listed
                                        // video follows on the stream.
                                        getVedios();
                                        break;
                                }
                                break;
                            case CommandParams.Add:
                                // Case-insensitive matches; string.Equals accepts a null Memo,
                                // which falls through to the last branch.
                                if (mCommonContract.Memo != null && string.Equals(mCommonContract.Memo, "sdCardFull", StringComparison.OrdinalIgnoreCase))
                                {
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                }
                                else if (string.Equals(mCommonContract.Memo, "addedvideos", StringComparison.OrdinalIgnoreCase))
                                {
                                    VideoContract addedVideoConteact = JsonUtils.ParseFromJson<VideoContract>(mCommonContract.Data);
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, addedVideoConteact);
                                }
                                else if (string.Equals(mCommonContract.Memo, "addcancel", StringComparison.OrdinalIgnoreCase))
                                {
                                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                                }
                                else//addedDone
                                {
                                    // Any other Add memo reads the list and its thumbnails, as
                                    // Get's default case does.
                                    getVedios();
                                }
                                break;
                            case CommandParams.Export:
                                // The exported file data follows this reply and is read by
                                // exportVideo before true is returned.
                                exportVideo(new ProgressArg());
                                break;
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during Video cmd DoReceive:" + e.Message);
                return false;
            }
        }


        /// <summary>
        /// Parses the video list from Data, then for each entry in order reads a length prefix and
        /// that many bytes as its thumbnail; a length of 0 stores null. Reading fewer or more
        /// blocks than the device sent would shift every later read. Exceptions raise a fail event
        /// with the message.
        /// </summary>
        private void getVedios()
        {
            try
            {
                VideoContract temVideoList = null;
                temVideoList = JsonUtils.ParseFromJson<VideoContract>(mCommonContract.Data);

                for (int i = 0; i < temVideoList.mVideoList.Count; i++)
                {
                    int length = Utils.ReadLength(mStream);
                    if (length == 0)
                        temVideoList.mVideoList[i].vedioThumbnail = null;
                    else
                        temVideoList.mVideoList[i].vedioThumbnail = Utils.ReadBytes(mStream, length);
                }
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, temVideoList);

            }
            catch (Exception e)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
            }
        }
        /// <summary>
        /// Same reading steps as getVedios: one length prefix per listed video, a null thumbnail
        /// for 0, otherwise that many bytes, and a fail event on any exception.
        /// </summary>
        private void getAddedVedios()
        {
            try
            {
                VideoContract temVideoList = null;
                temVideoList = JsonUtils.ParseFromJson<VideoContract>(mCommonContract.Data);
                int itemCount = temVideoList.mVideoList.Count;
                for (int i = 0; i < itemCount; i++)
                {
                    int length = Utils.ReadLength(mStream);
                    if (length == 0)
                        temVideoList.mVideoList[i].vedioThumbnail = null;
                    else
                        temVideoList.mVideoList[i].vedioThumbnail = Utils.ReadBytes(mStream, length);
                }
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, temVideoList);

            }
            catch (Exception e)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
            }
        }

        /// <summary>
        /// Only sets the status field; exportVideo watches the status byte from the stream instead.
        /// </summary>
        public override void CancelCurrentCmdProcessor()
        {
            this.mCmdStatus = CommandStatus.Canceled;
        }

        /// <summary>
        /// Uploads are passed unchanged to the base class's sendFile.
        /// </summary>
        public void sendVideo(CommonContract cmd, List<FileItem> fileList)
        {
            sendFile(cmd, fileList);
        }
        /// <summary>
        /// Streams each video listed in Data into the folder named by Memo. For each file it reads
        /// a length prefix, then chunks, each followed by one status byte. A cancel byte ends the
        /// current file, deletes its partial copy and stops before the next one. Progress, success
        /// and fail events are raised as in the picture export, with batch commands getting no
        /// final event.
        /// </summary>
        private void exportVideo(ProgressArg progress)
        {
            try
            {
                string path = mCommonContract.Memo;
                try
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception e)
                {
                    // A failure to create the folder is only logged, and the export continues with
                    // the same path.
                    MyDebug.WriteLine("exportVideo err:" + e.Message);
                }
                VideoContract temVideoList = null;
                temVideoList = JsonUtils.ParseFromJson<VideoContract>(mCommonContract.Data);
                int listCount = temVideoList.mVideoList.Count;
                bool isSingleFile = (listCount == 1);
                int cmdCancel = 1;
                long ticks = DateTime.Now.Ticks;
                for (int i = 0; i < listCount; i++)
                {
                    // The suffix counter restarts per file. The cancel check uses the last status
                    // byte read during the previous file.
                    int index = 0;
                    if (cmdCancel == (int)ResCmdStatus.Cancel)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 1");
                        break;
                    }
                    string videoName = temVideoList.mVideoList[i].szVideoName;
                    // Everything up to and including the last '/' is dropped, so
                    // "/sdcard/Movies/v.mp4" becomes "v.mp4".
                    videoName = videoName.Substring(videoName.LastIndexOf("/") + 1);
                    videoName = Utils.RemoveChar(videoName, Constant.REMOVE_CHAR);
                    string tempVideoName = videoName;
                    progress.CurrentItemName = videoName;
                    // Overall progress starts each file at i/listCount: the second of 5 files
                    // starts at 0.2.
                    progress.TotalProgressRate = i * 1.0 / listCount;
                    //修复开启预览按钮F, 产生文件名相同的错误;
                    while (File.Exists(Path.Combine(path, videoName)) && !MainWindow.bIsExportOpen)
                    {
                        // Suffixes are built from the unchanged tempVideoName, giving "v(1).mp4",
                        // then "v(2).mp4". A name with no '.' makes Substring throw, which ends in
                        // the outer catch. This loop does not run while bIsExportOpen is set.
                        index++;
                        int lastPoint = tempVideoName.LastIndexOf('.');
                        string name = tempVideoName.Substring(0, lastPoint);
                        string type = tempVideoName.Substring(lastPoint + 1);
                        name = name + "(" + index + ")";

                        videoName = name + '.' + type;
                    }

                    // FileMode.Create replaces an existing file with the same name.
                    FileStream fs = new FileStream(Path.Combine(path, videoName), FileMode.Create);
                    //数据流
                    int fileLength = Utils.ReadLength(mStream);
                    // The file's byte count is read just before its data.
                    int curReadLength = 0;
                    while (curReadLength < fileLength)//不相等
                    {
                        // need is the smaller of the bytes left and SOCKET_BUFFER_WITH_MARK_SIZE,
                        // so the last chunk may be short.
                        int need = (fileLength - curReadLength) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (fileLength - curReadLength);
                        byte[] picstream = Utils.ReadBytes(mStream, need);
                        fs.Write(picstream, 0, picstream.Length);
                        curReadLength += need;
                        // Every chunk, including the last, is followed by one status byte, and it
                        // must be consumed here to keep the next length prefix aligned.
                        cmdCancel = this.mStream.ReadByte();
                        if (cmdCancel == (int)ResCmdStatus.Cancel)
                        {
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                            // On cancel a success event with no payload is raised and the chunk
                            // loop ends.
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                            break;
                        }
                        // Called once per file, after its final chunk.
                        if (curReadLength == fileLength)
                            ProgressWindow.SetMediaCancel();
                        progress.CurrentItemProgressRate = curReadLength * 1.0 / fileLength;

                        // Only for a single-file, non-batch export does the item rate replace the
                        // overall rate.
                        if (!IsBatchCmd)
                        {
                            if (isSingleFile)
                                progress.TotalProgressRate = progress.CurrentItemProgressRate;
                        }

                        // Progress is sent when the total rate equals 100 or when NeedUpdate,
                        // updating ticks by reference, returns true.
                        if (progress.TotalProgressRate == 100 || this.NeedUpdate(ref ticks))
                            TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                    }
                    fs.Flush();
                    fs.Close();
                    // The partial file is removed after it has been closed.
                    if (cmdCancel == (int)ResCmdStatus.Cancel)
                    {
                        System.IO.File.Delete(Path.Combine(path, videoName));
                    }
                    // In preview mode the file is renamed to the MD5 hex of its device path plus
                    // item size, with its extension kept. If that target already exists, the
                    // written copy is left as it is. mExportOpenPath points into VIDEO_TEMP_PATH,
                    // not the export folder.
                    if (MainWindow.bIsExportOpen && cmdCancel != (int)ResCmdStatus.Cancel)
                    {
                        string tempVideoPath = System.IO.Path.Combine(path, videoName);

                        string md5Str = GetMd5FromString(temVideoList.mVideoList[i].szPath + temVideoList.mVideoList[i].itemSize.ToString()) + (videoName.Substring(videoName.LastIndexOf('.')));

                        string newVideoName = System.IO.Path.Combine(path, md5Str);
                        if (!System.IO.File.Exists(newVideoName))
                            System.IO.Directory.Move(tempVideoPath, newVideoName);
                        MainWindow.mExportOpenPath = System.IO.Path.Combine(Constant.VIDEO_TEMP_PATH, md5Str);
                    }
                }
                // After the loop, non-batch commands always get a success event, including after a
                // cancel.
                if (!IsBatchCmd)
                    TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
            }
            catch (Exception e)
            {
                // Batch commands only log here.
                if (!IsBatchCmd)
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
                MyDebug.WriteLine("ExportVideos exception:" + e.Message);
            }
        }

        /// <summary>
        /// Builds a document with an XML declaration and a Root holding VideoName (the given
        /// value), VideoSize and VideoLastModify. It saves the document in VIDEO_TEMP_PATH as the
        /// MD5 hex of the video's device path plus ".xml". An existing file of that name is kept,
        /// so the first record written for a path stays. There is no try block, so Save errors
        /// reach the caller.
        /// </summary>
        private void SaveToXml(VideoItem vi, string value)
        {
            XmlDocument doc = new XmlDocument();
            // Null encoding and standalone arguments leave those attributes out of the
            // declaration.
            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(decl);
            XmlElement element = doc.CreateElement("Root");
            doc.AppendChild(element);

            XmlElement element2 = doc.CreateElement("VideoName");
            element2.InnerText = value;
            element.AppendChild(element2);

            XmlElement element3 = doc.CreateElement("VideoSize");
            element3.InnerText = vi.itemSize.ToString();
            element.AppendChild(element3);

            XmlElement element4 = doc.CreateElement("VideoLastModify");
            element4.InnerText = vi.lastModified.ToString();
            element.AppendChild(element4);

            string xmlName = GetMd5FromString(vi.szPath) + ".xml";
            if (!System.IO.File.Exists(System.IO.Path.Combine(Constant.VIDEO_TEMP_PATH, xmlName)))
                doc.Save(System.IO.Path.Combine(Constant.VIDEO_TEMP_PATH, xmlName));
        }

        /// <summary>
        /// Hashes the string's bytes in the platform's default encoding, so the same text may hash
        /// differently where that default differs. The result is 32 uppercase hex digits. Any
        /// exception, such as from a null argument, is logged and gives an empty string.
        /// </summary>
        public static string GetMd5FromString(string str)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] bytValue = System.Text.Encoding.Default.GetBytes(str);
                byte[] bytHash = md5.ComputeHash(bytValue);
                return ByteArrayToHexString(bytHash);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("GetMd5FromString err:" + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Hashes a file's contents, opening it read-only while letting others read it too;
        /// failures such as a missing file are logged and give an empty string.
        /// </summary>
        private string GetMd5(string filePath)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                byte[] bytHash = md5.ComputeHash(fs);
                fs.Close();
                return ByteArrayToHexString(bytHash);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("GetMd5 err:" + e.Message);
                return string.Empty;
            }

        }

        /// <summary>
        /// Writes two uppercase hex digits per byte in order: bytes {10, 255} give "0AFF".
        /// </summary>
        private static string ByteArrayToHexString(byte[] values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in values)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }
    }
}
