/*
 * Chooses the product name, key and edition flags from one static edition value. softType is fixed
 * at KCRP, so every method takes its KCRP branch. Changing that field switches all four methods
 * together.
 */
using Us.Core.FrameWork.Resources;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
    /// <summary>
    /// 软件版本类型
    /// </summary>
    internal enum KSoftType
    {
        /// <summary>
        /// Methods compare these as ints against softType, not as enum values.
        /// </summary>
        KVCS = 1,
        KCRP = 2,
    }

    /// <summary>
    /// 软件UI控制
    /// </summary>
    public class KSoftNameTools
    {
        /// <summary>
        /// 获取软件名
        /// </summary>
        /// <returns></returns>
        public static string KGetSoftName()
        {
            // The system name from KRF_Tools is used only when softType matches neither edition.
            string retStr = KRF_Tools.BrateBex_SystemName;
            if (softType == (int)KSoftType.KVCS)
            {
                retStr = ".yvwpnu0";
            }
            else if (softType == (int)KSoftType.KCRP)
            {
                retStr = "2211archk{";
            }

            return retStr;
        }

        /// <summary>
        /// 获取软件key
        /// </summary>
        /// <returns></returns>
        public static string KGetSoftKey()
        {
            // The key works like the name: this default applies only when softType matches no
            // edition.
            string retStr = "cnjlAFEZ";
            if (softType == (int)KSoftType.KVCS)
            {
                retStr = ":{9uurAI";
            }
            else if (softType == (int)KSoftType.KCRP)
            {
                retStr = "ixkuGGO=";
            }

            return retStr;
        }

        /// <summary>
        /// 是否授权版本
        /// </summary>
        /// <returns></returns>
        public static bool IsKVCS()
        {
            // IsKVCS and IsKCRP are never both true, and both are false for any other softType
            // value.
            if (softType == (int)KSoftType.KVCS)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否授权模版
        /// </summary>
        /// <returns></returns>
        public static bool IsKCRP()
        {
            if (softType == (int)KSoftType.KCRP)
            {
                return true;

            }
            return false;
        }

        /// <summary>
        /// Stored as an int, so any value can be assigned, and values outside the enum fall through
        /// to the defaults above.
        /// </summary>
        static int softType = (int)KSoftType.KCRP;
    }
}
