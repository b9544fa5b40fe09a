/*
 * Wraps the ISession given to the constructor with typed helpers: objects go through
 * SetObject/GetObject and strings through SetString/GetString. Both getters first check that the
 * key exists, and they turn a missing key or a thrown exception into default(T) or null instead of
 * failing. The nested UsSession indexer does not touch ISession; it reads and writes
 * UsKCacheTools, and the static Session field is shared by all instances.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// 【相关的Session操作】
    /// </summary>
    [Description("相关的Session操作")]
    public class UsSessionTools
    {
        /// <summary>
        /// The constructor does not null-check this, so a null session fails only on the first
        /// call.
        /// </summary>
        private ISession _session;

        /// <summary>
        /// 带入的Session对象
        /// </summary>
        /// <param name="session"></param>
        public UsSessionTools(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// 设置Session对象
        /// </summary>
        ///<param name="sKey"></param>
        ///<param name="oValue"></param>
        public void SetSession(string sKey, object oValue)
        {
            _session.SetObject(sKey, oValue);
        }

        /// <summary>
        /// 获取指定的session对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public T GetSession<T>(string sKey)
        {
            // A missing key returns default(T), for example null for a class or 0 for int, without
            // attempting a read.
            if (!_session.Keys.Contains(sKey))
                return default(T);
            // A failed read also gives default(T), so callers cannot tell it apart from an absent
            // key or a stored default.
            try
            {
                return _session.GetObject<T>(sKey);
            }
            catch (Exception) { return default(T); }
        }

        /// <summary>
        /// 设置Session对象
        /// </summary>
        ///<param name="sKey"></param>
        ///<param name="oValue"></param>
        public void SetSessionString(string sKey, string oValue)
        {
            _session.SetString(sKey, oValue);
        }

        /// <summary>
        /// 获取指定的session对象
        /// </summary>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string GetSessionString(string sKey)
        {
            if (!_session.Keys.Contains(sKey))
                return null;
            // On error the key and message are written to the console and null is returned.
            try
            {
                return _session.GetString(sKey);
            }
            catch (Exception ex) { Console.WriteLine("读取:" + sKey + ",发生错误:" + ex.Message); return null; }
        }

        /// <summary>
        /// Session默认缓存120分钟
        /// </summary>
        public static UsSession<object> Session = new UsSession<object>();

        public class UsSession<T>
        {
            public T this[string sKey]
            {
                get
                {
                    return Standard.BrateBex.UsKCacheTools.UsGetCache<T>(sKey);
                }
                set
                {
                    // Every write passes 120 as the third cache argument.
                    Standard.BrateBex.UsKCacheTools.UsSetCache(sKey, value, 120);
                }
            }
        }
    }
}
