// Stand-in for the maker's base library (Us.Standard.*): an HTTP client call, handed on to HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Us.Standard.BrateBex
{
    public enum UsHTTPMethod
    {
        Post,
    }

    public enum UsHTTP_Used_Method
    {
        JSON,
    }

    /// <summary>
    /// 请求设置
    /// </summary>
    public class UsHTTPSendSet
    {
        public UsHTTP_Used_Method method { get; set; }

        /// <summary>
        /// 超时(秒)
        /// </summary>
        public int TimeOut { get; set; } = 30;
    }

    /// <summary>
    /// HTTP请求
    /// </summary>
    public class UsKHttpTools
    {
        /// <summary>
        /// 发送请求：result 0为服务器返回成功，msg为返回内容
        /// </summary>
        public static KAPIResult UsHTTPSend_In(string sURL, string sBody, UsHTTPMethod httpMethod, UsHTTPSendSet set)
        {
            var r = new KAPIResult();
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(set.TimeOut) };
                using var request = new HttpRequestMessage(new HttpMethod(httpMethod.ToString().ToUpper()), sURL)
                {
                    Content = new StringContent(sBody ?? "", Encoding.UTF8, "application/json")
                };
                using var response = client.Send(request);
                using var reader = new StreamReader(response.Content.ReadAsStream());
                r.msg = reader.ReadToEnd();
                r.result = response.IsSuccessStatusCode ? 0 : (int)response.StatusCode;
            }
            catch (Exception e)
            {
                r.result = -1;
                r.msg = e.Message;
            }
            return r;
        }
    }
}
