namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Texts and names used by FieldFilter: the value editors it adds are tagged with ValueTag and
    /// read back through the property named TextProperty, ValueProperty or CheckedProperty.
    /// </summary>
    public static class SR
    {
        /// <summary>
        /// The field list offered: the events fields of FieldItemData
        /// (Entities.FunctionCommand.BCLINK).
        /// </summary>
        public const string FieldItemsSource = "BCLINK";
        public const string ValueTag = "FieldFilterValue";

        public const string TextProperty = "Text";
        public const string ValueProperty = "Value";
        public const string CheckedProperty = "Checked";

        /// <summary>
        /// A check box reads "True" or "False"; the filter sends "S" or "N".
        /// </summary>
        public const string TrueValue = "True";
        public const string FalseValue = "False";
        public const string Checked = "S";
        public const string Unchecked = "N";

        /// <summary>
        /// Filters are written "FIELD=VALUE1;VALUE2", as BCS reads them.
        /// </summary>
        public const string SameFieldFormat = "{0}={1}";
        public const string Splitter = ";";

        /// <summary>
        /// DateMask is dd/mm/yyyy; EmptyDate is the text of that mask with nothing typed in.
        /// </summary>
        public const string DateMask = "00/00/0000";
        public const string EmptyDate = "  /  /";
        public const string ResetDate = "";
        public const string BadDate = "Data inválida: {0}";

        public const string DirectApi = "API direta";
        public const string Route = "Roteamento";

        public const string ComboFontName = "Microsoft Sans Serif";
        public const string FieldComboBoxName = "FieldcomboBox";
        public const string FieldLabelName = "label";
        public const string FieldLabelText = "Valor:";
        public const string FieldFilterName = "FieldFilter";
    }
}
