/*
 * Lets the user pick either a fixed date typed into a masked text box or today shifted by a day
 * offset, with the Today check box choosing between them. Checking the box clears the typed date,
 * disables the box and shows the offset spinner. Unchecking resets the offset to zero and hides
 * the spinner. RefreshState applies these states and also runs on load. Each change to the check
 * box, each validated date edit and each offset change raises ValueChanged with a snapshot of all
 * three inputs. Callers read the result through CalculateDate, or test it with IsEmpty, HasError
 * and HasValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace Broadcast.AddIn.Controls
{
    #region Public Types

    /// <summary>
    /// A control for entering an absolute or relative date.
    /// </summary>
    public class DateSelector : UserControl
    {
        #region Events

        /// <summary>
        /// Raised after the Today flag, the offset or a validated date edit changes. Unchecking
        /// Today can raise it twice when the offset was not already zero, because resetting the
        /// spinner fires the spinner's own ValueChanged.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="DateSelector"/> class.
        /// </summary>
        public DateSelector()
        {
            InitializeComponent();

            // RefreshState must run before OnValueChanged so the event reports the cleared date or
            // reset offset rather than stale input.
            this._checkBoxToday.CheckedChanged += (s, e) =>
            {
                RefreshState();
                OnValueChanged();
            };

            // Validated fires when focus leaves the box after validation, so typing alone does not
            // raise the event.
            this._maskedTextBoxDate.Validated += (s, e) => OnValueChanged();

            this._numericUpDown.ValueChanged += (s, e) => OnValueChanged();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the tooltips of the controls.
        /// </summary>
        /// <param name="caption">The tooltip base caption.</param>
        public void SetToolTip(string caption)
        {
            _toolTip.SetToolTip(_maskedTextBoxDate, caption);

            _toolTip.SetToolTip(_checkBoxToday, caption);

            _toolTip.SetToolTip(this._numericUpDown, caption);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Setting this raises CheckedChanged only when the value differs, which then runs
        /// RefreshState and raises ValueChanged.
        /// </summary>
        public bool Today
        {
            get
            {
                return _checkBoxToday.Checked;
            }
            set
            {
                _checkBoxToday.Checked = value;
            }
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Whole-day offset from today. The spinner's Maximum is zero, so the offset is zero or
        /// negative, meaning today or an earlier day.
        /// </summary>
        public int GetOffSet()
        {
            return Convert.ToInt32(this._numericUpDown.Value);
        }
        /// <summary>
        /// 计算日期
        /// </summary>
        /// <returns></returns>
        public DateTime? CalculateDate()
        {
            // Example: with Today checked and an offset of -3, this returns the date three days
            // before today at midnight. Otherwise it returns the typed date, or null if the box is
            // blank or unparsable.
            if (Today)
            {
                return DateTime.Today.AddDays(GetOffSet());
            }
            else
            {
                return GetDate();
            }
        }
        /// <summary>
        /// Determines whether this instance is empty. That is when the date box holds no date digits.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            if (String.IsNullOrEmpty(this._maskedTextBoxDate.Text))
            {
                return true;
            }
            // The mask keeps its literal separators in Text even when nothing is typed, so the box
            // counts as empty when no digit appears anywhere.
            return !Regex.IsMatch(this._maskedTextBoxDate.Text, @"\d");
        }
        /// <summary>
        /// Determines whether this instance has an error. That is when the specified date value is not a valid date or this instance has no value, see <see cref="IsEmpty"/> method.
        /// </summary>
        /// <returns></returns>
        public bool HasError()
        {
            if (IsEmpty())
            {
                return false;
            }
            // In Today mode the typed text is ignored, so it cannot be in error. Otherwise a
            // partly filled or invalid date, for example one with leftover spaces, fails the exact
            // parse.
            if (!Today)
            {
                DateTime value;
                return !TryParse(out value);
            }
            return false;
        }
        /// <summary>
        /// Determines whether this instance has a value. That is when the instance has no error and is not empty, see <see cref="IsEmpty"/> and <see cref="HasError"/> methods.
        /// </summary>
        /// <returns></returns>
        public bool HasValue()
        {
            // Always true in Today mode; otherwise true only when GetDate can parse the box.
            var date = CalculateDate();
            return date.HasValue;
        }
        /// <summary>
        /// Returns the date as a nullable <see cref="T:System.DateTime"/> value.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetDate()
        {
            // Reads the box regardless of Today, so in Today mode it normally yields null because
            // RefreshState cleared the text.
            if (String.IsNullOrEmpty(this._maskedTextBoxDate.Text))
            {
                return null;
            }
            else
            {
                DateTime value;
                if (TryParse(out value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #region Protected Functions
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Brings the enabled and visible states in line with a Today value that was set before
            // the control was shown.
            RefreshState();
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                // The args are a snapshot. Date comes from the box even in Today mode, where
                // TodayOffSet carries the meaningful value.
                ValueChanged(this, new ValueChangedEventArgs
                {
                    Today = Today,
                    TodayOffSet = GetOffSet(),
                    Date = GetDate()
                });
            }
        }
        #endregion

        #region  Private Methods

        private bool TryParse(out DateTime value)
        {
            var dtf = DataParser.GetDateTimeFormatInfo();

            // The text must match the short date pattern supplied by DataParser exactly, and
            // DateTimeStyles.None allows no extra whitespace.
            return DateTime.TryParseExact(this._maskedTextBoxDate.Text, dtf.ShortDatePattern, dtf as IFormatProvider, DateTimeStyles.None, out value);
        }

        private void RefreshState()
        {
            if (Today)
            {
                _maskedTextBoxDate.Text = String.Empty;
            }
            else
            {
                // Returning to a typed date drops any offset, so switching back to Today starts
                // again from today itself.
                _numericUpDown.Value = 0;
            }

            // Only one input is active at a time: the date box when Today is unchecked, the offset
            // spinner when it is checked.
            _maskedTextBoxDate.Enabled = !Today;

            this._numericUpDown.Enabled = Today;
            this._numericUpDown.Visible = Today;
        }
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    // components owns the tooltip, so disposing it releases the tooltip as well.
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Forms Designer generated code

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._numericUpDown = new System.Windows.Forms.NumericUpDown();
            this._checkBoxToday = new System.Windows.Forms.CheckBox();
            this._maskedTextBoxDate = new System.Windows.Forms.MaskedTextBox();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // _numericUpDown
            // 
            this._numericUpDown.Location = new System.Drawing.Point(128, 3);
            this._numericUpDown.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this._numericUpDown.Minimum = new decimal(new int[] {
            19999,
            0,
            0,
            -2147483648});
            this._numericUpDown.Name = "simpleNumericUpDownTodayOffSet";
            this._numericUpDown.Size = new System.Drawing.Size(70, 20);
            this._numericUpDown.TabIndex = 3;
            this._numericUpDown.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // _checkBoxToday
            // 
            this._checkBoxToday.AutoSize = true;
            this._checkBoxToday.Location = new System.Drawing.Point(74, 5);
            this._checkBoxToday.Name = "checkBoxToday";
            this._checkBoxToday.Size = new System.Drawing.Size(48, 17);
            this._checkBoxToday.TabIndex = 2;
            this._checkBoxToday.Text = "Today";
            this._checkBoxToday.UseVisualStyleBackColor = true;
            // 
            // _maskedTextBoxDate
            // 
            this._maskedTextBoxDate.Location = new System.Drawing.Point(3, 3);
            this._maskedTextBoxDate.Mask = "00/00/0000";
            this._maskedTextBoxDate.Name = "simpleMaskedTextBoxDate";
            this._maskedTextBoxDate.Size = new System.Drawing.Size(65, 20);
            this._maskedTextBoxDate.TabIndex = 1;
            this._maskedTextBoxDate.ValidatingType = typeof(System.DateTime);
            // 
            // DateSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._numericUpDown);
            this.Controls.Add(this._checkBoxToday);
            this.Controls.Add(this._maskedTextBoxDate);
            this.Name = "DateSelector";
            this.Size = new System.Drawing.Size(205, 27);
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NumericUpDown _numericUpDown;
        private System.Windows.Forms.CheckBox _checkBoxToday;
        private System.Windows.Forms.MaskedTextBox _maskedTextBoxDate;
        private System.Windows.Forms.ToolTip _toolTip;

        #endregion

        #region Event Args
        /// <summary>
        /// Carries the three inputs as they stood when ValueChanged was raised.
        /// </summary>
        public class ValueChangedEventArgs : EventArgs
        {
            private bool _today;
            public bool Today
            {
                get
                {
                    return this._today;
                }
                set
                {
                    this._today = value;
                }
            }

            private int _todayOffSet;
            public int TodayOffSet
            {
                get
                {
                    return this._todayOffSet;
                }
                set
                {
                    this._todayOffSet = value;
                }
            }

            private DateTime? _date;
            public DateTime? Date
            {
                get
                {
                    return this._date;
                }
                set
                {
                    this._date = value;
                }
            }
        }
        #endregion
    }

    #endregion
}
