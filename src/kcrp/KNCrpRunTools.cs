/*
 * Captures screenshots per room, queues the results for upload, posts upload batches to a remote
 * endpoint, and prunes old .jpg files while keeping disk-space statistics. The timed path runs
 * from KSceenShotIn onto the thread pool, then through RunMethodUploadHCScreenshot into
 * KSceenShotIn_Obj, which calls KCrpTools.screenshot. A success goes to KNCrpThread for counting,
 * and a failure becomes an upload item in KNCrpThread's queue. KSceenShot_Count_In times a
 * counting capture, caches it when it succeeds and queues an upload item in every case. All
 * methods share static state: the configs in KNCrpSetConfigTools, KNCrpSizeTools and
 * KCrpTools._crpconfig.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;
using Us.Standard.BrateBex.Core;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
    /// <summary> 
    /// 截图截图平台 软件截图
    /// </summary>
    public class KNCrpRunTools
    {
        #region 定时上传

        /// <summary>
        /// Returns right after handing the room to the thread pool, so a caller awaiting this task
        /// does not wait for the capture.
        /// </summary>
        public static async Task KSceenShotIn(HC_Run_RoomInfo roominfo)
        {
            UsKThreadPoolTools.QueueUserWorkItem(new WaitCallback(RunMethodUploadHCScreenshot), roominfo);
        }

        /// <summary>
        /// 执行定时截图
        /// </summary>
        /// <param name="roominfo"></param>
        private static async void RunMethodUploadHCScreenshot(object roominfo)
        {
            // The room arrives as object from the thread pool. The try/catch logs any failure,
            // because an exception leaving an async void method has no caller to receive it.
            try
            {
                await KSceenShotIn_Obj((HC_Run_RoomInfo)roominfo);
            }
            catch (Exception e)
            {
                UsKLogTools.E($"定时截图上传失败:{e.Message}", e);
            }

        }

        /// <summary>
        /// 这是上传的方法
        /// </summary>
        /// <param name="roominfo"></param>
        public static async Task<APIResult> KSceenShotIn_Obj(HC_Run_RoomInfo roominfo)
        {
            // Builds the request with the room id as both key and vkey. The other numeric flags go
            // to KCrpTools.screenshot as set here.
            var r1 = new KCrpEntity_Response()
            {
                key = roominfo.roomId,
                intype = 0,
                rtype = 1,
                save_one = 0,
                vkey = roominfo.roomId,
                vtype = 2,
                vtypeIn = ScreenShot_Type.UploadHcVideo,
                rtype_url = 1,
            };

            // Replaces the initializer's 0 with the configured is_save_one_image value, so
            // KNCrpSetConfigTools must have loaded its config.
            r1.save_one = KNCrpSetConfigTools._crp2config.is_save_one_image;

            var result = new APIResult();

            result = await KCrpTools.screenshot(r1);


            // A result of 0 means success. Successful requests go to KNCrpThread for counting, and
            // only failures are turned into an upload item here.
            if (result.result == 0)
            {
                KNCrpThread.AddToCount(r1);
            }
            else
            {
                // The failure item reports count as "-1" when the response had no count. Its
                // room_name starts as the room id until the room list supplies a name.
                var item = new KNCrp_RoomHCInterface()
                {
                    room_id = r1.key,
                    room_name = r1.key,
                    count = r1.count == null ? "-1" : r1.count + "",
                    id = "",
                    img_raw_url = r1.pic,
                    img_analyse_url = r1.pic2,
                    analyse_time = UsKDateTools.BrateBexGetNow()
                };

                // Finds the room by id in the configured room list. When none matches, room_name
                // stays equal to the room id.
                var room = KCrpTools._crpconfig.roomlist.FirstOrDefault(r => r.roomid == item.room_id);

                if (room != null)
                {
                    item.room_name = room.roomname;
                }

                KNCrpThread.AddToUploadQueue(item);
            }

            var _result = result.result == 0 ? "截图成功" : "截图失败";

            UsKLogTools.D($"{_result}-房间号:{r1.key}-时间:{roominfo.time}");

            if (result.result != 0)
            {
                UsKLogTools.D($"{_result}-房间号:{r1.key}-{result.msg}");
            }

            return result;
        }

        /// <summary>
        /// 执行截图数量
        /// </summary>
        /// <param name="r1"></param>
        public static async Task KSceenShot_Count_In(KCrpEntity_Response r1)
        {
            // Times only the counting call. The elapsed seconds go into r1.time and the log line,
            // so a 2500 ms call gives 2.5.
            var stopwatch = Stopwatch.StartNew();

            var result =await KCrpTools.screenshot_count_file(r1);

            stopwatch.Stop();

            r1.time = stopwatch.Elapsed.TotalSeconds;

            if (result.result == 0)
            {

                // Only successful counts are cached, but the upload item below is queued whatever
                // the result.
                KNCrpCacheTools.AddData(r1);

            } 

            // count becomes "-1" when r1.count is null, otherwise its text form.
            var item = new KNCrp_RoomHCInterface()
            {
                room_id = r1.key,
                room_name = r1.key,
                count = r1.count == null ? "-1" : r1.count + "",
                id = "",
                img_raw_url = r1.pic,
                img_analyse_url = r1.pic2,
                analyse_time = UsKDateTools.BrateBexGetNow()
            };

            var room = KCrpTools._crpconfig.roomlist.FirstOrDefault(r => r.roomid == item.room_id);

            if (room != null)
            {
                item.room_name = room.roomname;
            }

            KNCrpThread.AddToUploadQueue(item);

            var _result = result.result == 0 ? "截图成功" : "截图失败";

            UsKLogTools.D(
                $"{_result}-房间号:{r1.key}-数量{r1.count}-次数:{r1.timeshot}-耗时:{r1.time}");
        }

        public static bool KSceenShotUpload(List<KNCrp_RoomHCInterface> roominfo)
        {
            // The URL joins the base address, the transcode path and the token in that order, so
            // the token travels in the URL rather than in the body.
            var url = KCrpTools._crpconfig.conn.basic_mmu_url + NSE_Hcter.hc_mediatranscode_url + KCrpTools._crpconfig.conn.token;

            // The whole list is serialized once, and the same body is reused for every attempt.
            var body = UsKJSONTools.SerializeObject(roominfo);

            // Makes up to five attempts with TimeOut 30. A result of 0 ends the loop; after any
            // other result the calling thread sleeps one second before trying again.
            for (int i = 0; i < 5; i++)
            {
                var sent = UsKHttpTools.UsHTTPSend_In(url, body, UsHTTPMethod.Post, new()
                {
                    method = UsHTTP_Used_Method.JSON,
                    TimeOut = 30
                });

                if (sent.result == 0)
                {
                    UsKLogTools.D($"截图内容:成功-房间号:{roominfo[0].room_id}-次数:{roominfo[0].count}");

                    break;
                }

                Thread.Sleep(1000);
            }

            return true;
        }


        /// <summary>
        /// 自动删除文件释放磁盘空间
        /// </summary>
        public static void KDeleteDayFile()
        {
            // The configured save path is mapped to a physical location, and retain_days comes
            // from the kcrp2 config.
            var path = KCrpRunTools.getsavepath();

            path = UsMapPath.UsPath(path);

            var argi = KNCrpSetConfigTools._crp2config.retain_days;

            KCrpRunTools.KSceenShot_Log(string.Format("R3081", argi));

            try
            {
                // After pruning, space statistics are recomputed from the remaining .jpg files.
                // usedspace is the bytes in the whole tree, lastdaygrow is the bytes created
                // yesterday, and freespace is total minus used, which is negative when the files
                // exceed the configured total.
                KDeleteDayFile(path, argi);

                KNCrpSizeTools._crpsizeconfig.usedspace = KGetDirFileSize(path);
                KNCrpSizeTools._crpsizeconfig.lastdaygrow = KGetDirTimeFileSize(path, UsKDateTools.Now().AddDays(-1));
                KNCrpSizeTools._crpsizeconfig.freespace = KNCrpSizeTools._crpsizeconfig.totalspace -
                                                         KNCrpSizeTools._crpsizeconfig.usedspace;

                // Replaces the shared size config and persists it.
                KNCrpSizeTools.SaveConfig(KNCrpSizeTools._crpsizeconfig);
            }
            catch (Exception e)
            {
                UsKLogTools.E("KDeleteDayFile", e);
            }
        }

        /// <summary>
        /// 自动删除文件释放磁盘空间 手动调用
        /// </summary>
        public static void KDeleteDayFileApi(string day)
        {
            var path = KCrpRunTools.getsavepath();

            path = UsMapPath.UsPath(path);

            try
            {
                // The day text is converted with Ext_ToInt and used as retain_days. Unlike the
                // scheduled version, this one does not refresh the space statistics.
                KDeleteDayFile(path, day.Ext_ToInt());
            }
            catch (Exception e)
            {
                UsKLogTools.E("KDeleteDayFileApi", e);
            }
        }

        /// <summary>
        /// 自动删除文件释放磁盘空间
        /// </summary>
        public static void KDeleteDayFile(string path, int retain_days)
        {
            try
            {
                if (!Directory.Exists(path)) return;

                // Files created before now minus retain_days are removed. With retain_days 7 at
                // noon on the 10th, the cutoff is noon on the 3rd; with retain_days 0, the cutoff
                // is the current moment.
                DateTime cutoffTime = UsKDateTools.Now().AddDays(-retain_days);

                // Only .jpg files in all subdirectories are considered, so other file types are
                // never deleted here.
                var files = Directory.GetFiles(path, "*.jpg", SearchOption.AllDirectories);

                foreach (var file in files)
                {
                    // Each file has its own try, so a locked or vanished file is skipped silently
                    // without stopping the rest.
                    try
                    {
                        var fileInfo = new FileInfo(file);

                        if (fileInfo.CreationTime < cutoffTime)
                        {

                            // Resetting the attributes to Normal clears flags such as read-only
                            // that would make Delete fail.
                            fileInfo.Attributes = FileAttributes.Normal;

                            fileInfo.Delete();
                        }
                    }
                    catch
                    { 
                    }
                }

                // Longer paths sort first, so a child directory is checked before its parent. A
                // parent that its child's removal leaves empty is then deleted in the same pass.
                var dirs = Directory.GetDirectories(path, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length);

                foreach (var dir in dirs)
                {
                    try
                    {

                        // Only directories with no entries at all are removed. The Exists check
                        // skips a directory that is already gone.
                        if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
                        {
                            Directory.Delete(dir);
                        }
                    }
                    catch
                    { 
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Sums the byte length of every .jpg under path, recursively. It skips files whose size
        /// cannot be read and returns 0 when the directory is missing or enumeration fails.
        /// </summary>
        public static double KGetDirFileSize(string path)
        {
            var size = 0d;

            try
            {
                if (!Directory.Exists(path)) return 0;

                long totalSize = 0;

                var files = Directory.GetFiles(path, "*.jpg", SearchOption.AllDirectories);


                foreach (var file in files)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);

                        totalSize += fileInfo.Length;
                    }
                    catch
                    {
                    }
                }

                size = totalSize;
            }
            catch
            {
                size = 0d;
            }

            return size;
        }

        /// <summary>
        /// 文件创建日期等于某天的文件大小
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dnow"></param>
        /// <returns></returns>
        public static double KGetDirTimeFileSize(string path, DateTime dnow)
        {
            var size = 0d;

            try
            {
                if (!Directory.Exists(path)) return 0;

                long totalSize = 0;

                var files = Directory.GetFiles(path, "*.jpg", SearchOption.AllDirectories);


                foreach (var file in files)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);

                        // Compares calendar dates only, so a file created at any time on dnow's
                        // date counts. KDeleteDayFile passes yesterday to get lastdaygrow.
                        if (fileInfo.CreationTime.Date == dnow.Date)
                        {
                            totalSize += fileInfo.Length;
                        }
                         
                    }
                    catch
                    {
                    }
                }

                size = totalSize;
            }
            catch
            {
                size = 0d;
            }

            return size;
        }
        #endregion

    }
}
