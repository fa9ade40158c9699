/*
 * Represents one Excel RTD topic fed by broadcast data. The constructor reads service, topic and
 * item from the first three topic strings, upper-cased, and the topic falls back to a default.
 * AdviseCallback takes incoming data and, based on the topic and the time since the last push,
 * passes it to UpdateAdvise, which skips repeats, converts the text through ParseToExcelDouble and
 * writes it to the topic. StatusCallback writes an empty or error value when a subscription is
 * accepted or refused. LastData and LastTime carry state between these calls.
 */
#region Using

using System;
using System.Collections.Generic;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration.Rtd;

#endregion

namespace Broadcast.AddIn.Rtd
{
    public class RtdTopic : ExcelRtdServer.Topic
    {
        #region Properties

        private string _service;

        public string Service
        {
            get { return this._service; }
            private set { this._service = value; }
        }

        private string _topic;

        public string Topic
        {
            get { return _topic; }
            private set { _topic = value; }
        }

        private string _item = null;

        public string Item
        {
            get { return this._item; }
            private set { _item = value; }
        }

        /// <summary>
        /// Last text written to the topic; UpdateAdvise compares against it to skip repeats and to
        /// tell whether an error is currently shown.
        /// </summary>
        private string _lastData = null;

        public string LastData
        {
            get { return this._lastData; }
            private set { this._lastData = value; }
        }

        /// <summary>
        /// Time of day of the last push. TimeSpan.Zero means nothing has been pushed yet or an
        /// error was just shown, and it makes the next value a forced update.
        /// </summary>
        private TimeSpan _lastTime = TimeSpan.Zero;

