/*
 * A WinForms user control that lets the user pick a field from an owner-drawn, two-column combo
 * box and then enter a value for it in input controls created at run time. Choosing a field
 * removes the old value controls, adds the kind the field needs (two masked date boxes, a text
 * box, a numeric spinner or a check box) and records which property holds their value. It then
 * raises ValueChanged. Value controls are found later only by their Tag matching SR.ValueTag, and
 * both RetrieveValues and RemoveOldCompents depend on that. RetrieveValues reads the recorded
 * property by reflection and formats the joined values with the selected field's key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    public class FieldFilter : UserControl
    {
        /// <summary>
        /// Pixel width of the key column in the drop-down. Drawing starts the description at this
        /// offset and measuring adds it to the item width, so both stay in step.
        /// </summary>
        private const int firstColumnWidth = 70;

        private IContainer components;
        private ComboBox FieldcomboBox;
        private Label label;
        private ErrorProvider errorProvider;
        /// <summary>
        /// Name of the property read by reflection from each value control. ChangeComponent sets it
        /// before adding controls, and it stays empty until a handled field is chosen.
        /// </summary>
        private string valuePropertyName = string.Empty;

        public FieldFilter()
        {
            this.InitializeComponent();
            // Items are loaded before owner drawing is set up, and SetDataSource leaves nothing
            // selected.
            var data = new FieldItemData(SR.FieldItemsSource);
            this.SetDataSource(data.Items);
            this.SetupComboBox();
            // The value controls are rebuilt before ValueChanged is raised, so a subscriber
            // calling RetrieveValues sees the controls for the new field.
            this.FieldcomboBox.SelectedIndexChanged += (s, e) =>
            {
                this.ChangeComponent(s, e);
                this.OnValueChanged(s, e);
            };
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Walks the child controls in collection order, skipping untagged ones and empty date
        /// masks, and joins the rest with SR.Splitter. For example, date boxes holding A and B give
        /// A+Splitter+B, which goes into SR.SameFieldFormat with the key; if nothing remains, an
        /// empty string is returned.
        /// </summary>
        public string RetrieveValues()
        {
            string contents = string.Empty;
            foreach (Control control in this.Controls)
            {
                if (control.Tag == null || control.Tag.ToString() != SR.ValueTag)
                {
                    continue;
                }

                // The property is Text for the text and masked boxes, Value for the spinner, and
                // Checked for the check box.
                object value = control.GetType().GetProperty(this.valuePropertyName).GetValue(control, null);
                string text = value.ToString();
                if (text == SR.EmptyDate)
                {
                    continue;
                }

                // A check box's Checked value is a boolean, so its text is swapped for the checked
                // or unchecked wording.
                if (text == SR.TrueValue)
                {
                    text = SR.Checked;
                }
                else if (text == SR.FalseValue)
                {
                    text = SR.Unchecked;
                }

                if (contents != string.Empty)
                {
                    contents += SR.Splitter + text;
                }
                else
                {
                    contents = text;
                }
            }

            // Returning here means the combo selection is only read when at least one value was
            // collected.
            if (contents == string.Empty)
            {
                return contents;
            }

            FieldItemData.Item item = (FieldItemData.Item)FieldcomboBox.SelectedItem;
            return string.Format(SR.SameFieldFormat, item.Key, contents);
        }

        /// <summary>
        /// If the index actually changes, ChangeComponent returns early for -1 and leaves the
        /// controls in place. That is why they are removed explicitly here and the label is hidden.
        /// </summary>
        public void SetInitialState()
        {
            this.FieldcomboBox.SelectedIndex = -1;
            this.RemoveOldCompents();
            this.label.Visible = false;
        }

        public string RetrieveSelectedField()
        {
            if (this.FieldcomboBox.SelectedIndex < 0)
            {
                return string.Empty;
            }
            FieldItemData.Item item = (FieldItemData.Item)this.FieldcomboBox.SelectedItem;
            return item.Key;
        }

        /// <summary>
        /// Unlike SetInitialState, this leaves any value controls and the label in place.
        /// </summary>
        public void ResetComboIndex()
        {
            FieldcomboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Passes on the original sender, which is the combo or a value control, not this control.
        /// </summary>
        protected void OnValueChanged(object sender, System.EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(sender, e);
        }

        private void SetupComboBox()
        {
            // Variable owner draw makes the combo raise MeasureItem for each item, which lets the
            // drop-down widen to fit the descriptions.
            FieldcomboBox.DrawMode = DrawMode.OwnerDrawVariable;
            FieldcomboBox.ItemHeight = 15;
            FieldcomboBox.DrawItem += OnListBoxDrawItem;
            FieldcomboBox.MeasureItem += OnListBoxMeasureItem;
        }

        /// <summary>
        /// Draws the key in the first column and the description after it, centred vertically by
        /// the key's measured height. For example, bounds 15 high and text 13 high give a 1 pixel
        /// offset.
        /// </summary>
        private void OnListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBox combo = sender as ComboBox;

            if (e.Index < 0)
                return;
            if (e.Index >= combo.Items.Count)
                return;

            e.DrawBackground();
            object item = combo.Items[e.Index];
            // Only FieldItemData.Item entries get text; any other object is left with just the
            // background.
            if (item as FieldItemData.Item != null)
            {
                FieldItemData.Item credentrial = (FieldItemData.Item)item;
                string key = credentrial.Key;
                string description = credentrial.Description;
                bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
                Brush brush = selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;

                var size = e.Graphics.MeasureString(key, e.Font);
                int y = e.Bounds.Y + (e.Bounds.Height - (int)size.Height) / 2;

                Rectangle rect = e.Bounds;
                rect.Y = y;
                rect.Width = firstColumnWidth;
                e.Graphics.DrawString(key, e.Font, brush, rect);

                rect = e.Bounds;
                rect.Y = y;
                rect.X += firstColumnWidth;
                e.Graphics.DrawString(description, e.Font, brush, rect);

                if (selected)
                    e.DrawFocusRectangle();
            }
        }

        private void OnListBoxMeasureItem(object sender, MeasureItemEventArgs e)
        {
            ComboBox combo = sender as ComboBox;

            if (e.Index < 0 || e.Index >= combo.Items.Count)
                return;

            // The row height is the font height plus 2 pixels of padding.
            e.ItemHeight = (int)combo.Font.GetHeight() + 2;

            object item = combo.Items[e.Index];

            var credentrial = item as FieldItemData.Item;
            string key = credentrial.Key;
            string description = credentrial.Description;

            int width = firstColumnWidth;
            SizeF s = e.Graphics.MeasureString(description, (combo as ComboBox).Font);
            int x = (int)s.Width;
            // Width is 70 plus the description width plus the scroll bar width, for example
            // 70+200+17=287. The drop-down only grows past its current width (370 at start) and
            // never shrinks.
            e.ItemWidth = width + x + SystemInformation.VerticalScrollBarWidth;
            if (e.ItemWidth > (combo as ComboBox).DropDownWidth)
            {
                (combo as ComboBox).DropDownWidth = e.ItemWidth;
            }
        }

        private void ChangeComponent(object sender, EventArgs e)
        {
            // With no selection the existing value controls are kept. Otherwise they are replaced
            // and the label is shown, and a key that matches no case leaves the label visible with
            // no value control and the property name unchanged.
            if (this.FieldcomboBox.SelectedIndex < 0)
            {
                return;
            }
            RemoveOldCompents();
            this.label.Visible = true;
            var item = this.FieldcomboBox.SelectedItem as FieldItemData.Item;
            var contents = item.Key;

            if (contents == null)
            {
                return;
            }

            switch (contents)
            {
                // These keys get a pair of masked date boxes, read through Text.
                case "OE_OR_BK_BRKR":
                case "OE_OR_ACCT_RP":
                case "OE_OR_ACCT_RP_NM":
                case "OR_RP_PRFL_ACCT_ID":
                    this.valuePropertyName = SR.TextProperty;
                    AddMaskedTextBox();
                    break;

                case "OR_STRTGY_RQST_TRD_STRTGY_DESC":
                case "RQST_SCPE_ACCT_DIR_CNL_IND_CD":
                case "OE_OR_BK_BRKR_USR_ID":
                case "EXCTN_INST_ID":
                    this.valuePropertyName = SR.TextProperty;
                    AddTextBox();
                    break;

                case "EXCTN_INST_NM":
                    this.valuePropertyName = SR.ValueProperty;
                    AddNumericUpDown();
                    break;

                case "RP_PRTY_ID":
                    this.valuePropertyName = SR.CheckedProperty;
                    AddCheckBox(SR.DirectApi);
                    break;

                case "RQST_SCPE_RP_DIR_CNL_IND_CD":
                    this.valuePropertyName = SR.CheckedProperty;
                    AddCheckBox(SR.Route);
                    break;
            }
        }

        /// <summary>
        /// Appends to whatever items the combo already holds.
        /// </summary>
        void SetDataSource(IEnumerable<FieldItemData.Item> items)
        {
            FieldcomboBox.Items.AddRange(items.ToArray());
            FieldcomboBox.SelectedIndex = -1;
        }

        private void RemoveOldCompents()
        {
            // Controls are collected first and removed afterwards, because removing from Controls
            // while enumerating it would throw. Each one is disposed because this control created
            // it.
            var removeItems = new List<Control>();
            foreach (Control control in this.Controls)
            {
                if (control.Tag == null)
                {
                    continue;
                }

                if (control.Tag.ToString() == SR.ValueTag)
                {
                    removeItems.Add(control);
                }
            }

            foreach (var controls in removeItems)
            {
                this.Controls.Remove(controls);
                controls.Dispose();
            }
        }

        /// <summary>
        /// Two boxes at x 182 and 268 share the date mask. Each raises ValueChanged on KeyUp and is
        /// checked by ValidateDate when it loses focus.
        /// </summary>
        private void AddMaskedTextBox()
        {
            var tbDS = new MaskedTextBox();
            tbDS.Location = new Point(182, 6);
            tbDS.Size = new System.Drawing.Size(65, 20);
            tbDS.Mask = SR.DateMask;
            tbDS.Tag = SR.ValueTag;
            tbDS.KeyUp += OnValueChanged;
            tbDS.Validating += ValidateDate;
            this.Controls.Add(tbDS);

            var tbTo = new MaskedTextBox();
            tbTo.Location = new Point(268, 6);
            tbTo.Size = new System.Drawing.Size(65, 20);
            tbTo.Mask = SR.DateMask;
            tbTo.Tag = SR.ValueTag;
            tbTo.KeyUp += OnValueChanged;
            tbTo.Validating += ValidateDate;
            this.Controls.Add(tbTo);
        }
        private void AddTextBox()
        {
            var tbDS = new TextBox();
            tbDS.Location = new Point(182, 6);
            tbDS.Size = new System.Drawing.Size(100, 20);
            tbDS.Tag = SR.ValueTag;
            tbDS.KeyUp += OnValueChanged;
            this.Controls.Add(tbDS);
            // Focus is requested only when possible, for example once the control is visible and
            // enabled.
            if (tbDS.CanFocus)
            {
                tbDS.Focus();
            }
        }
        private void AddNumericUpDown()
        {
            var tbDS = new NumericUpDown();
            tbDS.Location = new Point(182, 6);
            tbDS.Size = new System.Drawing.Size(100, 20);
            tbDS.Tag = SR.ValueTag;
            // Six decimal places let the spinner hold fractional values.
            tbDS.DecimalPlaces = 6;
            tbDS.ValueChanged += OnValueChanged;
            this.Controls.Add(tbDS);
            if (tbDS.CanFocus)
            {
                tbDS.Focus();
            }
        }

        private void AddCheckBox(string text)
        {
            var tbDS = new CheckBox();
            tbDS.Location = new Point(184, 7);
            tbDS.Size = new System.Drawing.Size(100, 20);
            tbDS.Tag = SR.ValueTag;
            tbDS.Text = text;
            tbDS.CheckedChanged += OnValueChanged;
            this.Controls.Add(tbDS);
            if (tbDS.CanFocus)
            {
                tbDS.Focus();
            }
        }

        /// <summary>
        /// An empty mask clears any error and is accepted. Otherwise ValidateDate requires at least
        /// 10 characters that DateTime.TryParse accepts.
        /// </summary>
        private void ValidateDate(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var value = sender.GetType().GetProperty(SR.TextProperty).GetValue(sender, null);
            var date = (MaskedTextBox)sender;
            var dateStr = value.ToString();
            if (dateStr == SR.EmptyDate)
            {
                this.errorProvider.SetError(date, null);
                return;
            }
            DateTime d;

            //验证日期是否合法
            if (dateStr.Length < 10 || !DateTime.TryParse(dateStr, out d))
            {
                // Cancelling validation keeps focus in this box. The text is then reset and the
                // error message quotes the rejected input.
                e.Cancel = true;
                if (date.CanFocus)
                {
                    date.Focus();
                }
                date.Text = SR.ResetDate;
                this.errorProvider.SetError(date, string.Format(SR.BadDate, dateStr));
            }
            else
            {
                this.errorProvider.SetError(date, null);
            }
        }

        /// <summary>
        /// The components container owns the error provider, and the base Dispose disposes the
        /// child controls, including any value controls still present.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo is a drop-down list, so the user can only pick existing items. The label
        /// starts hidden, and the error provider shows its icons on this control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.FieldcomboBox = new System.Windows.Forms.ComboBox();
            this.label = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // FieldcomboBox
            // 
            this.FieldcomboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FieldcomboBox.DropDownWidth = 370;
            this.FieldcomboBox.Font = new System.Drawing.Font(SR.ComboFontName, 8.25F);
            this.FieldcomboBox.FormattingEnabled = true;
            this.FieldcomboBox.Location = new System.Drawing.Point(4, 6);
            this.FieldcomboBox.Name = SR.FieldComboBoxName;
            this.FieldcomboBox.Size = new System.Drawing.Size(78, 21);
            this.FieldcomboBox.TabIndex = 0;
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(110, 9);
            this.label.Name = SR.FieldLabelName;
            this.label.Size = new System.Drawing.Size(61, 13);
            this.label.TabIndex = 3;
            this.label.Text = SR.FieldLabelText;
            this.label.Visible = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // FieldFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label);
            this.Controls.Add(this.FieldcomboBox);
            this.Name = SR.FieldFilterName;
            this.Size = new System.Drawing.Size(377, 32);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
