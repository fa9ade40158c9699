namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Markers that prefix a configured name list of symbols or fields, as in "=AB*,CD".
    /// </summary>
    public static class Catalog
    {
        public const string Symbols = "=";

        public const string Fields = "=";
    }
}
