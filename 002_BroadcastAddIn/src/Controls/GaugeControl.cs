/*
 * Shows a connection state as a small bordered, centred label: green with a resource text when
 * connected, red with "Ø" when not. Setting Connected stores the flag and then redraws through
 * OnConnectionChanged. The constructor starts in the disconnected look, which matches the default
 * false of _connected.
 */
using System.Drawing;
using System.Windows.Forms;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Controls
{  
    public class GaugeControl : Label
    {
     
        public bool Connected
        {
            get { return _connected; }
            // The label is redrawn on every assignment, even when the value has not changed.
            set { _connected = value; OnConnectionChanged(_connected); }
        }

        private bool _connected;

        public GaugeControl() : base()
        {
            InitializeComponent();
        }

        public void InitializeComponent()
        {
            AutoSize = false;
            BorderStyle = BorderStyle.Fixed3D;
            Font = new Font("Microsoft Sans Serif", 10.5f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            Size = new Size(30, 25);
            TextAlign = ContentAlignment.MiddleCenter;
            this.Text = string.Empty;
            OnConnectionChanged(false);
        }

        private void OnConnectionChanged(bool connected)
        {
            if (connected)
            {
                this.BackColor = Color.Green;
                this.Text = Resources.CommonDynamicList_colFormatCondition_Header_Text;
            }
            else
            {
                this.BackColor = Color.Red;
                this.Text = "Ø";
            }
        }
    }
}
