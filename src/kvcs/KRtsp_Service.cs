using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kvcs
{
    /// <summary>
    /// 流媒体服务
    /// </summary>
    public class KRtsp_Service
    {
        /// <summary>
        /// 流媒体服务配置
        /// </summary>
        public static KRtsp_ServiceConfig _config = GetConfig();

        /// <summary>
        /// 获取配置
        /// </summary>
        public static KRtsp_ServiceConfig GetConfig()
        {
            KRtsp_ServiceConfig result = null;

            var readResult = UsKFileTools.UsFileReadVirtual("KRtsp_Config.text");

            if (readResult.result == 0)
            {
                // Only a failed read falls back to the default. The file contents are deserialized
                // as they are. An exception thrown here while _config is being initialised
                // surfaces as a TypeInitializationException on first use of the class.
                result = UsKJSONTools.DeserializeObject<KRtsp_ServiceConfig>(readResult.msg);
            }
            else
            {
                //默认本机
                result = new()
                {
                    srs_local_ip = "127.0.0.1",
                    port_flv = 8080
                };
            }

            return result;
        }
    }

    public class KRtsp_ServiceConfig
    {
        /// <summary>
        /// 流媒体服务地址
        /// </summary>
        public string srs_local_ip { get; set; }

        /// <summary>
        /// 流媒体服务HTTP端口
        /// </summary>
        public int port_flv { get; set; }
    }

    public enum SrsMethod
    {
    }

    public enum SrsVideoType
    {
    }
}

namespace Us.Core.FrameWork.Utils
{
    public class KRtspParaIn
    {
    }
}
