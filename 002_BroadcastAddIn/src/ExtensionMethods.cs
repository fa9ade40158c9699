using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace Broadcast.AddIn
{
    /// <summary>
    /// Extension methods the add-in calls on framework and Excel-DNA types.
    /// </summary>
    public static class ExtensionMethods
    {
        #region object

        /// <summary>
        /// Text of the value; null gives an empty string.
        /// </summary>
        public static string AsString(this object value)
        {
            return Convert.ToString(value);
        }

        public static string ToSafeString(this object value)
        {
            return value.AsString();
        }

        /// <summary>
        /// The value as T, converted when it is of another type; null gives default(T).
        /// </summary>
        public static T GetValue<T>(this object value)
        {
            if (value == null)
            {
                return default(T);
            }

            if (value is T)
            {
                return (T)value;
            }

            return (T)Convert.ChangeType(value, typeof(T));
        }

        #endregion

        #region string

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsValidString(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// A code made only of digits with a leading zero, such as "00123", which would lose the
        /// zeros as a number.
        /// </summary>
        public static bool IsCompanyCode(this string value)
        {
            return value != null && value.Length > 1 && value[0] == '0' && value.All(char.IsDigit);
        }

        /// <summary>
        /// Parses a number in the current culture, such as the text of a cell's number, into result
        /// without its fraction; result is left as it was when the text is no number.
        /// </summary>
        public static bool TryParseBase(this string value, ref int result)
        {
            double number;

            if (!double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
            {
                return false;
            }

            result = (int)number;
            return true;
        }

        #endregion

        #region int

        /// <summary>
        /// Hidden string (see DEVELOPERS.md): declared, not decoded.
        /// </summary>
        public static string ToStaticString(this int value)
        {
            return null;
        }

        #endregion

        #region DateTime

        /// <summary>
        /// Date of a history request as the quote server takes it: minutes are its finest unit.
        /// </summary>
        public static DateTime ToBridgeDateTime(this DateTime value)
        {
            return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
        }

        /// <summary>
        /// Date of a history command: "yyyyMMdd", with the time ("yyyyMMdd HH:mm:ss") for an
        /// intraday request.
        /// </summary>
        public static string ToHisString(this DateTime value, bool intraday)
        {
            return value.ToString(intraday ? "yyyyMMdd HH:mm:ss" : "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date part of a log file name, one file per day.
        /// </summary>
        public static string ToTimestampFileName(this DateTime value)
        {
            return value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Exception

        public static void Error(this Exception exception)
        {
            Log.Error(exception, false);
        }

        #endregion

        #region Excel

        /// <summary>
        /// Key of the reference's top-left cell, its sheet included. It makes no call into Excel,
        /// so it serves on any thread.
        /// </summary>
        public static string ExcelKey(this ExcelReference reference)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}!R{1}C{2}", reference.SheetId, reference.RowFirst, reference.ColumnFirst);
        }

        /// <summary>
        /// Queues the action to run where Excel allows macro calls.
        /// </summary>
        public static void RunInMacroContext(this ExcelAction action)
        {
            ExcelAsyncUtil.QueueAsMacro(action);
        }

        #endregion

        #region Windows Forms

        /// <summary>
        /// Key of a form for WindowManager: one open window per form type.
        /// </summary>
        public static string ComputeHash(this Form form)
        {
            return form.GetType().FullName;
        }

        /// <summary>
        /// Replaces the text and puts the caret at its end.
        /// </summary>
        public static void SetNewText(this TextBox textBox, string text)
        {
            textBox.Text = text;
            textBox.SelectionStart = textBox.TextLength;
        }

        #endregion
    }
}

namespace Broadcast.AddIn.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Message of the exception and of each inner exception, one per line.
        /// </summary>
        public static string ToMessage(this Exception exception)
        {
            string message = exception.Message;

            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                message = message + Environment.NewLine + inner.Message;
            }

            return message;
        }
    }
}
