/*
 * Runs scheduled room captures on background threads that share static queues and wait handles.
 * SetRoomInfo clears the shared state and stops any running threads. If the config enables the
 * server, it loads the schedule, queues the run-once rooms and starts five threads. The scan
 * thread wakes at aligned ticks and moves rooms whose schedule date and time match into
 * waitroomidlist. The queue thread drains that list into semaphore-limited KSceenShotIn_Obj tasks,
 * the count thread handles items from AddToCount one at a time, the upload thread sends
 * AddToUploadQueue items in batches of up to five, and a fifth thread deletes old files once per
 * day value.
 */
using Us.Standard.BrateBex;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Us.Core.FrameWork.Utils;
namespace Us.Core.FrameWork.BrateBex.kcrp
{
    /// <summary>
    /// kcrp请求线程总调度和增删改线程
    /// </summary>
    public class KNCrpThread
    {

        /// <summary>
        /// 扫描间隔（秒）：0:0整扫描，5:5整扫描，30:0,30 整扫描
        /// </summary>
        public static int ScanIntervalSeconds = 30;

        // <summary>
        /// 等待执行的会议名单列表
        /// </summary>
        public static Dictionary<string, HC_Run_RoomInfo> waitroomidlist = new Dictionary<string, HC_Run_RoomInfo>();

        // <summary>
        // 扫描线程引用
        // </summary>
        private static Thread scanThread = null;

        // <summary>
        // 队列执行线程引用
        // </summary>
        private static Thread queueThread = null;

        // <summary>
        // 上传线程引用
        // </summary>
        private static Thread uploadThread = null;

        // <summary>
        // 删除过期文件扫描线程引用
        // </summary>
        private static Thread deleteFileThread = null;

        // <summary>
        // 预约扫描列表
        private static List<HC_Schedule_Item> scheduleList = new List<HC_Schedule_Item>();
        // <summary>
        // 已经触发运行的KEY
        private static HashSet<string> triggeredKeys = new HashSet<string>();
        // <summary>
        // 同步锁
        // </summary>
        private static readonly object scheduleLock = new object();
        // <summary>
        // waitroomidlist 锁
        // </summary>
        private static readonly object waitRoomLock = new object();

        /// <summary>
        /// The one stop flag read by all five loops; volatile so each loop sees StopThreads' write
        /// without taking a lock. StartThreads sets it true before starting any thread, because a
        /// loop that starts while it is false exits at once.
        /// </summary>
        private static volatile bool isRunning = false;
        /// <summary>
        /// An AutoResetEvent: each WaitOne consumes one Set, and a Set made while no thread waits
        /// stays pending until QueueLoop next waits. StartRunOnce and ScanOnce set it, and
        /// QueueLoop is its only waiter.
        /// </summary>
        private static System.Threading.AutoResetEvent scanSignal = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// 设置房间信息
        /// </summary>
        /// <param name="config">From config</param>
        public static void SetRoomInfo(KNCrp_Config config)
        {
            // 清除数据
            ThreadsDataClear();
            // 最小1个并发
            SetFfmpegMaxConcurrency(config.work_count);
            // 先停止线程
            StopThreads();

            // 刷新线程数据，重新启动线程
            KCrpRunTools.KSceenShot_Log($"线程启动状态:{config.server_is_run}");
            // When the server is disabled, the method returns after the clear and the stop, so the
            // threads stay stopped, the schedule stays empty and the run-once rooms are not
            // queued.
            if (config.server_is_run != 1) { return; }

            lock (scheduleLock)
            {
                // Parsed under the same lock that ScanOnce uses to copy the list, so a scan never
                // sees a half-replaced schedule.
                scheduleList = KNCrpThreadTools.ParseConfig(config);
            }

            // This runs before StartThreads, so its scanSignal.Set stays pending in the
            // AutoResetEvent. QueueLoop's first WaitOne then returns at once and handles the
            // run-once rooms without waiting for a scheduled tick.
            StartRunOnce(config);

            // 启动线程
            StartThreads();
        }
        /// <summary>
        /// 清除数据
        /// </summary>
        public static void ThreadsDataClear()
        {
            // Each collection is cleared under the lock its readers use. Emptying triggeredKeys
            // lets a date, time and room that already fired be queued again under the new
            // schedule.
            lock (scheduleLock)
            {
                scheduleList.Clear();
                triggeredKeys.Clear();
            }

            lock (waitRoomLock)
            {
                waitroomidlist.Clear();
            }
            // These are concurrent collections and need no lock. Clearing waitcountkey lets
            // AddToCount accept keys that were still pending before.
            waitcountlist.Clear();
            waitcountkey.Clear();
        }

