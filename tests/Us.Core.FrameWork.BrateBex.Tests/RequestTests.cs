/*
 * Tests the request and settings helpers. All of them read the static HttpContext that TestRequest
 * installs. The covered areas are: dotted-key reads and writes of the JSON config files, cleaned
 * or defaulted query, header and form values, query-to-object binding with paging, site address
 * and port, request URL parts, and path mapping with the application store. Calls made after
 * TestRequest.None show how each helper behaves with no current request.
 */
using System.Net;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Us.Core.FrameWork;
using Us.Core.FrameWork.BrateBex;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class RequestTests
    {
        /// <summary>
        /// UsURLToObject fills sName from the query key name, so the leading s is not part of the
        /// match. sCity stays null when there is no city key.
        /// </summary>
        public class Filter
        {
            public string sName { get; set; }
            public string sCity { get; set; }
        }

        [Fact]
        public void Settings_file_reads_nested_keys_and_saves_new_ones()
        {
            // UsAppSettingsSet writes to the real webconfig.json, so the original text is saved
            // here and written back in finally.
            var original = System.IO.File.ReadAllText(UsMapPath.UsPath("usconfig/webconfig.json"));
            try
            {
                Assert.Equal("BrateBex", UsConfigCore.UsAppSettingsGet("AppSettings.SiteName"));
                // A missing nested path gives "" rather than null.
                Assert.Equal("", UsConfigCore.UsAppSettingsGet("AppSettings.None.Deeper"));

                // Setting a new top-level key returns 0 and leaves existing keys readable.
                Assert.Equal(0, UsConfigCore.UsAppSettingsSet("Theme", "dark"));

                Assert.Equal("dark", UsConfigCore.UsAppSettingsGet("Theme"));
                Assert.Equal("BrateBex", UsConfigCore.UsAppSettingsGet("AppSettings.SiteName"));
                // The path argument lets the same dotted-key read and write work on another config
                // file.
                Assert.Equal(0, UsConfigCore.UsSaveConfig(JObject.Parse("{\"a\":{\"b\":{\"c\":{\"d\":\"4\"}}}}"), "/usconfig/other.json"));
                Assert.Equal("4", UsConfigCore.UsAppSettingsGet("a.b.c.d", "/usconfig/other.json"));

                // Changing the value in the file changes what UserGetStudentRegistrationPwd
                // returns, so it is read from the file on each call.
                System.IO.File.WriteAllText(UsMapPath.UsPath("usconfig/webconfig.json"), original.Replace("freedom4life", "changed"));
                Assert.Equal("changed", UsUserDefault.UserGetStudentRegistrationPwd());
            }
            finally
            {
                System.IO.File.WriteAllText(UsMapPath.UsPath("usconfig/webconfig.json"), original);
            }
        }

        [Fact]
        public void Query_form_and_header_values_are_cleaned_or_defaulted()
        {
            // The query value decodes to " a--b# ". The cleaned reads remove the spaces, "--" and
            // "#", giving "ab". The header " v&gt; " cleans to "v", and the form value " x-- " to
            // "x".
            var context = TestRequest.New("?name=%20a--b%23%20&empty=");
            context.Request.Headers["X-Key"] = " v&gt; ";
            context.Request.Form = new FormCollection(new Dictionary<string, StringValues> { ["f"] = " x-- " });

            Assert.Equal("ab", UsURLTools.UsGetURLParaCore("name"));
            // Passing false for the third argument skips cleaning but still decodes the URL.
            Assert.Equal(" a--b# ", UsURLTools.UsGetURLParaCore("name", "", false));
            // An empty value falls back to the given default.
            Assert.Equal("d", UsURLTools.UsGetURLParaCore("empty", "d"));
            Assert.Equal("v", UsURLTools.UsGetHeaderCore("X-Key"));
            Assert.Equal("d", UsURLTools.UsGetHeaderCore("X-None", "d"));
            Assert.Equal("x", UsURLTools.UsGetFormParaCore("f"));

            TestRequest.None();
            // With no current context the helpers return "" and ignore the default.
            Assert.Equal("", UsURLTools.UsGetURLParaCore("name", "d"));
            Assert.Equal("", UsURLTools.UsGetHeaderCore("X-Key", "d"));
            Assert.Equal("", UsURLTools.UsGetClientIP());
            Assert.False(UsURLTools.UsService_IsMobileBrowser());
        }

        [Fact]
        public void Url_to_object_fills_properties_and_paging()
        {
            TestRequest.New("?name=%20x%20&page=2&pagesize=15&sidx=name&sord=desc");
            var page = new PaginationPage();

            // page is passed by ref and overwritten from page, pagesize, sidx and sord.
            var filter = (Filter)UsURLTools.UsURLToObject(new Filter(), ref page);

            Assert.Equal("x", filter.sName);
            Assert.Null(filter.sCity);
            Assert.Equal(2, page.iPageIndex);
            Assert.Equal(15, page.iPageSize);
            Assert.Equal("name", page.sKeyID);
            Assert.Equal("desc", page.sOrder);

            TestRequest.New("");
            UsURLTools.UsURLToObject(new Filter(), ref page);
            // With an empty query, paging resets to page 1 with 20 rows.
            Assert.Equal(1, page.iPageIndex);
            Assert.Equal(20, page.iPageSize);
        }

        [Fact]
        public void Site_address_port_ajax_mobile_and_client_ip()
        {
            var context = TestRequest.New("?a=1&b=2");
            context.Request.Headers["X-Requested-With"] = "XMLHttpRequest";
            context.Request.Headers.UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Mobile";
            context.Connection.RemoteIpAddress = IPAddress.Parse("127.0.0.1");

            // The site URL is scheme, host and port with no path.
            Assert.Equal("http://localhost:5000", UsURLTools.Us_Geg_URL());
            Assert.Equal("5000", UsURLTools.Us_Geg_Port());
            Assert.True(UsURLTools.UsGetIsAjax());
            Assert.True(UsURLTools.UsService_IsMobileBrowser());
            Assert.Equal("127.0.0.1", UsURLTools.UsGetClientIP());
            // Encoding may turn a space into '+', so the check normalises that before comparing.
            Assert.Equal("a%20b", UsURLTools.UsURLEncode("a b").Replace("+", "%20"));
            Assert.Equal("a b", UsURLTools.UsURLDecode("a%20b"));

            context.Request.Host = new HostString("example.org");
            context.Request.Scheme = "https";
            // HTTPS with no explicit port reports 443.
            Assert.Equal("443", UsURLTools.Us_Geg_Port());
        }

        [Fact]
        public void Request_url_parts()
        {
            var request = TestRequest.New("?a=1&b=2").Request;

            Assert.Equal("http://localhost:5000/api/test?a=1&b=2", UsKURLTools.UsK_GetURL_Display(request));
            Assert.Equal("/api/test?a=1&b=2", UsKURLTools.UsK_GetURL_PathAndQuery(request));
            Assert.Equal("/api/test", UsKURLTools.UsK_GetOth_URLNoPara(request));
            // Passing true drops the leading '?'.
            Assert.Equal("a=1&b=2", UsKURLTools.UsK_GetOth_URLQuery(request, true));
            Assert.Equal("?a=1&b=2", UsKURLTools.UsK_GetOth_URLQuery(request));
            Assert.Equal("http://localhost:5000", UsKURLTools.UsK_GetOth_Host(request));
            Assert.Equal("localhost:5000", UsKURLTools.UsK_GetOth_HostShort(request));
        }

        [Fact]
        public void Map_path_current_context_and_application_store()
        {
            var context = TestRequest.New();

            // Relative paths are resolved against AppContext.BaseDirectory.
            Assert.Equal(System.IO.Path.Combine(System.AppContext.BaseDirectory, "a", "b.txt"), UsMapPath.UsPath("a/b.txt"));
            Assert.Same(context, UsMapPath.UsCurrent());
            UsMapPath.UsAPP().Application("app-key", 42);
            // Values in the application store stay readable under their key from later calls.
            Assert.Equal(42, UsMapPath.UsAPP().Application("app-key"));
        }
    }
}
