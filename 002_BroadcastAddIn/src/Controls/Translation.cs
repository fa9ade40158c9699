namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Texts of the BCS function assistant.
    /// </summary>
    public static class Translation
    {
        /// <summary>
        /// The field list the assistant offers: the events fields of FieldItemData
        /// (Entities.FunctionCommand.BCLINK).
        /// </summary>
        public const string KeyFields = "BCLINK";
        public const string Symbol = "Ativo:";
        public const string ToolTipSymbol = "Digite o código ou o nome do ativo.";
        /// <summary>
        /// Shown when both filters name the same field; the second filter is then cleared.
        /// </summary>
        public const string MessageFavoritesMaxCount = "Os dois filtros não podem usar o mesmo campo.";
    }
}
