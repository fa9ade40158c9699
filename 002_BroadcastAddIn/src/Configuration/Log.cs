using System;
using System.Xml.Serialization;

using Broadcast.AddIn.Entities;

namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Serializable log configuration.
    /// </summary>
    [Serializable]
    public class Log
    {
        /// <summary>
        /// Current log level.
        /// </summary>
        [XmlAttribute]
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Current log type.
        /// </summary>
        [XmlAttribute]
        public LogType LogType { get; set; }
    }
}
