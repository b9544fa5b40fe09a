/*
 * Data shapes for the camera screenshot and head-count feature. They cover the request and result
 * item that KCrpRunTools fills with picture paths and a count, cache wrappers, the schedule and
 * disk settings, the saved and submitted configurations with servers, rooms and cameras, and the
 * record uploaded to the platform. KN_K_Crp_Config.dict maps a room ID to its cameras split into
 * teacher, student and PC lists, which KSceenShotIn picks with vtype 1, 2 or 3. The only code here
 * is the list initialisers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Us.Core.FrameWork.Utils
{
    /// <summary>
    /// 截图类型
    /// </summary>
    public enum ScreenShot_Type
    {
        UploadHcVideo,
    }

    /// <summary>
    /// 人数统计平台的接口
    /// </summary>
    public class NSE_Hcter
    {
        /// <summary>
        /// 上传统计结果，后接token
        /// </summary>
        public static string hc_mediatranscode_url = "/api/hcter/mediatranscode?token=";
    }

    /// <summary>
    /// 截图请求和结果
    /// </summary>
    public class KCrpEntity_Response
    {
        public string key { get; set; }
        public int intype { get; set; }
        public int rtype { get; set; }
        /// <summary>
        /// 1:每个房间只保留一张图
        /// </summary>
        public int save_one { get; set; }
        /// <summary>
        /// 房间ID
        /// </summary>
        public string vkey { get; set; }
        /// <summary>
        /// 摄像头：1老师 2学生 3电脑
        /// </summary>
        public int vtype { get; set; }
        /// <summary>
        /// KCrpRunTools picks the camera from the int vtype, not from this enum.
        /// </summary>
        public ScreenShot_Type vtypeIn { get; set; }
        public int rtype_url { get; set; }
        /// <summary>
        /// 人数
        /// </summary>
        public int? count { get; set; }
        /// <summary>
        /// 原图
        /// </summary>
        public string pic { get; set; }
        /// <summary>
        /// 分析图
        /// </summary>
        public string pic2 { get; set; }
        /// <summary>
        /// 统计耗时(秒)
        /// </summary>
        public double time { get; set; }
        /// <summary>
        /// 统计次数
        /// </summary>
        public int timeshot { get; set; }
    }

    /// <summary>
    /// Pairs a result with a DateTime stamp for cache entries.
    /// </summary>
    public class KCrpEntity_Response_Cache
    {
        public KCrpEntity_Response item { get; set; }
        public DateTime dt { get; set; }
    }

    public class KCrpEntity_Cache_Item
    {
        /// <summary>
        /// A ConcurrentDictionary lets several threads add and read entries without an outside
        /// lock. A read followed by an update is still two separate steps, not one atomic step.
        /// </summary>
        public ConcurrentDictionary<int, KCrpEntity_Response_Cache> status { get; set; }
    }

    /// <summary>
    /// 运行的房间
    /// </summary>
    public class HC_Run_RoomInfo
    {
        public string roomId { get; set; }
        /// <summary>
        /// Time and date are strings here and in HC_Schedule_Item, so any comparison needs parsing
        /// first.
        /// </summary>
        public string time { get; set; }
    }

    /// <summary>
    /// 预约的截图
    /// </summary>
    public class HC_Schedule_Item
    {
        public string Date { get; set; }
        public string Time { get; set; }
        public string RoomId { get; set; }
    }

    /// <summary>
    /// 截图服务的设置
    /// </summary>
    public class KNCrp_Config
    {
        public List<KNCrp_Config_Time> times { get; set; }
        public int work_count { get; set; }
        public int server_is_run { get; set; }
        public int is_start_run_once { get; set; }
        public int is_save_one_image { get; set; }
        public int retain_days { get; set; }
        /// <summary>
        /// 磁盘空间(G)
        /// </summary>
        public double disk_totalspace { get; set; }
    }

    public class KNCrp_Config_Time
    {
        public List<string> time { get; set; }
        public List<string> date { get; set; }
        public List<KNCrp_Config_Room> room { get; set; }
    }

    public class KNCrp_Config_Room
    {
        public string roomId { get; set; }
        /// <summary>
        /// 使用的时间序号
        /// </summary>
        public List<int> tid { get; set; }
    }

    /// <summary>
    /// 空间信息(字节)
    /// </summary>
    public class KNCrp_SpaceInfo
    {
        /// <summary>
        /// Byte counts held as double. A double stores whole numbers exactly up to 2^53, far beyond
        /// any disk size. These are bytes, while KNCrp_Config.disk_totalspace is in G, so comparing
        /// the two needs a unit conversion.
        /// </summary>
        public double disk_totalspace { get; set; }
        public double freespace { get; set; }
        public double totalspace { get; set; }
        public double lastdaygrow { get; set; }
        public double usedspace { get; set; }
        public string last_delete_day { get; set; }
    }

    /// <summary>
    /// 上传到平台的统计结果
    /// </summary>
    public class KNCrp_RoomHCInterface
    {
        public string room_id { get; set; }
        public string room_name { get; set; }
        /// <summary>
        /// Text, unlike the int? count of KCrpEntity_Response, so filling this record means
        /// converting that count and choosing some text for a null.
        /// </summary>
        public string count { get; set; }
        public string id { get; set; }
        public string img_raw_url { get; set; }
        public string img_analyse_url { get; set; }
        public string analyse_time { get; set; }
    }

    /// <summary>
    /// 保存的截图配置
    /// </summary>
    public class KN_K_Crp_Config
    {
        public List<KN_K_ServerItem> oserver { get; set; }
        /// <summary>
        /// A single server each, beside the oserver list. KSceenShot_CountIn_File posts images to
        /// uct.url and fails with a message when uct or its url is missing or empty.
        /// </summary>
        public KN_K_ServerItem crp { get; set; }
        /// <summary>
        /// 人数统计服务
        /// </summary>
        public KN_K_ServerItem uct { get; set; }
        public KN_K_Crp_Web kweb { get; set; }
        public KN_K_Crp_Conn conn { get; set; }
        public List<RoomVideoSync> videolist { get; set; }
        public List<KN_K_Crp_Room> roomlist { get; set; }
        /// <summary>
        /// 房间ID对应的摄像头
        /// </summary>
        public Dictionary<string, KN_K_Crp_Config_RoomVideoItem> dict { get; set; }
    }

    /// <summary>
    /// 平台提交的配置
    /// </summary>
    public class KRtspServerConfig_Odata_CRP
    {
        /// <summary>
        /// Has no crp, uct or dict members. Those exist only on KN_K_Crp_Config.
        /// </summary>
        public List<KN_K_ServerItem> oserver { get; set; }
        /// <summary>
        /// KN_K_Crp_Web的JSON
        /// </summary>
        public object kweb { get; set; }
        public KN_K_Crp_Conn conn { get; set; }
        public List<RoomVideoSync> videolist { get; set; }
        public List<KN_K_Crp_Room> roomlist { get; set; }
    }

    public enum KN_K_ServerItem_Type
    {
        /// <summary>
        /// TYPE_CRP is 0, so a server read from JSON without server_type_enum gets TYPE_CRP.
        /// </summary>
        TYPE_CRP,
        TYPE_UCT,
    }

    /// <summary>
    /// 服务器
    /// </summary>
    public class KN_K_ServerItem
    {
        public KN_K_ServerItem_Type server_type_enum { get; set; }
        public int isenable { get; set; }
        /// <summary>
        /// 服务地址
        /// </summary>
        public string url { get; set; }
    }

    /// <summary>
    /// 摄像头分类，逗号分隔的摄像头ID
    /// </summary>
    public class KN_K_Crp_Web
    {
        public string iop_camera_teacher_id { get; set; }
        public string iop_camera_student_id { get; set; }
        public string iop_camera_pc_id { get; set; }
        /// <summary>
        /// These lists start empty, so items can be added without a null check unless a caller or a
        /// deserializer assigns null.
        /// </summary>
        public List<string> camera_teacher_id { get; set; } = new();
        public List<string> camera_student_id { get; set; } = new();
        public List<string> camera_pc_id { get; set; } = new();
    }

    /// <summary>
    /// 平台连接
    /// </summary>
    public class KN_K_Crp_Conn
    {
        public string basic_mmu_url { get; set; }
        public string token { get; set; }
    }

    public class KN_K_Crp_Room
    {
        public string roomid { get; set; }
        public string roomname { get; set; }
        public string tokenid { get; set; }
        public string rbuilding { get; set; }
    }

    /// <summary>
    /// 摄像头
    /// </summary>
    public class RoomVideoSync
    {
        public string id { get; set; }
        public string roomid { get; set; }
        /// <summary>
        /// 视频流地址
        /// </summary>
        public string url { get; set; }
    }

    public class KN_K_Crp_Config_RoomVideoItem
    {
        /// <summary>
        /// teacher, student and pc are chosen by vtype 1, 2 and 3 respectively.
        /// </summary>
        public List<RoomVideoSync> teacher { get; set; } = new();
        public List<RoomVideoSync> student { get; set; } = new();
        public List<RoomVideoSync> pc { get; set; } = new();
    }
}
