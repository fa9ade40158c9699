/*
 * Holds the enabled flag, log level and timeout for the BcServer element of the XML configuration,
 * which XmlSerializer reads and writes through the public properties.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace Broadcast.AddIn.Configuration
{
    [System.Serializable]
    [XmlRoot(IsNullable = true, ElementName = "BcServer")]
    public class BcServerFunction
    {
        /// <summary>
        /// Each DefaultValue matches what the parameterless constructor sets, so XmlSerializer
        /// omits a property equal to it, and an omitted element reads back as the same value.
        /// </summary>
        [DefaultValue(false)]
        public bool Enabled { get { return this._enabled; } set { this._enabled = value; } }

        [DefaultValue(-1)]
        public int LogLevel { get { return this._logLevel; } set { this._logLevel = value; } }

        [DefaultValue(-1)]
        public int Timeout { get { return this._timeout; } set { this._timeout = value; } }

        private int _timeout;
        private int _logLevel;
        private bool _enabled;

        public BcServerFunction()
        {
            this._enabled = false;
            this._logLevel = -1;
            this._timeout = -1;
        }
        public BcServerFunction(bool enabled, int logLevel, int timeout)
        {
            this._enabled = enabled;
            this._logLevel = logLevel;
            this._timeout = timeout;
        }
    }
}
