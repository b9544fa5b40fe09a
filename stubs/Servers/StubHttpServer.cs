// Stand-in HTTP server on 127.0.0.1 for the tests: a free port, one handler that turns the request body into a JSON answer.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Us.Stubs
{
    public class StubHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string, string> _handler;

        /// <param name="handler">(path and query, body) → JSON answer</param>
        public StubHttpServer(Func<string, string, string> handler)
        {
            _handler = handler;
            BaseUrl = "http://127.0.0.1:" + FreePort();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// A loopback port that is free now.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }
                var answer = Encoding.UTF8.GetBytes(_handler(context.Request.Url.PathAndQuery, body));
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(answer);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
