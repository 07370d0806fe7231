/*
 * Runs the APK command for a connected Android device: sending package lists and files, restoring
 * backup payloads, installing or removing packages directly over USB, and taking in app lists and
 * exported packages. DoSend picks one path from the command parameter and memo; DoReceive handles
 * the device's successful replies by parameter. Binary transfers use one framing both ways: a
 * 4-byte length, then chunks of at most SOCKET_BUFFER_WITH_MARK_SIZE bytes, each followed by one
 * status byte (1 to continue, 3 to cancel). Stream writes run while holding
 * TcpSendThread.SocketWriteLock; a C# lock can be re-entered by the same thread, so the nested
 * locks in sendApks and restoreApk don't block. Outcomes reach the UI only through TcpSendThread
 * events, and cancelling works through the mCmdStatus flag that the send loops poll.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Windows;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using System.Threading;
using BriveriaDdmLib;

namespace DesktopAppWPF.CmdProcessor
{
    /// <summary>
    /// Uses the mCommonContract and mStream members from CommandProcessor; every override here
    /// calls the base method first and only reads mCommonContract once that call succeeds.
    /// </summary>
    class APKCmdProcessor : CommandProcessor
    {
        /// <summary>
        /// Static, so one value is shared by all instances. restoreApkData clears it first and sets
        /// it to the payload length once the file's length check passes; RestoreSetting sets it the
        /// same way but never clears it.
        /// </summary>
        public static int apkDataSize = 0;
        /// <summary>
        /// The order of checks decides the path: Add, then Import with memo APK_DATA, then Import
        /// with memo SETTING, then Delete over USB without backup support, and otherwise a plain
        /// JSON send. It returns true once a path has run, and false if the base refuses or an
        /// exception is caught; a caught exception also raises SendCmdError.
        /// </summary>
        public override bool DoSend(object arg)
        {
            try
            {
                if (base.DoSend(arg))
                {
                    if (mCommonContract.CmdParam == CommandParams.Add)
                    {
                        // In a batch, arg is a path to a backup file rather than a list of apps.
                        if (IsBatchCmd)
                        {	
                            lock (TcpSendThread.SocketWriteLock)
                            {
                                restoreApk(arg.ToString());
                            }
						}
                        else
                        {
                            // If arg is not a List<AndroidApp>, nothing is sent, yet the method
                            // still returns true below.
                            List<AndroidApp> apkFiles = arg as List<AndroidApp>;
                            if (apkFiles != null)
                            {
                                // A USB link without backup support installs straight onto the
                                // device, so nothing goes over the socket stream.
                                if ((Utils.bIsUsb) && (!Utils.bSupportBckup))
                                {
                                    InstallApkWithAdb(apkFiles);
                                }
                                else
                                {
                                    lock (TcpSendThread.SocketWriteLock)
                                    {
                                        sendApks(apkFiles);
                                    }
                                }
                            }
                        }
                        return true;
                    }
                    // The memo match ignores case, so "apk_data" also selects this path.
                    if (mCommonContract.CmdParam == CommandParams.Import && "APK_DATA".Equals(mCommonContract.Memo, StringComparison.OrdinalIgnoreCase))
                    {
                        lock (TcpSendThread.SocketWriteLock)
                        {
                            restoreApkData(arg.ToString());
                        }
                        return true;
                    }
                    if (mCommonContract.CmdParam == CommandParams.Import && "SETTING".Equals(mCommonContract.Memo, StringComparison.OrdinalIgnoreCase))
                    {
                        lock (TcpSendThread.SocketWriteLock)
                        {
                            this.RestoreSetting(arg.ToString());
                        }
                        return true;
                    }
                    if (mCommonContract.CmdParam == CommandParams.Delete && (Utils.bIsUsb) && (!Utils.bSupportBckup))
                    {
                        // Data must hold ApkNames JSON here; the package names are removed on the
                        // device directly rather than sent as a command.
                        ApkNames apknames = JsonUtils.ParseFromJson<ApkNames>(mCommonContract.Data);
                        UninstallApkWithAdb(apknames.ApkNameslist);
                        return true;
                    }
                    else
                    {
                        // Any other command is sent as its whole serialized contract, and
                        // SendCmdDone "OK" follows at once.
                        string json = JsonUtils.GetJson<CommonContract>(mCommonContract);
                        lock (TcpSendThread.SocketWriteLock)
                        {
                            Utils.SendString(mStream, json, true);				
						}
						TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
						return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during apk cmd DoSend:" + e.Message);
                TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdError, e.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Acts only when the base read succeeds and the device reports Success; any other status
        /// returns false with no event. Parameters without a case below still return true, and an
        /// exception only logs and returns false.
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
                            getApks();
                            break;

                        case CommandParams.Delete:
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                            break;

                        case CommandParams.Add:
                            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                            break;

                        case CommandParams.Export:
                            // Each export gets a new progress object, so its rates start fresh and
                            // are not shared with a batch.
                            ProgressArg progress = new ProgressArg();
                            exportApks(progress);
                            break;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Exception during apk cmd DoReceive:" + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Installs each package on the device in list order; a failed package is logged and
        /// counted, and the loop carries on. When not in a batch, SendCmdDone is raised before any
        /// install starts. A batch reuses the shared BatchCmdProgress, so its item name and total
        /// rate keep moving across commands.
        /// </summary>
        private void InstallApkWithAdb(List<AndroidApp> apkFiles)
        {
            int successCount = 0;
			int count = 0;
            Device device = null;
			if (!IsBatchCmd)
			{
				TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
			}

            ProgressArg progress = null;
			if (IsBatchCmd)
			{
				progress = BatchCmdProgress;
			}
			else
			{
				progress = new ProgressArg();
			}
            // InstallPackage gets this wrapper, not the progress object itself, so the install can
            // report through it and be cancelled through it.
            InstallApkProgress installProgress = new InstallApkProgress(progress);
            try
            {
                // GetCurrentDevice returns null on error; each InstallPackage call then throws
                // inside the per-package catch, so every package counts as failed and Data becomes
                // "0;N".
                device = GetCurrentDevice();
				string result;
				int totalCount = apkFiles.Count;
                foreach (AndroidApp apk in apkFiles)
                {
                    // Checked once per package, so an install already running is not stopped here;
                    // the break also leaves all unattempted packages in the failure count.
                    if (mCmdStatus == CommandStatus.Canceled)
                    {
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled (install apk with adb)");
                        installProgress.Cancel();
                        break;
                    }
                    progress.CurrentItemName = apk.appName;
                    // The total rate is the share of packages already attempted; with 4 packages,
                    // the third one shows 2/4 = 0.5.
                    progress.TotalProgressRate = count * 1.0 / totalCount;
                    try
                    {
                        result = device.InstallPackage(apk.apkDir, true, installProgress);
                        // A non-empty result string means the install failed; only an empty or
                        // whitespace result counts as success.
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            MyDebug.WriteLine(string.Format("InstallApkWithAdb install {0} fail:{1}", apk.apkDir, result));
                        }
                        else
                        {
                            successCount++;
                        }
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteLine(string.Format("InstallApkWithAdb install {0} exception:{1}", apk.apkDir, e.Message));
                    }
                    count++;
                }
				// Data is "successes;failures", where failures means the total minus successes; 3
				// installed out of 4 gives "3;1".
				mCommonContract.Data = string.Format("{0};{1}", successCount, totalCount - successCount);
                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(string.Format("InstallApkWithAdb exception，isDeviceNull:{0},{1}", device == null, e.Message));
				if (IsBatchCmd)
				{
					// In a batch the error goes back up to the caller, and no fail event is raised
					// here.
					throw e;
				}
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
            }
        }

        /// <summary>
        /// Removes each package by name. A failure on one package, or in finding the device, is
        /// only logged, and the success event is raised at the end whatever the outcome, with Data
        /// left as it came in.
        /// </summary>
        private void UninstallApkWithAdb(List<string> pkgs)
        {
            TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
            int successCount = 0;
            Device device = null;
            try
            {
                device = GetCurrentDevice();
				string result;
				foreach (var pkg in pkgs)
				{
                    try
                    {
                        result = device.UninstallPackage(pkg);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            MyDebug.WriteLine(string.Format("UninstallApkWithAdb uninstall {0} fail:{1}", pkg, result));
                        }
                        else
                        {
                            successCount++;
                        }
                    }
                    catch (Exception e)
                    {
                        MyDebug.WriteLine(string.Format("UninstallApkWithAdb uninstall {0} exception:{1}", pkg, e.Message));
                    }
				}
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(string.Format("UninstallApkWithAdb exception，isDeviceNull:{0},{1}", device == null, e.Message));
            }
            TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
        }

        /// <summary>
        /// Looks up the device by the serial in Utils.DeviceSerial; any exception is logged with
        /// the USB flag and the serial, and turned into null.
        /// </summary>
        private Device GetCurrentDevice()
        {
            try
            {
                return AdbMonitor.GetInstance(null).GetDevice(Utils.DeviceSerial);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(string.Format("ApplicationPage get current device exception，isUsb:{0},serial:{1},{2}",
                    Utils.bIsUsb, Utils.DeviceSerial, e.Message));
                return null;
            }
        }
		
		/// <summary>
		/// Only sets the flag. The install loop and the send and restore loops poll it between
		/// steps, while exportApks stops on the status byte the device sends instead.
		/// </summary>
		public override void CancelCurrentCmdProcessor()
        {
			mCmdStatus = CommandStatus.Canceled;
        }
        
		/// <summary>
		/// Data holds the app list as JSON; after it, the stream carries one length-prefixed icon
		/// per app, in the same order, and each icon goes to the entry at that index. If fewer
		/// icons arrive, ReadLength or ReadBytes throws and the fail event is raised.
		/// </summary>
		private void getApks()
        {
            try
            {
                ApksInfoContract contract = null;
                ProgressArg progress = new ProgressArg();
                contract = JsonUtils.ParseFromJson<ApksInfoContract>(mCommonContract.Data);
                
                int count = contract.AppList.Count;
                int dataLength;
                long lastTick = DateTime.Now.Ticks;
                for (int i = 0; i < count; i++ )
                {
                    // Pauses for a millisecond before each icon read.
                    Thread.Sleep(1);
                    dataLength = Utils.ReadLength(mStream);
                    contract.AppList[i].appLogo = Utils.ReadBytes(mStream, dataLength);

                    progress.CurrentItemName = contract.AppList[i].appName;
                    progress.CurrentItemProgressRate = 1;
                    // The rate is set before the count moves on, so with five apps the last report
                    // shows 0.8; the success event below signals the end.
                    progress.TotalProgressRate = i * 1.0 / count;
                    // NeedUpdate takes lastTick by reference and can move it forward, which limits
                    // how often progress events are raised.
                    if ((progress.TotalProgressRate == 100) || NeedUpdate(ref lastTick))
                    {
                        TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                    }
                }

                TcpSendThread.RaiseCmdSucessEvent(mCommonContract, contract);
            }
            catch (Exception e)
            {
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
                MyDebug.WriteLine("GetApks err, reason:" + e.Message);
            }
        }

        /// <summary>
        /// Saves each exported package under the folder named in Memo. For each app the device
        /// sends a length, then chunks, each followed by a status byte; a 3 stops the transfer,
        /// deletes the partial file and skips the remaining apps. Events are raised only when not
        /// in a batch.
        /// </summary>
        private void exportApks(ProgressArg progress)
        {
            try
            {
                string exportedPath = mCommonContract.Memo;
                try
                {
                    if (!Directory.Exists(exportedPath))
                    {
                        // If the folder can't be created, the error is only logged; the FileStream
                        // below then throws, and the outer catch reports it.
                        Directory.CreateDirectory(exportedPath);
                    }
                }
                catch(Exception ex)
                {
                    MyDebug.WriteLine("exportApks err:" + ex.Message);
                }

                if (mCommonContract.CmdStatus == CommandStatus.Success)
                {
                    ApkNamePathContract contract = JsonUtils.ParseFromJson<ApkNamePathContract>(mCommonContract.Data);
                    if (contract == null)
                    {
                        // A null contract ends the export with no event at all.
                        return;
                    }

                    FileStream fs;
                    int size;
                    int receivedSize;
                    int rSize;
                    byte[] data;
                    int count = contract.AppNamePathList.Count;
                    string apkName;
                    NamePathItem pathItem;
                    // With a single package, the total rate follows that file's progress, since
                    // there is nothing to divide across.
                    bool isSingleApkCmd = (count == 1);
                    int result = 1;
                    long lastTick = DateTime.Now.Ticks;

                    for (int i = 0; i < count; i++)
                    {
                        // result keeps the last status byte across apps, so a cancel during one
                        // file stops the loop before the next file starts.
                        if (result == 3)
                        {
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 1");
                            break;
                        }
                        pathItem = contract.AppNamePathList[i];
                        // Characters in Constant.REMOVE_CHAR are removed from the app name before
                        // ".apk" is added; FileMode.Create overwrites any existing file with that
                        // name.
                        apkName = Utils.RemoveChar(pathItem.appName, Constant.REMOVE_CHAR) + ".apk";
                        progress.CurrentItemName = apkName;
                        if (!IsBatchCmd)
                        {
                            progress.TotalProgressRate = i * 1.0 / count;
                        }
                        fs = new FileStream(Path.Combine(exportedPath, apkName), FileMode.Create);
                        size = Utils.ReadLength(mStream);
                        receivedSize = 0;
                        while (receivedSize < size)
                        {
                            // Reads a full chunk or the remainder; a 2.5-chunk file is read as
                            // chunk, chunk and half a chunk, each followed by its own status byte.
                            rSize = (size - receivedSize > SOCKET_BUFFER_WITH_MARK_SIZE) ? SOCKET_BUFFER_WITH_MARK_SIZE : (size - receivedSize);
                            data = Utils.ReadBytes(mStream, rSize);
                            fs.Write(data, 0, data.Length);
                            receivedSize += rSize;
                            // The status byte follows every chunk, including the last one, so it
                            // must be read to keep the stream aligned for the next length.
                            result = mStream.ReadByte();
                            if (result == 3)//'Canceled'
                            {
                                MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                                break;
                            }
                            progress.CurrentItemProgressRate = receivedSize * 1.0 / size;
                            if (!IsBatchCmd)
                            {
                                if (isSingleApkCmd)
                                {
                                    progress.TotalProgressRate = progress.CurrentItemProgressRate;
                                }
                            }
                            if ((progress.TotalProgressRate == 100) || NeedUpdate(ref lastTick))
                            {
                                TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                            }
                        }
                        fs.Flush();
                        fs.Close();
                        if (result == 3)
                        {
                            File.Delete(Path.Combine(exportedPath, apkName));
                        }
                    }
                    // Reached after a cancel as well, so a non-batch export that was cancelled
                    // still raises the success event.
                    if (!IsBatchCmd)
                    {
                        TcpSendThread.RaiseCmdSucessEvent(mCommonContract, null);
                    }
                }
                else
                {
                    if (!IsBatchCmd)
                    {
                        TcpSendThread.RaiseCmdFailEvent(mCommonContract, "");
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsBatchCmd)
                {
                    TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
                }
                MyDebug.WriteLine("ExportApks exception:" + e.Message);
            }
        }

        /// <summary>
        /// First sends the contract with the app names as ApkNames JSON in Data, then each file in
        /// the same order, framed with a length and chunks. Cancelling is checked before each file
        /// and after each chunk. When not in a batch it ends with SendCmdDone "Wait", because the
        /// result comes later in a reply, which DoReceive turns into a success event for Add.
        /// </summary>
        private void sendApks(List<AndroidApp> apks)
        {
            try
            {
                ApkNames apkNames = new ApkNames();
                foreach (AndroidApp apk in apks)
                {
                    apkNames.ApkNameslist.Add(apk.appName);
                }                

                mCommonContract.Data = JsonUtils.GetJson<ApkNames>(apkNames);
                string json = JsonUtils.GetJson<CommonContract>(mCommonContract);

                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, json, true);
					if (!IsBatchCmd)
					{
						TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "OK", mCommonContract);
					}
					int count = apks.Count;
					int countWithoutApp = 0;
					ProgressArg progress = null;
					if (IsBatchCmd)
					{
						progress = BatchCmdProgress;
					}
					else
					{
						progress = new ProgressArg();
					}
					bool isSingleApkCmd = (count == 1);
					byte[] buffer = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
					const byte flagCanceled = 3;
					const byte flagCont = 1;
					long lastTick = DateTime.Now.Ticks;
					foreach (var apk in apks)
					{
						if (mCmdStatus == CommandStatus.Canceled)
						{
							MyDebug.WriteLine(mCommonContract.Cmd + " canceled 1");
							break;
						}
						FileStream apkFs = new FileStream(apk.apkDir, FileMode.Open, FileAccess.Read);
						BinaryReader binary = new BinaryReader(apkFs, Encoding.Default);
						// The file length is cast to a 32-bit int to fit the 4-byte prefix written
						// next.
						int apkLength = (int)apkFs.Length;
						byte[] apkLengthBytes = Utils.IntToByte(apkLength);
						mStream.Write(apkLengthBytes, 0, apkLengthBytes.Length);
						int readSize = 0;
						progress.CurrentItemName = apk.appName;
						// The total rate counts only finished files; the third of four starts at
						// 0.5.
						progress.TotalProgressRate = countWithoutApp * 1.0 / count;
						while (readSize < apkLength)
						{
							int restLength = (apkLength - readSize) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (apkLength - readSize);
							int restSize = 0;
							int s = 0;
							// A Read call can return fewer bytes than asked, so this loops until
							// the chunk is full; a return of zero means the file ended before its
							// length and raises EndOfStreamException.
							while (restSize < restLength)
							{
								s = binary.Read(buffer, restSize, restLength - restSize);
								if (s <= 0)
								{
									binary.Close();
									throw new EndOfStreamException("Package is shorter than its recorded length");
								}
								restSize += s;
							}
							mStream.Write(buffer, 0, restLength);
							// Checked after the chunk is written, so the peer gets the chunk
							// followed by 3 in place of 1. The outer loop then sees the same flag
							// and stops before the next file.
							if (mCmdStatus == CommandStatus.Canceled)
							{
								mStream.WriteByte(flagCanceled);
								MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
								break;
							}
							mStream.WriteByte(flagCont);							
							readSize += restLength;
							progress.CurrentItemProgressRate = readSize * 1.0 / apkLength;
							if (!IsBatchCmd)
							{
								if (isSingleApkCmd)
								{
									progress.TotalProgressRate = progress.CurrentItemProgressRate;
								}
							}							
							if ((progress.TotalProgressRate == 100) || NeedUpdate(ref lastTick))
							{
								TcpSendThread.RaiseCmdProgressChangedEvent(progress);
							}
						}
						// The file is closed and the stream flushed after each file, even one cut
						// short by a cancel.
						countWithoutApp++;
						binary.Close();
						apkFs.Close();
						mStream.Flush();
					}
                }
				if (!IsBatchCmd)
				{
					TcpSendThread.RaiseTransferEvent(TransferEventArgs.TransferEventType.SendCmdDone, "Wait", mCommonContract);
				}
                
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("sendApks err:" + e.Message);
				if (IsBatchCmd)
				{
					throw e;
				}
                TcpSendThread.RaiseCmdFailEvent(mCommonContract, e.Message);
            }
        }

        /// <summary>
        /// path names a backup file laid out as a 4-byte header length, the header bytes, a 4-byte
        /// payload length and then the payload. Only the payload goes to the device, behind a new
        /// Add contract that carries the file path; in a batch, the memo is set to the batch tag.
        /// </summary>
        private void restoreApk(string path)
        {
            ApkNames apkNames = new ApkNames();
            apkNames.ApkNameslist.Add(path);

            CommonContract cntr = new CommonContract();
            cntr.Cmd = DeviceCmd.APK;
            cntr.CmdParam = CommandParams.Add;
			if (IsBatchCmd)
			{
				cntr.Memo = Common.Constant.BATCH_CMD_TAG;
			}
            cntr.Data = JsonUtils.GetJson<ApkNames>(apkNames);
            string json = JsonUtils.GetJson<CommonContract>(cntr);

            lock (TcpSendThread.SocketWriteLock)
            {
                Utils.SendString(mStream, json, true);
                byte[] buffer = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
                FileStream apkFs = new FileStream(path, FileMode.Open);
                // BitConverter reads these lengths in the machine's own byte order; a header of
                // 120 bytes is skipped whole before the payload length is read.
                apkFs.Read(buffer, 0, 4);
                int readLength1 = BitConverter.ToInt32(buffer, 0);
                // The header is read into the chunk buffer only to move past it, so it must fit in
                // SOCKET_BUFFER_WITH_MARK_SIZE bytes.
                apkFs.Read(buffer, 0, readLength1);
                apkFs.Read(buffer, 0, 4);
                int apkLength = BitConverter.ToInt32(buffer, 0);
                byte[] apkLengthBytes = Utils.IntToByte(apkLength);
                mStream.Write(apkLengthBytes, 0, apkLengthBytes.Length);
                int readSize = 0;
                const byte flagCanceled = 3;
                const byte flagCont = 1;
                // This always uses the shared batch progress object and raises an event after
                // every chunk, with no time limit on how often.
                ProgressArg progress = BatchCmdProgress;
                while (readSize < apkLength)
                {
                    int restLength = (apkLength - readSize) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (apkLength - readSize);
                    int restSize = 0;
                    int s = 0;
                    while (restSize < restLength)
                    {
                        s = apkFs.Read(buffer, restSize, restLength - restSize);
                        if (s <= 0)
                        {
                            apkFs.Close();
                            throw new EndOfStreamException("Backup package is shorter than its declared length");
                        }
                        restSize += s;
                    }
                    mStream.Write(buffer, 0, restLength);
                    if (mCmdStatus == CommandStatus.Canceled)
                    {
                        mStream.WriteByte(flagCanceled);
                        MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                        break;
                    }
                    mStream.WriteByte(flagCont);
                    readSize += restLength;
                    progress.CurrentItemProgressRate = readSize * 1.0 / apkLength;
                    TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                }
                apkFs.Close();
            }
        }

        /// <summary>
        /// Restores app data from a backup file with the same layout as in restoreApk. The header
        /// JSON is decoded and must have the memo APK_DATA; it is then sent again as an APK Import
        /// whose Data is OneKeyCmdProcessor.mApkFileNum. If the memo or the length check fails,
        /// nothing is sent and apkDataSize stays 0.
        /// </summary>
        private void restoreApkData(string path)
        {
            apkDataSize = 0;
            byte[] headbuffer = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
            FileStream apkFs = new FileStream(path, FileMode.Open);
            apkFs.Read(headbuffer, 0, 4);
            int readLength1 = BitConverter.ToInt32(headbuffer, 0);
            // jsonLength is the count of bytes actually read, and the length check below uses it.
            int jsonLength = apkFs.Read(headbuffer, 0, readLength1);
            string json = Encoding.UTF8.GetString(headbuffer, 0, readLength1);
            CommonContract cm = JsonUtils.ParseFromJson<CommonContract>(json);
            if ("APK_DATA".Equals(cm.Memo, StringComparison.OrdinalIgnoreCase))
            {
                cm.Cmd = DeviceCmd.APK;
                cm.CmdParam = CommandParams.Import;
                cm.Data = OneKeyCmdProcessor.mApkFileNum.ToString();
                apkFs.Read(headbuffer, 0, 4);
                int apkLength = BitConverter.ToInt32(headbuffer, 0);
                // The declared payload length must equal the file size minus both 4-byte prefixes
                // and the header; a 10,000-byte file with a 200-byte header must declare 9,792.
                if (apkLength != (apkFs.Length - 4 - 4 - jsonLength))
                {
                    return;
                }
                apkDataSize = apkLength;
                string json2 = JsonUtils.GetJson<CommonContract>(cm);
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, json2, true);
                    byte[] apkLengthBytes = Utils.IntToByte(apkLength);
                    mStream.Write(apkLengthBytes, 0, apkLengthBytes.Length);
                    int readSize = 0;
                    const byte flagCanceled = 3;
                    const byte flagCont = 1;
                    ProgressArg progress = BatchCmdProgress;
                    while (readSize < apkLength)
                    {
                        int restLength = (apkLength - readSize) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (apkLength - readSize);
                        int restSize = 0;
                        int s = 0;
                        while (restSize < restLength)
                        {
                            // Fills a whole chunk before writing it, since a single Read can
                            // return fewer bytes than asked.
                            s = apkFs.Read(headbuffer, restSize, restLength - restSize);
                            restSize += s;
                        }
                        mStream.Write(headbuffer, 0, restLength);
                        if (mCmdStatus == CommandStatus.Canceled)
                        {
                            mStream.WriteByte(flagCanceled);
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                            break;
                        }
                        mStream.WriteByte(flagCont);
                        // The stream is flushed after every chunk, so each chunk and its status
                        // byte go out before the next file read.
                        mStream.Flush();
                        readSize += restLength;
                        progress.CurrentItemProgressRate = readSize * 1.0 / apkLength;
                        TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                    }
                    mStream.Flush();
                    apkFs.Close();
                }
            }
        }

        /// <summary>
        /// Works like restoreApkData, but the header memo must be SETTING and Data keeps the value
        /// stored in the file. apkDataSize is not cleared first, so if this file is rejected the
        /// earlier value stays.
        /// </summary>
        private void RestoreSetting(string path)
        {
            byte[] headbuffer = new byte[SOCKET_BUFFER_WITH_MARK_SIZE];
            FileStream apkFs = new FileStream(path, FileMode.Open);
            apkFs.Read(headbuffer, 0, 4);
            int readLength1 = BitConverter.ToInt32(headbuffer, 0);
            int jsonLength = apkFs.Read(headbuffer, 0, readLength1);
            string json = Encoding.UTF8.GetString(headbuffer, 0, readLength1);
            CommonContract cm = JsonUtils.ParseFromJson<CommonContract>(json);
            if ("SETTING".Equals(cm.Memo, StringComparison.OrdinalIgnoreCase))
            {
                cm.Cmd = DeviceCmd.APK;
                cm.CmdParam = CommandParams.Import;
                apkFs.Read(headbuffer, 0, 4);
                int apkLength = BitConverter.ToInt32(headbuffer, 0);
                // The payload must fill the rest of the file exactly, as in restoreApkData; on a
                // mismatch the method returns without sending anything.
                if (apkLength != (apkFs.Length - 4 - 4 - jsonLength))
                {
                    return;
                }
                apkDataSize = apkLength;
                string json2 = JsonUtils.GetJson<CommonContract>(cm);
                lock (TcpSendThread.SocketWriteLock)
                {
                    Utils.SendString(mStream, json2, true);
                    byte[] apkLengthBytes = Utils.IntToByte(apkLength);
                    mStream.Write(apkLengthBytes, 0, apkLengthBytes.Length);
                    int readSize = 0;
                    const byte flagCanceled = 3;
                    const byte flagCont = 1;
                    // Uses the shared batch progress object, reporting the setting payload as the
                    // current item after each chunk.
                    ProgressArg progress = BatchCmdProgress;
                    while (readSize < apkLength)
                    {
                        int restLength = (apkLength - readSize) > SOCKET_BUFFER_WITH_MARK_SIZE ? SOCKET_BUFFER_WITH_MARK_SIZE : (apkLength - readSize);
                        int restSize = 0;
                        int s = 0;
                        while (restSize < restLength)
                        {
                            s = apkFs.Read(headbuffer, restSize, restLength - restSize);
                            restSize += s;
                        }
                        mStream.Write(headbuffer, 0, restLength);
                        if (mCmdStatus == CommandStatus.Canceled)
                        {
                            mStream.WriteByte(flagCanceled);
                            MyDebug.WriteLine(mCommonContract.Cmd + " canceled 2");
                            break;
                        }
                        mStream.WriteByte(flagCont);
                        mStream.Flush();
                        readSize += restLength;
                        progress.CurrentItemProgressRate = readSize * 1.0 / apkLength;
                        TcpSendThread.RaiseCmdProgressChangedEvent(progress);
                    }
                    mStream.Flush();
                    apkFs.Close();
                }
            }
        }
    }
}
