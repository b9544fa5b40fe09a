namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// Stand-in for the class that decodes the library's hidden strings. It decodes nothing: Get
    /// hands back the number it is given, as text.
    /// </summary>
    public class EncodedStrings
    {
        public static string Get(int iKey)
        {
            return iKey.ToString();
        }
    }
}
