/*
 * Tests the user helpers: the login cookie and the user id read from it, where the token is looked
 * up, session storage, the checks that force a password change, and the user-info cache. Most of
 * them read the HttpContext that TestRequest installs. The session test instead wraps its own
 * DistributedSession over an in-memory cache.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Us.Core.FrameWork.BrateBex;
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex.Core;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class UserTests
    {
        public class Profile
        {
            public string name { get; set; }
            public int level { get; set; }
        }

        /// <summary>
        /// Creates a new session over an in-memory cache with a random key, a 5-minute idle
        /// timeout, a 1-minute IO timeout, session creation allowed, and a new session key, so
        /// nothing carries over between calls.
        /// </summary>
        private static DistributedSession NewSession()
        {
            var cache = new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));
            return new DistributedSession(cache, Guid.NewGuid().ToString(), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1), () => true, NullLoggerFactory.Instance, true);
        }

        [Fact]
        public void Login_cookie_is_set_and_read_back_as_the_user_id()
        {
            var context = TestRequest.New();

            // The last two arguments set the cookie domain and the secure flag, and the asserts
            // check both together with httponly.
            UsCookiesTools.KIOP_Cookies_SetLogin(new TokenSSOUserInfo { userid = "u1", token = "u1,t1", expires = DateTime.Now.AddDays(1) }, "example.org", true);

            var setCookie = context.Response.Headers.SetCookie.ToString();
            Assert.Contains(_BasicEntity.UsCookieName + "=", setCookie);
            Assert.Contains("domain=example.org", setCookie);
            Assert.Contains("secure", setCookie);
            Assert.Contains("httponly", setCookie);
            // Within the same request the login value reads back as the full token.
            Assert.Equal("u1,t1", UsCookiesTools.KIOP_Cookies_GetLogin());
            Assert.Equal("u1", UsUserIDTools.UsK_GetUserIDNoCheck());
        }

        [Fact]
        public void Token_comes_from_header_then_query_then_cookie()
        {
            var context = TestRequest.New("?token=q1");
            context.Request.Headers.Cookie = _BasicEntity.UsCookieName + "=c1";
            context.Request.Headers["Authorization"] = "h1";
            // The header wins over the query, and the query wins over the cookie. Each following
            // step removes the current winner.
            Assert.Equal("h1", UsUserIDTools.UsK_GetTokenStr(AttrType.View));
            context.Request.Headers.Remove("Authorization");
            Assert.Equal("q1", UsUserIDTools.UsK_GetTokenStr(AttrType.View));
            context.Request.QueryString = QueryString.Empty;
            Assert.Equal("c1", UsUserIDTools.UsK_GetTokenStr(AttrType.View));
            Assert.Equal("c1", UsUserIDTools.UsK_GetUserIDNoCheck());

            TestRequest.None();
            // With no context, the login cookie read gives "".
            Assert.Equal("", UsCookiesTools.KIOP_Cookies_GetLogin());
        }

        [Fact]
        public void Session_keeps_objects_and_strings()
        {
            var tools = new UsSessionTools(NewSession());

            tools.SetSession("p", new Profile { name = "a", level = 3 });
            tools.SetSessionString("s", "text");

            Assert.Equal(3, tools.GetSession<Profile>("p").level);
            Assert.Null(tools.GetSession<Profile>("none"));
            Assert.Equal("text", tools.GetSessionString("s"));
            Assert.Null(tools.GetSessionString("none"));
            // Reading the string value as an int returns 0 instead of throwing.
            Assert.Equal(0, tools.GetSession<int>("s"));

            // The static Session indexer is a store shared outside any tools instance.
            UsSessionTools.Session["shared"] = "v";
            Assert.Equal("v", UsSessionTools.Session["shared"]);
        }

        [Fact]
        public void Weak_or_short_passwords_force_a_change()
        {
            // Short or simple passwords return true, and a long mixed one returns false.
            Assert.True(UsMustPwdTools.UserMustCheckPwd_GetDefault("abc", "abc"));
            Assert.True(UsMustPwdTools.UserMustCheckPwd_GetDefault("123456", "123456"));
            Assert.False(UsMustPwdTools.UserMustCheckPwd_GetDefault("Zq9#wLm2", "Zq9#wLm2"));

            // With the flag off, UserMustCheckPwdGo reports that no change is needed.
            UsMustPwdTools.UserMustCheckPwdKey(false);
            var url = "";
            Assert.False(UsMustPwdTools.UserMustCheckPwdGo(ref url));

            // The redirect target is static. A weak password passed to UserMustCheckPwdIn rewrites
            // go to it, and after that UserMustCheckPwdGo also returns true with that URL.
            UsMustPwdTools._UserMustCheckPwdGo = "/user/pwd";
            var go = "/home";
            Assert.True(UsMustPwdTools.UserMustCheckPwdIn("12345678", "12345678", ref go));
            Assert.Equal("/user/pwd", go);
            Assert.True(UsMustPwdTools.UserMustCheckPwdGo(ref url));
            Assert.Equal("/user/pwd", url);
        }

        [Fact]
        public void User_info_cache_sets_gets_and_clears()
        {
            var info = new TokenSSOUserInfo { userid = "u9", token = "t9" };

            // Entries are stored and cleared by userid, and UserInfoGet returns the same instance.
            UsUserInfoTools.UserInfoSet(info);
            Assert.Same(info, UsUserInfoTools.UserInfoGet("u9"));

            UsUserInfoTools.UserInfoClear("u9");
            Assert.Null(UsUserInfoTools.UserInfoGet("u9"));
        }
    }
}
