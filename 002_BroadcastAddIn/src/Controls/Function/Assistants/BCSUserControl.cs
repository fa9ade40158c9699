/*
 * Builds a BCS worksheet formula from a symbol picker and a set of optional sort, row-limit and
 * filter settings. OnLoad fills the owner-drawn sort-field combo and the symbol list. OnPrepared
 * then wires every input's change event to a handler, and each of those twelve handlers ends in
 * RefreshOutput. RefreshOutput rebuilds the whole formula from the current control states through
 * BuildFormula and hands it to the parent. Some handlers first enable, disable or reset dependent
 * controls, so the formula is always read from their updated states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using AESpcNET;

using Broadcast.AddIn.Common;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Controls.Function.Assistants
{
    public class BCSUserControl : AssistantBase
    {
        /// <summary>
        /// Pixel width of the key column in the owner-drawn sort combo; the description is drawn
        /// right of it, and the same width is added when measuring item width.
        /// </summary>
        const int firstColumnWidth = 70;

        /// <summary>
        /// Null when the parameterless constructor is used; OnLoad then skips the async symbol
        /// search.
        /// </summary>
        readonly QuoteManager quoteManager;

        System.ComponentModel.IContainer components = null;

        GroupBox optionalGroupBox;

        RadioButton realTimeRadioButton;
        RadioButton latestRadioButton;

        CheckBox paramsCheckBox;
        CheckBox filterByField1CheckBox;
        CheckBox sortCheckBox;
        CheckBox numberOfLinesCheckBox;

        Label symbolLabel;
        Label typeLabel;
        Label byFieldLabel;

        RadioButton sortDescRadioButton;
        RadioButton sortAscRadioButton;

        AutoComplete autoComplete;
        ComboBox sortFieldComboBox;
        NumericUpDown numberOfLinesNumericUpDown;

        FieldFilter fieldFilter1;
        FieldFilter fieldFilter2;
        CheckBox filterByField2CheckBox;

        public BCSUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so all child controls exist before the quote manager is stored.
        /// </summary>
        public BCSUserControl(QuoteManager quoteManager)
            : this()
        {
            this.quoteManager = quoteManager;
        }

        //инициализация контрола
        protected override void OnLoad(EventArgs e)
        {
            object obj = null;
            object item = null;

            base.OnLoad(e);

            // Sort-field items come from the key-field list; SetDataSource also clears any
            // selection.
            obj = new FieldItemData(Translation.KeyFields);

            SetDataSource(((FieldItemData)obj).Items); // построение набора данных

            SetupComboBox();

            // Without a quote manager only the static item list below is offered, with no live
            // search.
            if (quoteManager is not null)
            {
                autoComplete.AsyncSearchProvider = (text, callback) => SearchSymbols(text, callback);
            }

            // The "as" cast hands SetItems null if GetSymbols returns something other than an
            // IEnumerable<Item>.
            item = ItemHelper.GetSymbols(this.quoteManager);
            autoComplete.SetItems(item as IEnumerable<Item>);

            autoComplete.SetToolTip(Translation.ToolTipSymbol);
            autoComplete.DropDownSizeMode = AutoComplete.DropDownSizeModes.Mixed;
            autoComplete.DropDownWidth = 600;

            Utils.SwapAsync(this, () => autoComplete.Focus());
        }

        //подиска событий
        protected override void OnPrepared()
        {
            base.OnPrepared();

            // Subscribing here, after the constructor ran InitializeComponent, keeps the designer
            // defaults (Checked, Value "AAPL") from triggering RefreshOutput.
            this.autoComplete.ValueChanged += OnSymbolChanged;

            // Only the realtime button is subscribed: it shares a container with the Latest
            // button, so choosing either one flips this button's Checked and raises the event.
            this.realTimeRadioButton.CheckedChanged += OnChartRadioButtonCheckedChanged;

            this.paramsCheckBox.CheckedChanged += OnParamsCheckBoxCheckedChanged;

            this.sortCheckBox.CheckedChanged += OnSortCheckBoxCheckedChanged;

            this.sortFieldComboBox.SelectedValueChanged += OnSortFieldComboBoxIndexChanged;

            // Only ascending is subscribed; both order buttons sit in optionalGroupBox, so
            // selecting descending unchecks ascending and still raises the event.
            this.sortAscRadioButton.CheckedChanged += OnSortOrderRadioButtonCheckedChanged;

            this.numberOfLinesNumericUpDown.ValueChanged += OnNumberOfLinesIndexChanged;

            this.numberOfLinesCheckBox.CheckedChanged += OnNumericFieldCheckBoxCheckedChanged;

            this.fieldFilter1.ValueChanged += OnFilterField1Changed;

            this.fieldFilter2.ValueChanged += OnFilterField2Changed;

            this.filterByField1CheckBox.CheckedChanged += OnFilterField1CheckBoxCheckedChanged;

            this.filterByField2CheckBox.CheckedChanged += OnFilterField2CheckBoxCheckedChanged;
        }

        internal override string GetHelpTopicId()
        {
            return nameof(BCSUserControl);
        }

        //заголовок окна
        internal override string GetTitle()
        {
            return "BCS";
        }

        //переформирование формулы
        void RefreshOutput()
        {
            // BuildFormula returns FormulaBuilder.Empty when no symbol is set, and HasValue on it
            // sends the parent ClearFormula instead of an empty formula.
            object item = null;

            {
                item = this.BuildFormula();
            }

            if (!(item as FormulaBuilder).HasValue())
            {
                this.GetParent().ClearFormula();

                return;
            }

            this.GetParent().SetFormula(item as FormulaBuilder);
        }

        //построение формулы
#pragma warning disable MA0051
        FormulaBuilder BuildFormula()
        {
            object obj = null;
            object item = null;

            object obj3;

            // Parts are appended in a fixed order: symbol, mode, params, sort, limit, filter 1,
            // filter 2, so that order shapes the formula text.
            obj = new FormulaBuilder("=BCS<s>");

            // Returning before any append means mode and options never appear without a symbol.
            if (string.IsNullOrEmpty(this.GetSymbol()))
            {
                return FormulaBuilder.Empty;
            }

            ((FormulaBuilder)obj).AppendText(this.GetSymbol());

            ((FormulaBuilder)obj).AppendText(this.realTimeRadioButton.Checked ? "Realtime" : "Latest");

            // Params adds the "paramsFld1" key with an empty value. Sort is added only with its
            // box checked and a field selected, e.g. ascending on key K gives ("asc", K). Limit
            // needs realtime mode, its box checked and a value above 0, e.g. 25 gives ("limit",
            // 25).
            if (this.paramsCheckBox.Checked)
            {
                ((FormulaBuilder)obj).AppendText("paramsFld1", "");
            }

            //sort
            if (this.sortCheckBox.Checked && this.sortFieldComboBox.SelectedIndex >= 0)
            {
                ((FormulaBuilder)obj).AppendText(this.sortAscRadioButton.Checked ? "asc" : "desc", ((FieldItemData.Item)this.sortFieldComboBox.SelectedItem).Key);
            }

            // ограничение количества выводимых значений 
            // limit 
            if (this.realTimeRadioButton.Checked && this.numberOfLinesCheckBox.Checked && this.numberOfLinesNumericUpDown.Value > 0)
            {
                ((FormulaBuilder)obj).AppendText("limit", (int)this.numberOfLinesNumericUpDown.Value);
            }

            // filter 
            object fld1 = "", val1 = "";

            // The field name is kept for the duplicate check below; only the non-empty values text
            // is written.
            if (this.filterByField1CheckBox.Checked)
            {
                fld1 = this.fieldFilter1.RetrieveSelectedField();
                val1 = this.fieldFilter1.RetrieveValues();

                if ((val1 as string) != string.Empty)
                {
                    ((FormulaBuilder)obj).AppendText(val1 as string);
                }
            }

            // filter
            obj3 = "";
            // Filter 2 values are read now but appended only after the duplicate-field check.
            item = "";

            if (this.filterByField2CheckBox.Checked)
            {
                item = this.fieldFilter2.RetrieveSelectedField();
                obj3 = this.fieldFilter2.RetrieveValues();
            }

            // If both filters are checked and use the same non-empty field, a warning is shown and
            // filter 2's combo is reset. The formula then comes back with filter 1 already
            // appended and filter 2 left out.
            if (this.filterByField1CheckBox.Checked && this.filterByField2CheckBox.Checked
                && (fld1 as string) != string.Empty && (item as string) != string.Empty
                && (fld1 as string) == (item as string))
            {
                MessageBox.Show(Translation.MessageFavoritesMaxCount, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                this.fieldFilter2.ResetComboIndex();

                return (FormulaBuilder)obj;
            }

            if ((obj3 as string) != string.Empty)
            {
                ((FormulaBuilder)obj).AppendText(obj3 as string);
            }

            return (FormulaBuilder)obj;
        }
#pragma warning restore MA0051

        /// <summary>
        /// The symbol is the picker's text, which starts as "AAPL" from InitializeComponent.
        /// </summary>
        string GetSymbol()
        {
            return this.autoComplete.Value;
        }

        /// <summary>
        /// Latest mode disables the limit and filter checkboxes, rebuilds the sort items and resets
        /// the options. The sort box stays checked, but SelectedIndex becomes -1, so no sort is
        /// written until a field is picked again.
        /// </summary>
        void EnableFields()
        {
            bool enabled = false;
            object obj = null;

            enabled = this.latestRadioButton.Checked;

            this.numberOfLinesCheckBox.Enabled = !enabled;
            this.filterByField1CheckBox.Enabled = !enabled;
            this.filterByField2CheckBox.Enabled = !enabled;

            obj = new FieldItemData(enabled ? "" : "");

            SetDataSource(((FieldItemData)obj).Items);

            SetFieldsInitialState();
        }

        /// <summary>
        /// Draws each sort item in two columns: the key in the first 70 px, the description after
        /// it. Text is centred vertically, e.g. row height 17 and text height 13 gives Y + 2.
        /// </summary>
        void OnListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            bool highlighted = false;
            FieldItemData.Item item = null;
            object selectedItem = null;

            ComboBox box = null;

            SizeF sizeF;
            Rectangle bounds;
            Rectangle bounds2;
            int value;

            box = sender as ComboBox;

            // Index -1 is raised for the empty edit area; it and out-of-range indexes draw
            // nothing.
            if (e.Index < 0)
            {
                return;
            }

            if (e.Index >= box.Items.Count)
            {
                return;
            }

            e.DrawBackground();

            item = box.Items[e.Index] as FieldItemData.Item;

            highlighted = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

            // Selected rows use the system highlight-text brush, others a brush in the item's fore
            // colour.
            selectedItem = (highlighted ? SystemBrushes.HighlightText : new SolidBrush(e.ForeColor));

            sizeF = e.Graphics.MeasureString(item.Key, e.Font);
            value = e.Bounds.Y + (e.Bounds.Height - (int)sizeF.Height) / 2;

            bounds = e.Bounds;
            bounds.Y = value;
            bounds.Width = firstColumnWidth;
            e.Graphics.DrawString(item.Key, e.Font, selectedItem as Brush, bounds);

            bounds2 = e.Bounds;
            bounds2.Y = value;
            bounds2.X += bounds.Width;

            e.Graphics.DrawString(item.Description, e.Font, selectedItem as Brush, bounds2);

            // Draw Focus
            if (highlighted)
            {
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// Row height is the font height plus 2. Width is 70 + description width + scrollbar width,
        /// e.g. 250 + 17 gives 337. DropDownWidth only grows to fit the widest row and never
        /// shrinks, so 337 leaves the initial 370 unchanged.
        /// </summary>
        private void OnListBoxMeasureItem(object sender, MeasureItemEventArgs e)
        {
            ComboBox comboCont;
            FieldItemData.Item item;

            SizeF measureString;
            int width = 0;
            int num = 0;

            comboCont = sender as ComboBox;

            if (e.Index < 0)
            {
                return;
            }

            if (e.Index >= comboCont.Items.Count)
            {
                return;
            }

            e.ItemHeight = (int)comboCont.Font.GetHeight() + 2;

            item = comboCont.Items[e.Index] as FieldItemData.Item;

            width = firstColumnWidth;

            measureString = e.Graphics.MeasureString(item.Description, comboCont.Font);

            num = (int)measureString.Width;

            e.ItemWidth = width + num + SystemInformation.VerticalScrollBarWidth;

            if (e.ItemWidth > comboCont.DropDownWidth)
            {
                comboCont.DropDownWidth = e.ItemWidth;
            }
        }

        /// <summary>
        /// OwnerDrawVariable makes the combo raise MeasureItem per item as well as DrawItem; at
        /// most 15 rows show before scrolling.
        /// </summary>
        void SetupComboBox()
        {
#pragma warning disable BC205
            this.sortFieldComboBox.DrawMode = DrawMode.OwnerDrawVariable;
#pragma warning restore BC205

            this.sortFieldComboBox.MaxDropDownItems = 15;

            this.sortFieldComboBox.DrawItem += OnListBoxDrawItem;

            this.sortFieldComboBox.MeasureItem += OnListBoxMeasureItem;
        }

        /// <summary>
        /// Replaces all items and leaves nothing selected, which keeps sort out of the formula
        /// until a field is chosen.
        /// </summary>
        void SetDataSource(IEnumerable<FieldItemData.Item> items)
        {

            this.sortFieldComboBox.Items.Clear();

            this.sortFieldComboBox.Items.AddRange(items.ToArray());

            this.sortFieldComboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Once handlers are subscribed, unchecking these boxes raises their CheckedChanged
        /// handlers, which disable the matching inputs and refresh the formula.
        /// </summary>
        void SetFieldsInitialState()
        {
            this.numberOfLinesNumericUpDown.Value = 0;
            this.numberOfLinesCheckBox.Checked = false;
            this.filterByField1CheckBox.Checked = false;
            this.filterByField2CheckBox.Checked = false;
            this.fieldFilter1.SetInitialState();
            this.fieldFilter2.SetInitialState();
        }

        /// <summary>
        /// The spin box follows its checkbox and takes focus when it can receive it.
        /// </summary>
        void EnableNumericField()
        {
            this.numberOfLinesNumericUpDown.Enabled = this.numberOfLinesCheckBox.Checked;

            if (this.numberOfLinesNumericUpDown.CanFocus)
            {
                this.numberOfLinesNumericUpDown.Focus();
            }
        }

        /// <summary>
        /// Unchecking resets filter 1, so earlier selections are dropped; checking moves focus into
        /// it.
        /// </summary>
        void EnableFieldFilter1()
        {
            this.fieldFilter1.Enabled = this.filterByField1CheckBox.Checked;
            if (this.filterByField1CheckBox.Checked)
            {
                if (this.fieldFilter1.CanFocus)
                {
                    this.fieldFilter1.Focus();
                }
            }
            else
            {
                this.fieldFilter1.SetInitialState();
            }
        }

        void EnableFieldFilter2()
        {
            this.fieldFilter2.Enabled = this.filterByField2CheckBox.Checked;
            if (this.filterByField2CheckBox.Checked)
            {
                if (this.fieldFilter2.CanFocus)
                {
                    this.fieldFilter2.Focus();
                }
            }
            else
            {
                this.fieldFilter2.SetInitialState();
            }
        }

        /// <summary>
        /// Checking sort selects the first field, if any, so sort output starts at once. Unchecking
        /// restores ascending and clears the field.
        /// </summary>
        void EnableSortFields()
        {
            bool value = false;

            value = this.sortCheckBox.Checked;

            this.sortAscRadioButton.Enabled = value;
            this.sortDescRadioButton.Enabled = value;
            this.sortFieldComboBox.Enabled = value;
            this.byFieldLabel.Enabled = value;
            if (value)
            {
                if (sortFieldComboBox.Items.Count > 0)
                {
                    ((ListControl)this.sortFieldComboBox).SelectedIndex = 0;
                }
            }
            else
            {
                this.sortAscRadioButton.Checked = true;
                ((ListControl)this.sortFieldComboBox).SelectedIndex = -1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components is not null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Realtime, ascending and params start checked. The sort, limit and filter inputs start
        /// disabled until their checkboxes enable them. Layout is suspended while controls are
        /// added.
        /// </summary>
        void InitializeComponent()
        {
            latestRadioButton = new RadioButton();
            realTimeRadioButton = new RadioButton();
            typeLabel = new Label();

            symbolLabel = new Label();
            optionalGroupBox = new GroupBox();

            filterByField2CheckBox = new CheckBox();

            filterByField1CheckBox = new CheckBox();

            numberOfLinesCheckBox = new CheckBox();
            sortCheckBox = new CheckBox();
            numberOfLinesNumericUpDown = new NumericUpDown();
            sortFieldComboBox = new ComboBox();
            byFieldLabel = new Label();
            sortDescRadioButton = new RadioButton();
            sortAscRadioButton = new RadioButton();
            paramsCheckBox = new CheckBox();
            autoComplete = new AutoComplete();
            fieldFilter2 = new FieldFilter();
            fieldFilter1 = new FieldFilter();

            optionalGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numberOfLinesNumericUpDown).BeginInit();
            this.SuspendLayout();

            // latestRadioButton
            this.latestRadioButton.AutoSize = true;
            this.latestRadioButton.Location = new Point(125, 84);
            this.latestRadioButton.Name = "chartRadioButton";
            this.latestRadioButton.Size = new Size(61, 17);
            this.latestRadioButton.TabIndex = 3;
            this.latestRadioButton.Text = "Latest";
            this.latestRadioButton.UseVisualStyleBackColor = true;

            // realTimeRadioButton
            this.realTimeRadioButton.AutoSize = true;
            this.realTimeRadioButton.Checked = true;
            this.realTimeRadioButton.Location = new Point(19, 84);
            this.realTimeRadioButton.Name = "realTimeRadioButton";
            this.realTimeRadioButton.Size = new Size(64, 17);
            this.realTimeRadioButton.TabIndex = 2;
            this.realTimeRadioButton.TabStop = true;
            this.realTimeRadioButton.Text = "realtime";
            this.realTimeRadioButton.UseVisualStyleBackColor = true;

            // typeLabel
            this.typeLabel.AutoSize = true;
            this.typeLabel.Location = new Point(17, 62);
            this.typeLabel.Name = "";
            this.typeLabel.Size = new Size(155, 13);
            this.typeLabel.TabIndex = 16;
            this.typeLabel.Text = "";

            // symbolLabel
            this.symbolLabel.AutoSize = true;
            this.symbolLabel.Location = new Point(16, 10);
            this.symbolLabel.Name = "symbolLabel";
            this.symbolLabel.Size = new Size(80, 13);
            this.symbolLabel.TabIndex = 15;
            this.symbolLabel.Text = Translation.Symbol;

            // optionalGroupBox
            this.optionalGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.optionalGroupBox.Controls.Add(filterByField2CheckBox);
            this.optionalGroupBox.Controls.Add(filterByField1CheckBox);
            this.optionalGroupBox.Controls.Add(fieldFilter2);
            this.optionalGroupBox.Controls.Add(fieldFilter1);
            this.optionalGroupBox.Controls.Add(this.numberOfLinesCheckBox);
            this.optionalGroupBox.Controls.Add(sortCheckBox);
            this.optionalGroupBox.Controls.Add(numberOfLinesNumericUpDown);
            this.optionalGroupBox.Controls.Add(sortFieldComboBox);
            this.optionalGroupBox.Controls.Add(byFieldLabel);
            this.optionalGroupBox.Controls.Add(sortDescRadioButton);
            this.optionalGroupBox.Controls.Add(sortAscRadioButton);
            this.optionalGroupBox.Controls.Add(paramsCheckBox);

            this.optionalGroupBox.Location = new Point(0, 109);
            this.optionalGroupBox.Name = "optionalGroupBox";
            this.optionalGroupBox.Size = new Size(592, 204);
            this.optionalGroupBox.TabIndex = 17;
            this.optionalGroupBox.TabStop = false;
            this.optionalGroupBox.Text = "Optional";

            // filterByField2CheckBox
            this.filterByField2CheckBox.AutoSize = true;
            this.filterByField2CheckBox.Location = new Point(19, 161);
            this.filterByField2CheckBox.Name = "filterByField2";
            this.filterByField2CheckBox.Size = new Size(118, 17);
            this.filterByField2CheckBox.TabIndex = 13;
            this.filterByField2CheckBox.Text = "filter";
            this.filterByField2CheckBox.UseVisualStyleBackColor = true;

            // filterByField1CheckBox
            this.filterByField1CheckBox.AutoSize = true;
            this.filterByField1CheckBox.Location = new Point(19, 126);
            this.filterByField1CheckBox.Name = "filterByField1";
            this.filterByField1CheckBox.Size = new Size(118, 17);
            this.filterByField1CheckBox.TabIndex = 11;
            this.filterByField1CheckBox.Text = "filter11";
            this.filterByField1CheckBox.UseVisualStyleBackColor = true;

            // numberOfLinesCheckBox
            this.numberOfLinesCheckBox.AutoSize = true;
            this.numberOfLinesCheckBox.Location = new Point(19, 91);
            this.numberOfLinesCheckBox.Name = "numberOfLinesCheckBox";
            this.numberOfLinesCheckBox.Size = new Size(172, 17);
            this.numberOfLinesCheckBox.TabIndex = 9;
            this.numberOfLinesCheckBox.Text = "N of lines";
            this.numberOfLinesCheckBox.UseVisualStyleBackColor = true;

            // sortCheckBox
            this.sortCheckBox.AutoSize = true;
            this.sortCheckBox.Location = new Point(19, 59);
            this.sortCheckBox.Name = "sortCheckBox";
            this.sortCheckBox.Size = new Size(64, 17);
            this.sortCheckBox.TabIndex = 5;
            this.sortCheckBox.Text = "sort";
            this.sortCheckBox.UseVisualStyleBackColor = true;

            // numberOfLinesNumericUpDown
            this.numberOfLinesNumericUpDown.Enabled = false;
            this.numberOfLinesNumericUpDown.Location = new Point(215, 91);
            this.numberOfLinesNumericUpDown.Name = "numberOfLinesNumericUpDown";
            this.numberOfLinesNumericUpDown.Size = new Size(78, 20);
            this.numberOfLinesNumericUpDown.TabIndex = 10;

            // sortFieldComboBox
            this.sortFieldComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.sortFieldComboBox.DropDownWidth = 370;
            this.sortFieldComboBox.Enabled = false;
            this.sortFieldComboBox.Font = new Font("", 8.25f);
            this.sortFieldComboBox.FormattingEnabled = true;
            this.sortFieldComboBox.Location = new Point(392, 57);
            this.sortFieldComboBox.Name = "";
            this.sortFieldComboBox.Size = new Size(78, 21);
            this.sortFieldComboBox.TabIndex = 8;

            // byFieldLabel
            this.byFieldLabel.AutoSize = true;
            this.byFieldLabel.Enabled = false;
            this.byFieldLabel.Location = new Point(319, 60);
            this.byFieldLabel.Name = "byFieldLabel";
            this.byFieldLabel.Size = new Size(66, 13);
            this.byFieldLabel.TabIndex = 18;
            this.byFieldLabel.Text = "Sort by";

            // sortDescRadioButton
            this.sortDescRadioButton.AutoSize = true;
            this.sortDescRadioButton.Enabled = false;
            this.sortDescRadioButton.Location = new Point(215, 58);
            this.sortDescRadioButton.Name = "sortDescRadioButton";
            this.sortDescRadioButton.Size = new Size(89, 17);
            this.sortDescRadioButton.TabIndex = 7;
            this.sortDescRadioButton.Text = "descending";
            this.sortDescRadioButton.UseVisualStyleBackColor = true;

            // sortAscRadioButton
            this.sortAscRadioButton.AutoSize = true;
            this.sortAscRadioButton.Checked = true;
            this.sortAscRadioButton.Enabled = false;
            this.sortAscRadioButton.Location = new Point(125, 58);
            this.sortAscRadioButton.Name = "sortAscRadioButton";
            this.sortAscRadioButton.Size = new Size(82, 17);
            this.sortAscRadioButton.TabIndex = 6;
            this.sortAscRadioButton.TabStop = true;
            this.sortAscRadioButton.Text = "ascending";
            this.sortAscRadioButton.UseVisualStyleBackColor = true;

            // paramsCheckBox
            this.paramsCheckBox.AutoSize = true;
            this.paramsCheckBox.Checked = true;
            this.paramsCheckBox.CheckState = CheckState.Checked;
            this.paramsCheckBox.Location = new Point(19, 27);
            this.paramsCheckBox.Name = "";
            this.paramsCheckBox.Size = new Size(147, 17);
            this.paramsCheckBox.TabIndex = 4;
            this.paramsCheckBox.Text = "";
            this.paramsCheckBox.UseVisualStyleBackColor = true;

            // autoComplete 
            autoComplete.DropDownSizeMode = AutoComplete.DropDownSizeModes.AutoSize;
            autoComplete.DropDownWidth = 150;
            autoComplete.Location = new Point(16, 26);
            autoComplete.Name = nameof(Item);
            autoComplete.Size = new Size(167, 22);
            autoComplete.TabIndex = 1;
            autoComplete.Value = "AAPL";

            // fieldFilter2
            this.fieldFilter2.Enabled = false;
            this.fieldFilter2.Location = new Point(211, 158);
            this.fieldFilter2.Name = $"{nameof(filterByField2CheckBox)}";
            this.fieldFilter2.Size = new Size(371, 32);
            this.fieldFilter2.TabIndex = 14;

            // fieldFilter1
            this.fieldFilter1.Enabled = false;
            this.fieldFilter1.Location = new Point(211, 121);
            this.fieldFilter1.Name = $"{nameof(filterByField1CheckBox)}";
            this.fieldFilter1.Size = new Size(371, 32);
            this.fieldFilter1.TabIndex = 12;

            // BCSUserControl
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;

            this.Controls.Add(this.autoComplete);
            this.Controls.Add(this.latestRadioButton);
            this.Controls.Add(this.realTimeRadioButton);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.symbolLabel);
            this.Controls.Add(this.optionalGroupBox);

            this.Name = nameof(BCSUserControl);
            this.Size = new Size(592, 313);

            this.optionalGroupBox.ResumeLayout(performLayout: false);
            this.optionalGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numberOfLinesNumericUpDown).EndInit();
            this.ResumeLayout(performLayout: false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs the quote manager's symbol search and passes the callback the returned table
        /// converted to items.
        /// </summary>
        void SearchSymbols(string searchText, Action<IEnumerable<Item>> callback)
        {
            this.quoteManager.SearchSymbols(searchText, true, table => callback(ItemHelper.TableToItems(table)));
        }

        void OnSymbolChanged(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        /// <summary>
        /// EnableFields runs first so the rebuilt formula uses the reset option states.
        /// </summary>
        void OnChartRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            EnableFields();

            this.RefreshOutput();
        }

        void OnParamsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        /// <summary>
        /// EnableSortFields may select index 0 first, so the refreshed formula already has the
        /// sort.
        /// </summary>
        void OnSortCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            EnableSortFields();

            this.RefreshOutput();
        }

        void OnSortFieldComboBoxIndexChanged(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        void OnSortOrderRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        void OnNumberOfLinesIndexChanged(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        void OnNumericFieldCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            EnableNumericField();

            this.RefreshOutput();
        }

        void OnFilterField1Changed(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        void OnFilterField2Changed(object sender, EventArgs e)
        {
            this.RefreshOutput();
        }

        /// <summary>
        /// Resetting filter 1 before the refresh drops its values from the formula.
        /// </summary>
        void OnFilterField1CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            EnableFieldFilter1();

            this.RefreshOutput();
        }

        void OnFilterField2CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            EnableFieldFilter2();

            this.RefreshOutput();
        }
    }
}