        public TimeSpan LastTime
        {
            get { return this._lastTime; }
            private set { this._lastTime = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Returns a new RTD topic instance.
        /// </summary>
        /// <param name="server">Elected server.</param>
        /// <param name="topicId">Returned by Excel to the application.</param>
        /// <param name="topicInfo">The implicit item list.</param>
        public RtdTopic(ExcelRtdServer server, int topicId, IList<string> topicInfo)
            : base(server, topicId)
        {
            Service = GetService(topicInfo);
            this.Topic = this.GetTopic(topicInfo);
            Item = GetItem(topicInfo);

            LastTime = TimeSpan.Zero;
        }

        #endregion

        #region Protocol Management

        /// <summary>
        /// Gets result as string. May be null if data is not ready to be notified.
        /// </summary>
        /// <param name="service">Source service.</param>
        /// <param name="topic">Source topic.</param>
        /// <param name="item">Source item.</param>
        /// <param name="data">Returned data.</param>
        public void AdviseCallback(string service, string topic, string item, string data)
        {
            // After the manager is disposed, incoming data is dropped.
            if (BroadcastRtdManager.IsDisposed) return;

            if (string.IsNullOrEmpty(topic)) return;

            try
            {
                // Topics containing this marker are throttled: after the first value, data is
                // written at most about once per 5 seconds.
                if (topic.IndexOf("02FB2E76", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // Null data is ignored on throttled topics.
                    if (data != null)
                    {
                        if (BroadcastError.IsBroadcastError(data))
                        {
                            // An error is forced through. Resetting LastTime and LastData makes
                            // the next valid value forced too, so it replaces the error at once
                            // instead of waiting out the throttle.
                            UpdateAdvise(data, true);

                            LastTime = TimeSpan.Zero;
                            LastData = string.Empty;
                        }
                        else
                        {
                            if (LastTime == TimeSpan.Zero)
                            {
                                UpdateAdvise(data, true);
                                DateTime start = DateTime.Now;

                                LastTime = start.TimeOfDay;
                            }
                            else
                            {
                                DateTime now = DateTime.Now;
                                TimeSpan current = now.TimeOfDay;
                                TimeSpan elapsed = current.Subtract(LastTime);

                                // Example: last push at 10:00:00, data at 10:00:03 gives 3000 ms
                                // and is dropped, while data at 10:00:06 gives 6000 ms and is
                                // written. Math.Abs keeps the check working when the time of day
                                // wraps past midnight.
                                if (Math.Abs(elapsed.TotalMilliseconds) > 5000d)
                                {
                                    // This update is not forced, so UpdateAdvise still skips an
                                    // unchanged value, but LastTime advances either way.
                                    UpdateAdvise(data, false);

                                    DateTime finish = DateTime.Now;

                                    LastTime = finish.TimeOfDay;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Other topics are not throttled. Only the first value is forced; later values
                    // go through the repeat filter.
                    UpdateAdvise(data, LastTime == TimeSpan.Zero);

                    DateTime finish = DateTime.Now;

                    LastTime = finish.TimeOfDay;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown into the RTD callback.
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// Updates the topic from the advise status.
        /// </summary>
        /// <param name="accepted">Advising flag.</param>
        public void StatusCallback(bool accepted)
        {
            if (BroadcastRtdManager.IsDisposed) return;

            // An accepted subscription shows an empty cell, and a refused one shows the broadcast
            // error value.
            string value = accepted ? string.Empty : BroadcastError.Error;

            try
            {
                UpdateValue(value);
                UpdateNotify();

                // Storing the error here lets a later empty value pass UpdateAdvise's filter and
                // clear it.
                LastData = value;
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }

        public object ParseToExcelDouble(string value)
        {
            // Empty or null input is shown as an empty string, not zero.
            if (string.IsNullOrEmpty(value)) return string.Empty;

            // The marker text is stripped before parsing, so numeric data carrying it still
            // becomes a number.
            value = value.Replace("2867416C", string.Empty);
            double result;

            // Numeric text is returned as a boxed double; otherwise the stripped text is returned
            // as is.
            if (DataParser.TryParseToDouble(value, out result))
            {
                return result;
            }
            else
            {
                return value;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Update current topic data and notify it.
        /// </summary>
        private void UpdateAdvise(string data, bool forceUpdate)
        {
            if (!forceUpdate)
            {
                // Unforced updates skip empty or repeated data. Example: "1.5" after "1.5" is
                // skipped, while "" after an error value passes and clears it.
                if (string.IsNullOrEmpty(data) || data == LastData)
                {
                    // An empty value is only shown to clear a previous error.
                    if (!string.IsNullOrEmpty(data) || !XLApp.IsError(LastData))
                    {
                        return;
                    }
                }
            }

            Log.Verbose("620E231A", BroadcastRtdManager.ClientId, Item, data, forceUpdate);

            base.UpdateValue(ParseToExcelDouble(data));

            // Only forced updates call UpdateNotify; unforced ones just set the value.
            if (forceUpdate)
            {
                base.UpdateNotify();
            }

            LastData = data;
        }

        #endregion

        #region Helpers

        private string GetInfo(IList<string> topicInfo, int index)
        {
            if (BroadcastRtdManager.IsDisposed) return string.Empty;

            // Requires index < Count. Example: with two strings, index 2 returns the empty string.
            if (index > -1 && topicInfo != null && topicInfo.Count >= (index + 1))
            {
                if (!string.IsNullOrEmpty(topicInfo[index]))
                {
                    // Upper-casing normalises the parts before they are stored.
                    return topicInfo[index].ToUpper();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get service from topic info.
        /// </summary>
        private string GetService(IList<string> topicInfo)
        {
            return GetInfo(topicInfo, 0);
        }

        /// <summary>
        /// Get topic from topic info.
        /// </summary>
        private string GetTopic(IList<string> topicInfo)
        {
            var output = GetInfo(topicInfo, 1);

            // A missing topic, or one without the marker text, is replaced by the default topic.
            if (string.IsNullOrEmpty(output as string))
            {
                output = Resources.DefaultTopic;
            }
            else
            {
                if ((output as string).IndexOf("02112E6F", StringComparison.OrdinalIgnoreCase) == -1) output = Resources.DefaultTopic;
            }

            return (string)output;
        }

        /// <summary>
        /// Get item from topic info.
        /// </summary>
        private string GetItem(IList<string> topicInfo)
        {
            return GetInfo(topicInfo, 2);
        }

        #endregion
    }
}
