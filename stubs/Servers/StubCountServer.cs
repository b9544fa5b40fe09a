// Stand-in for the AI head-count server (not rebuilt): POST {"image": base64} is answered with
// {"count": n, "image": base64}, n computed from the picture's bytes, the picture sent back as the analysed one.
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Us.Stubs
{
    public class StubCountServer : IDisposable
    {
        private readonly StubHttpServer _server;
        private int _requests;

        public StubCountServer()
        {
            _server = new StubHttpServer((path, body) =>
            {
                Interlocked.Increment(ref _requests);
                var image = (string)JObject.Parse(body)["image"];
                return new JObject { ["count"] = Count(Convert.FromBase64String(image)), ["image"] = image }.ToString();
            });
        }

        public string Url => _server.BaseUrl + "/count";

        public int Requests => _requests;

        /// <summary>
        /// The "head count" of a picture: the sum of its bytes, modulo 50.
        /// </summary>
        public static int Count(byte[] picture)
        {
            return (int)(picture.Sum(b => (long)b) % 50);
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
