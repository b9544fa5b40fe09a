/*
 * Holds disk-space statistics as shared static state, loaded from KNCrp_SizeConfig.text the first
 * time the class is used. SaveConfig writes them back as JSON and replaces the instance that
 * KNCrpRunTools and KNCrpSetConfigTools read.
 */
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
    public class KNCrpSizeTools
    {
        /// <summary>
        /// 空间信息
        /// </summary>
        public static KNCrp_SpaceInfo? _crpsizeconfig = GetConfig();

        /// <summary>
        /// 获取配置
        /// </summary>
        /// <returns></returns>
        public static KNCrp_SpaceInfo GetConfig()
        {
            KNCrp_SpaceInfo result = null;

            var readResult = UsKFileTools.UsFileReadVirtual("KNCrp_SizeConfig.text");

            // When the file cannot be read, the defaults describe a 100 GB disk with totalspace in
            // bytes (100 × 1024³ = 107,374,182,400) and nothing used yet.
            if (readResult.result == 0)
            {
                result = UsKJSONTools.DeserializeObject<KNCrp_SpaceInfo>(readResult.msg);
            }
            else
            {
                //默认磁盘空间为100G存储
                result = new()
                {
                    disk_totalspace = 100,
                    freespace = 0,
                    totalspace = 1024d * 1024d * 1024d * 100,
                    lastdaygrow = 0,
                    usedspace = 0,
                    last_delete_day = "1900-01-01"
                };
            }

            return result;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="config"></param>
        public static void SaveConfig(KNCrp_SpaceInfo config)
        {
            // Replacing the in-memory instance lets later readers of _crpsizeconfig see the new
            // values without reloading the file.
            _crpsizeconfig = config;

            UsKFileTools.UsFileWriteVirtual("KNCrp_SizeConfig.text", UsKJSONTools.SerializeObject(config));
        }
    }
}
