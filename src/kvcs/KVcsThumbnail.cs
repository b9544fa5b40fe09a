/*
 * Grabs one frame from a stream served over RTMP at the configured srs_local_ip and saves it as a
 * thumbnail by running ffmpeg. GenerateThumbnailAsync builds the URL from the hook request's App
 * and Stream and passes it to CaptureSnapshotAsync. That method waits up to five seconds, kills
 * ffmpeg on timeout, and logs the last stderr lines when the exit code is nonzero. Failures are
 * logged rather than thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Us.Standard.BrateBex;
using Us.Standard.BrateBex.Core;

namespace Us.Core.FrameWork.BrateBex.kvcs
{
	public class KVcsThumbnail
	{
		public static async Task GenerateThumbnailAsync(SrsHookRequestBody body, string sPath)
		{
			string input = $"rtmp://{KRtsp_Service._config.srs_local_ip}/{body.request.App}/{body.request.Stream}";
			string output = sPath;
			try
			{
				await CaptureSnapshotAsync(input, output);
			}
			catch (Exception ex)
			{
				UsKLogTools.D("FFmpeg \u7e2e\u5716\u5931\u6557", ex);
			}
		}

		private static async Task CaptureSnapshotAsync(string input, string output)
		{
			// -y overwrites an existing file, -vcodec h264 before -i selects the input decoder,
			// -frames:v 1 writes a single frame, and scale=320:-1 makes the image 320 wide with
			// the height kept in proportion.
			string arguments = "-y -vcodec h264 -i " + QuoteArgument(input) + " -frames:v 1 -update 1 -vf scale=320:-1 " + QuoteArgument(output);
			Process process = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = "ffmpeg",
					Arguments = arguments,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				}
			};
			try
			{
				process.Start();
				// Both pipes start draining before the wait, so ffmpeg cannot stall on a full
				// output buffer while WaitForExit runs.
				Task<string> errorTask = process.StandardError.ReadToEndAsync();
				Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
				// This blocks the calling thread for up to 5000 ms; on timeout the pipes are never
				// awaited.
				bool exited = process.WaitForExit(5000);
				if (!exited)
				{
					try
					{
						process.Kill();
					}
					catch
					{
					}
					UsKLogTools.W($"FFmpeg 抓取截圖逾時（{5}s）：{input}");
					return;
				}
				string error = await errorTask;
				await outputTask;
				if (process.ExitCode == 0)
				{
					UsKLogTools.D("FFmpeg 抓取截圖成功 → " + output);
				}
				else
				{
					UsKLogTools.W($"FFmpeg 抓取截圖失敗（{process.ExitCode}）：{input}");
					string[] lines = error.Split('\n');
					// Keeps at most the last three lines: with 10 lines, start is 7; with 2 lines,
					// start is 0.
					int start = Math.Max(0, lines.Length - 3);
					string tail = string.Join("\n", lines[start..]).Trim();
					if (!string.IsNullOrEmpty(tail))
					{
						UsKLogTools.W("FFmpeg 錯誤輸出: " + tail);
					}
				}
			}
			catch (Exception ex)
			{
				UsKLogTools.E("CaptureSnapshotAsync 例外：" + input + ", " + ex.Message);
			}
			finally
			{
				try
				{
					process.Dispose();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Wraps the value in double quotes and escapes inner quotes with a backslash; null becomes
		/// an empty quoted argument.
		/// </summary>
		private static string QuoteArgument(string value)
		{
			return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
		}
	}
}
