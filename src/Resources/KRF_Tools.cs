/*
 * Fixed user-facing texts, font names, date formats and the placeholder keys that export templates
 * replace, all kept as public static strings.
 */
namespace Us.Core.FrameWork.Resources
{
    /// <summary>
    /// 资源字符串
    /// </summary>
    public class KRF_Tools
    {
        public static string BrateBex_SystemName = "管理平台";
        public static string BrateBex_SaveConfigSuccess = "配置保存成功";
        public static string BrateBex_ConfigNotFound = "未找到启用的截图服务配置";
        /// <summary>
        /// Both texts begin with a full-width comma, so they read as a tail appended to a preceding
        /// message.
        /// </summary>
        public static string BrateBex_PrimaryKeyExists = "，主键已存在";
        public static string BrateBex_NoOperationPermission = "，没有操作权限";
        public static string BrateBex_DatabaseConnectionError = "数据库连接错误";
        public static string BrateBex_TrialVersionLimitation = "试用版本，功能受限";
        public static string BrateBex_ExpiryNoReminder = "授权剩余{0}天";
        /// <summary>
        /// Each expiry text has one {0} slot for string.Format.
        /// string.Format(BrateBex_ExpiryReminder, 7) puts 7 there, while a format item beyond {0}
        /// would throw FormatException.
        /// </summary>
        public static string BrateBex_ExpiryReminder = "授权将在{0}天后到期，请及时续期";
        public static string BrateBex_SoftwareExpired = "软件授权已到期";
        public static string BrateBex_Spreadsheet = "电子表格";
        public static string BrateBex_SimSun = "宋体";
        public static string BrateBex_SimHei = "黑体";
        public static string BrateBex_Sequence = "序号";
        public static string BrateBex_DateFormatYearMonthDay = "yyyy年MM月dd日";
        public static string BrateBex_DateFormatDayDd = "dd";
        public static string BrateBex_DateTimeFormatFull = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 导出模板中替换的关键字
        /// </summary>
        public static string Us_Key_SchoolName = "{SchoolName}";
        public static string Us_Key_NowDate = "{NowDate}";
        /// <summary>
        /// The closing brace keeps "{NowD}" from matching inside "{NowDate}" or "{NowDateTime}", so
        /// the order in which the keys are replaced does not matter.
        /// </summary>
        public static string Us_Key_NowD = "{NowD}";
        public static string Us_Key_NowDateTime = "{NowDateTime}";

        /// <summary>
        /// 内置的两位小数格式
        /// </summary>
        public static string Us_Sheet_Value_FormAt_1 = "0.00";
    }
}
