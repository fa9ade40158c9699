// Stand-in for the vendor's quote client library: the small helpers of its AESpcNET.Utility namespace.
using System;

namespace AESpcNET.Utility
{
    public static class SR
    {
        /// <summary>The canonical form of a name: trimmed and lower-case.</summary>
        public static string Parse(string name)
        {
            return (name ?? string.Empty).Trim().ToLowerInvariant();
        }
    }

    public static class StringHelper
    {
        public static bool IsNotNull(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }

    public static class DateTimeHelper
    {
        public static string GetString(ref DateTime value, string format)
        {
            return value.ToString(format);
        }

        /// <summary>The time of day of the value.</summary>
        public static TimeSpan Parse(this DateTime value)
        {
            return value.TimeOfDay;
        }
    }
}
