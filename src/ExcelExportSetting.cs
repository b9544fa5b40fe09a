/*
 * Excel export settings are kept as delimited strings in the base class, and the derived class
 * adds a string array for each one, filled by splitting that string. initData first runs isNull,
 * so a null object or empty fields are replaced before any Split runs. isNull on its own leaves
 * the arrays unset.
 */
using System;

namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// Excel导出设置
    /// </summary>
    public class ExcelExportSetting
    {
        /// <summary>
        /// Excel标题
        /// </summary>
        public String sTitle { get; set; }
        /// <summary>
        /// Excle副标题
        /// </summary>
        public String sTitleSub { get; set; }
        /// <summary>
        /// Excel列类型和框架
        /// </summary>
        public String sExcelWidthKey { get; set; }


        /// <summary>
        /// 要排除的列
        /// </summary>
        public String sExcelFootStr { get; set; }
        /// <summary>
        /// 所有列求和
        /// </summary>
        public String sExcelRigthStr { get; set; }
        /// <summary>
        /// 名称替换
        /// </summary>
        public String sExcelManKeyStr { get; set; }
        /// <summary>
        /// 不求和
        /// </summary>
        public String sExcelExcludeStr { get; set; }
        /// <summary>
        /// 对应数据字典
        /// </summary>
        public String sExcelDBNameStr { get; set; }
    }


    /// <summary>
    /// Y Z轴
    /// </summary>
    public class ExcelExportSettingZ : ExcelExportSetting
    {

        /// <summary>
        /// 标题
        /// </summary>
        public String[] sTitleZ { get; set; }
        /// <summary>
        /// 副标题
        /// </summary>
        public String[] sTitleSubZ { get; set; }
        /// <summary>
        /// Excel  行列 字符格式化
        /// </summary>
        public string[] sExcelWidthKeyZ { get; set; }

        /// <summary>
        /// 不求和
        /// </summary>
        public string[] sExcelFootStrZ { get; set; }
        /// <summary>
        /// 所有列求和
        /// </summary>
        public string[] sExcelRigthStrZ { get; set; }
        /// <summary>
        /// 名称替换
        /// </summary>
        public string[] sExcelManKeyStrZ { get; set; }
        /// <summary>
        /// 求和 排序
        /// </summary>
        public string[] sExcelExcludeStrZ { get; set; }
        /// <summary>
        /// 对应数据字典
        /// </summary>
        public string[] sExcelDBNameStrZ { get; set; }




        /// <summary>
        /// 初始化对象
        /// </summary>
        public static ExcelExportSettingZ isNull(ExcelExportSettingZ One)
        {
            // isNull works in place: a non-null argument is changed and returned as the same
            // instance, so the caller's object also gets the defaults.
            if (One == null)
            {
                One = new ExcelExportSettingZ();
            }

            // IsNullOrEmpty also covers null, so every base string leaves this method non-null.
            // Only the width key gets a non-empty default; the others become empty.
            if (string.IsNullOrEmpty(One.sTitle)) { One.sTitle = ""; }
            if (string.IsNullOrEmpty(One.sTitleSub)) { One.sTitleSub = ""; }
            // The width default is an encoded value, not ExcelPath.ExcelCellWidthDefaultKey.
            if (string.IsNullOrEmpty(One.sExcelWidthKey)) { One.sExcelWidthKey = EncodedStrings.Get(-1394255818 ^ -1394258034); }
            if (string.IsNullOrEmpty(One.sExcelFootStr)) { One.sExcelFootStr = ""; }
            if (string.IsNullOrEmpty(One.sExcelRigthStr)) { One.sExcelRigthStr = ""; }
            if (string.IsNullOrEmpty(One.sExcelManKeyStr)) { One.sExcelManKeyStr = ""; }
            if (string.IsNullOrEmpty(One.sExcelExcludeStr)) { One.sExcelExcludeStr = ""; }
            if (string.IsNullOrEmpty(One.sExcelDBNameStr)) { One.sExcelDBNameStr = ""; }

            return One;
        }

        /// <summary>
        /// 初始化坐标轴
        /// </summary>
        public static ExcelExportSettingZ initData(ExcelExportSettingZ One)
        {
            // The Split calls below rely on this call, because a null field would throw there.
            One = isNull(One);
            // Every character of the separator string counts as a separator, and empty entries are
            // kept. An empty title therefore gives a one-element array holding an empty string,
            // and a title with two separators gives three elements.
            One.sTitleZ = One.sTitle.Split(EncodedStrings.Get(613059445 ^ 613056633).ToCharArray());
            One.sTitleSubZ = One.sTitleSub.Split(EncodedStrings.Get(unchecked(20674272 + 205346549) ^ 226019033).ToCharArray());
            One.sExcelWidthKeyZ = One.sExcelWidthKey.Split(EncodedStrings.Get(unchecked(-(1832303028)) ^ -1832301248).ToCharArray());
            One.sExcelFootStrZ = One.sExcelFootStr.Split(EncodedStrings.Get(-79966996 ^ -79968288).ToCharArray());
            One.sExcelRigthStrZ = One.sExcelRigthStr.Split(EncodedStrings.Get(1894838598 ^ 1894840906).ToCharArray());
            One.sExcelManKeyStrZ = One.sExcelManKeyStr.Split(EncodedStrings.Get(-1241730487 ^ -1241728699).ToCharArray());
            One.sExcelExcludeStrZ = One.sExcelExcludeStr.Split(EncodedStrings.Get(-997127101 ^ -997128369).ToCharArray());
            One.sExcelDBNameStrZ = One.sExcelDBNameStr.Split(EncodedStrings.Get(640118599 ^ 640115787).ToCharArray());

            // The same instance comes back, with both the strings and their split arrays filled.
            return One;
        }


    }
}
