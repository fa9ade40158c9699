namespace Broadcast.AddIn.Controls
{
    public partial class WizardConverter
    {
        private delegate void SetStepDelegate(WizardConverterStep step, string message);

        // Hidden call (DEVELOPERS.md): a setter of an unknown property; declared doing nothing.
        internal static void Ⴜ<T, TValue>(T target, TValue value, int a, int b)
        {
        }
    }
}
