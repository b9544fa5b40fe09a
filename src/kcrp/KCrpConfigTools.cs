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
		public static KN_K_Crp_Config GetConfig()
		{
			KN_K_Crp_Config kN_K_Crp_Config = null;
			// A nonzero result gives null rather than throwing, so callers must check for null.
			KAPIResult kAPIResult = UsKFileTools.UsFileReadVirtual("Config/kset.config", null);
			if (kAPIResult.result == 0)
			{
				kN_K_Crp_Config = UsKJSONTools.DeserializeObject<KN_K_Crp_Config>(kAPIResult.msg);
			}
			return kN_K_Crp_Config;
		}

		public static async Task<APIResult> SaveConfig(KRtspServerConfig_Odata_CRP config)
		{
			APIResult result = new APIResult
			{
				result = 0,
				msg = KRF_Tools.BrateBex_SaveConfigSuccess
			};
			KN_K_Crp_Config kN_K_Crp_Config = new KN_K_Crp_Config();
			kN_K_Crp_Config.oserver = config.oserver;
			// Only the first enabled CRP entry is used; later enabled ones are ignored.
			foreach (KN_K_ServerItem item in kN_K_Crp_Config.oserver)
			{
				if (item.server_type_enum == KN_K_ServerItem_Type.TYPE_CRP && item.isenable == 1)
				{
					kN_K_Crp_Config.crp = item;
					break;
				}
			}
			foreach (KN_K_ServerItem item2 in kN_K_Crp_Config.oserver)
			{
				if (item2.server_type_enum == KN_K_ServerItem_Type.TYPE_UCT && item2.isenable == 1)
				{
					kN_K_Crp_Config.uct = item2;
					break;
				}
			}
			// An enabled CRP server is required, while an enabled UCT server is optional and uct
			// may stay null.
			if (kN_K_Crp_Config.crp == null)
			{
				result.result = -1;
				result.msg = KRF_Tools.BrateBex_ConfigNotFound;
				return result;
			}
			kN_K_Crp_Config.kweb = UsKJSONTools.DeserializeObject<KN_K_Crp_Web>(config.kweb.ToString());
			if (kN_K_Crp_Config.kweb != null)
			{
				if (!string.IsNullOrEmpty(kN_K_Crp_Config.kweb.iop_camera_teacher_id))
				{
					// Each list is replaced only when its comma-separated source is non-empty;
					// otherwise the value from the deserialized kweb is kept.
					kN_K_Crp_Config.kweb.camera_teacher_id = UsKExten.Ext_SplitList(kN_K_Crp_Config.kweb.iop_camera_teacher_id, ",");
				}
				if (!string.IsNullOrEmpty(kN_K_Crp_Config.kweb.iop_camera_student_id))
				{
					kN_K_Crp_Config.kweb.camera_student_id = UsKExten.Ext_SplitList(kN_K_Crp_Config.kweb.iop_camera_student_id, ",");
				}
				if (!string.IsNullOrEmpty(kN_K_Crp_Config.kweb.iop_camera_pc_id))
				{
					kN_K_Crp_Config.kweb.camera_pc_id = UsKExten.Ext_SplitList(kN_K_Crp_Config.kweb.iop_camera_pc_id, ",");
				}
			}
			kN_K_Crp_Config.conn = config.conn;
			kN_K_Crp_Config.videolist = config.videolist;
			kN_K_Crp_Config.roomlist = config.roomlist;
			List<RoomVideoSync> videolist = kN_K_Crp_Config.videolist;
			Dictionary<string, KN_K_Crp_Config_RoomVideoItem> dictionary = new Dictionary<string, KN_K_Crp_Config_RoomVideoItem>();
			foreach (RoomVideoSync item3 in videolist)
			{
				string roomid = item3.roomid;
				if (!dictionary.ContainsKey(roomid))
				{
					dictionary.Add(roomid, new KN_K_Crp_Config_RoomVideoItem());
				}
				string id = item3.id;
				// This assumes kweb and all three id lists are non-null.
				if (kN_K_Crp_Config.kweb.camera_teacher_id.Contains(id))
				{
					dictionary[roomid].teacher.Add(item3);
				}
				if (kN_K_Crp_Config.kweb.camera_student_id.Contains(id))
				{
					dictionary[roomid].student.Add(item3);
				}
				if (kN_K_Crp_Config.kweb.camera_pc_id.Contains(id))
				{
					dictionary[roomid].pc.Add(item3);
				}
			}
			kN_K_Crp_Config.dict = dictionary;
			// This calls the synchronous overload with no await, and any write failure is not
			// reflected in the result.
			SaveConfig(kN_K_Crp_Config);
			return result;
		}

		public static void SaveConfig(KN_K_Crp_Config config)
		{
			// The in-memory copy is replaced before the file write, so it changes even if the
			// write fails.
			KCrpTools._crpconfig = config;
			string data = UsKJSONTools.SerializeObject(config, true);
			UsKFileTools.UsFileWriteVirtual("Config/kset.config", data, false, null);
		}
	}
}
