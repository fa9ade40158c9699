namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Key texts shown beside menu items.
    /// </summary>
    public static class ShortCuts
    {
        public const string CopyText = "Ctrl+C";
    }
}
