/*
 * Captures a still image from a room's camera stream with an external ffmpeg process, and can send
 * it to a head-count service. KSceenShotIn finds the room and camera type in
 * KCrpTools._crpconfig.dict, builds a file path and runs KCaptureFrameAsync.
 * KSceenShot_CountIn_File posts the saved picture as base64 to the uct URL and writes the count
 * and an analysed image back. KSceenShot_CountIn puts a cache in front of both: a hit returns
 * stored values, and a miss captures and then counts. Checked failures return result -1, and each
 * method updates the passed item in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
    /// <summary>
    /// 摄像头截图和人数统计
    /// </summary>
    public class KCrpRunTools
    {
        /// <summary>
        /// 截图日志
        /// </summary>
        public static void KSceenShot_Log(string sMsg)
        {
            UsKLogTools.D("[kcrp] " + sMsg);
        }

        /// <summary>
        /// 截图保存的虚拟目录
        /// </summary>
        public static string getsavepath()
        {
            return "/kcrp/screenshot/";
        }

        /// <summary>
        /// 截图：按房间(vkey)和摄像头类型(vtype 1老师 2学生 3电脑)从视频流截取一张图片，保存到pic
        /// </summary>
        public static async Task<APIResult> KSceenShotIn(KCrpEntity_Response item)
        {
            // The result starts at -1, so every early return below reports a failure.
            var result = new APIResult { result = -1 };
            var dict = KCrpTools._crpconfig?.dict;
            // Dictionary.TryGetValue throws on a null key, so a null vkey is looked up as "" and
            // simply misses.
            if (dict == null || !dict.TryGetValue(item.vkey ?? "", out var videos))
            {
                result.msg = "房间没有摄像头配置:" + item.vkey;
                return result;
            }

            // Any other vtype, such as 4, gives a null list, which leads to the "no such camera"
            // message below.
            var list = item.vtype == 1 ? videos.teacher : item.vtype == 2 ? videos.student : item.vtype == 3 ? videos.pc : null;
            var video = list?.FirstOrDefault(v => !string.IsNullOrEmpty(v.url));
            if (video == null)
            {
                result.msg = $"房间没有此类摄像头:{item.vkey}-{item.vtype}";
                return result;
            }

            // save_one 为1时每个房间只保留一张图，否则按日期目录保存每次的截图
            var dtNow = UsKDateTools.Now();
            var sName = item.vkey + "_" + item.vtype;
            // With vkey "R1", vtype 2 and save_one 1, the path is "/kcrp/screenshot/R1_2.jpg" and
            // each capture overwrites it. Otherwise the path is
            // "/kcrp/screenshot/<yyyyMMdd>/R1_2_<HHmmssfff>.jpg".
            var sPic = getsavepath() + (item.save_one == 1 ? sName : dtNow.ToString("yyyyMMdd") + "/" + sName + "_" + dtNow.ToString("HHmmssfff")) + ".jpg";
            var sFile = UsMapPath.UsPath(sPic);
            // ffmpeg does not create missing folders, so the dated folder is made first. The call
            // does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));

            if (!await KCaptureFrameAsync(video.url, sFile))
            {
                result.msg = "截图失败:" + item.vkey;
                return result;
            }

            // pic keeps the virtual path. The count step maps it to a file again.
            item.pic = sPic;
            result.result = 0;
            result.msg = "截图成功";
            result.data = item;
            return result;
        }

        /// <summary>
        /// 截图并统计人数，统计结果在缓存有效期内直接返回
        /// </summary>
        public static async Task<APIResult> KSceenShot_CountIn(KCrpEntity_Response item)
        {
            var cache = KNCrpCacheTools.GetData(item);
            if (cache != null)
            {
                // A hit copies only count, pic and pic2. It takes no new capture and leaves
                // timeshot and time untouched.
                item.count = cache.count;
                item.pic = cache.pic;
                item.pic2 = cache.pic2;
                return new APIResult { result = 0, msg = "人数统计成功", data = item };
            }

            var result = await KSceenShotIn(item);
            if (result.result != 0)
            {
                return result;
            }

            result = await KSceenShot_CountIn_File(item);
            // Only a successful count is cached, so after a failed capture or count the next call
            // tries again.
            if (result.result == 0)
            {
                KNCrpCacheTools.AddData(item);
            }
            return result;
        }

        /// <summary>
        /// 把截图(pic)发送到人数统计服务，设置人数(count)和分析图(pic2)
        /// </summary>
        public static async Task<APIResult> KSceenShot_CountIn_File(KCrpEntity_Response item)
        {
            var result = new APIResult { result = -1 };
            var uct = KCrpTools._crpconfig?.uct;
            if (uct == null || string.IsNullOrEmpty(uct.url))
            {
                result.msg = "没有启用的人数统计服务";
                return result;
            }

            // An empty pic, or an empty string from the conversion, ends with "no screenshot"
            // before any request is sent.
            var sBase64 = string.IsNullOrEmpty(item.pic) ? "" : KCrpTools.ToBase64FromFile(UsMapPath.UsPath(item.pic));
            if (sBase64 == "")
            {
                result.msg = "没有截图:" + item.vkey;
                return result;
            }

            try
            {
                // The request body is {"image":"<base64>"}.
                var body = UsKJSONTools.SerializeObject(new { image = sBase64 });
                var r = await Task.Run(() => UsKHttpTools.UsHTTPSend_In(uct.url, body, UsHTTPMethod.Post, new()
                {
                    method = UsHTTP_Used_Method.JSON,
                    TimeOut = 30
                }));
                if (r.result != 0)
                {
                    result.msg = "人数统计失败:" + r.msg;
                    return result;
                }

                // On success the service's JSON body is in r.msg. A body that is not JSON throws
                // here and is handled by the catch below.
                var jo = JObject.Parse(r.msg);
                // A missing "count" gives null. A value that cannot convert to int throws and is
                // handled by the catch.
                item.count = (int?)jo["count"];
                var sImage = (string)jo["image"];
                if (!string.IsNullOrEmpty(sImage))
                {
                    // ChangeExtension with null drops ".jpg", so "/kcrp/screenshot/R1_2.jpg"
                    // becomes "/kcrp/screenshot/R1_2_analyse.jpg".
                    var sPic2 = Path.ChangeExtension(item.pic, null) + "_analyse.jpg";
                    KCrpTools.SaveBase64ImageToFile(sImage, UsMapPath.UsPath(sPic2));
                    item.pic2 = sPic2;
                }
                // timeshot is incremented only after a response has been parsed. Cache hits never
                // increment it.
                item.timeshot++;
            }
            catch (Exception e)
            {
                UsKLogTools.E("人数统计异常:" + item.vkey, e);
                result.msg = "人数统计失败:" + e.Message;
                return result;
            }

            result.result = 0;
            result.msg = "人数统计成功";
            result.data = item;
            return result;
        }

        /// <summary>
        /// ffmpeg 从视频流截取一帧，10秒超时
        /// </summary>
        private static async Task<bool> KCaptureFrameAsync(string sInput, string sOutput)
        {
            // FileName is a bare name, so ffmpeg must be found on the PATH. Otherwise Start
            // throws, and the outer catch returns false.
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "ffmpeg",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
            if (sInput.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase))
            {
                process.StartInfo.ArgumentList.Add("-rtsp_transport");
                process.StartInfo.ArgumentList.Add("tcp");
            }
            // ArgumentList passes each argument separately, so URLs with spaces or "&" need no
            // quoting. -y overwrites the output, -frames:v 1 stops after one frame, and -update 1
            // writes a single image to the fixed name.
            foreach (var s in new[] { "-y", "-i", sInput, "-frames:v", "1", "-update", "1", sOutput })
            {
                process.StartInfo.ArgumentList.Add(s);
            }

            try
            {
                process.Start();
                // Both pipes are drained while waiting. If a pipe's buffer filled up, ffmpeg could
                // block and never exit.
                var errorTask = process.StandardError.ReadToEndAsync();
                var outputTask = process.StandardOutput.ReadToEndAsync();
                // The 10-second limit covers only the wait for the process to exit.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                try
                {
                    await process.WaitForExitAsync(cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // Kill stops ffmpeg itself, not any child processes.
                    process.Kill();
                    KSceenShot_Log("截图超时:" + sInput);
                    return false;
                }
                var error = await errorTask;
                await outputTask;
                if (process.ExitCode != 0)
                {
                    // Only the last line of stderr is logged, which is usually ffmpeg's own error
                    // message.
                    KSceenShot_Log($"截图失败({process.ExitCode}):{sInput} {error.Trim().Split('\n').LastOrDefault()}");
                    return false;
                }
                // An exit code of 0 without an output file still counts as a failure.
                return File.Exists(sOutput);
            }
            catch (Exception e)
            {
                UsKLogTools.E("截图异常:" + sInput, e);
                return false;
            }
        }
    }
}
