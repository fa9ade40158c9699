/*
 * Converts loosely typed cell values from Excel and spreadsheet text into .NET numbers, dates,
 * booleans and string lists, and converts text back into values suited to cells. Date parsing
 * shares one cached DateTimeFormatInfo from GetDateTimeFormatInfo. Decimal and double parsing
 * infer their separators from the text through GetNumberFormatInfoByValue unless the caller passes
 * a provider. Most methods do not throw on bad input: they return a default (0, false,
 * DateTime.MinValue, an empty string or the input text) and leave it to the caller to tell failure
 * from a real value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Broadcast.AddIn
{
    public static class DataParser
    {
        /// <summary>
        /// Format used by the one-argument FromExcelDateTime, and so also by ToExcelOADate.
        /// </summary>
        public static readonly string DefaultDateEdit = Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119707690, 4);
        public static readonly string DefaultDateAndTimeEdit = Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119707682, 3);
        public static readonly string DefaultDateFormat = Log.Ⴃ(3, 419349276, 7);
        /// <summary>
        /// 24-hour time pattern with seconds, such as 14:05:09.
        /// </summary>
        public static readonly string DefaultTimeEditFormat1 = "HH:mm:ss";
        /// <summary>
        /// Built on the first call to GetDateTimeFormatInfo and reused by every later call.
        /// </summary>
        private static DateTimeFormatInfo _dateTimeFormatInfo;

        /// <summary>
        /// Builds the instance once, configures it with the calls below and then caches it. The
        /// field is assigned only after configuration finishes, so later calls return the fully set
        /// instance.
        /// </summary>
        public static DateTimeFormatInfo GetDateTimeFormatInfo()
        {
            if (_dateTimeFormatInfo == null)
            {
                DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
                XLUpdateOptions.Ⴃ<string, DateTimeFormatInfo>(dateTimeFormatInfo, Broadcast.AddIn.Entities.DynamicFilter.Ⴀ(1, null, 1663300588, '{'), 563, 'ɽ');
                Broadcast.AddIn.Controls.WizardConverter.Ⴜ<DateTimeFormatInfo, string>(dateTimeFormatInfo, Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119704913, 6), 720, 673);
                Broadcast.AddIn.Business.ContentHelper.ႠႼ<string, DateTimeFormatInfo>(dateTimeFormatInfo, EnumExtender.Ⴈ(null, 2, 1457449966, null), 'ώ', 903);
                Broadcast.AddIn.Controls.WizardConverterBackupControl.ႥႥ<DateTimeFormatInfo, string>(dateTimeFormatInfo, Broadcast.AddIn.Properties.Resources.Ⴍ(2, 238075738, 1), 360, 'ĥ');
                Broadcast.AddIn.Business.ContentHelper.ႠႼ<string, DateTimeFormatInfo>(dateTimeFormatInfo, Log.Ⴃ(7, 419349272, 0), '\u0019', 83);
                Broadcast.AddIn.Business.ContentHelper.ႠႼ<string, DateTimeFormatInfo>(dateTimeFormatInfo, Broadcast.AddIn.Properties.Resources.Ⴍ(1, 238072570, 12), '͐', 795);
                Broadcast.AddIn.Controls.FieldItemData.Item.Ⴅ<DateTimeFormatInfo, string>(dateTimeFormatInfo, Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119706529, 1), 554, 'ɯ');
                // AbbreviatedMonthNames must be given exactly 13 entries, the last one for
                // calendars with a 13th month. Any other length throws ArgumentException.
                dateTimeFormatInfo.AbbreviatedMonthNames = new[] { Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(1, 21, 584516889, 4), Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(7, 1282402598, 25, typeof(Broadcast.AddIn.Controls.WizardConverterStartControl.Ⴗ)), Broadcast.AddIn.Properties.Resources.Ⴍ(0, 238075718, 14), Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('¾', 3, null, 68538374), Broadcast.AddIn.Business.ContentHelper.Ⴐ(12, 1226547435, 12L, 4), Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(21, 8, 584516886, 1), Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(3, 1282402600, 2, typeof(Broadcast.AddIn.Controls.MultiFieldListSelector)), Broadcast.AddIn.Properties.Resources.Ⴍ(5, 238075769, 7), Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('Ô', 6, null, 68538373), Broadcast.AddIn.Entities.DynamicFilter.Ⴀ(1, null, 1663300592, '\u00AD'), Broadcast.AddIn.Business.ContentHelper.Ⴐ(1, 1226547436, 10L, 5), Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536854749, 4, 5), Broadcast.AddIn.Business.ContentHelper.Ⴐ(7, 1226549401, 2L, 8) };
                _dateTimeFormatInfo = dateTimeFormatInfo;
            }
            return _dateTimeFormatInfo;
        }

        /// <summary>
        /// Picks group and decimal separators from the positions of two marker strings in the
        /// value. When both markers occur, whichever comes first selects one of two separator
        /// pairs. When only one occurs, that marker selects its own pair. When neither occurs, the
        /// current culture's separators are used. A null or empty value returns a NumberFormatInfo
        /// with invariant defaults.
        /// </summary>
        public static NumberFormatInfo GetNumberFormatInfoByValue(string value)
        {
            NumberFormatInfo numberFormatInfo = new NumberFormatInfo();

            if (!string.IsNullOrEmpty(value))
            {
                int indDot = value.IndexOf(Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536856341, 3, 0), StringComparison.Ordinal);
                int indComa = value.IndexOf(Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119705784, 2), StringComparison.Ordinal);
                string groupSeparator;
                string decimalSeparator;
                if (indDot != -1 && indComa != -1)
                {
                    if (indDot < indComa)
                    {
                        groupSeparator = Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536856338, 4, 8);
                        decimalSeparator = Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(value, 2119705791, 5);
                    }
                    else
                    {
                        groupSeparator = Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119705789, 7);
                        decimalSeparator = Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536856341, 3, 21);
                    }
                }
                else if (indComa != -1)
                {
                    groupSeparator = Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536856336, 6, 31);
                    decimalSeparator = Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119705787, 1);
                }
                else if (indDot != -1)
                {
                    groupSeparator = Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(value, 2119705789, 7);
                    decimalSeparator = Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536856350, 8, 29);
                }
                else
                {
                    groupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                    decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                }

                // The same pair is copied to number, percent and currency settings, because
                // NumberStyles.Any lets parsing use any of them.
                numberFormatInfo.PercentGroupSeparator = groupSeparator;
                numberFormatInfo.NumberGroupSeparator = groupSeparator;
                numberFormatInfo.CurrencyGroupSeparator = groupSeparator;
                numberFormatInfo.PercentDecimalSeparator = decimalSeparator;
                numberFormatInfo.NumberDecimalSeparator = decimalSeparator;
                numberFormatInfo.CurrencyDecimalSeparator = decimalSeparator;
            }
            return numberFormatInfo;
        }

        public static DateTime FromExcelDateTime(object excelValue)
        {
            return FromExcelDateTime(excelValue, DataParser.DefaultDateEdit);
        }
        /// <summary>
        /// A value that parses as a double is read as an OLE Automation date serial. Any other
        /// value is tried against each format in order.
        /// </summary>
        public static DateTime FromExcelDateTime(object excelValue, params string[] dateFormats)
        {
            DateTime dateTimeValue = DateTime.MinValue;
            double dateTemp = 0;

            if (!XLApp.IsValid(excelValue))
            {
                return DateTime.MinValue;
            }
            if (double.TryParse(excelValue.ToString(), out dateTemp))
            {//numeric
                // Serials below 1, such as 0.5 or a negative number, give MinValue instead of a
                // time-only or pre-epoch date.
                if (dateTemp < 1)
                {
                    return DateTime.MinValue;
                }

                // FromOADate throws for serials outside the supported date range; such values fall
                // back to MinValue.
                try
                {
                    dateTimeValue = DateTime.FromOADate(dateTemp);
                }
                catch
                {
                    dateTimeValue = DateTime.MinValue;
                }

                return dateTimeValue;
            }

            // The first format that matches wins. TryParseExact resets the out value to MinValue
            // when it fails, so if no format matches, or the array is empty, the method returns
            // MinValue.
            foreach (string dateFormat in dateFormats)
            {
                if (DateTime.TryParseExact(excelValue.ToString(), dateFormat, GetDateTimeFormatInfo(), DateTimeStyles.None, out dateTimeValue))
                    break;
            }

            return dateTimeValue;
        }

        /// <summary>
        /// Text that parses as a bool returns that bool. Otherwise only a value whose text parses
        /// as the integer 1 gives true; "yes", "2" and "1.0" all give false.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            if (value == null)
                return false;
            bool ret = false;

            if (bool.TryParse(value.ToString(), out ret))
            {
                return ret;
            }
            if (ToInt32(value, 0) == 1)
            {
                return true;
            }
            {
                return false;
            }
        }

        /// <summary>
        /// "true"/"false" in any case, or a whole number (1 is true, any other is false); every
        /// other value, null included, gives defaultValue.
        /// </summary>
        public static bool ToBoolean(object value, bool defaultValue)
        {
            bool ret;
            int number;

            if (value == null || !bool.TryParse(value.ToString(), out ret) && !TryParseToInt32(value, out number))
                return defaultValue;
            return ToBoolean(value);
        }

        /// <summary>
        /// A single element is treated as one delimited string: the whole text is trimmed and then
        /// split, so the pieces themselves are not trimmed. With several elements, each becomes one
        /// trimmed entry. A null or empty array returns an empty list.
        /// </summary>
        public static List<string> FromExcelArray(object[] array)
        {
            List<string> t = new List<string>();
            if (array != null && array.Length > 0)
            {
                if (array.Length == 1)
                {
                    object value = array[0];
                    if (XLApp.IsValid(value))
                    {
                        return new System.Collections.Generic.List<string>(value.ToString().Trim().Split(new[] { Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(1, 1282403119, 22, typeof(Broadcast.AddIn.Integration.SubscriberSlim)) }, StringSplitOptions.None));
                    }
                    else
                    {
                        return t;
                    }
                }
                else
                {
                    t = new List<string>(array.Length);
                    foreach (object val in array)
                    {
                        if (XLApp.IsValid(val))
                        {
                            t.Add(val.ToString().Trim());
                        }
                        else
                        {
                            // Invalid elements become empty strings instead of being dropped, so
                            // list positions still match the array.
                            t.Add(string.Empty);
                        }
                    }
                }
            }

            return t;
        }

        #region "Int32 Parse"

        /// <summary>
        /// Parses the value to Int32.
        /// </summary>
        /// <param name="obj">Generic object value to be parsed.</param>
        /// <param name="defaultValue">The default value if the object can NOT be parsed.</param>
        /// <returns></returns>
        public static int ToInt32(object obj, int defaultValue)
        {
            if (obj == null)
                return defaultValue;

            int numericValue = 0;
            if (int.TryParse(obj.ToString(), out numericValue))
            {
                return numericValue;
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Parses the value to Int32.
        /// </summary>
        /// <param name="obj">Generic object value to be parsed.</param>
        /// <param name="value">The Int32 value.</param>
        /// <param name="defaultValue">The default value if the object can NOT be parsed.</param>
        /// <returns></returns>
        public static bool TryParseToInt32(object obj, out int value, int defaultValue = 0)
        {
            value = defaultValue;

            if (obj == null)
                return false;

            if (int.TryParse(obj.ToString(), out value))
            {
                return true;
            }
            else
            {
                // int.TryParse sets its out value to 0 on failure, so the default is assigned
                // again here.
                value = defaultValue;
                return false;
            }
        }
        /// <summary>
        /// Parses the value to Int64.
        /// </summary>
        /// <param name="obj">Generic object value to be parsed.</param>
        /// <param name="value">The Int64 value.</param>
        /// <param name="defaultValue">The default value if the object can NOT be parsed.</param>
        /// <returns></returns>
        public static bool TryParseToInt64(object obj, out long value, long defaultValue = 0)
        {
            value = defaultValue;
            if (obj == null)
                return false;

            if (long.TryParse(obj.ToString(), out value))
            {
                return true;
            }
            else
            {
                // Assigned again for the same reason as in TryParseToInt32.
                value = defaultValue;
                return false;
            }
        }
        #region "Public Static To Int32"
        /// <summary>
        /// Parses the value to Int32.
        /// </summary>
        /// <param name="obj">Generic object value to be parsed.</param>
        /// <returns></returns>
        public static Int32 ToInt32(object obj)
        {
            if (obj == null)
                return 0;
            else
                return DataParser.ToInt32(obj.ToString());
        }
        /// <summary>
        /// Parses the value to Int32.
        /// </summary>
        /// <param name="value">Generic object value to be parsed.</param>
        /// <returns></returns>
        public static Int32 ToInt32(string value)
        {
            Int32 numericValue = 0;
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out numericValue);
            return numericValue;

        }
        #endregion
        #endregion
        #region "Decimal Parse"
        /// <summary>
        /// With no provider, separators are inferred from the value itself. NumberStyles.Any also
        /// accepts currency symbols, parentheses, exponents and leading or trailing signs. Failure
        /// gives 0.
        /// </summary>
        public static decimal ToDecimal(string value, IFormatProvider provider = null)
        {
            decimal numericValue = 0;

            if (string.IsNullOrEmpty(value))
                return numericValue;

            if (provider == null)
                provider = GetNumberFormatInfoByValue(value);
            decimal.TryParse(value, System.Globalization.NumberStyles.Any, provider, out numericValue);
            return numericValue;
        }
        /// <summary>
        /// Same separator inference and styles as ToDecimal, but it reports success; decimalValue
        /// is 0 on failure.
        /// </summary>
        public static bool TryParseToDecimal(string value, out decimal decimalValue)
        {
            decimalValue = 0;
            if (string.IsNullOrEmpty(value))
                return false;

            System.Globalization.NumberFormatInfo numberFormatInfo = GetNumberFormatInfoByValue(value);
            return decimal.TryParse(value, System.Globalization.NumberStyles.Any, numberFormatInfo, out decimalValue);
        }
        #endregion
        #region "Double Parse"
        /// <summary>
        /// Double version of ToDecimal, with the same defaults and the same result of 0 on failure.
        /// </summary>
        public static double ToDouble(string value, IFormatProvider provider = null)
        {
            double numericValue = 0;

            if (string.IsNullOrEmpty(value))
                return numericValue;

            if (provider == null)
                provider = GetNumberFormatInfoByValue(value);
            double.TryParse(value, System.Globalization.NumberStyles.Any, provider, out numericValue);
            return numericValue;
        }
        public static bool TryParseToDouble(string value, out double doubleValue)
        {
            doubleValue = 0;
            if (string.IsNullOrEmpty(value))
                return false;

            System.Globalization.NumberFormatInfo numberFormatInfo = GetNumberFormatInfoByValue(value);
            return double.TryParse(value, System.Globalization.NumberStyles.Any, numberFormatInfo, out doubleValue);
        }

        /// <summary>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="doubleValue"></param>
        /// <param name="numberFormatInfo"> culture.NumberFormat </param>
        /// <returns></returns>
        public static bool TryParseToDouble(string value, System.Globalization.NumberFormatInfo numberFormatInfo, out double doubleValue)
        {
            doubleValue = 0;
            if (string.IsNullOrEmpty(value))
                return false;
            return double.TryParse(value, System.Globalization.NumberStyles.Any, numberFormatInfo, out doubleValue);
        }
        #endregion
        /// <summary>
        /// Returns a boxed double when the text parses and the original string otherwise, so the
        /// cell gets a number or keeps its text.
        /// </summary>
        public static object ToExcelDouble(string value)
        {
            double numericValue = 0;
            if (TryParseToDouble(value, out numericValue))
                return numericValue;
            else
                return value;
        }

        /// <summary>
        /// Returns the OA date serial as a double when the text matches format exactly, and the
        /// original string otherwise.
        /// </summary>
        public static object ToExcelDateTime(string value, string format)
        {
            DateTime dateTimeValue = DateTime.MinValue;
            if (TryParseToDateTime(value, format, out dateTimeValue))
                return dateTimeValue.ToOADate();
            else
                return value;
        }


        /// <summary>
        /// Relies on FromExcelDateTime, so numeric text is read as a serial (for example "2.5"
        /// gives 2.5 again), and anything that fails or is below 1 gives 0.
        /// </summary>
        public static double ToExcelOADate(string excelValue)
        {
            DateTime dateTime = FromExcelDateTime(excelValue);
            if (dateTime == DateTime.MinValue)
                return 0;
            else
                return dateTime.ToOADate();
        }
        /// <summary>
        /// Only null, bool text and the one special string checked below can give false. Every
        /// other value returns true.
        /// </summary>
        public static bool ToExcelBoolean(object excelValue)
        {//can contain booleans
            if (excelValue == null)
                return false;
            bool boolValue = false;

            if (bool.TryParse(excelValue.ToString(), out boolValue))
            {
                return boolValue;
            }
            else if (string.Equals(excelValue.ToString(), Broadcast.AddIn.Properties.Resources.Ⴍ(2, 238073017, 7)))
            {
                // Reached only for the one string accepted by the check above. The result depends
                // on whether that string also equals this second one.
                return excelValue.ToString() == Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('+', 1, null, 68540895);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns MinValue when parsing fails, or when value or format is empty.
        /// </summary>
        public static DateTime ToDateTime(string value, string format)
        {
            DateTime dateTimeValue = DateTime.MinValue;
            TryParseToDateTime(value, format, out dateTimeValue);
            return dateTimeValue;
        }

        /// <summary>
        /// An empty value or an empty format returns false without parsing. Otherwise the text must
        /// match format exactly, using the shared DateTimeFormatInfo.
        /// </summary>
        public static bool TryParseToDateTime(string value, string format, out DateTime dateTimeValue)
        {
            dateTimeValue = DateTime.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                if (string.IsNullOrEmpty(format))
                    return false;

                return DateTime.TryParseExact(value, format, GetDateTimeFormatInfo(), System.Globalization.DateTimeStyles.None, out dateTimeValue);
            }
            return false;
        }

        /// <summary>
        /// Values rejected by XLApp.IsValid become an empty string; any other value returns its
        /// ToString text.
        /// </summary>
        public static string GetValue(object value)
        {
            if (!XLApp.IsValid(value))
                return string.Empty;
            else
            {
                return value.ToString();
            }

        }
    }
}
