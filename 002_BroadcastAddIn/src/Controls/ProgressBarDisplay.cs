using System;
using System.Drawing;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Custom progress bar which renders a text label on top of the progress bar
    /// </summary>
    public class ProgressBarDisplay : ProgressBar
    {
        /// <summary>
        /// Win32 message id for WM_PAINT. The label is drawn each time this message arrives.
        /// </summary>
        private const int WM_PAINT = 0x0f;

        #region Variables

        /// <summary>
        /// Style of the text display. Can be Text or Percentage based.
        /// </summary>
        private ProgressBarDisplayText _displayStyle;

        /// <summary>
        /// Text to display on control, if any
        /// </summary>
        private string _text;

        /// <summary>
        /// Graphics used to draw the label.
        /// </summary>
        private Graphics _graphics;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the percentage or specificed text should be displayed
        /// on the control.
        /// </summary>
        public ProgressBarDisplayText DisplayStyle
        {
            get { return _displayStyle; }
            set { _displayStyle = value; }
        }

        /// <summary>
        /// Text to show on progress bar
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        #endregion

        #region Instantiation

        public ProgressBarDisplay()
        {
            DoubleBuffered = true;
        }

        #endregion

        /// <summary>
        /// Process an incoming Windows message
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The native control paints the bar first, so the label drawn afterwards sits on top
            // of it. Calling the base after drawing would paint over the label.
            base.WndProc(ref m);

            if (m.Msg == WM_PAINT)
            {
                // The Graphics object is created on the first paint and reused for later paints.
                // It is released in Dispose.
                if (_graphics == null)
                {
                    _graphics = CreateGraphics();
                }

                switch (DisplayStyle)
                {
                    case ProgressBarDisplayText.Percentage:
                        // Shows Value's share of the range from Minimum to Maximum, so a Value of 45
                        // shows "45%" on a 0-100 bar and "90%" on a 0-50 bar.
                        TextRenderer.DrawText(_graphics, string.Format("{0}%", (Value - Minimum) * 100 / Math.Max(1, Maximum - Minimum)), Font,
                            new Rectangle(0, 0, Width, Height), Color.Black);
                        break;
                    case ProgressBarDisplayText.Text:
                        // With a null or empty Text nothing is drawn, and only the plain bar
                        // shows.
                        if (!String.IsNullOrEmpty(Text))
                        {
                            Font f = new Font(Control.DefaultFont, System.Drawing.FontStyle.Bold);
                            // The label is centred both ways, and text wider than the bar is cut
                            // off with an ellipsis.
                            TextRenderer.DrawText(_graphics, Text, f,
                                new Rectangle(0, 0, Width, Height),
                                Color.DarkGray, Color.Transparent,
                                TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
                            f.Dispose();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Dispose the control
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (_graphics != null)
            {
                _graphics.Dispose();
                // Clearing the field means a second Dispose call skips disposing the Graphics
                // again.
                _graphics = null;
            }

            base.Dispose(disposing);
        }
    }
}
