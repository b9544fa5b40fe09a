/*
 * Keeps the crp configuration as JSON at the virtual path "Config/kset.config". GetConfig reads
 * and deserializes it. The async SaveConfig builds a KN_K_Crp_Config from an incoming request
 * object: it copies the server list, picks the enabled CRP and UCT entries, parses the web section
 * and its comma-separated camera id lists, and groups videos by room into teacher, student and pc
 * buckets. It then hands the result to the synchronous SaveConfig, which replaces the shared
 * KCrpTools._crpconfig and writes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Us.Core.FrameWork.Resources;
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;
using Us.Standard.BrateBex.Core;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
	public class KCrpConfigTools
	{
		/// <summary>
		/// Returns null when the read result code is nonzero; otherwise returns whatever
		/// deserializing the file text yields.
		/// </summary>
		public static KN_K_Crp_Config GetConfig()
		{
			KN_K_Crp_Config crpConfig = null;
			KAPIResult readResult = UsKFileTools.UsFileReadVirtual("Config/kset.config", null);
			if (readResult.result == 0)
			{
				crpConfig = UsKJSONTools.DeserializeObject<KN_K_Crp_Config>(readResult.msg);
			}
			return crpConfig;
		}

		public static async Task<APIResult> SaveConfig(KRtspServerConfig_Odata_CRP config)
		{
			APIResult result = new APIResult
			{
				result = 0,
				msg = KRF_Tools.BrateBex_SaveConfigSuccess
			};
			KN_K_Crp_Config crpConfig = new KN_K_Crp_Config();
			crpConfig.oserver = config.oserver;
			// Takes the first enabled CRP item and ignores any later ones; the UCT loop below does
			// the same, and uct stays unset if no enabled UCT item exists.
			foreach (KN_K_ServerItem item in crpConfig.oserver)
			{
				if (item.server_type_enum == KN_K_ServerItem_Type.TYPE_CRP && item.isenable == 1)
				{
					crpConfig.crp = item;
					break;
				}
			}
			foreach (KN_K_ServerItem item in crpConfig.oserver)
			{
				if (item.server_type_enum == KN_K_ServerItem_Type.TYPE_UCT && item.isenable == 1)
				{
					crpConfig.uct = item;
					break;
				}
			}
			// Only a missing CRP item aborts, and it does so before anything is written, so the
			// shared config and the file keep their old values.
			if (crpConfig.crp == null)
			{
				result.result = -1;
				result.msg = KRF_Tools.BrateBex_ConfigNotFound;
				return result;
			}
			// kweb arrives as a JSON value; converting it to text and deserializing it yields the
			// typed web settings.
			crpConfig.kweb = UsKJSONTools.DeserializeObject<KN_K_Crp_Web>(config.kweb.ToString());
			if (crpConfig.kweb != null)
			{
				// Each id string is split with a comma separator into its id list; an empty string
				// leaves that list as it was.
				if (!string.IsNullOrEmpty(crpConfig.kweb.iop_camera_teacher_id))
				{
					crpConfig.kweb.camera_teacher_id = UsKExten.Ext_SplitList(crpConfig.kweb.iop_camera_teacher_id, ",");
				}
				if (!string.IsNullOrEmpty(crpConfig.kweb.iop_camera_student_id))
				{
					crpConfig.kweb.camera_student_id = UsKExten.Ext_SplitList(crpConfig.kweb.iop_camera_student_id, ",");
				}
				if (!string.IsNullOrEmpty(crpConfig.kweb.iop_camera_pc_id))
				{
					crpConfig.kweb.camera_pc_id = UsKExten.Ext_SplitList(crpConfig.kweb.iop_camera_pc_id, ",");
				}
			}
			crpConfig.conn = config.conn;
			crpConfig.videolist = config.videolist;
			crpConfig.roomlist = config.roomlist;
			List<RoomVideoSync> videolist = crpConfig.videolist;
			// A video whose id is in several id lists goes into each matching bucket. For example,
			// videos A (room r1, id 3) and B (room r1, id 9) with teacher ids [3] give r1 an entry
			// with A under teacher, and B is added nowhere.
			Dictionary<string, KN_K_Crp_Config_RoomVideoItem> dictionary = new Dictionary<string, KN_K_Crp_Config_RoomVideoItem>();
			foreach (RoomVideoSync video in videolist)
			{
				string roomid = video.roomid;
				if (!dictionary.ContainsKey(roomid))
				{
					dictionary.Add(roomid, new KN_K_Crp_Config_RoomVideoItem());
				}
				string id = video.id;
				if (crpConfig.kweb.camera_teacher_id.Contains(id))
				{
					dictionary[roomid].teacher.Add(video);
				}
				if (crpConfig.kweb.camera_student_id.Contains(id))
				{
					dictionary[roomid].student.Add(video);
				}
				if (crpConfig.kweb.camera_pc_id.Contains(id))
				{
					dictionary[roomid].pc.Add(video);
				}
			}
			crpConfig.dict = dictionary;
			SaveConfig(crpConfig);
			return result;
		}

		/// <summary>
		/// The config is serialized with the second argument true and written to the same path that
		/// GetConfig reads.
		/// </summary>
		public static void SaveConfig(KN_K_Crp_Config config)
		{
			KCrpTools._crpconfig = config;
			string data = UsKJSONTools.SerializeObject(config, true);
			UsKFileTools.UsFileWriteVirtual("Config/kset.config", data, false, null);
		}
	}
}
