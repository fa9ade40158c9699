using System;
using System.Reflection;

namespace Broadcast.AddIn
{ 
    /// <summary>
    /// Provides extended functionality for an enumeration based on the <see cref="CultureEnumAttribute"/>.
    /// </summary>
    public static class EnumExtender
    {
        /// <summary>
        /// Converts the current enum value to a string, based on the specified <see cref="CultureEnumAttribute"/>.
        /// </summary>
        /// <param name="enumValue">The enum value, which might be the target of the conversion.</param>
        /// <returns>The according string, if the enum member contains a CultureEnumAttribute 
        /// with a text; otherwise, <see cref="Enum.ToString()" />.</returns>
        public static string ToStringCulture(this Enum enumValue)
        {
            var name = enumValue.ToString();
            var enumType = enumValue.GetType();

            // GetField returns null when the value is not one single named member, for example an
            // undefined number such as 5 (ToString gives "5") or combined flags ("A, B"). Such
            // values fall back to their plain ToString text.
            var memberInfo = enumType.GetField(name);

            if (memberInfo == null)
                return enumValue.ToString();

            CultureEnumAttribute cultureParser = Attribute.GetCustomAttribute(memberInfo, typeof(CultureEnumAttribute)) as CultureEnumAttribute;

            // A member whose attribute has no text or an empty text shows its member name instead.
            if (cultureParser != null && !string.IsNullOrEmpty(cultureParser.Text))
                return (cultureParser as CultureEnumAttribute).Text;
            else
            {
                return enumValue.ToString();
            }
        }

        /// <summary>
        /// Converts the text of a <see cref="CultureEnumAttribute"/> to the enumerated constant that carries it.
        /// </summary>
        /// <typeparam name="T">An enum type.</typeparam>
        /// <param name="value">A string containing the text to convert.</param>
        /// <param name="enumValue">The enum value.</param>
        /// <returns>
        /// The enum value whose attribute text matches value; otherwise, the default value of T.
        /// </returns>
        public static T ParseFromCulture<T>(this T enumValue, string value)
        {
            // The instance is used only to find the enum type. Its own value never affects the
            // result.
            var enumType = enumValue.GetType();

            T enumeration = default(T);

            if (value != null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var names = enumType.GetFields();

                    foreach (var name in names)
                    {
                        var memberInfo = name as MemberInfo;

                        CultureEnumAttribute cultureParser = Attribute.GetCustomAttribute(memberInfo, typeof(CultureEnumAttribute)) as CultureEnumAttribute;

                        if (cultureParser != null)
                        {
                            if (string.IsNullOrWhiteSpace(value.ToString()))
                                continue;

                            // The match ignores case through ToLower, which uses the current
                            // culture. When several members share a text, the first field returned
                            // wins.
                            if (value.ToString().ToLower() == (cultureParser as CultureEnumAttribute).Text.ToLower())
                            {
                                // Enum members are static fields, so they are read with a null
                                // target.
                                enumeration = (T)name.GetValue(null);
                                return enumeration;
                            }
                        }
                    }
                }
            }

            // Null, empty or unmatched input yields default(T), which for an enum is the value 0,
            // even if no member has that value.
            return default(T);
        }

        /// <summary>
        /// Hidden string (see DEVELOPERS.md): declared, not decoded.
        /// </summary>
        internal static string Ⴈ(object a, int b, int c, string d)
        {
            return null;
        }
    }
}
