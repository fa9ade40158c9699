/*
 * Converts between enum values and display strings taken from the CultureEnumAttribute Text on
 * each enum field, for use by the component-model type descriptor system. Incoming strings are
 * matched against each field's attribute Text first, then parsed as a member name ignoring case.
 * Outgoing values become their attribute Text when it is set, otherwise their ToString. The enum
 * type given to the constructor drives every reflection lookup.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;


namespace Broadcast.AddIn
{
    public class CultureEnumConverter : EnumConverter
    {
        /// <summary>
        /// Enum type whose fields are scanned; set once by the constructor and never reassigned.
        /// </summary>
        private System.Type m_type = null;

        public CultureEnumConverter(System.Type enumType)
            : base(enumType)
        { m_type = enumType; }

        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null input returns an empty string, not an enum value or null.
            if (value == null)
                return string.Empty;

            string strValue = value.ToString();

            if (!string.IsNullOrEmpty(strValue))
            {
                FieldInfo[] m_fieldInfoArray = m_type.GetFields();


                for (int i = 0; i < m_fieldInfoArray.Length; i++)
                {
                    FieldInfo m_fieldInfo = m_fieldInfoArray[i];
                    CultureEnumAttribute m_attribute = Attribute.GetCustomAttribute(m_fieldInfo, typeof(CultureEnumAttribute)) as CultureEnumAttribute;


                    if (m_attribute != null)
                    {
                        // The match is exact and case-sensitive, and the first matching field is
                        // returned by parsing its member name.
                        if (m_attribute.Text == strValue)
                            return TryEnumParse(m_type, m_fieldInfo.Name, true);
                    }
                }
            }

            // Reached when no Text matches, so "red" still parses to a member named Red; a failed
            // parse yields null through TryEnumParse.
            return TryEnumParse(m_type, value.ToString(), true);
        }

        /// <summary>
        /// Returns default(T) instead of null when nothing matches, and does not fall back to
        /// parsing the raw string as a member name.
        /// </summary>
        public T ConvertFrom<T>(ITypeDescriptorContext context, CultureInfo culture, object value) where T : struct
        {
            T m_result = default(T);

            if (value == null)
                return m_result;

            string strValue = value.ToString();

            if (!string.IsNullOrEmpty(strValue))
            {
                FieldInfo[] m_fieldInfoArray = m_type.GetFields();


                for (int i = 0; i < m_fieldInfoArray.Length; i++)
                {
                    FieldInfo m_fieldInfo = m_fieldInfoArray[i];
                    CultureEnumAttribute m_attribute = Attribute.GetCustomAttribute(m_fieldInfo, typeof(CultureEnumAttribute)) as CultureEnumAttribute;


                    if (m_attribute != null)
                    {
                        // The loop keeps going after a match, so the last field whose Text matches
                        // sets the result.
                        if (m_attribute.Text == strValue)
                            Enum.TryParse(m_fieldInfo.Name, true, out m_result);
                    }
                }
            }

            return m_result;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
        {
            CultureEnumAttribute enumAttribute = null;

            // Enum.GetName returns null for a value with no named field, such as a combined flags
            // value; such a value falls through to its plain ToString.
            string name = Enum.GetName(m_type, value);
            FieldInfo memberInfo = name != null ? m_type.GetField(name) : null;


            if (memberInfo != null)
                enumAttribute = Attribute.GetCustomAttribute(memberInfo, typeof(CultureEnumAttribute)) as CultureEnumAttribute;


            if (enumAttribute != null)
            {
                // An attribute with empty Text is treated like no attribute and falls through to
                // ToString.
                if (!string.IsNullOrEmpty(enumAttribute.Text))
                    return enumAttribute.Text;
            }

            return value.ToString();
        }

        /// <summary>
        /// Passes any Enum.Parse exception to Log.Error and returns null instead of rethrowing.
        /// </summary>
        private object TryEnumParse(System.Type type, string value, bool ignoreCase)
        {
            object result = null;


            try
            {
                result = Enum.Parse(type, value, ignoreCase);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }

            return result;
        }
    }
}
