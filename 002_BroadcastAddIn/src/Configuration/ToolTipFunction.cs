/*
 * Stores a single Enabled flag for XML configuration. Both the DefaultValue attribute and the
 * constructor use true, so XmlSerializer can omit the element and still read back true.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace Broadcast.AddIn.Configuration
{
    [System.Serializable]
    [XmlRoot(IsNullable = true)]
    public class ToolTipFunction
    {
        [DefaultValue(true)]
        public bool Enabled { get { return this._enabled; } set { this._enabled = value; } }

        private bool _enabled;

        public ToolTipFunction()
        {
            this._enabled = true;
        }
        public ToolTipFunction(bool enabled)
        {
            this._enabled = enabled;
        }
    }
}
