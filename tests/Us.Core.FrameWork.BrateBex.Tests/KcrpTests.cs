/*
 * Tests the camera-counting tools from start to finish, using a stub counting server and a stub
 * upload platform. Configuration goes in through kiop_config. Screenshots come from still PNG
 * files that ffmpeg renders and then reads as camera addresses. Counts are cached, and the
 * scheduled service uploads one record per room. The tests also cover schedule parsing, time
 * alignment, old-picture cleanup and disk accounting. Many of these tools keep static state, such
 * as the loaded config, the count cache and the running service. The tests therefore depend on
 * parallel runs being switched off for the whole assembly and on the cache being cleared and the
 * service stopped between tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Us.Core.FrameWork.BrateBex.kcrp;
using Us.Core.FrameWork.Utils;
using Us.Stubs;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so each test gets
    /// fresh stub servers that are shut down when it ends.
    /// </summary>
    public class KcrpTests : IDisposable
    {
        /// <summary>
        /// Its Url becomes the address of the UCT server item. Requests counts the calls it
        /// receives, and Count(bytes) gives the count it answers for a given picture, so tests can
        /// compute the expected value.
        /// </summary>
        private readonly StubCountServer _counter = new StubCountServer();
        /// <summary>
        /// BaseUrl is given as basic_mmu_url, and Received collects every upload with its path and
        /// item fields.
        /// </summary>
        private readonly StubUploadPlatform _platform = new StubUploadPlatform();

        public KcrpTests()
        {
            // The cache is static. Without clearing it, a count stored by an earlier test would
            // answer this test's request, and the single-request check in the screenshot_count
            // test would fail.
            KNCrpCacheTools._cache.Clear();
        }

        public void Dispose()
        {
            _counter.Dispose();
            _platform.Dispose();
        }

        /// <summary>
        /// A camera: a picture that ffmpeg reads as the stream address.
        /// </summary>
        private static string Camera(string source)
        {
            // Each call creates a new temp directory, so the three cameras of TwoRooms get
            // separate files even though they share the name cam.png.
            var file = Path.Combine(TestRequest.TempDir(), "cam.png");
            // The lavfi input builds the named test pattern at 320x240, and -frames:v 1 writes a
            // single frame. ffmpeg must be on the PATH.
            using var p = Process.Start(new ProcessStartInfo("ffmpeg", $"-loglevel error -y -f lavfi -i {source}=size=320x240 -frames:v 1 {file}") { UseShellExecute = false });
            // Waiting here means the picture exists before any config refers to it.
            p.WaitForExit();
            return file;
        }

        /// <summary>
        /// Builds two rooms: r1 has teacher camera t1 and student camera s1, and r2 has student
        /// camera s2. uctEnabled sets isenable on the counting server, so passing 0 turns counting
        /// off while capture still works.
        /// </summary>
        private KRtspServerConfig_Odata_CRP TwoRooms(int uctEnabled = 1)
        {
            // kweb sorts camera ids by kind. t1 is the teacher, s1 and s2 are students, and the pc
            // list is empty, which is what the saved dict["r2"].pc checks.
            return new KRtspServerConfig_Odata_CRP
            {
                oserver = new List<KN_K_ServerItem>
                {
                    new KN_K_ServerItem { server_type_enum = KN_K_ServerItem_Type.TYPE_CRP, isenable = 1 },
                    new KN_K_ServerItem { server_type_enum = KN_K_ServerItem_Type.TYPE_UCT, isenable = uctEnabled, url = _counter.Url },
                },
                kweb = "{\"iop_camera_teacher_id\":\"t1\",\"iop_camera_student_id\":\"s1,s2\",\"iop_camera_pc_id\":\"\"}",
                conn = new KN_K_Crp_Conn { basic_mmu_url = _platform.BaseUrl, token = "tk1" },
                videolist = new List<RoomVideoSync>
                {
                    new RoomVideoSync { id = "t1", roomid = "r1", url = Camera("testsrc") },
                    new RoomVideoSync { id = "s1", roomid = "r1", url = Camera("smptebars") },
                    new RoomVideoSync { id = "s2", roomid = "r2", url = Camera("rgbtestsrc") },
                },
                roomlist = new List<KN_K_Crp_Room>
                {
                    new KN_K_Crp_Room { roomid = "r1", roomname = "一号教室", tokenid = "r1" },
                    new KN_K_Crp_Room { roomid = "r2", roomname = "二号教室", tokenid = "r2" },
                }
            };
        }

        /// <summary>
        /// Starts the service, waits up to 40 s for two uploads, then stops the service.
        /// </summary>
        private async Task RunServiceUntilTwoUploads(Func<Task> start)
        {
            // The wait loop never fails on its own. If fewer than two uploads arrive within the
            // deadline, the caller's assertions on Received report it.
            try
            {
                await start();
                var deadline = DateTime.Now.AddSeconds(40);
                while (_platform.Received.Count < 2 && DateTime.Now < deadline)
                {
                    // Polls every 200 ms and stops as soon as two uploads are recorded, so a fast
                    // run does not wait out the full 40 s.
                    await Task.Delay(200);
                }
            }
            finally
            {
                // Runs even when start throws or the wait times out. server_is_run = 0 stops the
                // service so it cannot keep uploading into the next test.
                KNCrpSetConfigTools.SetRoomInfo(new KNCrp_Config { server_is_run = 0, disk_totalspace = 10 });
            }
        }

        [Fact]
        public async Task Kiop_config_saves_rooms_with_their_cameras()
        {
            var result = await KCrpTools.kiop_config(TwoRooms());

            Assert.Equal(0, result.result);
            var saved = KCrpConfigTools.GetConfig();
            Assert.Equal(new[] { "t1" }, saved.dict["r1"].teacher.Select(v => v.id));
            Assert.Equal(new[] { "s1" }, saved.dict["r1"].student.Select(v => v.id));
            Assert.Equal(new[] { "s2" }, saved.dict["r2"].student.Select(v => v.id));
            Assert.Empty(saved.dict["r2"].pc);
            // The counting server URL from the UCT item is copied into the static _crpconfig.
            Assert.Equal(_counter.Url, KCrpTools._crpconfig.uct.url);
        }

        [Fact]
        public async Task Config_without_an_enabled_crp_server_is_refused()
        {
            // A valid config is loaded first, so the test can show that a refused one does not
            // wipe it.
            await KCrpTools.kiop_config(TwoRooms());
            var config = TwoRooms();
            config.oserver[0].isenable = 0;

            var result = await KCrpTools.kiop_config(config);

            Assert.Equal(-1, result.result);
            // After the refusal the earlier crp settings are still in place.
            Assert.NotNull(KCrpTools._crpconfig.crp);
        }

        [Fact]
        public async Task Screenshot_count_captures_counts_and_then_answers_from_the_cache()
        {
            await KCrpTools.kiop_config(TwoRooms());
            // vtype 2 picks the room's student camera, which is s1 for r1.
            var item = new KCrpEntity_Response { key = "r1", vkey = "r1", vtype = 2 };

            var result = await KCrpTools.screenshot_count(item);

            Assert.Equal(0, result.result);
            var picture = File.ReadAllBytes(UsMapPath.UsPath(item.pic));
            // The count must equal what the stub returns for exactly the saved picture bytes.
            Assert.Equal(StubCountServer.Count(picture), item.count);
            // pic2 holds a byte-for-byte copy of pic.
            Assert.Equal(picture, File.ReadAllBytes(UsMapPath.UsPath(item.pic2)));
            Assert.Equal(1, item.timeshot);

            // A second request with the same key and vtype is answered from the cache. The count
            // matches, and the counting server still shows one request.
            var again = new KCrpEntity_Response { key = "r1", vkey = "r1", vtype = 2 };
            Assert.Equal(0, (await KCrpTools.screenshot_count(again)).result);
            Assert.Equal(item.count, again.count);
            Assert.Equal(1, _counter.Requests);
        }

        [Fact]
        public async Task Screenshot_fails_without_a_camera_of_that_kind_or_a_readable_stream()
        {
            var config = TwoRooms();
            // Points r1's teacher camera at a file that does not exist.
            config.videolist[0].url = "/no/such/camera.png";
            await KCrpTools.kiop_config(config);

            // Room r9 is not configured. The next line asks r2 for vtype 3, and r2 has only a
            // student camera.
            Assert.NotEqual(0, (await KCrpTools.screenshot(new KCrpEntity_Response { vkey = "r9", vtype = 2 })).result);
            Assert.NotEqual(0, (await KCrpTools.screenshot(new KCrpEntity_Response { vkey = "r2", vtype = 3 })).result);
            var broken = new KCrpEntity_Response { vkey = "r1", vtype = 1 };
            Assert.NotEqual(0, (await KCrpTools.screenshot(broken)).result);
            // A failed capture leaves pic unset.
            Assert.Null(broken.pic);
            // save_one = 1 gives a fixed file name of the form vkey_vtype.jpg under getsavepath,
            // here r2_2.jpg.
            var one = new KCrpEntity_Response { vkey = "r2", vtype = 2, save_one = 1 };
            Assert.Equal(0, (await KCrpTools.screenshot(one)).result);
            Assert.Equal(KCrpRunTools.getsavepath() + "r2_2.jpg", one.pic);
        }

        [Fact]
        public async Task Counting_needs_an_enabled_counting_server_and_a_picture()
        {
            await KCrpTools.kiop_config(TwoRooms(uctEnabled: 0));
            var item = new KCrpEntity_Response { key = "r1", vkey = "r1", vtype = 2 };
            // Capture alone succeeds even with counting turned off.
            Assert.Equal(0, (await KCrpTools.screenshot(item)).result);

            // With the counting server disabled, both counting calls fail.
            Assert.NotEqual(0, (await KCrpTools.screenshot_count_file(item)).result);
            Assert.NotEqual(0, (await KCrpTools.screenshot_count(new KCrpEntity_Response { key = "r2", vkey = "r2", vtype = 2 })).result);
            await KCrpTools.kiop_config(TwoRooms());
            // Once counting is enabled again, counting still fails for an item that has no
            // picture.
            Assert.NotEqual(0, (await KCrpTools.screenshot_count_file(new KCrpEntity_Response { vkey = "r1" })).result);
            // Failed counts leave count null rather than writing zero.
            Assert.Null(item.count);
        }

        [Fact]
        public void Cache_answers_only_while_fresh_and_per_camera_kind()
        {
            var item = new KCrpEntity_Response { key = "c1", vtype = 2, count = 4 };
            KNCrpCacheTools.AddData(item);

            Assert.Same(item, KNCrpCacheTools.GetData(new KCrpEntity_Response { key = "c1", vtype = 2 }));
            Assert.Null(KNCrpCacheTools.GetData(new KCrpEntity_Response { key = "c1", vtype = 1 }));
            Assert.Null(KNCrpCacheTools.GetData(new KCrpEntity_Response { key = "c2", vtype = 2 }));
            Thread.Sleep(20);
            // A second argument of 0 makes even the 20 ms old entry count as stale, so GetData
            // returns null.
            Assert.Null(KNCrpCacheTools.GetData(new KCrpEntity_Response { key = "c1", vtype = 2 }, 0));

            var newer = new KCrpEntity_Response { key = "c1", vtype = 2, count = 5 };
            // Adding again under the same key and vtype replaces the earlier entry.
            KNCrpCacheTools.AddData(newer);
            Assert.Same(newer, KNCrpCacheTools.GetData(new KCrpEntity_Response { key = "c1", vtype = 2 }));
        }

        [Fact]
        public async Task Service_runs_once_for_every_room_and_uploads_the_counts()
        {
            await KCrpTools.kiop_config(TwoRooms());
            // is_start_run_once = 1 makes the rooms run right away, so the test does not wait for
            // the scheduled time 8 on that date.
            var config = new KNCrp_Config
            {
                server_is_run = 1,
                is_start_run_once = 1,
                work_count = 2,
                retain_days = 7,
                disk_totalspace = 10,
                times = new List<KNCrp_Config_Time>
                {
                    new KNCrp_Config_Time
                    {
                        time = new List<string> { "8" },
                        date = new List<string> { "20261213" },
                        room = new List<KNCrp_Config_Room> { new KNCrp_Config_Room { roomId = "r1" }, new KNCrp_Config_Room { roomId = "r2" } }
                    }
                }
            };
            await RunServiceUntilTwoUploads(async () => KNCrpSetConfigTools.SetRoomInfo(config));

            var received = _platform.Received;
            // Exactly one upload per room.
            Assert.Equal(new[] { "r1", "r2" }, received.Select(r => (string)r.item["room_id"]).OrderBy(s => s));
            // Each upload path ends with the media-transcode route followed by the token tk1 from
            // conn.
            Assert.All(received, r => Assert.EndsWith(NSE_Hcter.hc_mediatranscode_url + "tk1", r.path));
            var r1 = received.Single(r => (string)r.item["room_id"] == "r1").item;
            Assert.Equal("一号教室", (string)r1["room_name"]);
            // The uploaded count is a string and equals the stub's count for the raw image the
            // upload points to.
            Assert.Equal(StubCountServer.Count(File.ReadAllBytes(UsMapPath.UsPath((string)r1["img_raw_url"]))).ToString(), (string)r1["count"]);
            // disk_totalspace is taken as gigabytes, so 10 becomes 10 × 1024³ bytes.
            Assert.Equal(10d * 1024 * 1024 * 1024, KNCrpSizeTools._crpsizeconfig.totalspace);
        }

        [Fact]
        public async Task Rooms_queued_while_a_capture_runs_are_taken_after_it()
        {
            var config = TwoRooms();
            var slow = Path.Combine(TestRequest.TempDir(), "slow.png");
            // mkfifo makes s1's camera a named pipe. ffmpeg's read of it blocks until a writer
            // opens it and sends data, which keeps r1's capture running. This needs a Unix system.
            Process.Start("mkfifo", slow).WaitForExit();
            config.videolist[1].url = slow;
            await KCrpTools.kiop_config(config);
            // work_count = 1 means one worker, so the second room has to queue behind the first.
            KNCrp_Config Once(string room) => new KNCrp_Config
            {
                server_is_run = 1,
                is_start_run_once = 1,
                work_count = 1,
                disk_totalspace = 10,
                times = new List<KNCrp_Config_Time> { new KNCrp_Config_Time { room = new List<KNCrp_Config_Room> { new KNCrp_Config_Room { roomId = room } } } }
            };
            await RunServiceUntilTwoUploads(async () =>
            {
                KNCrpSetConfigTools.SetRoomInfo(Once("r1"));
                // Opening the camera for writing waits until the capture of r1 reads it.
                using var camera = await Task.Run(() => new FileStream(slow, FileMode.Open, FileAccess.Write)).WaitAsync(TimeSpan.FromSeconds(20));
                // r2 is queued while r1's capture is still blocked on the pipe. Writing the
                // picture lets r1 finish, and closing the stream at the end of the lambda ends the
                // pipe input.
                KNCrpThread.StartRunOnce(Once("r2"));
                camera.Write(File.ReadAllBytes(Camera("smptebars")));
            });

            // Both rooms are uploaded, so the run queued during the busy capture was not dropped.
            Assert.Equal(new[] { "r1", "r2" }, _platform.Received.Select(r => (string)r.item["room_id"]).OrderBy(s => s));
        }

        [Fact]
        public void Schedule_parsing_keeps_each_room_date_and_chosen_time()
        {
            var config = new KNCrp_Config
            {
                times = new List<KNCrp_Config_Time>
                {
                    new KNCrp_Config_Time
                    {
                        // r1's tid {0,2,9} keeps times 8 and 1745, because index 9 is out of
                        // range. The blank date is dropped and " 20261213 " is trimmed, leaving
                        // two dates, so r1 gets 2×2 = 4 entries. r2 has no tid and gets 3×2 = 6.
                        // The empty room id is skipped, and r3 has no times and adds nothing, for
                        // 10 in total.
                        time = new List<string> { "8", "930", "1745" },
                        date = new List<string> { " 20261213 ", "20261214", "" },
                        room = new List<KNCrp_Config_Room>
                        {
                            new KNCrp_Config_Room { roomId = " r1 ", tid = new List<int> { 0, 2, 9 } },
                            new KNCrp_Config_Room { roomId = "" },
                            new KNCrp_Config_Room { roomId = "r2" },
                        }
                    },
                    new KNCrp_Config_Time { time = new List<string>(), date = new List<string> { "20261213" }, room = new List<KNCrp_Config_Room> { new KNCrp_Config_Room { roomId = "r3" } } }
                }
            };

            var list = KNCrpThreadTools.ParseConfig(config);

            Assert.Equal(4, list.Count(i => i.RoomId == "r1"));
            Assert.Equal(6, list.Count(i => i.RoomId == "r2"));
            Assert.Equal(10, list.Count);
            Assert.Contains(list, i => i.Date == "20261213");
            Assert.Empty(KNCrpThreadTools.ParseConfig(new KNCrp_Config()));
        }

        [Fact]
        public void Effective_times_formatting_and_aligned_times()
        {
            var times = new List<string> { "8", "9", "10" };
            // With a null tid the same list instance is returned.
            Assert.Same(times, KNCrpThreadTools.GetEffectiveTimes(times, null));
            // Indexes 2, 0 and 0 give 10, 8 and 8, keeping both order and duplicates. Indexes 3
            // and -1 are outside the three times and are dropped.
            Assert.Equal(new[] { "10", "8", "8" }, KNCrpThreadTools.GetEffectiveTimes(times, new List<int> { 2, 0, 0, 3, -1 }));

            foreach (var bad in new[] { null, "", "9:30", "75", "1260", "12345", "-5" })
            {
                // Each of these inputs is rejected with null.
                Assert.Null(KNCrpThreadTools.FormatTime(bad));
            }

            var day = new DateTime(2026, 12, 13);
            // 450 s is 7.5 minutes, and the next 300 s boundary is 10 minutes.
            Assert.Equal(day.AddMinutes(10), KNCrpThreadTools.GetNextAlignedTime(day.AddSeconds(450), 300));
            // A time exactly on a boundary moves to the next one, so the result is always strictly
            // later.
            Assert.Equal(day.AddMinutes(15), KNCrpThreadTools.GetNextAlignedTime(day.AddMinutes(10), 300));
            // 86390 s plus alignment to 30 s reaches 86400 s, which rolls over to the next
            // midnight.
            Assert.Equal(day.AddDays(1), KNCrpThreadTools.GetNextAlignedTime(day.AddSeconds(86390), 30));
        }

        [Fact]
        public void Delete_day_files_keeps_recent_pictures_and_clears_empty_folders()
        {
            var dir = TestRequest.TempDir();
            var old = Path.Combine(dir, "d1", "a.jpg");
            Directory.CreateDirectory(Path.Combine(dir, "d1"));
            Directory.CreateDirectory(Path.Combine(dir, "empty", "deeper"));
            File.WriteAllBytes(old, new byte[100]);
            File.WriteAllBytes(Path.Combine(dir, "d1", "keep.png"), new byte[10]);

            // With 1 day kept, the new jpg survives, and empty folders are removed even when
            // nested.
            KNCrpRunTools.KDeleteDayFile(dir, 1);
            Assert.True(File.Exists(old));
            Assert.False(Directory.Exists(Path.Combine(dir, "empty")));
            // Only the 100-byte jpg is counted. The 10-byte png is ignored by both size functions.
            Assert.Equal(100, KNCrpRunTools.KGetDirFileSize(dir));
            Assert.Equal(100, KNCrpRunTools.KGetDirTimeFileSize(dir, DateTime.Now));
            // KGetDirTimeFileSize counts only files from the given day, so yesterday gives 0.
            Assert.Equal(0, KNCrpRunTools.KGetDirTimeFileSize(dir, DateTime.Now.AddDays(-1)));

            Thread.Sleep(20);
            // Keeping 0 days deletes the jpg, which is older than now after the sleep. The png is
            // never deleted.
            KNCrpRunTools.KDeleteDayFile(dir, 0);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(Path.Combine(dir, "d1", "keep.png")));
            // A missing directory has size 0 instead of throwing.
            Assert.Equal(0, KNCrpRunTools.KGetDirFileSize(Path.Combine(dir, "none")));
        }

        [Fact]
        public void Delete_day_files_measures_the_space_left()
        {
            var path = UsMapPath.UsPath(KCrpRunTools.getsavepath());
            Directory.CreateDirectory(path);
            File.WriteAllBytes(Path.Combine(path, "space.jpg"), new byte[2048]);
            // The parameterless KDeleteDayFile reads retain_days and totalspace from these static
            // settings.
            KNCrpSetConfigTools._crp2config.retain_days = 1;
            KNCrpSizeTools._crpsizeconfig.totalspace = 1024d * 1024;

            KNCrpRunTools.KDeleteDayFile();

            var size = KNCrpSizeTools.GetConfig();
            Assert.Equal(KNCrpRunTools.KGetDirFileSize(path), size.usedspace);
            // The check is at least 2048 rather than exactly 2048, since other jpgs may already be
            // in the save path.
            Assert.True(size.usedspace >= 2048);
            // freespace is totalspace minus usedspace.
            Assert.Equal(1024d * 1024 - size.usedspace, size.freespace);
        }

        [Fact]
        public void Soft_name_follows_the_edition()
        {
            Assert.True(KSoftNameTools.IsKCRP());
            Assert.False(KSoftNameTools.IsKVCS());
            // The edition's soft name is different from the base system name.
            Assert.NotEqual(Us.Core.FrameWork.Resources.KRF_Tools.BrateBex_SystemName, KSoftNameTools.KGetSoftName());
        }
    }
}
