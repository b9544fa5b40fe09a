/*
 * Keeps a process-wide map from each stream id to the client id publishing it, with each entry
 * stamped to expire 30 minutes after its last add or update. On first use of the class, the static
 * constructor sets the SRS API URL from the RTSP service config and starts a background loop.
 * After a two-second start delay, that loop runs every three minutes: it drops expired entries,
 * then calls KVcsClearStreamTools.DoCleanAsync. Callers register publishers with
 * AddOrUpdatePublisher, check them with IsPublisher, and can run the same cleanup on demand with
 * ManualCleanAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kvcs
{
    public class KVcs_ExpiryTools
    {
        #region 缓存存储
        /// <summary>
        /// Both dictionaries are keyed by stream id and are written one after the other, so a
        /// reader can briefly see a key in one but not the other.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> PublisherClients
            = new ConcurrentDictionary<string, string>();
        public static readonly ConcurrentDictionary<string, DateTime> PublisherExpiry
            = new ConcurrentDictionary<string, DateTime>();

        private static string _srsApiUrl;
        public static string SrsApiUrl {
            get {
                return _srsApiUrl;
            }
            set {
                _srsApiUrl = value;
            }
        }

        public const int CACHE_EXPIRE_MINUTES = 30;
        public const int CLEAN_DELAY_MS = 3000;
        public static string GetSrsApiUrl() {
            return $"http://{KRtsp_Service._config.srs_local_ip}:{KRtsp_Service._config.port_flv}";
        }
        #endregion
        #region 静态初始化
        /// <summary>
        /// Runs once, before the first static member access; the cleanup loop it starts has no stop
        /// path.
        /// </summary>
        static KVcs_ExpiryTools()
        {
            _srsApiUrl = GetSrsApiUrl();
            UsKLogTools.D("启动器过期工具开始后台清理任务");
            StartCleanupTask();
        }

        private static void StartCleanupTask()
        {
            // Exceptions inside the try are logged and the loop goes on, so one failed pass does
            // not end cleanup.
            Task.Run(async () =>
            {
                UsKLogTools.D("启动器过期工具执行定时清理");

                await Task.Delay(TimeSpan.FromSeconds(2));

                while (true)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromMinutes(3));

                        CleanExpiredCache();

                        await KVcsClearStreamTools.DoCleanAsync();
                    }
                    catch (Exception ex)
                    {
                        UsKLogTools.E("启动器过期工具清理任务异常: " + ex.Message);
                    }
                }
            });
        }
        #endregion

        private static void CleanExpiredCache()
        {
            try
            {
                // Stamps and checks both use local time, e.g. an entry added at 10:00 expires at
                // 10:30 and is removed by the first pass after that.
                var now = DateTime.Now;

                var expiredKeys = PublisherExpiry
                    .Where(kvp => kvp.Value < now)
                    .Select(kvp => kvp.Key)
                    .ToList();

                // A publisher refreshed after the snapshot is kept: the expiry is checked again.
                foreach (var key in expiredKeys)
                {
                    if (PublisherExpiry.TryGetValue(key, out var expiry) && expiry >= now) continue;
                    PublisherClients.TryRemove(key, out _);
                    PublisherExpiry.TryRemove(key, out _);
                }

                // The count is taken from the snapshot, so it includes keys kept by the recheck
                // above.
                if (expiredKeys.Count > 0)
                {
                    UsKLogTools.D($"启动器过期工具清理了 {expiredKeys.Count} 个过期 publisher 记录");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null or empty ids are ignored; a repeat call replaces the client and restarts the 30
        /// minutes, so the last caller for a stream wins.
        /// </summary>
        public static void AddOrUpdatePublisher(string streamId, string clientId)
        {
            if (string.IsNullOrEmpty(streamId) || string.IsNullOrEmpty(clientId))
                return;

            PublisherClients[streamId] = clientId;
            PublisherExpiry[streamId] = DateTime.Now.AddMinutes(CACHE_EXPIRE_MINUTES);
        }

        public static void RemovePublisher(string streamId)
        {
            if (string.IsNullOrEmpty(streamId))
                return;

            PublisherClients.TryRemove(streamId, out _);
            PublisherExpiry.TryRemove(streamId, out _);
        }

        /// <summary>
        /// An entry past its expiry still matches until a cleanup pass removes it.
        /// </summary>
        public static bool IsPublisher(string streamId, string clientId)
        {
            if (string.IsNullOrEmpty(streamId) || string.IsNullOrEmpty(clientId))
                return false;

            return PublisherClients.TryGetValue(streamId, out var registeredClientId) &&
                   registeredClientId == clientId;
        }

        /// <summary>
        /// Produces text such as "cam1(过期:10:30:00)", with the time of day only; "未知" appears when
        /// the expiry entry is missing.
        /// </summary>
        public static string GetCacheInfo()
        {
            if (PublisherClients.IsEmpty)
                return "[空]";

            var info = PublisherClients.Select(kvp =>
            {
                var expireTime = PublisherExpiry.TryGetValue(kvp.Key, out var expiry)
                    ? expiry.ToString("HH:mm:ss")
                    : "未知";
                return $"{kvp.Key}(过期:{expireTime})";
            });
            return string.Join(", ", info);
        }

        /// <summary>
        /// Same steps as one background pass, but an exception from DoCleanAsync reaches the caller
        /// instead of being logged.
        /// </summary>
        public static async Task ManualCleanAsync()
        {
            CleanExpiredCache();

            await KVcsClearStreamTools.DoCleanAsync();
        }

        public static void ClearInfo()
        {
            PublisherClients.Clear();
            PublisherExpiry.Clear();
        }
    }
}
