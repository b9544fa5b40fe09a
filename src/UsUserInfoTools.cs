/*
 * Caches single sign-on user info per account in UsKCacheTools. Set, get and clear all build the
 * key as the fixed prefix plus the user id, so the id passed to get or clear must match the userid
 * stored at set time.
 */
using Us.Core.FrameWork.BrateBex;
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// 【用户登录信息缓存】
    /// </summary>
    public class UsUserInfoTools
    {
        #region 【缓存出来的信息】
        /// <summary>
        /// 普通账号
        /// </summary>
        static string _Cache_UserInfoKey = "_Cache_UserInfo_V2_";
        #endregion

        #region 【UserInfoSet】最新的是所有都为一次SSO了
        /// <summary>
        /// 【UserInfoSet】最新的是所有都为一次SSO了
        /// </summary>
        /// <param name="_LoginUserInfo"></param>
        public static void UserInfoSet(TokenSSOUserInfo _LoginUserInfo)
        {
            // Passes 120 as the cache duration argument; a null argument throws when userid is
            // read.
            UsKCacheTools.UsSetCache(_Cache_UserInfoKey + _LoginUserInfo.userid, _LoginUserInfo, 120);
        }


        /// <summary>
        /// 【UserInfoClear】清除指定账号的缓存信息
        /// </summary>
        /// <param name="sUserID"></param>
        public static void UserInfoClear(string sUserID)
        {
            // Removes only that account's entry and leaves other users' cached info in place.
            UsKCacheTools.UsCacheRemove(_Cache_UserInfoKey + sUserID);
        }

        /// <summary>
        /// 【UserInfoGet】最新的是所有都为一次SSO了,直接从缓存获取
        /// </summary>
        /// <param name="sUserID"></param>
        public static TokenSSOUserInfo UserInfoGet(string sUserID)
        {
            return UsKCacheTools.UsGetCache< TokenSSOUserInfo>(_Cache_UserInfoKey + sUserID);
        }
        #endregion
    }
}
