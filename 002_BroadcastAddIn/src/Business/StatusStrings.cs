namespace Broadcast.AddIn.Business
{
    /// <summary>
    /// Texts a contribution reports to its cell once its fields have been sent.
    /// </summary>
    public static class StatusStrings
    {
        /// <summary>
        /// {0} and {1} are the start and end of the symbol's contribution hours.
        /// </summary>
        public const string HourValidationError2 = "Horário de contribuição encerrado ({0} - {1}).";
        public const string Success = "Enviado";
    }
}
