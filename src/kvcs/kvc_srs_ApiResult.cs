using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Us.Core.FrameWork.BrateBex.kvcs
{
    /// <summary>
    /// 摄像头信息
    /// </summary>
        public class CameraSource
        {
            /// <summary>
            /// 源ID
            /// </summary>
            public string SourceId { get; set; } = string.Empty;

            /// <summary>
            /// 源名称
            /// </summary>
            public string SourceName { get; set; } = string.Empty;

            /// <summary>
            /// 源类型（录播视频/物理摄像头/RTSP流/其他）
            /// </summary>
            public string Type { get; set; } = string.Empty;

            /// <summary>
            /// RTSP流地址
            /// </summary>
            public string RtspUrl { get; set; } = string.Empty;

            /// <summary>
            /// RTMP流地址
            /// </summary>
            public string RtmpUrl { get; set; } = string.Empty;
            /// <summary>
            /// FLV的url
            /// </summary>
            public string FlvUrl { get; set; } = string.Empty;

            /// <summary>
            /// M3U8流地址
            /// </summary>
            public string M3u8Url { get; set; } = string.Empty;

            /// <summary>
            /// WebRTC地址
            /// </summary>
            public string WebrtcUrl { get; set; } = string.Empty;

        }
        /// <summary>
    /// 流信息 表示单个流的详细信息
    /// </summary>
    public class SrsStreamInfo
    {
        /// <summary>
        /// 是否正在发布
        /// </summary>
        [JsonPropertyName("publish")]
        public bool? Publish { get; set; }

        /// <summary>
        /// 客户端数量
        /// </summary>
        [JsonPropertyName("clients")]
        public int Clients { get; set; }
    }

    /// <summary>
    /// SRS API基础响应类
    /// </summary>
    public class SrsApiResponse
    {
        /// <summary>
        /// 响应代码 0:成功 1:处理中 其他:失败
        /// </summary>
        public int code { get; set; }

       

        /// <summary>
        /// 数据
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object? data { get; set; }
    }

    /// <summary>
    /// These properties have no JsonPropertyName, so their JSON keys are the C# names as written:
    /// request, type, vtype, rtspParaIn, roomid.
    /// </summary>
    public class SrsHookRequestBody
    {
        public SrsHookRequest request { get; set; }
        /// <summary>
        /// type and vtype are enums. By default System.Text.Json reads and writes them as numbers
        /// unless a string enum converter is configured.
        /// </summary>
        public SrsMethod type { get; set; }
        public SrsVideoType vtype { get; set; }
        /// <summary>
        /// Fully qualified because the Utils namespace is not imported in this file.
        /// </summary>
        public Us.Core.FrameWork.Utils.KRtspParaIn rtspParaIn { get; set; }

        /// <summary>
        /// Unlike the strings in SrsHookRequest, this has no initializer, so an absent roomid stays
        /// null rather than empty.
        /// </summary>
        public string roomid { get; set; }
    }

    /// <summary>
    /// SRS回调请求
    /// </summary>
    public class SrsHookRequest
    {
        /// <summary>
        /// 动作类型
        /// </summary>
        [JsonPropertyName("action")]
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// 客户端ID
        /// </summary>
        [JsonPropertyName("client_id")]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// IP地址
        /// </summary>
        [JsonPropertyName("ip")]
        public string Ip { get; set; } = string.Empty;

        /// <summary>
        /// 虚拟主机
        /// </summary>
        [JsonPropertyName("vhost")]
        public string Vhost { get; set; } = string.Empty;

        /// <summary>
        /// 应用名
        /// </summary>
        [JsonPropertyName("app")]
        public string App { get; set; } = string.Empty;

        /// <summary>
        /// 流名称
        /// </summary>
        [JsonPropertyName("stream")]
        public string Stream { get; set; } = string.Empty;

        /// <summary>
        /// 参数
        /// </summary>
        [JsonPropertyName("param")]
        public string Param { get; set; } = string.Empty;

    }
}
