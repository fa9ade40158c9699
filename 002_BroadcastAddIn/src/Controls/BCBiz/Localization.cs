namespace Broadcast.AddIn.Controls.BCBiz
{
    /// <summary>
    /// Named by its callers only as the host of hidden strings.
    /// </summary>
    internal static class Localization
    {
        // Hidden strings (DEVELOPERS.md): declared where their callers name them, not decoded.
        internal static string Ⴉ(int a, int b, int c)
        {
            return null;
        }

        internal static string ᚠ(string key)
        {
            return null;
        }
    }
}
