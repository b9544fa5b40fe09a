namespace Us.Core.FrameWork.BrateBex.Resources
{
    /// <summary>
    /// Stand-in for the class that decodes the streaming helpers' hidden strings. It decodes
    /// nothing: GHVUDP6ePx hands back its argument unchanged.
    /// </summary>
    public class Idw5P2SXy0zk6nfZunP
    {
        public static string GHVUDP6ePx(string s)
        {
            return s;
        }
    }
}
