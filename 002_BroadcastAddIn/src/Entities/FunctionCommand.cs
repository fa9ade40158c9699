namespace Broadcast.AddIn.Entities
{
    /// <summary>
    /// Names of the functions whose field lists FieldItemData offers.
    /// </summary>
    public static class FunctionCommand
    {
        public const string BCLINK = "BCLINK";
        public const string BCSPL = "BCSPL";
    }
}
