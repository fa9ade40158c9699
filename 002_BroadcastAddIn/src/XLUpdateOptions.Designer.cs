using System;
using Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn
{
    public class XLUpdateOptions : IDisposable
    {
        public Application Application { get; private set; }
        public XlCalculation Calculation { get; private set; }
        public bool DisplayAlerts { get; private set; }
        public bool ScreenUpdating { get; private set; }
        public bool EnableEvents { get; private set; }
        public bool Interactive { get; private set; }

        public static XLUpdateOptions SuspendNotification(Application application)
        {
            var result = new XLUpdateOptions { Application = application };
            result.Calculation = application.Calculation;
            result.DisplayAlerts = application.DisplayAlerts;
            result.ScreenUpdating = application.ScreenUpdating;
            result.EnableEvents = application.EnableEvents;
            result.Interactive = application.Interactive;
            application.Calculation = XlCalculation.xlCalculationManual;
            application.DisplayAlerts = false;
            application.ScreenUpdating = false;
            application.EnableEvents = false;
            application.Interactive = false;
            return result;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Application.Calculation = Calculation;
            Application.DisplayAlerts = DisplayAlerts;
            Application.ScreenUpdating = ScreenUpdating;
            Application.EnableEvents = EnableEvents;
            Application.Interactive = Interactive;
        }
        #endregion

        /// <summary>
        /// Hidden setter (see DEVELOPERS.md): which property it sets is not known, so it does
        /// nothing.
        /// </summary>
        internal static void Ⴃ<T1, T2>(T2 target, T1 value, int a, char b)
        {
        }
    }
}
