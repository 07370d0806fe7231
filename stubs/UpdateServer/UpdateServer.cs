// Stand-in for the software update server (not the real one): serves the files of a folder over HTTP on loopback.
using System;
using System.IO;
using System.Net;

namespace UpdateServer
{
    /// <summary>
    /// UpdateServer.exe [folder] [prefix]: answers GET /path with folder/path (the update XML at
    /// pub/LiveUpdate/Release/PCTools.xml, and the packages it names), 404 when missing.
    /// The prefix defaults to http://127.0.0.1:18880/, the desktop app's UpdateServer setting.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:18880/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Serving " + folder + " at " + prefix);
            while (true)
            {
                Serve(listener.GetContext(), folder);
            }
        }

        public static void Serve(HttpListenerContext context, string folder)
        {
            string path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            using (HttpListenerResponse response = context.Response)
            {
                // Only files inside the folder are served.
                if (!path.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] data = File.ReadAllBytes(path);
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
        }
    }
}
