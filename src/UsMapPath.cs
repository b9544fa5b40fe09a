/*
 * Resolves paths against the application's base directory and exposes the current HttpContext
 * through UsHttpContext. It also offers an application-state object whose values live in
 * UsKCacheTools under string keys.
 */
using System.Security.Cryptography;
using System;
using System.IO;
using Us.Standard.BrateBex;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Net.Http;

namespace Us.Core.FrameWork.BrateBex
{
    [System.ComponentModel.Description("获取系统Mapth路径，HttpContext.Current可能是NULL，因此增加HttpRuntime.AppDomainAppPath")]
    public class UsMapPath
    {
        public static String UsPath(String sPath)
        {
            var baseDir = AppContext.BaseDirectory;
            var realPath = sPath;

            // sPath is joined directly onto the base directory, and GetFullPath then resolves
            // segments such as "..", so the result can lie outside that directory.
            realPath = Path.Combine(new string[] { baseDir + sPath });
            realPath = Path.GetFullPath(realPath);
            return realPath;
        }

        public static HttpContext UsCurrent()
        {
            return UsHttpContext.Current;
        }

        /// <summary>
        /// 用于获取和设置应用程序状态
        /// </summary>
        public static UsApplication UsAPP()
        {
            // Each call returns a new instance. Instances hold no state, so all of them see the
            // same cached values.
            UsApplication _app = new UsApplication();
            return _app;
        }
    }

    public class UsApplication
    {
        public void Application(string sKey,object o)
        {
            // Stores the value through UsKCacheTools with 120 as the third argument. The getter
            // below reads from the same cache.
            UsKCacheTools.UsSetCache(sKey, o, 120);
        }

        public object Application(string sKey)
        {
            return UsKCacheTools.UsGetCacheObj(sKey);
        }
    }
}
