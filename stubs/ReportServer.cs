// Stand-in for the reporting service: an HTTP server on 127.0.0.1 at a free port. It records
// each report it receives (gunzipped when sent gzipped), answers the ping with its own count and
// clock, and answers any path it does not serve with 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ReportService
{
    public class ReceivedReport
    {
        public string Path;
        public string ApiKey;
        public bool Gzipped;
        public string Body;
    }

    public class ReportServer : IDisposable
    {
        static readonly string[] reportPaths = { "collected", "crash", "crashblob", "device", "identity", "session", "track" };

        readonly HttpListener listener = new HttpListener();
        readonly List<ReceivedReport> received = new List<ReceivedReport>();

        public ReportServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Address { get; private set; }

        public ReceivedReport[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var answer = "";
            if (path == "ping")
            {
                lock (received)
                    answer = "{\"received\":" + received.Count + ",\"time\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "}";
            }
            else if (reportPaths.Contains(path))
            {
                var gzipped = request.Headers["Content-Encoding"] == "gzip";
                var body = gzipped ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
                using (var reader = new StreamReader(body))
                {
                    var report = new ReceivedReport { Path = path, ApiKey = request.Headers["apikey"], Gzipped = gzipped, Body = reader.ReadToEnd() };
                    lock (received)
                        received.Add(report);
                }
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            using (var writer = new StreamWriter(context.Response.OutputStream))
                writer.Write(answer);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
