/*
 * Expands a schedule configuration into flat date, time and room entries, caches them to a file,
 * and separately computes the next aligned tick of a timer. ParseConfig walks each config entry
 * and skips any that lack times, dates or rooms. For each room it narrows the time list through
 * GetEffectiveTimes and normalizes each time through FormatTime. It emits one item per room, date
 * and time, then saves the whole list through UsKConfigTools. GetNextAlignedTime shares no state
 * with the rest.
 */
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;
using System;
using System.Collections.Generic;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
    /// <summary>
    /// KNCrp 线程工具类
    /// </summary>
    public class KNCrpThreadTools
    {
        /// <summary>
        /// 将 KNCrp_Config 转换为 HC_Schedule_Item 并保存
        /// </summary>
        public static List<HC_Schedule_Item> ParseConfig(KNCrp_Config config)
        {
            // Returning here also skips the save, so an empty or missing config leaves any
            // existing cache file untouched.
            if (config == null || config.times == null || config.times.Count == 0)
                return new List<HC_Schedule_Item>();

            var list = new List<HC_Schedule_Item>();

            foreach (var cfg in config.times)
            {
                if (cfg.time == null || cfg.time.Count == 0)
                    continue; // 用户没有时间就不用管

                if (cfg.date == null || cfg.date.Count == 0)
                    continue; // 用户没有日期就不用管

                if (cfg.room == null || cfg.room.Count == 0)
                    continue; // 用户没有房间也不用管

                // The result is a cross product: 2 valid rooms, 3 dates and 2 effective times
                // yield 12 items.
                foreach (var room in cfg.room)
                {
                    if (string.IsNullOrEmpty(room.roomId))
                        continue;

                    // 根据 tid 获取需要处理的时间
                    var effectiveTimes = GetEffectiveTimes(cfg.time, room.tid);

                    foreach (var date in cfg.date)
                    {
                        if (string.IsNullOrEmpty(date))
                            continue;

                        foreach (var t in effectiveTimes)
                        {
                            string formattedTime = FormatTime(t);
                            // Times that FormatTime rejects are dropped one by one instead of
                            // failing the whole parse.
                            if (string.IsNullOrEmpty(formattedTime))
                                continue;

                            list.Add(
                                new HC_Schedule_Item
                                {
                                    Date = date.Trim(),
                                    Time = formattedTime,
                                    RoomId = room.roomId.Trim(),
                                }
                            );
                        }
                    }
                }
            }

            // This runs whenever the config had entries, even if every one was skipped, so an
            // empty list can be written. The path is relative and uses a backslash separator.
            UsKConfigTools.UsK_SaveConfig(
                list,
                @"config" + @"\HC_Schedule_List.usk.cache"
            );

            return list;
        }

        /// <summary>
        /// 根据 tid 获取有效的时间列表
        /// </summary>
        public static List<string> GetEffectiveTimes(List<string> timeList, List<int> tid)
        {
            // With no tid every time applies, and the caller's own list instance is returned
            // rather than a new list.
            if (tid == null || tid.Count == 0)
                return timeList;

            var result = new List<string>();

            // Order follows tid, duplicate indexes repeat a time, and out-of-range indexes are
            // skipped: times [08, 12, 18] with tid [2, 0, 5] give [18, 08].
            foreach (var index in tid)
            {
                if (index >= 0 && index < timeList.Count)
                {
                    result.Add(timeList[index]);
                }
            }

            return result;
        }

        /// <summary>
        /// 格式化时间为 HH:mm 格式
        /// </summary>
        public static string FormatTime(string rawTime)
        {
            if (string.IsNullOrEmpty(rawTime))
                return null;

            rawTime = rawTime.Trim();

            // TryParse accepts a sign, so "-5" parses to -5 and is only rejected later by the
            // range check.
            if (!int.TryParse(rawTime, out int numTime))
                return null;

            int hour,
                minute;

            // One or two characters are whole hours: "8" gives 8:00 and "14" gives 14:00.
            if (rawTime.Length <= 2)
            {
                hour = numTime;
                minute = 0;
            }
            else if (rawTime.Length == 3 || rawTime.Length == 4)
            {
                // Three or four characters split as HHmm: "930" gives 9:30, "1745" gives 17:45,
                // and "0960" is rejected because its minute is 60.
                hour = numTime / 100;
                minute = numTime % 100;
            }
            else
            {
                return null;
            }

            if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
                return null;

            return string.Format("~>67;78;;<", hour, minute);
        }

        /// <summary>
        /// 计算下一个时间对齐点
        /// </summary>
        public static DateTime GetNextAlignedTime(DateTime now, int intervalSeconds)
        {
            DateTime startOfDay = now.Date;
            double secondsFromStart = (now - startOfDay).TotalSeconds;

            // Adding 1 keeps the result strictly after now. With intervalSeconds 300, 10:07:30
            // (36450 s) floors to 121, so step 122 gives 10:10:00. Exactly 10:10:00 moves on to
            // 10:15:00, and 23:58 rolls over to 00:00 of the next day. intervalSeconds must be
            // positive.
            long step = (long)Math.Floor(secondsFromStart / intervalSeconds) + 1;

            double alignedSeconds = step * intervalSeconds;

            return startOfDay.AddSeconds(alignedSeconds);
        }
    }
}
