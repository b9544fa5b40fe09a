/*
 * Shared constants and small shapes: separators, date formats, return codes, fragments for
 * building JSON as text, digit sets, and license fields. The constants are public static fields,
 * not const or readonly, so any code can reassign them and every later reader sees the new value.
 * The return codes KeyIDIsHave (-2) and NotPowerAdd (-3) sit beside 0 for success in APIResult and
 * the -1 that the screenshot methods use for failure, so a new code must not reuse any of these
 * numbers.
 */
namespace Us.Core.FrameWork
{
    /// <summary>
    /// 基础常量
    /// </summary>
    public class BasicEntity
    {
        /// <summary>
        /// 字符串分隔符
        /// </summary>
        public static string sStringSplit = ",";

        /// <summary>
        /// 实体JSON的日期格式
        /// </summary>
        public static string UsJSONDate_Entity = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// JArray类型名(小写)
        /// </summary>
        public static string JArray = "jarray";

        /// <summary>
        /// 返回码：主键已存在
        /// </summary>
        public static int KeyIDIsHave = -2;

        /// <summary>
        /// 返回码：无添加权限
        /// </summary>
        public static int NotPowerAdd = -3;

        /// <summary>
        /// 必须修改密码的Session键
        /// </summary>
        public static string UserMustCheckPwdKey = "UserMustCheckPwdKey";
    }

    /// <summary>
    /// JSON拼接和提示常量
    /// </summary>
    public class UsConst
    {
        /// <summary>
        /// Joined in order, BrateBex_json_kh, a key, BrateBex_json, a value and BrateBex_json_end
        /// give "name":"Tom", which is a quoted pair with a trailing comma. BrateBex_json_end_f
        /// then closes the object, and sLXL below opens it.
        /// </summary>
        public static string BrateBex_json_kh = "\"";
        public static string BrateBex_json = "\":\"";
        public static string BrateBex_json_end = "\",";
        public static string BrateBex_json_e = ",";
        public static string BrateBex_json_end_f = "}";
        public static string BrateBex_json_end_h = ",";
        public static string sHTMLSuccessstr = "成功";
        public static string sHTMLFailstr = "失败";
        public static string sHTMLRootOrgstr = "组织机构";

        /// <summary>
        /// JSON对象的首字符
        /// </summary>
        public static string sLXL = "{";

        /// <summary>
        /// 加密Body的3位开头
        /// </summary>
        public static string UsK = "USK";

        public static string OP_regex_split1 = ",";
        /// <summary>
        /// Same pattern as UsJSONDate_Entity and KRF_Tools.BrateBex_DateTimeFormatFull. Changing
        /// one of them does not change the others.
        /// </summary>
        public static string BrateBexDateFmtRst = "yyyy-MM-dd HH:mm:ss";
    }

    /// <summary>
    /// 数字字符集
    /// </summary>
    public class CodeAreaTools
    {
        public static string BrateBexConvert_NumString = "0123456789";
        /// <summary>
        /// Only the decimal point is added to the digits. A character-by-character check against
        /// this set accepts "90.5" and also "1..2". Neither set holds a sign, so "-5" passes
        /// neither.
        /// </summary>
        public static string BrateBexConvert_NumDouble = "0123456789.";
    }

    /// <summary>
    /// 操作类型
    /// </summary>
    public enum AttrType
    {
        /// <summary>
        /// Has a single member, so its only value is 0.
        /// </summary>
        View,
    }

    /// <summary>
    /// Excel列的数据类型
    /// </summary>
    public enum UsExcel_Column_Type
    {
        /// <summary>
        /// Values are 0, 1 and 2 in declaration order. Inserting a member before the end renumbers
        /// every member after it.
        /// </summary>
        Column_Is_Str,
        Column_Is_Int,
        Column_Is_Double,
    }

    /// <summary>
    /// 软件授权信息
    /// </summary>
    public class UserLicInfo
    {
        /// <summary>
        /// Every field is text, including the dates, the port and the online flag, so comparing
        /// dates or numbers needs parsing first.
        /// </summary>
        public string sWebImpNote { get; set; }
        public string sWebRegtype { get; set; }
        public string sWebIP { get; set; }
        public string sWebMac { get; set; }
        public string sWebPort { get; set; }
        public string sWebUrl { get; set; }
        public string sWebRegdate { get; set; }
        public string sWebEnddate { get; set; }
        public string sWebOnline { get; set; }
        public string sWebSoftName { get; set; }
        public string sWebTel { get; set; }
        public string sWebUnitName { get; set; }
        public string sWebAssemblyVersion { get; set; }
        public string sWebModelLic { get; set; }
        public string sWebCreateDate { get; set; }
    }

    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class TB_LoginUserInfo
    {
    }
}
