/*
 * Performs the network side of the update: a ping reachability check, an HTTP status check, and a
 * streamed download of a URL to a local file with optional progress reporting. The response,
 * response stream and file stream of the current connect or download are kept in public fields
 * rather than locals. That lets CloseNetConnectItems and CloseLoadFileItems close them from
 * another thread, as UserUpdate.CancelUpdate does. Every public operation catches and logs its
 * exceptions and reports failure as false.
 */
using System;
using System.Net;
using System.IO;
using DesktopAppWPF.Common;


namespace DesktopAppWPF.Update
{
    class UserInternet
    {

        /// <summary>
        /// Timeout in milliseconds applied to HTTP requests; the constructor sets it to 100000,
        /// which is 100 seconds.
        /// </summary>
        public int NetTimeout { get; set; }


        public HttpWebResponse LoadFileResponse;
        public Stream LoadFileSIn;    
        public FileStream LoadFilefs;
        public  HttpWebResponse NetConnectResponse;
        public ScanDeviceWnd scanWindow;

        public UserInternet(ScanDeviceWnd main)
        {
            NetTimeout = 100000;
            scanWindow = main;
        }

        /// <summary>
        /// Sends one ICMP echo with a 2000 ms timeout and a small ASCII payload, without
        /// fragmentation; true only on an IPStatus.Success reply. Host lookup failures and other
        /// errors are logged and give false.
        /// </summary>
        public bool IsNetConnectedByPing(string url)
        {
            bool bIsNetConnected = false;
            System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingOptions pingOptions = new System.Net.NetworkInformation.PingOptions();
            try
            {
                pingOptions.DontFragment = true;

                string data = "ping test";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);

                int timeout = 2000;
                System.Net.NetworkInformation.PingReply reply = pingSender.Send(url, timeout, buffer, pingOptions);

                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    MyDebug.WriteLine("Connect {0} sucess." + reply.Address.AddressFamily.ToString());
                    bIsNetConnected = true;
                }
            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("Net checking by ping exception {0}" + exp.ToString());
            }
                return bIsNetConnected;
        }
        /// <summary>
        /// Returns true only for a 200 OK status. The response is stored in NetConnectResponse so a
        /// cancel can close it while the call is in flight. Error statuses throw from GetResponse
        /// and go through the catch.
        /// </summary>
        public bool IsNetConnectedByHttpRequest(string url)
        {
            bool bIsNetConnected = false;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = NetTimeout;

                NetConnectResponse = (System.Net.HttpWebResponse)req.GetResponse();
                if (NetConnectResponse.StatusCode == HttpStatusCode.OK)
                {
                    MyDebug.WriteLine("***Connect {0} sucess." + NetConnectResponse.ResponseUri.ToString());
                    bIsNetConnected = true;
                }
                NetConnectResponse.Close();
            }
            catch (Exception exp)
            {
                CloseNetConnectItems();
                MyDebug.WriteLine("***Net checking by http request exception {0}" + exp.ToString());
            }
            return bIsNetConnected;
        }

        /// <summary>
        /// Streams loadurl to desurl in 50 KB chunks, flushing each chunk, and returns true only
        /// when a 200 OK response was fully copied. FileMode.Create overwrites any existing file at
        /// desurl. Progress is bytes so far over ContentLength, e.g. 102400 of 409600 bytes gives
        /// 0.25.
        /// </summary>
        public bool  LoadFile(string loadurl, string desurl, ProgressArg arg = null)
        {//load file and save

            bool bLoadFile = false;
            try
            {

                HttpWebRequest req = WebRequest.Create(loadurl) as HttpWebRequest;
                req.Timeout = NetTimeout;
                LoadFileResponse = req.GetResponse() as HttpWebResponse;
  
                if (LoadFileResponse != null)
                {
                    if (LoadFileResponse.StatusCode == HttpStatusCode.OK)
                    {
                        LoadFileSIn = LoadFileResponse.GetResponseStream();
                        double All = LoadFileResponse.ContentLength;

                        LoadFilefs = new FileStream(desurl, FileMode.Create, FileAccess.Write);
                        byte[] buffer = new byte[1024 * 50];//50k 
                        int bytes = 0;
                        double current = 0;

                        DateTime sendtime = DateTime.Now;
                        while ((bytes = LoadFileSIn.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            current += bytes;
                            LoadFilefs.Write(buffer, 0, bytes);
                            LoadFilefs.Flush();
                            if (arg != null)
                                arg.CurrentItemProgressRate = current / All;
                        }
                        DateTime etime = DateTime.Now;
                        TimeSpan tntval = etime - sendtime;

                        LoadFilefs.Close();
                        LoadFileSIn.Close();
                        bLoadFile = true;
                    }
                    LoadFileResponse.Close();
                }
                // Progress is set to 1.0 whenever no exception occurred, including a non-OK
                // status, so the progress display reaches its end.
                if (arg != null)
                    arg.CurrentItemProgressRate = 1.0;
            }
            catch (Exception exp)
            {
                // On failure the file stream and response are closed; the partly written file
                // stays on disk.
                CloseLoadFileItems();

                MyDebug.WriteLine("Net Load File {0} \r\n exception {1}" + loadurl + " " + exp.ToString());

            }
            return bLoadFile;


          }


        public void CloseNetConnectItems()
        {
            try
            {
                if (NetConnectResponse != null)
                    NetConnectResponse.Close();
            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("Close connect status by Http web request Items exception {0}" + exp.ToString());
            }
        }
        /// <summary>
        /// Each field is null until the first download creates it, hence the checks; an exception
        /// from one close is logged and skips the closes after it.
        /// </summary>
        public void CloseLoadFileItems()
        {
            try
            {
                if (LoadFilefs != null)
                    LoadFilefs.Close();

                if (LoadFileSIn != null)
                    LoadFileSIn.Close();

                if (LoadFileResponse != null)
                    LoadFileResponse.Close();
            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("Close connect status by Http web request Items exception {0}" + exp.ToString());
            }
        }    


    }
}
