namespace Broadcast.AddIn.Business
{
    /// <summary>
    /// Texts a contribution reports to its cell when it is refused before it is sent.
    /// </summary>
    public static class ExceptionStrings
    {
        /// <summary>
        /// {0} and {1} are the start and end of the symbol's contribution hours.
        /// </summary>
        public const string HourValidationError1 = "Fora do horário de contribuição ({0} - {1}).";
        /// <summary>
        /// {0} is the field or the error code that failed the check.
        /// </summary>
        public const string DataValidationError = "Erro de validação: {0}";
        /// <summary>
        /// {0} is the snapshot delay in minutes.
        /// </summary>
        public const string SnapshotDelayed = "Snapshot com atraso de {0} minuto(s).";
    }
}
