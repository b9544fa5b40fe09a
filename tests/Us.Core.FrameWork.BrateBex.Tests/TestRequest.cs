/*
 * Builds the fake requests that the other test classes depend on, and installs them through
 * UsHttpContext.Configure. The assembly-level attribute turns off parallel tests, because the
 * installed context and much of the tools' state are static. Each test replaces the context before
 * it uses it.
 */
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Http;
using Us.Core.FrameWork.BrateBex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Us.Core.FrameWork.BrateBex.Tests
{
    /// <summary>
    /// A request handed in as a caller's app does: through UsHttpContext.Configure.
    /// </summary>
    public static class TestRequest
    {
        public static HttpContext New(string query = "", string method = "GET", string body = null)
        {
            var context = new DefaultHttpContext();
            context.Request.Method = method;
            context.Request.Scheme = "http";
            context.Request.Host = new HostString("localhost", 5000);
            context.Request.Path = "/api/test";
            context.Request.QueryString = new QueryString(query);
            if (body != null)
            {
                context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(body));
            }
            // A memory stream as the response body lets response writes succeed inside the tests.
            context.Response.Body = new MemoryStream();
            UsHttpContext.Configure(new HttpContextAccessor { HttpContext = context });
            return context;
        }

        public static void None()
        {
            // Installs an accessor with no context, which simulates calls made outside any
            // request.
            UsHttpContext.Configure(new HttpContextAccessor { HttpContext = null });
        }

        public static string TempDir()
        {
            // The random name gives every call a new, empty directory.
            var dir = Path.Combine(Path.GetTempPath(), "bratebex-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
