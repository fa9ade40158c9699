/*
 * Shows Excel's throttle interval in a cell and can also set it. When the cell's observer
 * subscribes, the interval argument is applied at once. The result is reported back through the
 * same observer as a readable message.
 */
using System;
using AESpcNET;
using Broadcast.AddIn.Common;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Integration
{
    public class ThrottleSubscriber : ObservableSubscriber
    {
        public ThrottleSubscriber(object interval)
        {
            ValueInterval = interval;
        }

        private object ValueInterval { get; set; }

        private IExcelObserver Observer { get; set; }

        public override IDisposable Subscribe(IExcelObserver observer)
        {
            Observer = observer;
            UpdateThrottleInterval();

            return this;
        }

        public void UpdateThrottleInterval()
        {
            var throttleInterval = XLApp.ThrottleInterval;

            // When the argument was omitted, the current interval is only reported and not
            // changed.
            if (ValueInterval == ExcelMissing.Value)
            {
                Notify(GetThrottleIntervalMessage(throttleInterval));
                return;
            }

            // Parsing starts from the current interval, passed by ref. A null argument skips the
            // parse and writes back the current value.
            if (ValueInterval != null)
                ValueInterval.ToString().TryParseBase(ref throttleInterval);

            // The property is written inside an ExcelDna macro context rather than directly from
            // the subscription call.
            ExcelAction macroAction = () => XLApp.ThrottleInterval = throttleInterval;

            macroAction.RunInMacroContext();

            Notify(GetThrottleIntervalMessage(throttleInterval));
        }

        public override void Connect(BoolResponseCallback connectionCallback = null)
        {
            // no implementation required
        }

        public override void Disconnect()
        {
            // no implementation required
        }

        public override void Dispose()
        {
            // no implementation required
        }

        private void Notify(object value)
        {
            if (Observer == null)
                return;

            try
            {
                Observer.OnNext(value);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        private string GetThrottleIntervalMessage(int throttleInterval)
        {
            // For example, 0 gives "Throttling is off" and 250 gives "Throttling has been set to
            // 250 milliseconds."; negative values use a resource string.
            return throttleInterval == 0
                ? "Throttling is off"
                : throttleInterval < 0
                    ? 117.ToStaticString()
                    : string.Format(@"Throttling has been set to {0} milliseconds.", throttleInterval);
        }
    }
}
