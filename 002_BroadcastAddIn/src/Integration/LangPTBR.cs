namespace Broadcast.AddIn.Integration
{
    /// <summary>
    /// pt-BR texts of the quote client.
    /// </summary>
    public static class LangPTBR
    {
        /// <summary>
        /// Part of the message the client's constructor throws when its saved state cannot be
        /// read (the pt-BR form of "the saved state information is").
        /// </summary>
        public const string cont = "as informações de estado salvas";

        /// <summary>
        /// Hidden string: declared where the code names it, its text is not given here.
        /// </summary>
        public static readonly string N1226551005 = null;
    }
}
