/*
 * Forwards configuration saving and the three screenshot requests to KCrpConfigTools and
 * KCrpRunTools, awaiting and returning their APIResult unchanged. It also converts image bytes or
 * files to Base64 and writes Base64 text back to disk. A configuration is read once into a static
 * field when the class's statics initialize.
 */
using System;
using System.Threading.Tasks;

using Us.Core.FrameWork.Utils;

namespace Us.Core.FrameWork.BrateBex.kcrp
{



	public class KCrpTools
	{

		public static async Task<APIResult> kiop_config(KRtspServerConfig_Odata_CRP config)
		{
			return await KCrpConfigTools.SaveConfig(config);
		}



		public static async Task<APIResult> screenshot(KCrpEntity_Response item)
		{
			return await KCrpRunTools.KSceenShotIn(item);
		}



		public static async Task<APIResult> screenshot_count(KCrpEntity_Response item)
		{
			return await KCrpRunTools.KSceenShot_CountIn(item);
		}



		public static async Task<APIResult> screenshot_count_file(KCrpEntity_Response item)
		{
			return await KCrpRunTools.KSceenShot_CountIn_File(item);
		}




		/// <summary>
		/// Loaded during static initialization, so it holds the configuration as it was then;
		/// nothing here reassigns it after kiop_config saves a new one.
		/// </summary>
		public static KN_K_Crp_Config _crpconfig =  KCrpConfigTools.GetConfig();




		// 从图片路径转 Base64
		public static string ToBase64FromFile(string imagePath)
		{
			// A blank path or a missing file yields an empty string instead of throwing, and so
			// does an empty file.
			if (string.IsNullOrWhiteSpace(imagePath)) return "";
			if (!System.IO.File.Exists(imagePath)) return "";

			byte[] bytes = System.IO.File.ReadAllBytes(imagePath);
			return System.Convert.ToBase64String(bytes);
		}


		// 图片 Base64 编码转换
		public static string ToBase64(byte[] imageBytes, string mimeType = null)
		{
			if (imageBytes == null || imageBytes.Length == 0) return "";

			// With mimeType "image/png" the result is "data:image/png;base64,…"; a null or blank
			// mimeType returns the bare Base64 text.
			string base64 = System.Convert.ToBase64String(imageBytes);

			// 如果需要 data URI 格式 否则只返回 Base64
			return string.IsNullOrWhiteSpace(mimeType) ? base64 : $"data:{mimeType};base64,{base64}";
		}


		//  Base64 转换为保存到本地路径
		public static void SaveBase64ImageToFile(string base64, string filePath)
		{
			if (string.IsNullOrWhiteSpace(base64)) return;
			if (string.IsNullOrWhiteSpace(filePath)) return;

			// 去掉 data URI 前缀（如果有）
			int commaIndex = base64.IndexOf(',');
			// The prefix is only stripped when the text starts with "data:" and contains a comma,
			// so "data:image/png;base64,AAAA" becomes "AAAA"; other text goes to FromBase64String
			// whole, which throws on invalid Base64.
			if (base64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && commaIndex > 0)
			{
				base64 = base64.Substring(commaIndex + 1);
			}

			// Base64 解码
			byte[] bytes = System.Convert.FromBase64String(base64);

			// 确保文件夹存在
			string dir = System.IO.Path.GetDirectoryName(filePath);
			// A bare file name has no directory part, so the file is written relative to the
			// current directory.
			if (!string.IsNullOrEmpty(dir))
			{
				System.IO.Directory.CreateDirectory(dir);
			}

			// 保存文件
			System.IO.File.WriteAllBytes(filePath, bytes);
		}

	}

}
