using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace RPGWorldServer.Tests
{
    /// <summary>
    /// Stands in for the management server: records each request as "path body" and answers
    /// with StatusCode and what Answer gives for its path.
    /// </summary>
    class RecordingServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<string> requests = new List<string>();
        public Func<string, string> Answer;
        public int StatusCode = 200;

        public RecordingServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    lock (requests) requests.Add(path + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(path));
                    context.Response.StatusCode = StatusCode;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // Dispose closed the listener, maybe in the middle of a request.
            }
        }

        public bool Got(string request)
        {
            lock (requests) return requests.Contains(request);
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Close();
        }
    }
}
