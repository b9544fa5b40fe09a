/*
 * Holds the kcrp2 configuration as shared static state, stored as JSON in KNCrp_Config.text and
 * loaded the first time the class is used. SaveConfig replaces the static instance and writes it
 * back. SetRoomInfo also copies the disk size into the size config before passing the config to
 * KNCrpThread.
 */
using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
    public class KNCrpSetConfigTools
    {
        /// <summary>
        /// kcrp2配置
        /// </summary>
        public static  KNCrp_Config? _crp2config = GetConfig();


        /// <summary>
        /// 设置room信息 单独设置任务
        /// </summary>
        /// <param name="config"></param>
        public static void SetRoomInfo(KNCrp_Config config)
        {
            SaveConfig(config);

            // disk_totalspace is in gigabytes and totalspace in bytes, so 100 becomes
            // 107,374,182,400.
            KNCrpSizeTools._crpsizeconfig.totalspace = config.disk_totalspace * 1024d * 1024d * 1024d;
            KNCrpSizeTools._crpsizeconfig.disk_totalspace = config.disk_totalspace;
            KNCrpSizeTools.SaveConfig(KNCrpSizeTools._crpsizeconfig);

            // KNCrpThread gets the config only after both files have been saved.
            KNCrpThread.SetRoomInfo(config);
        }

        /// <summary>
        /// 初始化截图服务线程
        /// </summary>
        public static void KIOP_Init_KCRP()
        {
            KNCrpThread.SetRoomInfo(_crp2config!);

        }

        /// <summary>
        /// 获取配置
        /// </summary>
        /// <returns></returns>
        public static KNCrp_Config GetConfig()
        {
            KNCrp_Config result = null;

            var readResult = UsKFileTools.UsFileReadVirtual("KNCrp_Config.text");

            // A failed read gives a default-constructed config instead of null.
            if (readResult.result == 0)
            {
                result = UsKJSONTools.DeserializeObject<KNCrp_Config>(readResult.msg);
            }
            else
            {
                result = new();
            }

            return result;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="config"></param>
        public static void SaveConfig(KNCrp_Config config)
        {
            _crp2config = config;

            UsKFileTools.UsFileWriteVirtual("KNCrp_Config.text", UsKJSONTools.SerializeObject(config));
        }

    }
}
