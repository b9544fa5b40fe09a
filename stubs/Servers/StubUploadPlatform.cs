// Stand-in for the platform that receives head-count uploads: keeps every posted list, with the path and token it came to.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Us.Stubs
{
    public class StubUploadPlatform : IDisposable
    {
        private readonly StubHttpServer _server;
        private readonly ConcurrentQueue<(string path, JObject item)> _received = new ConcurrentQueue<(string, JObject)>();

        public StubUploadPlatform()
        {
            _server = new StubHttpServer((path, body) =>
            {
                foreach (JObject item in JArray.Parse(body))
                {
                    _received.Enqueue((path, item));
                }
                return "{\"code\":0}";
            });
        }

        public string BaseUrl => _server.BaseUrl;

        /// <summary>
        /// The items received so far, each with the path and query it was posted to.
        /// </summary>
        public List<(string path, JObject item)> Received => _received.ToList();

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
