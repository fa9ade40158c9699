/*
 * Recognises add-in error strings in cell or result values. A static constructor uses reflection
 * to gather the text of every public static string field into ErrorCodes. The extension methods
 * each trim the value's text and cut it at its first colon, then compare that suffix with the
 * known codes. Excel's own error texts are kept in a separate list.
 */
using System.Collections.Generic;
using System.Reflection;

using ErrorText = Broadcast.AddIn.Properties.Resources;

namespace Broadcast.AddIn
{
    public static class BroadcastError
    {
        /// <summary>
        /// C# runs the static field initializers before this body, so the readonly strings below
        /// already hold their resource text when reflection reads them.
        /// </summary>
        static BroadcastError()
        {
            ErrorCodes = new List<string>();

            FieldInfo[] errorConstants = typeof(BroadcastError).GetFields(BindingFlags.Static | BindingFlags.Public);

            if (errorConstants != null && errorConstants.Length > 0)
            {
                string value;

                foreach (var field in errorConstants)
                {
                    // Fields that are not strings, such as the two lists, yield null through the
                    // as-cast and are skipped.
                    value = (field as FieldInfo).GetValue(null) as string;
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }

                    // Entitlement repeats Permission, so that code is added twice; Contains is
                    // unaffected.
                    ErrorCodes.Add(value);
                }
            }
        }

        public static readonly string Syntax = ErrorText.No_514;
        public static readonly string Connection = ErrorText.No_512;
        public static readonly string Date = ErrorText.No_513;
        public static readonly string ContentProxy = ErrorText.No_510;
        public static readonly string Permission = ErrorText.No_516;
        public static readonly string Limit = ErrorText.No_515;
        public static readonly string Rule = ErrorText.No_520;
        public static readonly string Symbol = ErrorText.No_519;
        public static readonly string Value = ErrorText.No_808;
        public static readonly string Field = ErrorText.No_811;
        public static readonly string Send = ErrorText.No_509;
        public static readonly string BcLink = ErrorText.No_402;
        public static readonly string BcTab = ErrorText.No_401;
        public static readonly string Error = ErrorText.No_400;
        /// <summary>
        /// An alias, so entitlement failures compare equal to Permission.
        /// </summary>
        public static readonly string Entitlement = Permission;

        public static List<string> ErrorCodes;

        /// <summary>
        /// These are Excel's built-in cell error texts. Being a list rather than a string, this
        /// field is not gathered into ErrorCodes.
        /// </summary>
        public static List<string> ExcelErrorCodeList = new List<string>()
        {           
            "#DIV/0!",    
            "#NAME?",  
            "#N/A",     
            "#NULL!",       
            "#NUM!",
            "#REF!",    
            "#VALUE!"
        };

        public static bool IsBroadcastError(this object value)
        {
            if (value == null)
            {
                return false;
            }

            var content = value.ToString();

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            content = content.Trim();

            // Only the first colon counts. For "abc:X:Y" the suffix compared is ":X:Y".
            var endIndex = (content).IndexOf(":", System.StringComparison.Ordinal);
            if (endIndex == -1)
            {
                return false;
            }

            // When the colon is at index 0, the whole trimmed text is kept. In both cases the
            // compared text starts with the colon.
            if (endIndex > 0)
            {
                content = (content).Substring(endIndex);
            }

            return BroadcastError.ErrorCodes.Contains(content);
        }

        public static bool IsRetryError(this object value)
        {
            if (value == null)
            {
                return false;
            }

            var content = value.ToString();

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            content = content.Trim();
           
            var endIndex = (content).IndexOf(":", System.StringComparison.Ordinal);
            if (endIndex == -1)
            {
                return false;
            }

            if (endIndex > 0)
            {
                content = (content).Substring(endIndex);
            }

            // Date, Permission, Syntax and Symbol are treated as not retryable. Any other text
            // containing a colon returns true, even if it is not in ErrorCodes.
            if (string.CompareOrdinal(content, BroadcastError.Date) == 0)
            {
                return false;
            }

            if (string.CompareOrdinal(content, BroadcastError.Permission) == 0)
            {
                return false;
            }

            if (string.CompareOrdinal(content, BroadcastError.Syntax) == 0)
            {
                return false;
            }

            return string.CompareOrdinal(content, BroadcastError.Symbol) != 0;
        }

        public static bool IsConnectionError(this object value)
        {
            if (value == null)
            {
                return false;
            }

            var content = value.ToString();

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            content = content.Trim();

            var endIndex = (content).IndexOf(":", System.StringComparison.Ordinal);
            if (endIndex == -1)
            {
                return false;
            }

            if (endIndex > 0)
            {
                content = (content).Substring(endIndex);
            }

            // Only an exact ordinal match of the suffix with Connection counts. Case and trailing
            // text after the code both break the match.
            return string.CompareOrdinal(content, BroadcastError.Connection) == 0;
        }
    }
}
