/*
 * Tracks in the session whether the logged-in user must change a weak password, and supplies the
 * URL to send them to. At login, UserMustCheckPwdIn tests the old password and, when it is weak,
 * stores true in the session and returns _UserMustCheckPwdGo. Later requests call
 * UserMustCheckPwdGo to read the flag back.
 */
using System;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsMustPwdTools
    {

        #region 用户必须修改密码相关
        /// <summary>
        /// Redirect target handed out when a change is required; it starts empty and, being static,
        /// is shared by all requests.
        /// </summary>
        public static string _UserMustCheckPwdGo = "";


        /// <summary>
        /// 写入到KEY
        /// </summary>
        /// <param name="bisOpr"></param>
        public static void UserMustCheckPwdKey(Boolean bisOpr)
        {

            UsSessionTools.Session[BasicEntity.UserMustCheckPwdKey] = bisOpr;
        }

        /// <summary>
        /// 获取是否必须修改密码
        /// </summary>
        public static Boolean UserMustCheckPwdKeyGet()
        {
            Boolean isOpr = false;
            if (UsSessionTools.Session[BasicEntity.UserMustCheckPwdKey] != null)
            {
                object obj = UsSessionTools.Session[BasicEntity.UserMustCheckPwdKey];
                // Expects the boxed Boolean written by UserMustCheckPwdKey; a value of any other
                // type throws InvalidCastException.
                isOpr = (Boolean)obj;
            }
            return isOpr;
        }

        /// <summary>
        /// 用户是否必须要修改密码
        /// </summary>
        public static Boolean UserMustCheckPwdGo(ref String sCURL)
        {
            Boolean isOpr = false;
            isOpr = UserMustCheckPwdKeyGet();
            if (isOpr)
            {
                sCURL = _UserMustCheckPwdGo;
            }

            return isOpr;
        }

        /// <summary>
        /// 检查用户的密码
        /// </summary>
        /// <param name="sOLDPwd"></param>
        /// <param name="sOLDPwdNOJM"></param>
        public static Boolean UserMustCheckPwdIn(String sOLDPwd, string sOLDPwdNOJM, ref String sGoURL)
        {
            Boolean isOpr = false;
            isOpr = UserMustCheckPwd_GetDefault(sOLDPwd, sOLDPwdNOJM);
            if (isOpr)
            {
                UserMustCheckPwdKey(isOpr);
                sGoURL = _UserMustCheckPwdGo;
            }
            return isOpr;
        }

        /// <summary>
        /// 检查用户的默认密码
        /// </summary>
        /// <param name="sOldPwd"></param>
        /// <param name="sOLDPwdNOJM"></param>
        /// <returns></returns>
        public static Boolean UserMustCheckPwd_GetDefault(String sOldPwd, string sOLDPwdNOJM)
        {
            Boolean isOpr = false;

            // A value shorter than six characters counts as weak without consulting the list.
            if (sOLDPwdNOJM.Length < 6)
            {
                return true;
            }


            string sPwdJBM = "";

            //检查是否为弱密码，弱密码必须修改密码
            if (String.IsNullOrEmpty(sPwdJBM))
            {
                sPwdJBM = "8888,1234,123456,654321,12345678,87654321,87654321,11111111,22222222,12341234,12345678,123456789,1234567891,123456,12345";
            }
            // Array.IndexOf compares sOldPwd exactly against each list entry, while the length
            // test above uses sOLDPwdNOJM.
            if (Array.IndexOf(sPwdJBM.Split(','), sOldPwd) >= 0)
            {
                isOpr = true;
            }

            return isOpr;
        }
        #endregion
    }
}