        /// <summary>
        /// 立即执行一次
        /// </summary>
        /// <param name="config"></param>
        public static void StartRunOnce(KNCrp_Config config)
        {
            // Only the value 1 enables the run-once pass; any other value skips it.
            if (config.is_start_run_once != 1) { return; }
            // 补全时间计划
            if (config.times == null || config.times.Count == 0)
            {
                return;

            }

            foreach (var _item in config.times)
            {
                var timeitem = _item.room;

                // 处理空的情况
                if (timeitem == null || timeitem.Count == 0)
                {
                    continue;
                }

                // 添加到待执行列表中，立即执行一次
                foreach (var roomitem in timeitem)
                {
                    // A room listed in several times entries is queued only once, and a room
                    // already waiting keeps its existing entry.
                    if (waitroomidlist.ContainsKey(roomitem.roomId)) { continue; }
                    // The entry carries the fixed time value "00" instead of an "HH:mm" schedule
                    // time, and QueueLoop passes it to KSceenShotIn_Obj like any other entry.
                    waitroomidlist.Add(roomitem.roomId, new HC_Run_RoomInfo
                    {
                        roomId = roomitem.roomId,
                        time = "00",
                    });
                }
            }
            // 发送信号，立即扫描
            scanSignal.Set();
        }
        private static void StartThreads()
        {
            // Set before any thread starts, since each loop checks it on entry.
            isRunning = true;
            // 启动扫描线程：检测需要执行的会议，发出请求
            scanThread = new Thread(ScanLoop)
            {
                IsBackground = true,
                Name = "扫描线程"
            };
            scanThread.Start();

            // 启动队列线程：下载截图
            queueThread = new Thread(QueueLoop)
            {
                IsBackground = true,
                Name = "handleThread"
            };
            queueThread.Start();

            // 启动上传线程
            uploadThread = new Thread(UploadLoop)
            {
                IsBackground = true,
                Name = "队列补充线程"
            };
            uploadThread.Start();


            // 启动删除过期文件线程
            deleteFileThread = new Thread(DeleteFileLoop)
            {
                IsBackground = true,
                Name = "过期文件删除线程"
            };
            deleteFileThread.Start();

            // 初始化并发数
            int maxConcurrency = GetMaxConcurrency();
            maxConcurrency = 1; // 固定1
            // countSemaphore gets one slot, so CountLoop runs one KSceenShot_Count_In at a time.
            // It must be created before countThread starts, because CountLoop reads it for every
            // item. Each start creates a new instance.
            countSemaphore = new System.Threading.SemaphoreSlim(maxConcurrency, maxConcurrency);

            countThread = new Thread(CountLoop)
            {
                IsBackground = true,
                Name = "图片处理线程"
            };
            countThread.Start();

            // This logs the count-stage limit, not the capture limit that SetFfmpegMaxConcurrency
            // sets on screenshotSemaphore.
            KCrpRunTools.KSceenShot_Log($"截图最大并发数：{maxConcurrency}");

        }

        private static void StopThreads()
        {
            // Cleared before the signals are set, so any loop they wake reads false and leaves.
            isRunning = false;
            // Each worker may be blocked in WaitOne. Setting every signal wakes them so they can
            // see isRunning false and leave. deleteFileThread sleeps in 500 ms slices, so it exits
            // within about half a second.
            scanSignal.Set();
            uploadSignal.Set();
            countSignal.Set();
            // Each Join waits at most 3 s, so a stop can take up to 15 s. A thread still busy
            // after its timeout, such as QueueLoop inside Task.WaitAll or CountLoop in its 30 s
            // wait for tasks, keeps running as a background thread.
            try
            {
                scanThread?.Join(3000);
                queueThread?.Join(3000);
                uploadThread?.Join(3000);
                deleteFileThread?.Join(3000);
                countThread?.Join(3000);
            }
            catch (Exception ex)
            {
                UsKLogTools.E("StopThreads", ex);
            }

            // Dropping the references lets the next StartThreads create fresh threads. A thread
            // that outlived its Join is no longer tracked once this happens.
            scanThread = null;
            queueThread = null;
            uploadThread = null;
            deleteFileThread = null;
            countThread = null;

        }

