/*
 * Enums shared across the add-in. The ones that carry the CultureEnumConverter type converter give
 * every member a CultureEnum label, so ComponentModel conversion of those enums goes through that
 * converter rather than the default enum one. The others are plain enums with explicit numbers.
 */
using System;
using System.ComponentModel;

namespace Broadcast.AddIn
{
    [TypeConverter(typeof(CultureEnumConverter))]
    public enum ComparerType
    {
        [CultureEnum("Nenhum")]
        None = 0,
        [CultureEnum("Igual")]
        Equal = 1,
        [CultureEnum("Diferente")]
        Diff = 2,
        [CultureEnum("Maior")]
        Greater = 3,
        [CultureEnum("Maior Igual")]
        GreaterEqual = 4,
        [CultureEnum("Menor")]
        Lower = 5,
        [CultureEnum("Menor Igual")]
        LowerEqual = 6,
    }

    [TypeConverter(typeof(CultureEnumConverter))]
    public enum ConditionType
    {
        [CultureEnum("Nenhum")]
        None = 0,
        [CultureEnum("E")]
        And = 1,
        [CultureEnum("OU")]
        Or = 2,
    }

    /// <summary>
    /// All is 3, the bitwise OR of Cells (1) and Macros (2), so a test such as (value &amp; Macros)
    /// != 0 holds for both Macros and All.
    /// </summary>
    [Flags]
    public enum ConversionType
    {
        None = 0,
        Cells = 1,
        Macros = 2,
        All = 3,
    }

    public enum DataType
    {
        Text = 0,
        Numeric = 1,
        DateTime = 2,
    }

    /// <summary>
    /// Each member's CultureEnum label is a short code, and None's label is empty.
    /// </summary>
    [TypeConverter(typeof(CultureEnumConverter))]
    [Flags]
    public enum EventType
    {
        [CultureEnum("")]
        None = 0,
        [CultureEnum("DIV")]
        Dividend = 1,
        [CultureEnum("JUROS")]
        Interest = 2,
        [CultureEnum("SUBS")]
        UnderWriting = 3,
        [CultureEnum("BONIF")]
        Bonus = 4,
        [CultureEnum("DESD")]
        Unfolding = 5,
        [CultureEnum("GRUP")]
        Grouping = 6,
    }

    [TypeConverter(typeof(CultureEnumConverter))]
    public enum GroupType
    {
        [CultureEnum("Nenhum")]
        None = 0,
        [CultureEnum("Aplicação")]
        Application = 1,
        [CultureEnum("Ativo")]
        Symbol = 2,
        [CultureEnum("Campo")]
        Field = 3,
        [CultureEnum("Dia")]
        Day = 4,
    }

    /// <summary>
    /// Values rise one step at a time from Off (0) to Verbose (4).
    /// </summary>
    public enum LogLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
    }

    /// <summary>
    /// All is its own value, 2, and not a combination of Display and File, because this enum has no
    /// Flags attribute.
    /// </summary>
    public enum LogType
    {
        Display = 0,
        File = 1,
        All = 2,
    }

    [TypeConverter(typeof(CultureEnumConverter))]
    public enum ValueType
    {
        [CultureEnum("Nenhum")]
        None = 0,
        [CultureEnum("Valor")]
        Value = 1,
        [CultureEnum("Percentual")]
        Percent = 2,
    }
}
