/*
 * A text box with a suggestion drop-down for picking an Item by key. Each edit raises ValueChanged
 * and restarts a one-shot timer; on its tick DoDropDown trims the text and either hands it to
 * AsyncSearchProvider or filters the local FilteredSource. The matches are then owner-drawn in the
 * combo as a key column and a description column. The doingDropDown and textBoxProgrammaticUpdate
 * flags are shared by the handlers: the first marks a pending or running search, and the second
 * keeps code-driven text changes from starting a search.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using System.Text.RegularExpressions;

namespace Broadcast.AddIn.Controls {
 public class AutoComplete : UserControl {

 public void SetToolTip(string caption) {
 toolTip.SetToolTip(textBox, caption);
 }

 public AutoComplete() {
 filter = new FilteredSource();
 symbolRegex = new Regex(@"[<>:/\\|?*" + "\"]");

 dropdownWidth = MinDropDownWidth;
 dropDownSizeMode = DropDownSizeModes.AutoSize;

 InitializeComponent();
 SetupComponents();
 }

 /// <summary>
 /// Replaces the local source and empties the list, so suggestions from the old items are not shown
 /// again.
 /// </summary>
 public void SetItems(IEnumerable<Item> items) {
 filter = new FilteredSource(items);

 combo.Items.Clear();
 } // End of the method SetItems
        
 #region Constants

 private const int FirstColumnWidth = 100;
 private const int MinDropDownWidth = 150;
 private const int DefaultDropDownFixedWidth = 500;

 /// <summary>
 /// This constant is used to decide whether and given number of items whether to resize the drop down list or not.
 /// </summary>
 public const int MinimumItemsAutoSizeDropDown = 1000;

 /// <summary>
 /// This constant is used to decide whether search need to proceed or not based on its characters length. Default length is zero, that means no search limit.
 /// </summary>
 public const int SearchLimiter = 0;

 private const int MinIndexAllowedForPerformance = 50;

 /// <summary>
 /// Character codes 0–8, 14–31 and 127 pass through HandleTextBoxKeyPress unchecked; codes 9–13 are
 /// not in the set but also do not match symbolRegex.
 /// </summary>
 private static readonly HashSet<int> ControlKeyCollection = new HashSet<int> {
 0, 1, 2, 3, 4, 5, 6, 7, 8,
 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31,
 127
 };

 public enum DropDownSizeModes {
 Fixed,
 AutoSize,
 Mixed
 }
 #endregion

 #region Fields

 private readonly Regex symbolRegex;

 /// <summary>
 /// This contains the drop down width which is the width of the drop down list.
 /// </summary>
 private int dropdownWidth;

 private DropDownSizeModes dropDownSizeMode;

 /// <summary>
 /// Receives the trimmed search text and a callback for the results; PopulateDropDown marshals that
 /// callback onto the UI thread, so it may be invoked from any thread.
 /// </summary>
 private Action<string, Action<IEnumerable<Item>>> asyncSearchProvider;
 #endregion

 #region  Properties

 public string Value {
 get { return textBox.Text; }
 // The flag stops TriggerDropDown from starting a search, though any TextChanged this causes still
 // raises ValueChanged.
 set {
 try {
 textBoxProgrammaticUpdate = true;
 textBox.SetNewText(value);
 } finally {
 textBoxProgrammaticUpdate = false;
 }
 }
 }

 public int DropDownWidth {
 get {
 // The constructor sets 150, so 500 is returned only after a caller stores zero or less.
 return dropdownWidth > 0 ? dropdownWidth : DefaultDropDownFixedWidth;
 }
 set { dropdownWidth = value; }
 }

 public DropDownSizeModes DropDownSizeMode {
 get { return dropDownSizeMode; }
 set {
 dropDownSizeMode = value;
 combo.DrawMode = value == DropDownSizeModes.Fixed ? DrawMode.OwnerDrawFixed : DrawMode.OwnerDrawVariable;
 }
 }

 public Action<string, Action<IEnumerable<Item>>> AsyncSearchProvider {
 get { return asyncSearchProvider; }
 set { asyncSearchProvider = value; }
 }
 #endregion // End of Properties

 #region Events

 public event EventHandler ValueChanged;

 #endregion  End of Events

 #region Event  Handling Methods

 private void OnValueChanged() {
 if (ValueChanged != null) {
 ValueChanged(this, EventArgs.Empty);
 }
 }

 /// <summary>
 /// This method handles measuring of drop down item width.
 /// </summary>
 private void HandleComboBoxMeasureItem(object sender, MeasureItemEventArgs e) {
 var combo = sender as ComboBox;
 if (e.Index < 0 || e.Index >= combo.Items.Count) return;
 e.ItemHeight = (int) combo.Font.GetHeight() + 4;
 var item = combo.Items[e.Index] as Item;
 // Width is the 100 px key column plus the measured description plus a scrollbar. For example, a
 // 260 px description gives 100 + 260 + scrollbar, and the list only ever widens.
 e.ItemWidth = FirstColumnWidth + (int) e.Graphics.MeasureString(item.Description, combo.Font).Width +
 SystemInformation.VerticalScrollBarWidth;
 if (e.ItemWidth > combo.DropDownWidth) {
 combo.DropDownWidth = e.ItemWidth;
 }
 }

 /// <summary>
 /// This method handles drawing of items in the drop down.
 /// </summary>
 private void HandleComboBoxDrawItem(object sender, DrawItemEventArgs e) {
 var combo = sender as ComboBox;
 if (e.Index < 0 || e.Index >= combo.Items.Count) return;
 e.DrawBackground();
 var item = combo.Items[e.Index] as Item;
 var key = item.Key as string;
 var description = item.Description;
 var selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
 var foreColor = selected ? SystemColors.HighlightText : combo.ForeColor;
 Brush foreBrush;
 if (selected) {
 foreBrush = new SolidBrush(foreColor);
 } else {
 foreBrush = new SolidBrush(foreColor);
 }

 // The key's text height centres both columns vertically in the row.
 var textHeight = (int) e.Graphics.MeasureString(key, e.Font).Height;
 var midY = e.Bounds.Y + (e.Bounds.Height - textHeight)/2;

 var keyBounds = e.Bounds;
 keyBounds.Y = midY;
 keyBounds.Width = FirstColumnWidth;
 e.Graphics.DrawString(key, e.Font, foreBrush, keyBounds);

 var valueBounds = e.Bounds;
 valueBounds.Y = midY;
 valueBounds.X += keyBounds.Width;
 e.Graphics.DrawString(description, e.Font, foreBrush, valueBounds);
 foreBrush.Dispose();

 if (selected) {
 e.DrawFocusRectangle();
 }
 }

 #endregion End Of Event Handling Methods

 #region Methods

 private void SetupComponents() {
 DoubleBuffered = true;
 combo.DropDownStyle = ComboBoxStyle.DropDownList;
 combo.DropDownHeight = 400;
 combo.DrawMode = DrawMode.OwnerDrawVariable;
 combo.DrawItem += HandleComboBoxDrawItem;
 combo.MeasureItem += HandleComboBoxMeasureItem;
 combo.SelectionChangeCommitted += HandleSelectionChangeCommitted;
 combo.DropDownClosed += HandleDropDownClosed;
 combo.KeyDown += HandleComboKeyDown;
 combo.LostFocus += HandleGenericLostFocus;
 textBox.LostFocus += HandleGenericLostFocus;
 textBox.TextChanged += HandleTextChanged;
 textBox.KeyPress += HandleTextBoxKeyPress;
 textBox.KeyDown += HandleTextBoxKeyDown;
 textBox.MouseWheel += HandleTextBoxMouseWheel;
 // The interval reuses the value 1000, so the list opens one second after the last edit.
 timer.Interval = MinimumItemsAutoSizeDropDown;
 timer.Tick += HandleTimerTick;
 }

 private void HandleGenericLostFocus(object sender, EventArgs e) {
 if (textBox.Focused || combo.Focused) return;
 AbortDropDown();
 } // End of the method HandleGenericLostFocus

 /// <summary>
 /// A search still waiting on the timer is cancelled; otherwise the list is simply closed.
 /// </summary>
 private void AbortDropDown() {
 if (doingDropDown) {
 timer.Stop();
 doingDropDown = false;
 } else {
 CloseDropDown();
 }
 }

 private void HandleTextBoxMouseWheel(object sender, MouseEventArgs e) {
 if (!combo.DroppedDown) return;
 // Hands focus to the open list.
 combo.Select();
 } // End of the method HandleTextBoxMouseWheel

 private void HandleComboKeyDown(object sender, KeyEventArgs e) {
 switch (e.KeyData) {
 case Keys.Up:
 case Keys.PageUp:
 // Moving up from the first item returns focus to the text box, so the user can keep typing.
 if (combo.SelectedIndex == 0 && combo.DroppedDown) {
 textBox.Select();
 }
 break;
 }
 }

 private void HandleTextBoxKeyDown(object sender, KeyEventArgs e) {
                
 // Keys are swallowed while a search is pending, so arrow keys cannot act on a stale list.
 if (doingDropDown) {
 e.Handled = true;
 return;
 }
  
 var key = e.KeyData;
 switch (key) {
 case Keys.Escape:
 if (combo.DroppedDown) {
 CloseDropDown();
 }
 break;
 case Keys.PageDown:
 case Keys.Down:
 if (!combo.DroppedDown) {
 // Runs the search at once instead of waiting for the timer. With an async provider the list may
 // still be closed afterwards, so the next check skips selecting it.
 DoDropDown();
 }
 if (combo.DroppedDown) {
 combo.Select();
 combo.SelectedIndex = 0;
 }
 break;
 }
 }

 private void CloseDropDown() {
 combo.DroppedDown = false;
 }

 private void HandleTextBoxKeyPress(object sender, KeyPressEventArgs e) {
 if (ControlKeyCollection.Contains(e.KeyChar)) {
 return;
 }

 // The pattern holds the characters a symbol cannot have; those are refused.
 if (symbolRegex.IsMatch(e.KeyChar.ToString())) {
 e.Handled = true;
 return;
 }
   
 } // End of the method HandleTextBoxKeyPress

 private void HandleTextChanged(object sender, EventArgs e) {
 OnValueChanged();
 TriggerDropDown();
 }

 private void HandleDropDownClosed(object sender, EventArgs e) {
 textBox.Focus();
 }

 /// <summary>
 /// Puts the chosen key in the text box and selects the part after what was typed. For example,
 /// filter "AB" and key "ABCD" give SelectionStart 2 and length 2, highlighting "CD".
 /// </summary>
 private void HandleSelectionChangeCommitted(object sender, EventArgs e) {
 var item = combo.SelectedItem as Item;
 if (item == null) return;
 try {
 textBoxProgrammaticUpdate = true;
 textBox.SetNewText(item.Key);
 if (filter.Filter.Length > 0) {
 textBox.SelectionStart = filter.Filter.Length;
 }
 textBox.SelectionLength = textBox.Text.Length - textBox.SelectionStart;
 } finally {
 textBoxProgrammaticUpdate = false;
 }
 }

 private void HandleTimerTick(object sender, EventArgs e) {
 timer.Stop();
 DoDropDown();
 }

 private void TriggerDropDown() {
 if (textBoxProgrammaticUpdate) return;
 doingDropDown = true;
 // Restarting the timer on every edit means only the last edit within the interval triggers a
 // search.
 timer.Stop();
 timer.Start();
 }

 private void ClearDropDown() {
 CloseDropDown();
 combo.Items.Clear();
 }

 private void SetDropDownSize(int itemCount) {
                
 // Fixed mode, or Mixed with over 1000 items, uses fixed-height rows at DropDownWidth, which skips
 // per-item measuring. Otherwise rows are measured and the width starts at 150 and grows. For
 // example, Mixed with 1200 items is fixed, while 20 items are measured.
 if ((DropDownSizeMode == DropDownSizeModes.Fixed) || (DropDownSizeMode == DropDownSizeModes.Mixed && itemCount > MinimumItemsAutoSizeDropDown)) {
 combo.DrawMode = DrawMode.OwnerDrawFixed;
 combo.DropDownWidth = DropDownWidth;
 } else {
 combo.DrawMode = DrawMode.OwnerDrawVariable;
 combo.DropDownWidth = MinDropDownWidth;
 }
 }

 private void DoDropDown() {
 var searchText = textBox.Text.Trim();
 // Empty or whitespace text closes and empties the list and ends the pending state.
 if (string.IsNullOrEmpty(searchText) || searchText.Length <= SearchLimiter) {
 ClearDropDown();
 doingDropDown = false;
 return;
 }

 doingDropDown = true;

 if (asyncSearchProvider != null) {
 asyncSearchProvider(searchText, items => PopulateDropDown(searchText, items));
 } else {
 try {
 filter.Update(searchText);
 if (!filter.Items.Any()) {
 ClearDropDown();
 } else {
 PopulateDropDownCore(filter.Items);
 }
 } finally {
 // Only the local path clears the flag here; the async path clears it in PopulateDropDown.
 doingDropDown = false;
 }
 }
 } // End of the method DoDropDown

 private void PopulateDropDownCore(Item[] items) {
 try {
 combo.SuspendLayout();
 // The list is closed before its size mode and items change, and reopened only when there are
 // items.
 CloseDropDown();
 SetDropDownSize(items.Length);
 combo.Items.Clear();
 combo.Items.AddRange((from x in items select (object) x).ToArray());
 if (items.Length > 0) {
 Cursor.Current = Cursors.Default;
 combo.DroppedDown = true;
 }
 } finally {
 combo.ResumeLayout();
 }
 }

 private void PopulateDropDown(string searchText, IEnumerable<Item> items) {
 if (InvokeRequired) {
 BeginInvoke(new Action(() => PopulateDropDown(searchText, items)));
 return;
 }

 try {
 Item[] itemArray;
 // Results whose search text no longer matches the box are dropped, so a slow reply cannot replace
 // newer suggestions.
 if (searchText.Equals(textBox.Text.Trim())) {
 itemArray = items.ToArray();
 if (itemArray.Length != 0) {
 PopulateDropDownCore(itemArray);
 } else {
 ClearDropDown();
 }
 }
 } finally {
 doingDropDown = false;
 }
 }

 /// <summary>
 /// This method is used when this component is used in any container so that when container gets disposed of, this component will also get be disposed of.
 /// </summary>
 /// <param name="disposing">This parameter tells whether this is called by .NET code (framework) or from the user code. 
 /// </param>
 protected override void Dispose(bool disposing) {
 // components holds the tool tip and timer; the text box and combo are child controls released by
 // the base class.
 if (disposing && (components != null)) {
 components.Dispose();
 }
 base.Dispose(disposing);
 }

 /// <summary>
 /// This method initializes the visual properties of the component.
 /// </summary>
 private void InitializeComponent() {
 this.components = new System.ComponentModel.Container();
 this.toolTip = new System.Windows.Forms.ToolTip(this.components);
 this.timer = new System.Windows.Forms.Timer(this.components);
 this.textBox = new System.Windows.Forms.TextBox();
 this.combo = new System.Windows.Forms.ComboBox();
 this.SuspendLayout();
 // 
 // textBox
 // 
 this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
 this.textBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
 this.textBox.Location = new System.Drawing.Point(3, 0);
 this.textBox.Name = "textBox";
 this.textBox.Size = new System.Drawing.Size(125, 20);
 this.textBox.TabIndex = 1;
 // 
 // combo
 // 
 this.combo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
 this.combo.FormattingEnabled = true;
 this.combo.Location = new System.Drawing.Point(3, -1);
 this.combo.Name = "combo";
 this.combo.Size = new System.Drawing.Size(125, 21);
 this.combo.TabIndex = 2;
 this.combo.TabStop = false;
 // 
 // AutoComplete
 // 
 this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
 this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
 this.Controls.Add(this.textBox);
 this.Controls.Add(this.combo);
 this.Name = "AutoComplete";
 this.Size = new System.Drawing.Size(131, 24);
 this.ResumeLayout(false);
 this.PerformLayout();

 }

 #endregion

 #region My variable declarations

 #region Controls

 private ToolTip toolTip;
 private TextBox textBox;
 /// <summary>
 /// Shares the text box's position and has no tab stop, so it is reached only through the keys and
 /// wheel handled above.
 /// </summary>
 private ComboBox combo;

 #endregion

 #region Miscellaneous Variables

 private Timer timer;
 private IContainer components;
 private FilteredSource filter;
 private bool textBoxProgrammaticUpdate;
 /// <summary>
 /// True from the first edit until a search finishes or is aborted.
 /// </summary>
 private bool doingDropDown;
 #endregion
 #endregion
 }
}
