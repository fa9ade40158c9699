namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Named by its callers only as the host of a hidden call.
    /// </summary>
    internal static class WizardConverterBackupControl
    {
        // Hidden call (DEVELOPERS.md): a setter of an unknown property; declared doing nothing.
        internal static void ႥႥ<T, TValue>(T target, TValue value, int a, char b)
        {
        }
    }
}
