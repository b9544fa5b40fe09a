// Stand-in for the maker's base library (Us.Standard.*): the in-memory cache, handed on to Microsoft.Extensions.Caching.Memory.
using System;
using Microsoft.Extensions.Caching.Memory;

namespace Us.Standard.BrateBex
{
    /// <summary>
    /// 内存缓存，按分钟过期
    /// </summary>
    public class UsKCacheTools
    {
        private static readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        public static void UsSetCache(string sKey, object oValue, int iMinutes)
        {
            _cache.Set(sKey, oValue, TimeSpan.FromMinutes(iMinutes));
        }

        public static T UsGetCache<T>(string sKey)
        {
            if (_cache.TryGetValue(sKey, out var o) && o is T t)
            {
                return t;
            }
            return default(T);
        }

        public static object UsGetCacheObj(string sKey)
        {
            return _cache.Get(sKey);
        }

        public static void UsCacheRemove(string sKey)
        {
            _cache.Remove(sKey);
        }
    }
}
