/*
 * Runs a background loop that polls an SRS media server's HTTP API for live streams and
 * disconnects viewers of streams whose publisher has stopped. StartClearStream starts the loop
 * once; every round calls DoCleanAsync. DoCleanAsync lists streams through GetStreamsAsync,
 * fetches each stream's detail JSON through GetStreamJsonAsync and tests it with
 * CheckRtmpNoneState. A stream must stay abnormal across rounds for at least 30 seconds before
 * CloseClientsAsync deletes its playing clients. The static _firstSeenTimes dictionary holds that
 * grace-period state between rounds, and the end of each round prunes it to the streams SRS still
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Us.Core.FrameWork.BrateBex.Resources;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kvcs;

/// <summary>
/// All members and state are static, so every caller in the process shares one started flag and one
/// first-seen dictionary.
/// </summary>
public class KVcsClearStreamTools
{
    /// <summary>
    /// Kept as an int so Interlocked can flip it from 0 to 1. Nothing sets it back to 0, so the
    /// loop can start at most once per process.
    /// </summary>
    static int _isStarted;

    // 异常流首次发现时间记录：Key=流名称, Value=第一次发现时间
    private static readonly Dictionary<string, DateTime> _firstSeenTimes = [];

    #region API 配置

    /// <summary>
    /// 获取 SRS API 根地址
    /// </summary>
    public static string GetSrsApiUrl()
    {
        // Builds the API root from the configured local IP and port through a format string looked
        // up at run time. Every request path in this class is appended to this root.
        return string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("9e461a8d0ba8f503eadf86f2f1cbef9106c42e49de3f4690693fe5be0a"), KRtsp_Service._config.srs_local_ip, KRtsp_Service._config.port_flv);
    }

    #endregion

    #region 定时任务

    /// <summary>
    /// 启动 SRS 僵尸流定时清理任务
    /// </summary>
    public static void StartClearStream()
    {
        // 原子操作防止重复启动
        if (Interlocked.CompareExchange(ref _isStarted, 1, 0) != 0)
        {
            UsKLogTools.D(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("8e5d892a1adcee4ad8e3cab54f2f2c027f6176c651ff587a0e48a1f8f3"));
            // A second caller returns here without starting another loop, so two loops can never
            // race on the shared dictionary through this entry point.
            return;
        }
        
        UsKLogTools.D(string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("c19aefddef593015ee60f898207bf24536ce83bb88501eda56d4b7638aedfd944b17db0eda4f510001"), 30, 30));
        
        // The task is started and not awaited, so the caller returns at once. The loop never exits
        // on its own.
        Task.Run(async () =>
        {
            // Waits 5 seconds before the first round.
            await Task.Delay(TimeSpan.FromSeconds(5));
            while (true)
            {
                // 每轮清理逻辑独立 try-catch，防止单轮异常终止循环
                try
                {
                    // Any exception in a round is caught below and logged, so the loop keeps
                    // going.
                    await DoCleanAsync();
                }
                catch (Exception ex)
                {
                    UsKLogTools.E(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("5e4e916968feb0b4adecf5ea50f2752b70c79efdbb6f206ac7c0d1cbfc0c72") + ex.Message);
                }
                
                // The 30-second wait begins only after the round ends. The real period is
                // therefore the round's duration plus 30 seconds.
                await Task.Delay(TimeSpan.FromSeconds(30));
            }
        });
    }

    /// <summary>
    /// 执行单轮清理
    /// </summary>
    public static async Task DoCleanAsync()
    {
        var srsApiUrl = GetSrsApiUrl();
        
        UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("c175e9f161e9593a88e166c24f3644ad25")}{srsApiUrl}");
        
        // A new client is created and disposed each round. Requests that take longer than 10
        // seconds fail with TaskCanceledException, which each helper catches.
        using var httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };
        
        // GetStreamsAsync returns an empty list both when there are no streams and when the
        // request or parse fails.
        var streams = await GetStreamsAsync(httpClient, srsApiUrl);
        
        if (streams.Count == 0)
        {
            UsKLogTools.D(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("5f9a1d18b39aceb3c7094506cc4182ca09"));
            // An empty list, including one caused by a failed fetch, wipes every pending
            // first-seen time. Any stream that is still abnormal starts its 30-second wait again.
            _firstSeenTimes.Clear();
            return;
        }
        
        UsKLogTools.D(string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("5d49610586265b2e870bf90472e631d5c3956a006e7f15d1b91c739f9565cf28"), streams.Count));
        
        var cleanedCount = 0;
        var skippedCount = 0;
        var skippedBySigCount = 0;
        
        foreach (var stream in streams)
        {
            try
            {
                var streamJson = await GetStreamJsonAsync(httpClient, srsApiUrl, stream.StreamId);
                // A stream whose details cannot be fetched is skipped. Its first-seen entry stays,
                // because its name is still in the stream list and survives the pruning below.
                if (streamJson == null) continue;
                
                var checkResult = CheckRtmpNoneState(streamJson, stream.StreamName);

                // 推流状态正常：清除记录并跳过
                if (!checkResult.HasNoneState)
                {
                    // A stream that recovers loses its pending timer. If it breaks again later,
                    // the grace period starts from zero.
                    if (_firstSeenTimes.ContainsKey(stream.StreamName))
                    {
                        _firstSeenTimes.Remove(stream.StreamName);
                        UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("d151724e3a3aa97dc774c7d46d2ea2258775c10c0778016ac0d6451b7f")}{stream.StreamName}");
                    }
                    else
                    {
                        UsKLogTools.D($"Stream state normal, skipped: {stream.StreamName}");
                    }
                    
                    skippedCount++;
                    continue;
                }

                // 记录或检查首次发现时间
                if (!_firstSeenTimes.ContainsKey(stream.StreamName))
                {
                    // The first abnormal sighting only records the time and never closes anything.
                    // At least one more round is needed before clients are cut off.
                    _firstSeenTimes[stream.StreamName] = DateTime.UtcNow;
                    skippedBySigCount++;
                    UsKLogTools.W($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("709aad92df450c5d5ee0fbd2e5d521d89165bb")}{stream.StreamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("3202c1dcd64728b13aa28da6c2443f7cbdf369eee10d98077de39407ba")}{checkResult.StatusInfo}");
                    continue;
                }

                var firstSeen = _firstSeenTimes[stream.StreamName];
                
                // UtcNow is used both when the time is recorded and when it is compared, so
                // changes to the local clock zone do not shift the elapsed value.
                var elapsedByDic = (DateTime.UtcNow - firstSeen).TotalSeconds;
                
                // 字典时间未达 30 秒则不执行关闭操作
                if (elapsedByDic < 30)
                {
                    skippedBySigCount++;
                    UsKLogTools.W($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("0f850a9b622b3b613aa58721bae0e8bc19")}{string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("af197d59ee9cb4078b5dc4eea350704622"), stream.StreamName, elapsedByDic, 30)}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("999dafc844db3af37c87163e25573e0f0b")}{checkResult.StatusInfo}");
                    continue;
                }

                // 满 30 秒则执行关闭操作
                UsKLogTools.W($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("7383f5e9001713b9e67684104852fdb719")}{string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("9849bcc131c7c4908aeceda8d97cb2c0c199f844ea48b115b475a073eb"), stream.StreamName, elapsedByDic)}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("4d6dda27d359a3b152c9717b5742290b1d")}{checkResult.StatusInfo}");

                // 关闭客户端并清除记录
                await CloseClientsAsync(httpClient, srsApiUrl, stream.StreamId, stream.StreamName);
                // The entry is removed even if closing partly failed, because CloseClientsAsync
                // logs its errors instead of throwing. A stream that stays abnormal then goes
                // through a fresh 30-second wait.
                _firstSeenTimes.Remove(stream.StreamName);
                // Counts streams handled, not the number of clients actually disconnected.
                cleanedCount++;
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("5ff8c6f175c786de40d3232c3b24d98504ab068ad7")}{stream.StreamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("34c6ffdcefed8f55b422812a8f9de5792ba55b065f5237681a63ad9655c03d19")}{stream.StreamId}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("d5e09d95d4b38b0f3ac0f1d668649d42caafb2db0f20b02a9f24c8379195ff04a9b4")}{ex.Message}");
            }
        }

        // 字典清理：移除不在 SRS 流列表中的记录
        var allStreamNames = new HashSet<string>();
        streams.ForEach(s => allStreamNames.Add(s.StreamName));
        // Keys are collected first and removed afterwards, because removing from the dictionary
        // while enumerating its Keys throws InvalidOperationException.
        var keysToRemove = new List<string>();
        foreach (var key in _firstSeenTimes.Keys)
        {
            if (!allStreamNames.Contains(key))
            {
                keysToRemove.Add(key);
            }
        }
        keysToRemove.ForEach(k => { _firstSeenTimes.Remove(k); UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("75b6b7c05cb68e42bd2203b7c48ad682da6e14facc8b36bb772c")}{k}"); });
        
        UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("512c92f10865ed0618f64681010806d958f0d51d8a")}{string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("ab92fe651f28fff2475c187708e23e6d8b5e47489710d1eb961f25b1333efcb7ee4f"), skippedCount, skippedBySigCount, cleanedCount)}");
    }

    #endregion

    #region 内部方法

    /// <summary>
    /// 获取所有活跃推流
    /// </summary>
    private static async Task<List<SrsStreamInfo>> GetStreamsAsync(HttpClient httpClient, string srsApiUrl)
    {
        var result = new List<SrsStreamInfo>();
        
        try
        {
            // Any non-success status, a missing array property, a timeout or a parse error all
            // produce the empty list, which the caller cannot tell apart from "no streams".
            var response = await httpClient.GetAsync($"{srsApiUrl}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("d763ec862db0bb69505b664a6d81af37")}");
            
            if (!response.IsSuccessStatusCode)
            {
                UsKLogTools.E(string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("b78bd1b436b010ff57a461177d9ac8647325932dfa"), response.StatusCode));
                return result;
            }
            
            var json = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);
            
            if (!doc.RootElement.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("001621cc70a6c03e0a5d84417fe466c8"), out var streamsEl))
            {
                UsKLogTools.D(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("adec2a4f61197f091b7cc41595915840f7"));
                return result;
            }
            
            // EnumerateArray throws if the property is not an array. The general catch below
            // handles that and returns whatever was added so far.
            foreach (var item in streamsEl.EnumerateArray())
            {
                var streamInfo = new SrsStreamInfo
                {
                    StreamId = item.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("4134b7a289919b1901ac55d66086f0ec"), out var id) ? id.GetString() ?? "" : "",
                    StreamName = item.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("ba064b3948ddb30e6c436cb4ac54be124a"), out var name) ? name.GetString() ?? "" : ""
                };
                
                // Entries without an id are dropped, because every later request is addressed by
                // id. A missing name becomes an empty string, but the entry is still kept.
                if (!string.IsNullOrEmpty(streamInfo.StreamId))
                {
                    result.Add(streamInfo);
                }
            }
            
            UsKLogTools.D(string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("fa79a51389affe6f3c350b0d465fc37e96"), result.Count));
        }
        catch (TaskCanceledException)
        {
            UsKLogTools.E(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("acdbbb7dc1c6069d2ccf6ed3702264ef20"));
        }
        catch (Exception ex)
        {
            UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("37f3dfc4305b2c019a90a31f511fff30")}{ex.Message}");
        }
        
        return result;
    }

    /// <summary>
    /// 通过流ID获取流详情 JSON
    /// </summary>
    private static async Task<string?> GetStreamJsonAsync(HttpClient httpClient, string srsApiUrl, string streamId)
    {
        try
        {
            var response = await httpClient.GetAsync($"{srsApiUrl}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("4e3c5aace749b70b8e85ac5090350d2935c4ce8cb2c6450e6f834f943f6cd8c7fe")}{streamId}");
            
            // A 404 is logged at debug level, since a stream can end between listing and lookup.
            // Other failures are logged as errors, but both cases return null.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("8a8220e30e2cc7a73aa9760d47dbecc415b4f11eb061a9d89d797775f75fd888fe2c")}{streamId}");
                return null;
            }
            
            if (!response.IsSuccessStatusCode)
            {
                UsKLogTools.E(string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("8ad205b48685b56f729136c0a0043eb040ce64a0eb811ecb81d0ad01ff34a824a2d9"), streamId, response.StatusCode));
                return null;
            }
            
            var json = await response.Content.ReadAsStringAsync();
            // Returns the raw body unparsed. CheckRtmpNoneState does the parsing.
            return json;
        }
        catch (TaskCanceledException)
        {
            UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("914cfc4e050957d3c348afa654e9316b68b127ae7a5e338eef6b29f12a67b555fd4b")}{streamId}");
            return null;
        }
        catch (Exception ex)
        {
            UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("731037311b4e84b771b665e08a8ed44df233865e7590fb11afdd0bc997dee4f9cda98c24b6a66a06d7498c93cf53e4505794a72b576058a54bc7")}{streamId}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("652e5e96baefbb1732a36ce1ec20294055e886ba94ddc3a873e51c2dc29c47")}{ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// 检测推流状态：推流未激活且运行时间超过 2 秒视为异常
    /// </summary>
    private static RtmpNoneCheckResult CheckRtmpNoneState(string streamJson, string streamName)
    {
        var result = new RtmpNoneCheckResult();
        
        try
        {
            using var doc = JsonDocument.Parse(streamJson);

            // Uses the nested element when the response wraps the stream in a property; otherwise
            // it reads fields from the document root itself.
            var root = doc.RootElement.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("4b7988310a2725e451b754290fcf9430"), out var rootEl) ? rootEl : doc.RootElement;

            // Defaults count as healthy: a missing publish object leaves active true, and a
            // missing runtime leaves it 0, so neither can trigger detection.
            var active = true;
            var reason = "";
            if (root.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("2e3d0f0cb21b93c1303ab709adfa135e57"), out var publish))
            {
                if (publish.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("f8b2f0d32c26d7d50e8aaf78091e47da40"), out var activeEl))
                {
                    // GetBoolean throws if the value is not a JSON boolean. The catch below then
                    // reports the stream as normal.
                    active = activeEl.GetBoolean();
                }

                if (publish.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("57498527ae0fce4968ca085c3c9e6f941d"), out var reasonEl))
                {
                    reason = reasonEl.GetString() ?? "";
                }
            }

            var runtime = 0;
            if (root.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("35e57f0aaeb1bfdd158240aa54eab90e5a"), out var runtimeEl))
            {
                // GetInt32 throws for non-numbers, fractions or values outside the int range. That
                // is also caught and treated as normal.
                runtime = runtimeEl.GetInt32();
            }

            // Example: active=false with runtime=3 is detected, while runtime=2 is not. A
            // publisher that has just connected and is not active yet gets a short allowance this
            // way.
            var structuredDetected = !active && runtime > 2;
            // For a detected stream, StatusInfo is, for example, "runtime=5s". For a healthy one
            // it is "active=True, runtime=1s", with the boolean formatted by .NET as True or
            // False.
            var statusInfo = structuredDetected
                ? string.Format("runtime={0}s", runtime)
                : string.Format("active={0}, runtime={1}s", active, runtime);

            UsKLogTools.D("SRS API streamId=" + streamName + ", " + string.Format("active={0}, reason={1}, runtime={2}s", active, reason, runtime) + string.Format(", detected={0}, {1}", structuredDetected, statusInfo));

            result.HasNoneState = structuredDetected;
            result.StatusReason = reason;
            result.StatusInfo = statusInfo;
        }
        catch (Exception ex)
        {
            UsKLogTools.E($"Parse stream JSON failed: streamId={streamName}, error={ex.Message}");
            // A parse failure counts as a normal state. In DoCleanAsync this also clears any
            // pending first-seen time for the stream.
            result.HasNoneState = false;
        }

        return result;
    }

    /// <summary>
    /// 关闭流下的所有播放客户端连接
    /// </summary>
    private static async Task CloseClientsAsync(HttpClient httpClient, string srsApiUrl, string streamId, string streamName)
    {
        try
        {
            // 获取流的客户端列表
            var response = await httpClient.GetAsync($"{srsApiUrl}/api/v1/clients/?stream={streamId}");

            if (!response.IsSuccessStatusCode)
            {
                UsKLogTools.E(string.Format("Get clients failed: stream={0}, status={1}", streamName, response.StatusCode));
                return;
            }

            var json = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);

            // A body without the expected array property is logged and nothing is closed.
            if (!doc.RootElement.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("b7e03ba5112b5b809c922950f54e2799bd"), out var streamsEl))
            {
                UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("dc780fdfe4ceb7e8b3c25be40cf289fabfb3abf5ba05c940f49bc63e9b9a84c8ba")}{streamName}");
                return;
            }

            var publishingClients = new List<string>();
            var playingClients = new List<string>();

            foreach (var stream in streamsEl.EnumerateArray())
            {
                var id = stream.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("1d1c3021e9177c0f7fc27c61a12ed70f"), out var idEl) ? idEl.GetString() ?? "" : "";
                // Clients without an id cannot be addressed by DELETE, so they are skipped.
                if (string.IsNullOrEmpty(id)) continue;

                // Only a JSON true marks the publisher. A missing property, false or any other
                // kind puts the client in the playing list.
                var hasPublisher = stream.TryGetProperty(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("58a76d4cb663b7bae9753a0a7e33755719"), out var pubEl) && pubEl.ValueKind == JsonValueKind.True;
                if (hasPublisher)
                {
                    publishingClients.Add(id);
                    UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("350c64f5f21734ca7c17ccfa38beeac977e569a29e")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("38439319401b1edc9cc8dc9b6b27c96a3c1504")}{id}");
                }
                else
                {
                    playingClients.Add(id);
                    UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("1d476e6c01faaf6e48e03e10e27520c0def5a14cbe0436")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("6cd8b2402b9020c8c442f9b79f89609f45f277")}{id}");
                }
            }

            UsKLogTools.W($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("426580b7c3afa7d286c3ad0bb25689fc64")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("9bf4f7c07b4248f97c5b5ec9c3eb67295f37061358")}{string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("3050529b05fbb888184c41558b5429ef1e953a70b91b4829136b048db0"), playingClients.Count, publishingClients.Count)}");

            // With no viewers, nothing is deleted. The caller still removes the timer and counts
            // the stream as cleaned.
            if (playingClients.Count == 0)
            {
                UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("5aca8feee4d1530c5cb94d359125217eef10b050a8f55eed9fa5d64e0b36230b21e3")}{streamName}");
                return;
            }

            int closedCount = 0;
            // Only playing clients are disconnected; publishing clients are only counted and
            // logged. Deletes run one after another.
            foreach (var clientId in playingClients)
            {
                // Each delete has its own try block, so one failed client does not stop the
                // remaining ones.
                try
                {
                    var deleteResponse = await httpClient.DeleteAsync($"{srsApiUrl}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("abbdab542f9d41679fcfeb034181917326f8454ac5166890ec7db1fb8a0c47faea5dc2e8b304a7b114")}{clientId}");
                    
                    if (deleteResponse.IsSuccessStatusCode)
                    {
                        UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("9332bcc76a27e7dd6b4c0144ce2054b20d3b69fe6a520182d9948f85b6b7a9eb2e20ba77b9c4ec")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("3610d50b673aaaa587e508788e480f7f4ade84e4e4f6c3681f6d54c4c493")}{clientId}");
                        closedCount++;
                    }
                    else
                    {
                        // The error body is read and logged with the status to show why SRS
                        // refused the delete.
                        var errorBody = await deleteResponse.Content.ReadAsStringAsync();
                        UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("aecd62f0ff767ff2cbfafa69935ed228dfb36badda465913666f8e0aacf8c1cf2987fdc59e740b3e34938f4c25efea18865cb9af24360f")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("04f72be7ce536b547c036c6097e2c29e42277aab080942394aa9f67ce7777613c3")}{string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("8df7474c1c7246b14df3316c33f3a32bc0073cafcd"), clientId, deleteResponse.StatusCode, errorBody)}");
                    }
                }
                catch (Exception ex)
                {
                    UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("21faf4b5caeabb077acdb6e4d8f260ebdb85d9b35180b0a30afbf45e59b0c091ba99e1d00fae1bf4d3006897d363300ca0ce18df920912")}{clientId}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("9d892d6c906a5c42fdaccf83f253b118a7c124ac4bf344201f9365ee52872c5fe7")}{ex.Message}");
                }
            }
            
            // Logs how many deletes succeeded out of the number attempted, for example 2 of 3.
            UsKLogTools.W($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("b6b3f884ad84fb27e23c3d60b05133bf1e0a1ae660cf812bd3e5b06e9919f64ff1")}{streamName}{string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("7a3b47abf1b8a4e00c4560a050dc40d3e0fd36d53df9fdd22933b038"), closedCount, playingClients.Count)}");
        }
        catch (TaskCanceledException)
        {
            UsKLogTools.E($"Close clients timeout: stream={streamName}");
        }
        catch (Exception ex)
        {
            UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("6fc6cdf35a03a7347c3169a6d6008c3c39a3476f3ed1bbda52cb7a72c09e3b4ce40eafc2815565bdfdd47a7aa7c89e286d0e47afc8598895d055aea5cfdc")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("8d76e58d072baf42b560f9f02f2609182f0bb48c1730d1dcbce11c1eead8b7f2c530bbdfa70bc6b59fe8a950")}{ex.Message}");
        }
    }

    /// <summary>
    /// 关闭单个客户端连接
    /// </summary>
    private static async Task<bool> CloseClientAsync(HttpClient httpClient, string srsApiUrl, string clientId, string streamName)
    {
        // Deletes one client by id and returns true only on a success status. An error status, a
        // timeout or any other exception is logged and returns false instead of throwing.
        try
        {
            var response = await httpClient.DeleteAsync($"{srsApiUrl}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("2f1ad7f82312f611229fd5562947851a862518a3f5248302389a2c2ba5")}{clientId}");
            
            if (response.IsSuccessStatusCode)
            {
                UsKLogTools.D($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("876b97f2dc99e9c8fa6fe52e315eab87ee462edb06fe5c46e0bf5b91ecb598")}{streamName}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("99687f702e9f0ccdf82de42812b7fd2ca0e7a6d38a274e4ade41459adb6c60a5")}{clientId}");
                return true;
            }
            else
            {
                var errorBody = await response.Content.ReadAsStringAsync();
                UsKLogTools.E(string.Format(Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("2897becefa722b5aabdc4c0c08b8d8c3a13d22688ff6ee30b69a18f7100cc6972417ef3b38924da4a3490aa1f6383d7e695493830b93e10864c3dd2d9146ddecb7c9a5"), streamName, clientId, response.StatusCode, errorBody));
                return false;
            }
        }
        catch (TaskCanceledException)
        {
            UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("8901d6b3f0cbeb19c7913cbca14b7d006a4b4a5b89295e6530a92a86f63e2653f88a")}{clientId}");
            return false;
        }
        catch (Exception ex)
        {
            UsKLogTools.E($"{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("3bbba6b9279861f8e7726b5ebbdbd9d64d910d89a80c6fc055be1552ca4e7a726589373ebed7c2524ac3bb0e5c48dce5a828aa75ac9819")}{clientId}{Idw5P2SXy0zk6nfZunP.GHVUDP6ePx("f3d78ef7fa82f42e510409052460240f2dd5b4887fc6d7fa5db2e022cfaa583c36")}{ex.Message}");
            return false;
        }
    }

    #endregion

    #region 嵌套类
    /// <summary>
    /// SRS 推流信息
    /// </summary>
    private class SrsStreamInfo
    {
        /// <summary>
        /// Kept only when non-empty by GetStreamsAsync, because all detail and client requests use
        /// it.
        /// </summary>
        public string StreamId { get; set; } = "";
        /// <summary>
        /// Used as the key of the first-seen dictionary, so two streams that report the same name
        /// share one timer.
        /// </summary>
        public string StreamName { get; set; } = "";
    }

    /// <summary>
    /// 推流状态检测结果
    /// </summary>
    private class RtmpNoneCheckResult
    {
        /// <summary>
        /// Starts false, so a result whose parsing failed counts as a healthy stream.
        /// </summary>
        public bool HasNoneState { get; set; } = false;
        /// <summary>
        /// Holds the publish reason text, or an empty string when SRS did not send one.
        /// </summary>
        public string StatusReason { get; set; } = "";
        /// <summary>
        /// Written into the warning logs of DoCleanAsync when a stream is held back or closed.
        /// </summary>
        public string StatusInfo { get; set; } = "";
    }
    #endregion
}
