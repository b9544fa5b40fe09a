/*
 * Exposes a single method that forwards to UsKRegisterTools.UsKSetRunStateChange.
 */
using Us.Standard.BrateBex.Basic;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsKTBase18Tools
    {

        public static void UsKT18Test()
        {
            UsKRegisterTools.UsKSetRunStateChange();
        }
    }
}
