/*
 * Keeps the IHttpContextAccessor passed to Configure in one static field so static code can reach
 * the current request's HttpContext and Response. Until Configure runs, Current returns null.
 */
using Microsoft.AspNetCore.Http;

namespace Us.Core.FrameWork.BrateBex
{
    [System.ComponentModel.Description("保存系统请求手柄，可以获取HttpContext，需要在系统启动的时候，进行注册；")]
    public class UsHttpContext
    {
        static IHttpContextAccessor _contextAccessor;

        public static HttpContext Current => _contextAccessor?.HttpContext;
        
        public static HttpResponse Response => _contextAccessor?.HttpContext.Response;

        public static void Configure(IHttpContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
        }
    }
}