        // <summary>
        // 扫描线程，按固定时间间隔（默认每30秒）对齐检查需要执行的会议：若为会议名单中的会议则加入等待队列。
        // </summary>
        private static void ScanLoop()
        {
            KCrpRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);

            // Each pass handles one tick. An exception from ScanOnce is written to the console,
            // and the loop continues to the next tick.
            while (isRunning)
            {
                try
                {
                    // 计算下一个对齐时间点
                    DateTime now = UsKDateTools.Now();
                    // The tick is recomputed on every pass from the current time and
                    // ScanIntervalSeconds, so a new value of that static field takes effect at the
                    // next tick.
                    DateTime nextTime = KNCrpThreadTools.GetNextAlignedTime(UsKDateTools.Now(), ScanIntervalSeconds);

                    // 智能休眠：将较长的休眠拆分成小段，便于在停止时快速响应
                    while (isRunning && UsKDateTools.Now() < nextTime)
                    {
                        // The remaining time is recomputed each round, so the sleeps do not drift.
                        // For example, with 17.7 s to go the loop sleeps 35 times for 500 ms and
                        // then once for 200 ms, and it notices a stop within half a second.
                        double sleepMs = (nextTime - UsKDateTools.Now()).TotalMilliseconds;
                        if (sleepMs <= 0) { break; }
                        int u = (int)Math.Min(sleepMs, 500); // 最多睡500ms
                        Thread.Sleep(u);
                    }

                    // A stop that arrives during the sleep skips the scan.
                    if (!isRunning) { break; } // 退出
                    ScanOnce();

                }
                catch (Exception ex)
                {
                    Console.WriteLine(MethodBase.GetCurrentMethod().Name + "Error:" + ex.Message);
                }
            }
            KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "已结束");
        }
        private static void ScanOnce()
        {
            // 执行检查逻辑
            DateTime timeafter = UsKDateTools.Now();
            // Date strings in the schedule must use the same yyyyMMdd form. The comparison below
            // is exact string equality.
            string currentDate = timeafter.ToString("yyyyMMdd");
            // Schedule Time values are hours and minutes, as FormatTime gives them ("HH:mm").
            string currentTime = timeafter.ToString("HH:mm");

            List<HC_Schedule_Item> tempCopy;
            lock (scheduleLock)
            {
                // The copy lets the loop run without holding scheduleLock, and a new list assigned
                // by SetRoomInfo does not disturb the iteration.
                tempCopy = new List<HC_Schedule_Item>(scheduleList);
            }

            bool hasNewTasks = false;
            // O(n)遍历，速度极快（假设预约数量不大，纯内存操作）
            foreach (var item in tempCopy)
            {
                // Both parts must match, so an entry for another day is skipped even when its time
                // matches.
                if (item.Date != currentDate || item.Time != currentTime)
                {
                    continue; // 时间不匹配，跳过
                }

                // ScanOnce runs at every aligned tick, twice a minute with the default 30, but
                // Time holds only the hour and minute. This key makes each date, time and room
                // fire once. For example, "20240105_09:15_R1" matches at both the :00 and the :30
                // scan, and only the first one queues the room.
                string flagkey = item.Date + "_" + item.Time + "_" + item.RoomId;
                // The check and the add share one lock, so two scans can never both claim the same
                // key.
                lock (scheduleLock)
                {
                    // 已经触发则跳过
                    if (triggeredKeys.Contains(flagkey)) { continue; }
                    triggeredKeys.Add(flagkey);
                }

                // 进入等待队列
                lock (waitRoomLock)
                {
                    // 先检查是否已存在待执行区域
                    if (waitroomidlist.ContainsKey(item.RoomId)) { continue; }

                    // 检查是否已在处理中
                    bool containsKey = waitcountkey.ContainsKey(item.RoomId);
                    // A room that is already waiting, or whose id is a key in waitcountkey, is
                    // dropped for this slot. Its flagkey was recorded above, so the later scan in
                    // the same minute does not queue it either.
                    if (containsKey) { continue; }

                    // ContainsKey was checked above, so this assignment only ever adds a new
                    // entry.
                    waitroomidlist[item.RoomId] = new HC_Run_RoomInfo
                    {
                        roomId = item.RoomId,
                        time = item.Time,
                    };
                    // One Set covers the whole scan however many rooms were added, because
                    // QueueLoop drains every waiting room once it wakes.
                    hasNewTasks = true;
                }
            }

            // 发送信号，快速切换到活动状态
            if (hasNewTasks)
            {
                scanSignal.Set();
            }
        }

        /// <summary>
        /// 设置ffmpeg最大并发数量(实时生效)
        /// </summary>
        /// <param name="maxCount">最大并发数量:最少 1</param>
        public static void SetFfmpegMaxConcurrency(int maxCount)
        {
            // A value below 1 is logged and ignored, and the current semaphore and its limit stay
            // in force.
            if (maxCount < 1)
            {
                KCrpRunTools.KSceenShot_Log("并发数量:不能小于1");
                return;
            }

            // The lock serializes replacements only. QueueLoop does not take it; it copies the
            // field before each Wait.
            lock (semaphoreLock)
            {
                try
                {
                    // The old semaphore is replaced rather than resized, because SemaphoreSlim has
                    // no way to change its maximum. It is not disposed: captures still running
                    // release the one they waited on.
                    screenshotSemaphore = new SemaphoreSlim(maxCount);
                    KCrpRunTools.KSceenShot_Log($"并发线程数量已设为:{maxCount}");
                }
                catch
                {
                    // If creation fails, the limit falls back to 10, the same as the field's
                    // initial semaphore.
                    screenshotSemaphore = new SemaphoreSlim(10);
                }
            }
        }

        // <summary>
        // 线程：等待队列
        // </summary>
        private static void QueueLoop()
        {
            KCrpRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);
            while (isRunning)
            {
                try
                {
                    // 轻量级检查：若没有数据，则挂起
                    // 调用 WaitOne 会阻塞线程，直到 Set() 被调用
                    scanSignal.WaitOne();

                    // 计时
                    System.Diagnostics.Stopwatch swscreenshot = System.Diagnostics.Stopwatch.StartNew();

                    KCrpRunTools.KSceenShot_Log("暂停扫描10秒");

                    // These are per-batch results. Several tasks update iYes and iNo, so they use
                    // Interlocked, and errorRoom is locked on itself.
                    List<Task> tasks = new List<Task>();
                    int iYes = 0;
                    int iNo = 0;
                    List<string> errorRoom = new List<string>();

                    // Rooms are taken one at a time until waitroomidlist is empty, so rooms that
                    // ScanOnce adds while the batch runs join the same batch.
                    while (isRunning)
                    {
                        HC_Run_RoomInfo roomInfo = null;
                        string rkey = null;
                        lock (waitRoomLock)
                        {
                            // The foreach with break takes whichever entry the Dictionary
                            // enumerates first. Dictionary does not promise insertion order, so
                            // rooms may not be handled in the order they arrived.
                            foreach (var kv in waitroomidlist)
                            {
                                rkey = kv.Key;
                                roomInfo = kv.Value;
                                break;//只需第一组
                            }
                        }

                        // 队列为空，立即跳出
                        if (roomInfo == null || string.IsNullOrEmpty(rkey))
                        {
                            break;
                        }

                        // The room leaves waitroomidlist before its capture starts. From then on,
                        // ScanOnce's waitroomidlist check no longer sees it, and only waitcountkey
                        // can keep it from being queued again.
                        lock (waitRoomLock)
                        {
                            // 确保安全移除
                            if (waitroomidlist.ContainsKey(rkey))
                                waitroomidlist.Remove(rkey);
                        }
                        // 1. 等待信号量（并发控制）
                        var semaphore = screenshotSemaphore;
                        // The local copy makes the task release the same semaphore it waited on,
                        // even if SetFfmpegMaxConcurrency swaps the field. Wait blocks this thread
                        // when every slot is taken; for example, with a limit of 3 the fourth room
                        // waits until one capture ends.
                        semaphore.Wait();

                        // roomInfo is declared inside the loop body, so each lambda captures its
                        // own room.
                        var task = Task.Run(async () =>
                        {
                            try
                            {
                                var result = await KNCrpRunTools.KSceenShotIn_Obj(roomInfo);
                                // Any non-zero result counts as a failure. An exception counts in
                                // neither total. For example, with 5 tasks, 3 returning 0, 1
                                // returning 2 and 1 throwing, the log shows 5 processed, 3
                                // succeeded and 1 failed.
                                if (result.result == 0) // 成功
                                {
                                    Interlocked.Increment(ref iYes);
                                }
                                else
                                {
                                    lock (errorRoom)
                                    {
                                        errorRoom.Add(roomInfo.roomId);
                                    }
                                    Interlocked.Increment(ref iNo);
                                }
                            }
                            catch (Exception ex)
                            {
                                KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "处理异常: " + ex.Message);
                            }
                            finally
                            {
                                // 释放信号量，允许后续任务
                                semaphore.Release();
                            }
                        });
                        tasks.Add(task);
                    }

                    // 等待所有任务
                    if (tasks.Count > 0)
                    {
                        // The lambdas catch their own exceptions, so this waits for the whole
                        // batch before the summary is logged. QueueLoop does not wait on
                        // scanSignal again until it returns.
                        Task.WaitAll(tasks.ToArray());
                    }

                    // 收集失败的会议室name
                    List<string> errorRoomName = new List<string>();
                    if (iNo > 0)
                    {
                        foreach (var rkey in errorRoom)
                        {
                            // Names come from KCrpTools._crpconfig.roomlist matched on tokenid. A
                            // failed id that is not in that list is left out of the detail line
                            // but still counted in iNo.
                            var findroomdatas = KCrpTools._crpconfig.roomlist.FirstOrDefault(t => t.tokenid == rkey);
                            if (findroomdatas != null)
                            {
                                var roomName = findroomdatas.rbuilding + findroomdatas.roomname + "_" + rkey;
                                errorRoomName.Add(roomName);
                            }
                        }

                    }

                    // 计时，记录结果
                    swscreenshot.Stop();

                    var _procCount = tasks.Count;
                    var _totalSec = swscreenshot.Elapsed.TotalSeconds;
                    // This is wall time divided by the task count, so with parallel captures it is
                    // less than the time of one capture. For example, 12 s over 4 tasks logs 3.
                    // With no tasks it logs 0.0, which avoids dividing by zero.
                    var _avgSec = _procCount > 0 ? _totalSec / _procCount : 0.0;

                    KCrpRunTools.KSceenShot_Log("");
                    KCrpRunTools.KSceenShot_Log("#######");
                    KCrpRunTools.KSceenShot_Log($"总会议处理数:{_procCount} | 成功数:{iYes} | 失败数:{iNo}");
                    if (errorRoomName.Count > 0)
                    {
                        KCrpRunTools.KSceenShot_Log($"会议室详情:{string.Join(",", errorRoomName)} ");
                    }
                    KCrpRunTools.KSceenShot_Log($"总计截图耗时(秒):{_totalSec}");
                    KCrpRunTools.KSceenShot_Log($"平均每次截图耗时(秒):{_avgSec}");
                    KCrpRunTools.KSceenShot_Log("#######");
                    KCrpRunTools.KSceenShot_Log("");
                }

                catch (Exception ex)
                {
                    KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "Handle Thread Error: " + ex.Message);
                }
                // 重置状态为未触发，等待下一次 Set
                // Rooms queued while the batch ran set it again, so they are not left waiting.
                scanSignal.Reset();
                lock (waitRoomLock)
                {
                    // The check runs under the same lock that ScanOnce uses to add rooms, so the
                    // waiting count it reads is consistent.
                    if (waitroomidlist.Count > 0) { scanSignal.Set(); }
                }
            }
            KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "调度器已结束");
        }
        /// <summary>
        /// 最大并发数
        /// </summary>
        /// <returns></returns>
        private static int GetMaxConcurrency()
        {
            // Reads the global config rather than the one passed to SetRoomInfo. A value of 0 or
            // below gives 1.
            int iRet = KNCrpSetConfigTools._crp2config.work_count;
            if (iRet > 0) { return iRet; }
            return 1; // 默认1
        }

        // <summary>
        // 信号量控制最大并发数
        // </summary>
        private static SemaphoreSlim screenshotSemaphore = new SemaphoreSlim(10);
        /// <summary>
        /// Used only by SetFfmpegMaxConcurrency to serialize semaphore replacement.
        /// </summary>
        private static readonly object semaphoreLock = new object();
        /// <summary>
        /// The number of count tasks in flight, updated with Interlocked. CountLoop waits on it
        /// before it exits.
        /// </summary>
        private static int activeCountTasks = 0;
        /// <summary>
        /// Null until StartThreads first assigns it. Each start replaces it with a one-slot
        /// semaphore.
        /// </summary>
        private static SemaphoreSlim countSemaphore;

        /// <summary>
        /// 要处理的截图列表
        /// </summary>
        public static ConcurrentQueue<KCrpEntity_Response> waitcountlist = new ConcurrentQueue<KCrpEntity_Response>();
        /// <summary>
        /// A ManualResetEvent: it stays set until CountLoop resets it, so many AddToCount calls
        /// need only one wake.
        /// </summary>
        private static ManualResetEvent countSignal = new ManualResetEvent(false);
        /// <summary>
        /// 任务去重
        /// </summary>
        public static ConcurrentDictionary<string, string> waitcountkey = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 加入到统计处理截图队列
        /// </summary>
        /// <param name="item"></param>
        public static void AddToCount(KCrpEntity_Response item)
        {
            // TryAdd fails when the key is already pending or being processed, and that call is
            // then dropped rather than queued for later. For example, a second "A" added before
            // the first "A" finishes is ignored. CountLoop removes the key once the item is done.
            if (waitcountkey.TryAdd(item.key, item.key))
            {
                waitcountlist.Enqueue(item);
                countSignal.Set();
            }
        }

        private static Thread countThread = null;
        /// <summary>
        /// 消息轮询
        /// </summary>
        private static void CountLoop()
        {
            KCrpRunTools.KSceenShot_Log("线程启动：" + MethodBase.GetCurrentMethod().Name);

            while (isRunning)
            {
                try
                {
                    countSignal.WaitOne();
                    while (isRunning && waitcountlist.Count > 0)
                    {
                        KCrpEntity_Response currentItem = null;
                        // 队列先进先出，相同 key 同一时间只处理一次
                        waitcountlist.TryDequeue(out currentItem);

                        // 队列为空，立即跳出
                        if (currentItem == null)
                        {
                            break;
                        }

                        var semaphore = countSemaphore;
                        // With one slot, this blocks the loop thread until the previous item's
                        // task has finished.
                        semaphore.Wait();
                        // A stop noticed after the wait frees the slot and puts the item back at
                        // the queue tail. Its key stays in waitcountkey, so AddToCount will not
                        // add a second copy.
                        if (!isRunning)
                        {
                            semaphore.Release();
                            waitcountlist.Enqueue(currentItem);
                            break;
                        }
                        // Incremented before Task.Run, so the exit wait counts a task even before
                        // it starts running.
                        Interlocked.Increment(ref activeCountTasks);

                        // A fire-and-forget task: nothing awaits it, and it catches its own
                        // exceptions.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                await KNCrpRunTools.KSceenShot_Count_In(currentItem);
                            }
                            catch (Exception ex)
                            {
                                KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "Error:" + ex.Message);
                            }
                            finally
                            {
                                // The key is removed first, so the same key can be added again as
                                // soon as this item is done. Then the slot is freed and the active
                                // count drops.
                                waitcountkey.TryRemove(currentItem.key, out _);
                                semaphore.Release();
                                Interlocked.Decrement(ref activeCountTasks);
                            }
                        });
                    }
                    // The reset is followed by a recheck, so an item enqueued after the drain's
                    // last Count check is not left waiting with the signal cleared.
                    countSignal.Reset();
                    if (!waitcountlist.IsEmpty)
                    {
                        countSignal.Set();
                    }
                }
                catch (Exception ex)
                {
                    KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "Error:" + ex.Message);

                    // The 1 s pause keeps a repeating error from spinning the thread.
                    Thread.Sleep(1000);
                }
            }

            int iDeadlineCount = 0;
            // Waits up to 60 × 500 ms, 30 s in all, for running count tasks to finish.
            while (activeCountTasks > 0 && iDeadlineCount < 60)
            {
                Thread.Sleep(500);
                iDeadlineCount++;
            }

            // The remaining tasks are not cancelled; they are only reported in the log.
            if (activeCountTasks > 0)
            {
                // 兜底防呆
                KCrpRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name}【警告】退出超时，强行结束，但有 {activeCountTasks} 个任务仍在执行。");
            }

            KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "已结束");
        }

        /// <summary>
        /// 添加数据到云端
        /// </summary>
        /// <param name="item"></param>
        public static void AddToUploadQueue(KNCrp_RoomHCInterface item)
        {
            // The Set comes after the Enqueue, so UploadLoop finds the item when it wakes.
            uploadQueue.Enqueue(item);
            uploadSignal.Set();
        }
        /// <summary>
        /// 添加数据到云端
        /// </summary>
        /// <param name="items"></param>
        public static void AddRangeToUploadQueue(IEnumerable<KNCrp_RoomHCInterface> items)
        {
            foreach (var item in items)
            {
                uploadQueue.Enqueue(item);
            }
            // One Set covers the whole range. An empty range still wakes UploadLoop, which finds
            // nothing and resets the signal.
            uploadSignal.Set();
        }

        // <summary>
        // 上传队列
        // </summary>
        private static ConcurrentQueue<KNCrp_RoomHCInterface> uploadQueue = new ConcurrentQueue<KNCrp_RoomHCInterface>();
        /// <summary>
        /// A ManualResetEvent, reset only by UploadLoop after it drains the queue.
        /// </summary>
        private static ManualResetEvent uploadSignal = new ManualResetEvent(false);

        private static void UploadLoop()
        {
            KCrpRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);
            while (isRunning)
            {
                try
                {
                    uploadSignal.WaitOne();
                    while (isRunning && !uploadQueue.IsEmpty)
                    {
                        List<KNCrp_RoomHCInterface> batchItems = new List<KNCrp_RoomHCInterface>();
                        // Takes up to five items per call. For example, 12 queued items go out as
                        // 5, 5 and 2, with a 10 ms pause after each of the first two batches.
                        for (int i = 0; i < 5; i++)
                        {
                            if (uploadQueue.TryDequeue(out var item))
                            {
                                batchItems.Add(item);
                            }
                            else
                            {
                                break;
                            }
                        }
                        if (batchItems.Count == 0) { break; }

                        try
                        {
                            // A batch that throws is logged and not put back on the queue.
                            KNCrpRunTools.KSceenShotUpload(batchItems);
                        }
                        catch (Exception ex)
                        {
                            KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "Error:" + ex.Message);
                        }

                        if (!uploadQueue.IsEmpty)
                        {
                            Thread.Sleep(10); // 极速清洗，仅极短暂的控制 CPU 占用
                        }
                    }
                    // The reset is followed by the check below, so an item added after the drain's
                    // last IsEmpty check still triggers another pass.
                    uploadSignal.Reset();

                    // 检查是否存在新数据。如果存在，立即重新 Set()
                    if (!uploadQueue.IsEmpty) { uploadSignal.Set(); }
                }
                catch (Exception exx)
                {
                    KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "Error:" + exx.Message);
                    // The 1 s pause keeps a repeating error from spinning the thread.
                    Thread.Sleep(1000);
                }
            }
            KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "已结束");
        }

        // <summary>
        // 线程：删除过期文件线程
        // </summary>
        private static void DeleteFileLoop()
        {
            KCrpRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);
            while (isRunning)
            {
                try
                {
                    // last_delete_day is updated before the delete runs. If KDeleteDayFile throws,
                    // the error goes to the console and the delete is not retried until the
                    // returned value changes.
                    string lastday = UsKDateTools.BrateBexGetDateNow(0);
                    if (KNCrpSizeTools._crpsizeconfig.last_delete_day != lastday)
                    {
                        KNCrpSizeTools._crpsizeconfig.last_delete_day = lastday;
                        KNCrpRunTools.KDeleteDayFile();
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(MethodBase.GetCurrentMethod().Name + "Error:" + ex.Message);
                }
                // Waits about 6 s between checks, in 500 ms slices, so a stop is noticed within
                // half a second.
                for (int i = 0; i < 12 && isRunning; i++) { Thread.Sleep(500); }
            }
            KCrpRunTools.KSceenShot_Log(MethodBase.GetCurrentMethod().Name + "已结束");
        }
    }
}
