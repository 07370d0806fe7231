/*
 * Drives the update flow on background threads. The check thread pings the update server,
 * downloads and parses the index XML into the static updateInfoList. When exactly one entry is
 * newer than the running application, it asks the scan window to show an update dialog. The load
 * thread takes that first entry, downloads its zip unless a matching one is on disk, expands it
 * with expand.exe into the executable path and starts the executable. Loading needs the check to
 * have filled the list and set bLoad. CancelUpdate closes the network objects and aborts either
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DesktopAppWPF.Common;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace DesktopAppWPF.Update
{
    class UserUpdate
    {
        Thread        mUpdateCheckThread;
        Thread        mUpdateLoadThread;

        UserInternet  mInternetObj;
        UserParseXml  mParseXmlObj;
        
        /// <summary>
        /// Static so UserParseXml can fill it directly; each UserUpdate constructor replaces it
        /// with a new empty list, and each parse clears it.
        /// </summary>
        public static List<UpdateInfo> updateInfoList;

        /// <summary>
        /// Set by the check thread after a successful parse; stays false when the server is
        /// unreachable or parsing fails.
        /// </summary>
        public bool bNeedUpdate = false;

        ScanDeviceWnd  scanWindow;

        ProgressArg updateLoadArg;

        public UserUpdate(ScanDeviceWnd  scanw)
        {
            mInternetObj = new UserInternet(scanw);
            mParseXmlObj = new UserParseXml();
            updateInfoList = new List<UpdateInfo>();
            scanWindow = scanw;
        }

        /// <summary>
        /// Ensures the update directory exists, then runs UpdateCheckProc on a background thread,
        /// which does not keep the process alive on exit.
        /// </summary>
        public void CreateUpdateCheckThread()//asyn action
        {
            Utils.CreateUpdateDir();

            mUpdateCheckThread    = new Thread(UpdateCheckProc);
            mUpdateCheckThread.Name = "Update Check Thread";
            mUpdateCheckThread.IsBackground = true;
            mUpdateCheckThread.Start();
        }


        /// <summary>
        /// Progress must be non-null: UpdateItemLoad writes to it directly when no download is
        /// needed.
        /// </summary>
        public void CreateUpdateLoadThread(ProgressArg progress)//asyn action
        {
            Utils.CreateUpdateDir();
            updateLoadArg = progress;
            mUpdateLoadThread = new Thread(UpdateItemProc);
            mUpdateLoadThread.Name = "Update Thread";
            mUpdateLoadThread.IsBackground = true;
            mUpdateLoadThread.Start();
        }



        void UpdateCheckProc()
        {
            try
            {
                // Without a ping reply the check ends here, leaving bNeedUpdate false and skipping
                // the index download.
                bool bNetConnected = mInternetObj.IsNetConnectedByPing(Constant.UPDATE_SERVER_PING_ADDR);

                if (bNetConnected == false)
                {
                    return ;
                }

                bool bLoaded = LoadXml();
                bool bPrased = false; 
                if (bLoaded)
                    bPrased = ParseXml();
      

                if (bNetConnected)
                {

                    if (bLoaded)                      
                    {
                        // Only a list with exactly one entry is acted on; ParseXml adds at most
                        // one.
                        if (bPrased && updateInfoList != null && updateInfoList.Count == 1)
                        {
                               
                            bNeedUpdate = CheckIfNeedUpate(updateInfoList[0], Constant.AppVersion);
                            if (bNeedUpdate)
                            {//hint user to update
                                // Called from this background thread with the entry's description
                                // and raw version text.
                                scanWindow.ShowUpdateDialog(updateInfoList[0].description, updateInfoList[0].version);
                            }
                        }

                    }                  

                }

            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("CheckItemProc ex :" + exp.ToString());
            }
         
        }


        bool LoadXml()
        {
            bool bLoaded;
            // The index is fetched from this fixed relative path on the update server and saved to
            // the local index file that ParseXml then reads.
            bLoaded = mInternetObj.LoadFile(Constant.UPDATE_SERVER_ADDR + "pub/LiveUpdate/Release/PCTools.xml",
                Constant.UPDATE_IDX_FILE_PATH);

            return bLoaded;
        }

        bool ParseXml()
        {
            return mParseXmlObj.ParseXml(Constant.UPDATE_IDX_FILE_PATH); 
        }

        /// <summary>
        /// Uses Version ordering: app 1.0.0 against entry 1.2.3 gives a negative result, so bUpdate
        /// is true. A null entry version compares as smaller than any version, so no update. bLoad
        /// is true when no matching zip is found locally, telling UpdateItemLoad to download.
        /// </summary>
        bool CheckIfNeedUpate(UpdateInfo info, System.Version realver)
        {
            info.bUpdate = false;
            info.bLoad = false;

            if (realver.CompareTo(info.ver) < 0)
            {
                info.bUpdate = true;
            }

            if (IsDownloadZipExist(info) == false)
                info.bLoad = true;

            return info.bUpdate;

        }

        /// <summary>
        /// A saved zip counts as reusable only if it exists, the version recovered from its saved
        /// path equals ver and its byte length equals the index size. E.g. removing the head and
        /// ".zip" from &lt;head&gt;1.2.3.zip leaves "1.2.3". Any exception, such as an unparsable
        /// version, gives false.
        /// </summary>
        bool IsDownloadZipExist(UpdateInfo info)
        {
            bool bExist = false;

            try
            {

                if (File.Exists(info.setupZipSavePath))
                {

                    string subname = info.setupZipSavePath.Remove(0, info.setupZipSavePathHead.Length);

                    subname = subname.Replace(".zip", "");

                    if (info.ver.CompareTo(new Version(subname)) == 0)
                    {
                        FileInfo a_file = new FileInfo(info.setupZipSavePath);

                        if (a_file.Length == info.size)
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("check if zip exit ex " + exp.ToString());
            }
            return bExist;
        }

        /// <summary>
        /// Uses the first list entry, so the check must have filled the list; the load progress
        /// window is hidden whether loading succeeded or not.
        /// </summary>
        void  UpdateItemProc()
        {
            if (UpdateItemLoad(updateInfoList[0]))
                MyDebug.WriteLine("UpdateItemLoad success");
            else
                MyDebug.WriteLine("UpdateItemLoad failed");

            scanWindow.HideUpdateLoadProgressWindow();
        }
      

        bool UpdateItemLoad(UpdateInfo  info)
        {
            bool b = false;
            // With bLoad set, the zip is downloaded from the server-relative zip_path, then
            // expanded and run; otherwise the saved zip is reused and progress shows complete at
            // once.
            if (info.bLoad)
            {
                string archivename = Constant.UPDATE_SERVER_ADDR + info.zip_path;
                bool bLoaded = mInternetObj.LoadFile(archivename, info.setupZipSavePath, updateLoadArg);
                if (bLoaded)
                {
                    if (RunDownFile(info.setupZipSavePath, info.exePath, info.exeArg, true))
                        b = true;
                }

            }
            else
            {
                updateLoadArg.CurrentItemProgressRate = 1.0;
                if (RunDownFile(info.setupZipSavePath, info.exePath, info.exeArg, true))
                    b = true;
            }

            return b;

        }

        /// <summary>
        /// With bIsUnzip true, success means expand.exe started and exited within 600000 ms and the
        /// executable exists 500 ms later. On failure the zip is deleted so the next check
        /// downloads it again. With bIsUnzip false the executable is started directly. Whether the
        /// executable itself starts does not change the return value.
        /// </summary>
        bool RunDownFile(string FileSavePath, string FileExePath, string arg, bool bIsUnzip)
        {
            bool bIsRunsuccessed = !bIsUnzip;
            if (bIsUnzip)
            {
                bIsRunsuccessed = WindowsUnZip(FileSavePath, FileExePath, 600000);//10minutes // 60000 is 60 second
                if (bIsRunsuccessed)
                {
                    try
                    {
                        Thread.Sleep(500);
                        bIsRunsuccessed = File.Exists(FileExePath);
                    }
                    catch(Exception ex)
                    {
                        bIsRunsuccessed = false;
                        MyDebug.WriteLine("RunDownFile err:" + ex.Message);
                    }


                }

                if (!bIsRunsuccessed)
                {
                    WindowsDelFile(FileSavePath);
                }
            }
            if (bIsRunsuccessed)
                WindowsRunFile(FileExePath, arg, 0);

            if (bIsRunsuccessed)
                return true;
            else
                return false;
        }



        /// <summary>
        /// Starts the file through the shell with an optional argument. With ExitTimeOut above zero
        /// the result becomes whether the process exited in time; with zero it only reports whether
        /// Start succeeded.
        /// </summary>
        public static   bool WindowsRunFile(string FilePath, string arg, int ExitTimeOut)
        {
            bool bIsRunsuccessed = false;
            using (Process ps = new Process())
            {
                try
                {
                    ps.StartInfo.FileName = FilePath;
                    ps.StartInfo.Verb = "Open";
                    ps.StartInfo.CreateNoWindow = true;
                    ps.StartInfo.UseShellExecute = true;
                    if(string.IsNullOrEmpty(arg) == false)
                        ps.StartInfo.Arguments = arg;

                    bIsRunsuccessed = ps.Start();
                }
                catch (Exception exp)
                {
                    MyDebug.WriteLine("Run File exception" + exp.ToString());
                }

                if (ExitTimeOut > 0)
                    bIsRunsuccessed = ps.WaitForExit(ExitTimeOut);


            }
            return bIsRunsuccessed;
        }

        /// <summary>
        /// A read-only attribute is cleared first because File.Delete refuses read-only files; any
        /// error is logged, not thrown.
        /// </summary>
        public static void WindowsDelFile(string uri)
        {
            try
            {
                FileInfo att = new FileInfo(uri);
                if (att.Attributes.ToString().IndexOf("ReadOnly") != -1)
                    att.Attributes = FileAttributes.Normal;
                File.Delete(uri);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("WindowsDelFile err:" + ex.Message);
            }

        }

        /// <summary>
        /// Runs expand.exe hidden, with the quoted zip path and target path as its two arguments. A
        /// missing zip returns false at once. Success is judged only by the process starting and,
        /// with a positive timeout, exiting within it; its exit code is not read.
        /// </summary>
        public static bool WindowsUnZip(string ZipPath, string UnZipExePath, int ExitTimeOut)
        {
            bool bIsRunsuccessed = false;



            if (!File.Exists(ZipPath))
            {
                return bIsRunsuccessed;
            }

               string cmdstr = "\"" + ZipPath + "\" \"" + UnZipExePath + "\"" ;
               
               Process ps = new Process();
               try
               {
                   try
                   {
                       ps.StartInfo.FileName = "expand.exe";
                       ps.StartInfo.Arguments = cmdstr;
                       ps.StartInfo.Verb = "Open";
                       ps.StartInfo.CreateNoWindow = true;
                       ps.StartInfo.UseShellExecute = true;
                       ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                       bIsRunsuccessed = ps.Start();

                   }
                   catch (Exception exp)
                   {
                       MyDebug.WriteLine("can not unzip warning string ex " + exp.Message.ToString());
                   }

                   if (ExitTimeOut > 0)
                       bIsRunsuccessed = ps.WaitForExit(ExitTimeOut);
               }
               finally
               {
                   if (ps != null)
                       ps.Dispose();
               }


            return bIsRunsuccessed;
        }


        /// <summary>
        /// Each thread is handled in its own try, so an exception while stopping the check thread
        /// still lets the load thread be stopped. The shared network objects are closed before each
        /// abort.
        /// </summary>
        public void CancelUpdate()
        {
            try
            {
                if (mUpdateCheckThread != null)
                {
                    mInternetObj.CloseNetConnectItems();
                    mUpdateCheckThread.Abort();
                }

            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("Close update load thread ex " + exp.Message);
            }

            try
            {
                if (mUpdateLoadThread != null)
                {
                    mInternetObj.CloseLoadFileItems();
                    mUpdateLoadThread.Abort();
                }

            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("Close update load thread ex " + exp.Message);
            }            
        }





    }
}
