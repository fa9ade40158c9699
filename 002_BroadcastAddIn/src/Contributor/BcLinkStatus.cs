/*
 * Holds one status entry with a time, a key and a message, and raises PropertyChanged whenever one
 * of its property setters runs. It formats itself as clipboard text through a resource format
 * string and counts as equal to another entry on key and message alone.
 */
using System;
using System.ComponentModel;
using Broadcast.AddIn.Interfaces;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Contributor
{
    public class BcLinkStatus : INotifyPropertyChanged, IClipboardData, IEquatable<BcLinkStatus>
    {
        /// <summary>
        /// These public static name strings are what the setters pass to PropertyChanged, so
        /// listeners must match against these same values.
        /// </summary>
        public static string DateTimeProperty = "DateTime";
        private DateTime _dateTime;
        public static string KeyProperty = "Key";
        private string _key;
        public static string MessageProperty = "Message";

        private string _message;

        /// <summary>
        /// Starts with DateTime.MinValue and empty strings, so the properties never return null on
        /// a default instance.
        /// </summary>
        public BcLinkStatus()
        {
            _dateTime = DateTime.MinValue;
            _key = string.Empty;
            _message = string.Empty;
        }

        /// <summary>
        /// Assigns the fields directly, so building an entry raises no PropertyChanged event.
        /// </summary>
        public BcLinkStatus(DateTime dateTime, string key, string message)
        {
            _dateTime = dateTime;
            _key = key;
            _message = message;
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                OnPropertyChanged(DateTimeProperty);
            }
        }

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged(KeyProperty);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(MessageProperty);
            }
        }

        #region IClipboardData Members

        public string GetData()
        {
            // The format receives the time, the key and the message as arguments 0, 1 and 2, in
            // that order.
            return string.Format(Resources.BcLinkStatus_GetData_Format, DateTime, Key, Message);
        }

        #endregion

        #region IEquatable<BcLinkStatus> Members

        /// <summary>
        /// The time is ignored, so entries with the same key and message logged at different
        /// moments compare equal. other must not be null.
        /// </summary>
        public bool Equals(BcLinkStatus other)
        {
            if (Key != other.Key)
                return false;

            return Message == other.Message;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
