namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Patterns and formats for matching a configured group name against a symbol or field.
    /// </summary>
    public static class RegularExpression
    {
        /// <summary>
        /// A name holding an uppercase letter, '*' or '?' is read as a list.
        /// </summary>
        public const string List = @"[A-Z\*\?]{1,}";

        public const string Like = "*";

        public const string Wildcard = "*";

        public const string Group = "*";

        public const string GroupPrefix = "*";

        /// <summary>
        /// Both the list and the item are wrapped in commas so only whole entries match.
        /// </summary>
        public const string ListFormat = ",{0},";

        public const string ItemFormat = ",{0},";
    }
}
