/*
 * These types gate software use on dates and license data. UsEDate compares the current time with
 * a fixed date string and throws a localized message once that date has passed. UsRDate chooses a
 * date by key, blocks trial registrations past it, and turns a registration type and end date into
 * a return code and message. UsRUserLicInfocs splits a pipe-delimited string into a UserLicInfo
 * that UsRDate and RCheckUserInfo then read. UsUserDefault supplies a default password and a
 * student registration password, plain or hashed.
 */
using System;
using System.ComponentModel;
using Us.Standard.BrateBex;
using Microsoft.AspNetCore.Http;
using Us.Standard.BrateBex.Resources;
using Us.Core.FrameWork.Resources;

namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// 系统基类到期时间
    /// </summary>
    [Description("系统基类到期时间")]
    public class UsEDate
    {
        /// <summary>
        /// This is read once when the type initializes, and it becomes the exception message when
        /// UsIsRunSysInfo finds the date has passed.
        /// </summary>
        private static string sExpiredMsg = KRF_Tools.BrateBex_DatabaseConnectionError;

        /// <summary>
        /// 基类到期时间
        /// </summary>
        /// <returns></returns>
        public static string UsGetABCDEXX()
        {
            // The value is built as a yyyy-MM-dd string so that UsKExten.Ext_ToDateTime can parse
            // it in UsIsRunSysInfo.
            string jcName = "";
            jcName = "2025";
            jcName += "-05";
            jcName += "-30";
            return jcName;
        }
        /// <summary>
        /// 基类是否到期
        /// </summary>
        /// <returns></returns>
        public static bool UsIsRunSysInfo()
        {
            bool b = true;
            // The comparison is strict, so a current time equal to the parsed date still counts as
            // valid.
            if ((UsKDateTools.Now() > (UsKExten.Ext_ToDateTime(UsGetABCDEXX()))))
            {
                b = false;
            }

            if (b == false)
            {
                // Because this throws, the method never returns false: callers get either true or
                // an exception.
                throw new Exception(sExpiredMsg);
            }
            return b;
        }
    }
    /// <summary>
    /// 软件授权到期和试用到期判断
    /// </summary>
    [Description("软件授权到期和试用到期判断")]
    public class UsRDate
    {
        /// <summary>
        /// 取到期时间
        /// </summary>
        /// <param name="ikey">1-软件试用到期时间，2-</param>
        /// <returns></returns>
        public static string UsGetABCDEXX(int ikey = 1)
        {
            string jcName = "";
            jcName = "2023";
            // Any key other than 2, including 1, gives the same date through case 1 or default,
            // and only key 2 selects a different date.
            switch (ikey)
            {
                case 1:
                    jcName = "2023";
                    jcName += "-04";
                    jcName += "-30";
                    break;
                case 2:
                    jcName = "2026";
                    jcName += "-04";
                    jcName += "-30";
                    break;
                default:
                    jcName = "2023";
                    jcName += "-04";
                    jcName += "-30";
                    break;
            }
            return jcName;
        }
        /// <summary>
        /// 判断软件是否可以运行
        /// </summary>
        /// <returns></returns>
        public static bool UsSoftRunCheck(UserLicInfo appUInfo)
        {
            bool isrun = true;
            // Only registration type "1" is checked against the trial date. Every other type,
            // including "2" and the "3" that GetKey sets for empty input, returns true whatever
            // the date.
            if (appUInfo.sWebRegtype == "1")
            {
                //试用版
                if ((UsKDateTools.Now() > UsKExten.Ext_ToDateTime(UsGetABCDEXX(1))))
                {
                    isrun = false;
                }
            }
            return isrun;
        }

        /// <summary>
        /// 返回的试用或授权对象类型
        /// </summary>
        public class UsRDateReturn
        {
            /// <summary>
            /// 标准：0-授权有效使用
            /// </summary>
            public int iReturn { get; set; }
            public string sMsg { get; set; }

            /// <summary>
            /// These defaults mean that registration types other than "1" and "2" return code 0
            /// with an empty message.
            /// </summary>
            public UsRDateReturn()
            {
                iReturn = 0;
                sMsg = "";
            }
        }

        /// <summary>
        /// 软件使用过程试用和授权信息返回
        /// </summary>
        /// <param name="appUInfo">授权信息</param>
        /// <returns></returns>
        public static UsRDateReturn UsSoftUserInfo(UserLicInfo appUInfo)
        {
            UsRDateReturn re = new UsRDateReturn();
            if (appUInfo.sWebRegtype == "1")
            {
                //试用版
                re.iReturn = -1;
                re.sMsg = KRF_Tools.BrateBex_TrialVersionLimitation;
            }
            else if (appUInfo.sWebRegtype == "2")
            {
                //正式产品
                var ts = UsKExten.Ext_ToDateTime(appUInfo.sWebEnddate).AddDays(1).Subtract(UsKDateTools.Now());
                // The end date plus one day, minus now, is truncated toward zero by the cast.
                // Example: 31.2 days left gives 31 and code 0, 10.7 gives 10 and code -2, and 0.5
                // gives 0 and code -3.
                int eg = (int)ts.TotalDays;
                if (eg > 30)
                {
                    re.iReturn = 0;
                    re.sMsg = string.Format(KRF_Tools.BrateBex_ExpiryNoReminder, eg.ToString());
                }
                else if (eg > 0) 
                {
                    re.iReturn = -2;
                    re.sMsg = string.Format(KRF_Tools.BrateBex_ExpiryReminder, eg.ToString());
                }
                else
                {
                    re.iReturn = -3;
                    re.sMsg =  KRF_Tools.BrateBex_SoftwareExpired;
                }
            }

            return re;
        }
    }

    /// <summary>
    /// 对注册的授权进行加密解密操作
    /// </summary>
    [Description("对注册的授权进行加密解密操作")]
    public class UsRUserLicInfocs
    {
        private static string sKeyCode = "A6D57R4WORER012EZ974EZ56A09B93D9A3BBCZCB1F4256EZ9376B";
        public static UserLicInfo GetKey(string str)
        {
            String ss = sKeyCode;
            UserLicInfo UInfo = new UserLicInfo();
            String ee = "";
            ee = str;
            // An empty string skips parsing. A non-empty string is always split, whatever its
            // content.
            if (ee != "")
            {
                // Fields are positional. Fewer than 15 parts throws IndexOutOfRangeException, and
                // parts beyond the fifteenth are ignored.
                String[] kk = ee.Split('|');
                UInfo.sWebImpNote = kk[0];
                UInfo.sWebRegtype = kk[1];
                UInfo.sWebIP = kk[2];
                UInfo.sWebMac = kk[3];
                UInfo.sWebPort = kk[4];
                UInfo.sWebUrl = kk[5];
                UInfo.sWebRegdate = kk[6];
                UInfo.sWebEnddate = kk[7];
                UInfo.sWebOnline = kk[8];
                UInfo.sWebSoftName = kk[9];
                UInfo.sWebTel = kk[10];
                UInfo.sWebUnitName = kk[11];
                UInfo.sWebAssemblyVersion = kk[12];
                UInfo.sWebModelLic = kk[13];
                UInfo.sWebCreateDate = kk[14];
            }
            else
            {
                // Type "3" matches neither "1" nor "2" in UsRDate, so the returned object is
                // treated as runnable and gets code 0.
                UInfo.sWebRegtype = "3";
            }

            return UInfo;
        }
        /// <summary>
        /// 主方法-检查用户信息表的逻辑处理
        /// </summary>
        /// <param name="b"></param>
        /// <param name="UInfo"></param>
        public static void RCheckUserInfo(ref Boolean b, ref UserLicInfo UInfo)
        {
            // Here b is only ever cleared, never set, so a caller's false stays false unless the
            // check below overrides it.
            if ((UsKDateTools.Now() > UsKExten.Ext_ToDateTime(UInfo.sWebEnddate)))
            {
                b = false;
            }
            // This runs after the date check. Any last character of sWebModelLic other than '0'
            // forces b back to true and rewrites the field to "1". An empty sWebModelLic makes
            // Substring throw ArgumentOutOfRangeException.
            if (UInfo.sWebModelLic.Substring((UInfo.sWebModelLic.Length - 1), 1) != "0")
            {
                b = true;
                UInfo.sWebModelLic = "1";
            }
        }


    }
    public class UsUserDefault
    {
        #region 初始用户的信息==============================
        
        public static string UserDefaultPwd()
        {
            string str = "";
            // str is always empty at this point, so the built-in default is always returned.
            if (string.IsNullOrEmpty(str))
            {
                str = "888888";
            }
            return str;
        }
        public static string UserDefaultPwdJM()
        {
            string str = UserDefaultPwd();
            // UserDefaultPwdJM and UserGetStudentRegistrationPwd both hash with
            // UsKMD5Tools.MD5Encrypt2018 and an empty second argument, so their hashed forms are
            // produced the same way.
            str = UsKMD5Tools.MD5Encrypt2018(str, "");
            return str;
        }


        public static string UserGetStudentRegistrationPwd(bool isJM = false)
        {
            // The value comes from configuration on every call. When isJM is false it is returned
            // exactly as stored.
            string str = UsConfigCore.UsAppSettingsGet("AppSettings.StudentRegistrationPwd");
            if (isJM == true)
            {
                str = UsKMD5Tools.MD5Encrypt2018(str, "");
            }
            return str;

        }


        #endregion

    }


}
