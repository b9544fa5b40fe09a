// Stand-in for the streaming server's RTMP side: ffmpeg itself serves a test source at rtmp://127.0.0.1:PORT/APP/STREAM,
// as fast as it is read, as a server that keeps the last key frame answers a new player.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Us.Stubs
{
    public class StubRtmpSource : IDisposable
    {
        private readonly Process _ffmpeg;

        public StubRtmpSource(string app, string stream)
        {
            var port = StubHttpServer.FreePort();
            Host = "127.0.0.1:" + port;
            _ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                $"-loglevel quiet -f lavfi -i testsrc=size=640x360:rate=25 -c:v libx264 -g 25 -t 60 -f flv -listen 1 rtmp://{Host}/{app}/{stream}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
            });
            // ffmpeg takes one client only, so its socket is looked for in the kernel's table (state 0A,
            // listening) rather than probed.
            var listening = ":" + port.ToString("X4") + " 00000000:0000 0A";
            for (var i = 0; i < 100 && !File.ReadAllLines("/proc/net/tcp").Any(l => l.Contains(listening)); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Address and port the source listens on.
        /// </summary>
        public string Host { get; }

        public void Dispose()
        {
            try
            {
                _ffmpeg.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            _ffmpeg.Dispose();
        }
    }
}
