/*
 * Provides a two-list picker: the left list holds the items from Items that are still available,
 * and the right list holds the chosen ones in an order the user sets. Both lists are owner-drawn
 * as a fixed-width Key column followed by Description. Button clicks and double-clicks go to Swap,
 * SwapAll or MoveItems, which move Item objects between the lists, restore scroll position and
 * selection, refresh which buttons are enabled and raise SelectedItemsChanged with a copy of the
 * right list. When items leave the right list, the left list is rebuilt from originalItems minus
 * what is still chosen, so it keeps the source order. Selecting in one list clears the selection
 * in the other, and the processing flag guards this.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    public class MultiFieldListSelector : UserControl
    {
        /// <summary>
        /// One row in either list. Equals is not overridden, so the lists and the HashSet in Swap
        /// match items by reference, which means chosen items must be the same instances passed in
        /// through Items.
        /// </summary>
        public class Item
        {
            public Item()
            {
            }

            public Item(string key, string description)
            {
                Key = key;
                Description = description;
            }

            public string Key { get; set; }
            public string Description { get; set; }

            public override string ToString()
            {
                // Joins both fields, so Key "A1" and Description "Alpha" give "A1 - Alpha"; the
                // owner-draw handlers do not use it.
                return $"{Key} - {Description}";
            }
        }

        /// <summary>
        /// Payload of SelectedItemsChanged; Items is the right list's contents in display order.
        /// </summary>
        public class ItemSelectedEventArgs : EventArgs
        {
            public IEnumerable<Item> Items { get; set; }

            public bool HasItems => Items.Any();

            /// <summary>
            /// True when only the order of the right list changed (from MoveItems), not which items
            /// it holds.
            /// </summary>
            public bool OnlySort { get; set; }
        }

        /// <summary>
        /// Pixel width of the Key column, shared by measuring and drawing so the Description column
        /// lines up in every row.
        /// </summary>
        private const int firstColumnWidth = 85;

        /// <summary>
        /// The full item set in its source order, used to rebuild the left list whenever items come
        /// back from the right one.
        /// </summary>
        private IEnumerable<Item> originalItems;
        /// <summary>
        /// Scratch set for MoveItems, cleared at each call, holding indexes now occupied by a
        /// selected item that moved or could not move.
        /// </summary>
        private readonly HashSet<int> indexesToMove;
        /// <summary>
        /// Set while ClearSelected clears one list, so the SelectedIndexChanged this raises does
        /// not clear the other list in turn.
        /// </summary>
        private bool processing;

        public IEnumerable<Item> Items
        {
            get => originalItems;

            // Assigning the same reference is ignored, so a collection changed in place and
            // reassigned does not reload; a new reference resets both lists.
            set
            {
                if (originalItems == value)
                {
                    return;
                }

                originalItems = value;
                OnItemsChanged(value);
            }
        }

        /// <summary>
        /// Reflects what the right list contains, not what is highlighted in it.
        /// </summary>
        public bool HasSelectedItems => listBoxRight.Items.Count > 0;

        public MultiFieldListSelector()
        {
            originalItems = new List<Item>();
            indexesToMove = new HashSet<int>();

            // Must run before the calls below, since Setup and the handler wiring use the controls
            // it creates.
            InitializeComponent();


            Setup(listBoxLeft);
            Setup(listBoxRight);
            buttonMoveToLeft.Click += OnButtonMoveToLeftClick;
            buttonMoveStringToLeft.Click += OnButtonMoveStringToLeftClick;
            listBoxLeft.DoubleClick += OnListBoxLeftDoubleClick;
            listBoxLeft.SelectedIndexChanged += OnListBoxLeftSelectedIndexChanged;
            removeButton.Click += OnRemoveButtonClick;
            buttonMoveStringToRight.Click += OnButtonMoveStringToRightClick;
            listBoxRight.DoubleClick += OnListBoxRightDoubleClick;
            listBoxRight.SelectedIndexChanged += OnListBoxRightSelectedIndexChanged;
            moveUpButton.Click += OnMoveUpButtonClick;
            moveDownButton.Click += OnMoveDownButtonClick;
        }

        /// <summary>
        /// Copies the right list into a new array in display order, and returns an empty array
        /// rather than null when nothing is chosen.
        /// </summary>
        public IEnumerable<Item> GetSelectedItems()
        {
            IEnumerable<Item> items = new Item[0];
            if (!HasSelectedItems)
            {
                return items;
            }

            items = new Item[listBoxRight.Items.Count];
            listBoxRight.Items.CopyTo((Item[])items, 0);
            return (Item[])items;
        }

        /// <summary>
        /// Returns every chosen item to the left list, which is rebuilt in the source order.
        /// </summary>
        public void ClearSelection()
        {
            SwapAll(listBoxRight, listBoxLeft);
        }

        /// <summary>
        /// Raised after each change to the right list; onlySort tells reordering apart from adding
        /// or removing items.
        /// </summary>
        protected void OnSelectectedItemsChanged(bool onlySort = false)
        {
            SelectedItemsChanged?.Invoke(this, new ItemSelectedEventArgs
            {
                Items = GetSelectedItems(),
                OnlySort = onlySort
            });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sets the first enabled state once the child controls exist, when Items may already
            // be loaded.
            UpdateButtonsState();
        }

        private void ConfigureMultiColumn(ListBox listBox)
        {
            listBox.DrawItem += OnListBoxDrawItem;
            listBox.MeasureItem += OnListBoxMeasureItem;
            // Variable owner-draw makes the list raise MeasureItem for each item, so row heights
            // and widths come from OnListBoxMeasureItem.
            listBox.DrawMode = DrawMode.OwnerDrawVariable;
            listBox.HorizontalScrollbar = true;
            listBox.ItemHeight = 15;
        }

        /// <summary>
        /// Gives each row the font height plus 2 px, and a width made of the Key column, the
        /// measured Description and a scrollbar width. For example, a Description 120 px wide with
        /// a 17 px scrollbar gives 85 + 120 + 17 = 222.
        /// </summary>
        private void OnListBoxMeasureItem(object sender, MeasureItemEventArgs e)
        {
            var listBox = (ListBox)sender;
            if (e.Index < 0 || e.Index >= listBox.Items.Count)
            {
                return;
            }

            e.ItemHeight = (int)listBox.Font.GetHeight() + 2;

            var item = (Item)listBox.Items[e.Index];
            var firstColumnText = item.Key;
            var secondColumnText = item.Description;
            var firstColumnWidth = MultiFieldListSelector.firstColumnWidth;
            var b = e.Graphics.MeasureString(secondColumnText, listBox.Font);

            e.ItemWidth = firstColumnWidth + (int)b.Width + SystemInformation.VerticalScrollBarWidth;
            // The horizontal extent only grows, so the scrollbar covers the widest item measured
            // so far.
            if (e.ItemWidth > listBox.HorizontalExtent)
            {
                listBox.HorizontalExtent = e.ItemWidth;
            }
        }

        /// <summary>
        /// Paints one row as two columns: the Key clipped to firstColumnWidth, then the Description
        /// starting just after it.
        /// </summary>
        private void OnListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            var listBox = (ListBox)sender;
            if (e.Index < 0 || e.Index >= listBox.Items.Count)
            {
                return;
            }

            e.DrawBackground();

            var item = (Item)listBox.Items[e.Index];
            var firstColumnText = item.Key;
            var secondColumnText = item.Description;

            var isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            // White text stands out against the highlight background drawn by DrawBackground.
            Brush b = isSelected ? Brushes.White : Brushes.Black;

            var textHeight = (int)e.Graphics.MeasureString(firstColumnText, e.Font).Height;
            var rect = e.Bounds;

            // Centres the text vertically; a 15 px row holding 13 px text gives an offset of 1 px.
            var y = e.Bounds.Y + ((e.Bounds.Height - textHeight) / 2);

            rect.Y = y;
            rect.Width = firstColumnWidth;
            e.Graphics.DrawString(firstColumnText, e.Font, b, rect);

            var secondColumnRect = e.Bounds;
            secondColumnRect.Y = y;
            secondColumnRect.X += rect.Width;
            e.Graphics.DrawString(secondColumnText, e.Font, b, secondColumnRect);

            if (isSelected)
            {
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// The move-all buttons need items in their source list; moving single items, removing and
        /// reordering also need a selection.
        /// </summary>
        private void UpdateButtonsState()
        {
            buttonMoveStringToLeft.Enabled = listBoxLeft.Items.Count > 0;
            buttonMoveToLeft.Enabled = listBoxLeft.Items.Count > 0 && listBoxLeft.SelectedIndices.Count > 0;
            buttonMoveStringToRight.Enabled = listBoxRight.Items.Count > 0;
            removeButton.Enabled = listBoxRight.Items.Count > 0 && listBoxRight.SelectedIndices.Count > 0;
            // Reordering applies only to the right list, so it follows the same condition as
            // removing from it.
            moveDownButton.Enabled = moveUpButton.Enabled = removeButton.Enabled;
        }

        private enum MoveDirection
        {
            Up,
            Down
        }

        /// <summary>
        /// Shifts each selected item one place and keeps blocks together. An item whose target is
        /// the list edge, or a selected item that could not move, stays put and blocks the next
        /// one. For example, moving selection {0,1,3} up leaves 0 and 1 in place and moves 3 to 2.
        /// </summary>
        private void MoveItems(ListBox listBox, MoveDirection direction)
        {
            indexesToMove.Clear();

            if (listBox.SelectedItems.Count <= 0)
            {
                return;
            }

            var items = new int[listBox.SelectedIndices.Count];
            listBox.SelectedIndices.CopyTo(items, 0);

            try
            {
                listBox.SuspendLayout();

                switch (direction)
                {
                    case MoveDirection.Up:
                    {
                        // Walks from first to last, so each item sees whether the one above it has
                        // already settled.
                        for (var i = 0; i < items.Length; ++i)
                        {
                            var index = items[i];
                            var previousIndex = index - 1;
                            if (indexesToMove.Contains(previousIndex))
                            {
                                indexesToMove.TryAdd(index);
                                continue;
                            }

                            if (previousIndex < 0)
                            {
                                indexesToMove.TryAdd(index);
                                continue;
                            }

                            object value = listBox.Items[index];
                            // Removing and reinserting drops the item's selection, so it is
                            // selected again at its new index.
                            listBox.Items.RemoveAt(index);

                            listBox.Items.Insert(previousIndex, value);
                            listBox.SetSelected(previousIndex, true);
                            indexesToMove.Add(previousIndex);
                        }

                        break;
                    }

                    case MoveDirection.Down:
                    {
                        // Walks from last to first so each item sees whether the one below has
                        // settled; with 5 items and {3,4} selected, 4 hits the end, 3 is blocked
                        // by it, and nothing moves.
                        for (var i = items.Length - 1; i >= 0; --i)
                        {
                            var index = items[i];
                            var nextIndex = index + 1;

                            if (indexesToMove.Contains(nextIndex))
                            {
                                indexesToMove.TryAdd(index);
                                continue;
                            }

                            if (nextIndex >= listBox.Items.Count)
                            {
                                indexesToMove.TryAdd(index);
                                continue;
                            }

                            object value = listBox.Items[index];
                            listBox.Items.RemoveAt(index);
                            listBox.Items.Insert(nextIndex, value);
                            listBox.SetSelected(nextIndex, true);
                            indexesToMove.Add(nextIndex);
                        }

                        break;
                    }
                }
            }
            finally
            {
                listBox.ResumeLayout();
            }

            // Raised whenever something was selected, even if every item was blocked.
            OnSelectectedItemsChanged(onlySort: true);
        }

        /// <summary>
        /// Clears one list's selection after the user selects in the other, then refreshes the
        /// buttons; a call made while one is already running returns at once.
        /// </summary>
        private void ClearSelected(ListBox listBox)
        {
            if (processing)
            {
                return;
            }

            try
            {
                processing = true;

                listBox.ClearSelected();
            }
            finally
            {
                processing = false;
            }

            UpdateButtonsState();
        }

        /// <summary>
        /// Moves the selected items of from into to. Items moving to the right list are appended at
        /// its end. Items moving to the left list cause it to be rebuilt as originalItems minus
        /// what stays on the right, so returned items get back their source position.
        /// </summary>
        private void Swap(ListBox from, ListBox to)
        {
            if (from.SelectedItems.Count == 0)
            {
                return;
            }

            var items = new Item[from.SelectedItems.Count];
            from.SelectedItems.CopyTo(items, 0);

            // Saved so the destination list does not scroll when its contents change.
            int topIndex = to.TopIndex;
            var selectedIndex = from.SelectedIndices[0];
            try
            {
                from.SuspendLayout();
                to.SuspendLayout();

                foreach (var item in items)
                {
                    from.Items.Remove(item);
                }

                if (from == listBoxLeft)
                {
                    to.Items.AddRange(items);
                }
                else
                {
                    to.Items.Clear();
                    IEnumerable<Item> remainingItems = originalItems;
                    if (from.Items.Count > 0)
                    {
                        var chosenItems = new Item[from.Items.Count];
                        from.Items.CopyTo(chosenItems, 0);
                        var toRemove = new HashSet<Item>(chosenItems);
                        remainingItems = remainingItems.Where(item => !toRemove.Contains(item));
                    }

                    to.Items.AddRange(remainingItems.ToArray());
                }

                to.TopIndex = topIndex;
                // Keeps the selection near the removed items. For example, if the first selected
                // index was 4 and 3 items remain, index 2 is selected; nothing is selected once
                // from is empty.
                selectedIndex = Math.Min(selectedIndex, from.Items.Count - 1);

                if (from.Items.Count > 0)
                {
                    // This selection change also clears the other list through its
                    // SelectedIndexChanged handler.
                    from.SelectedIndex = selectedIndex;
                }
            }
            finally
            {
                from.ResumeLayout();
                to.ResumeLayout();
            }

            UpdateButtonsState();
            OnSelectectedItemsChanged();
        }
        /// <summary>
        /// Moves everything: from the left list, all items are appended to the right; from the
        /// right list, the left list is reset to the full originalItems.
        /// </summary>
        private void SwapAll(ListBox from, ListBox to)
        {
            if (from.Items.Count == 0)
            {
                return;
            }

            var items = new Item[from.Items.Count];
            from.Items.CopyTo(items, 0);
            var topIndex = to.TopIndex;
            try
            {
                from.SuspendLayout();
                to.SuspendLayout();

                from.Items.Clear();
                if (from == listBoxLeft)
                {
                    to.Items.AddRange(items);
                }
                else
                {
                    to.Items.Clear();
                    to.Items.AddRange(originalItems.ToArray());
                }

                to.TopIndex = topIndex;
                from.ClearSelected();

            }
            finally
            {
                from.ResumeLayout();
                to.ResumeLayout();
            }

            UpdateButtonsState();
            OnSelectectedItemsChanged();
        }

        public event EventHandler<ItemSelectedEventArgs> SelectedItemsChanged;

        /// <summary>
        /// Applied to both lists: multi-selection with Shift and Ctrl, plus the two-column owner
        /// drawing.
        /// </summary>
        private void Setup(ListBox listBox)
        {
            listBox.SelectionMode = SelectionMode.MultiExtended;
            listBox.IntegralHeight = true;
            ConfigureMultiColumn(listBox);
        }

        public event EventHandler ItemsChanged;

        /// <summary>
        /// Loads every new item into the left list and empties the right one; a null or empty set
        /// leaves both lists empty. It raises ItemsChanged but not SelectedItemsChanged.
        /// </summary>
        private void OnItemsChanged(IEnumerable<Item> newItems)
        {
            listBoxLeft.Items.Clear();
            if (newItems != null && newItems.Any())
            {
                listBoxLeft.Items.AddRange(newItems.ToArray());
            }

            listBoxRight.Items.Clear();

            UpdateButtonsState();

            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private IContainer components = null;
        private ListBox listBoxLeft;
        private ListBox listBoxRight;
        private Button removeButton;
        private Button buttonMoveToLeft;
        private Button buttonMoveStringToLeft;
        private Button buttonMoveStringToRight;
        private Button moveDownButton;
        private Button moveUpButton;
        private TableLayoutPanel tableLayoutPanel;
        private Panel panel2;
        private Panel panel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out four columns: the left list, a 40 px panel of transfer buttons, the right list
        /// and a 40 px panel of reorder buttons. The two lists share the remaining width equally.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBoxLeft = new System.Windows.Forms.ListBox();
            this.listBoxRight = new System.Windows.Forms.ListBox();
            this.removeButton = new System.Windows.Forms.Button();
            this.buttonMoveToLeft = new System.Windows.Forms.Button();
            this.buttonMoveStringToLeft = new System.Windows.Forms.Button();
            this.buttonMoveStringToRight = new System.Windows.Forms.Button();
            this.moveDownButton = new System.Windows.Forms.Button();
            this.moveUpButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxLeft
            // 
            this.listBoxLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listBoxLeft.FormattingEnabled = true;
            this.listBoxLeft.Location = new System.Drawing.Point(3, 3);
            this.listBoxLeft.Name = "listBoxLeft";
            this.listBoxLeft.Size = new System.Drawing.Size(202, 303);
            this.listBoxLeft.TabIndex = 0;
            // 
            // listBoxRight
            // 
            this.listBoxRight.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listBoxRight.FormattingEnabled = true;
            this.listBoxRight.Location = new System.Drawing.Point(251, 3);
            this.listBoxRight.Name = "listBoxRight";
            this.listBoxRight.Size = new System.Drawing.Size(202, 303);
            this.listBoxRight.TabIndex = 5;
            // 
            // removeButton
            // 
            this.removeButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.removeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.removeButton.Location = new System.Drawing.Point(2, 136);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(30, 23);
            this.removeButton.TabIndex = 4;
            this.removeButton.Text = "X";
            this.removeButton.UseVisualStyleBackColor = true;
            // 
            // buttonMoveToLeft
            // 
            this.buttonMoveToLeft.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonMoveToLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMoveToLeft.Location = new System.Drawing.Point(2, 19);
            this.buttonMoveToLeft.Name = "buttonMoveToLeft";
            this.buttonMoveToLeft.Size = new System.Drawing.Size(30, 23);
            this.buttonMoveToLeft.TabIndex = 1;
            this.buttonMoveToLeft.Text = "<";
            this.buttonMoveToLeft.UseVisualStyleBackColor = true;
            // 
            // buttonMoveStringToLeft
            // 
            this.buttonMoveStringToLeft.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonMoveStringToLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMoveStringToLeft.Location = new System.Drawing.Point(2, 58);
            this.buttonMoveStringToLeft.Name = "buttonMoveStringToLeft";
            this.buttonMoveStringToLeft.Size = new System.Drawing.Size(30, 23);
            this.buttonMoveStringToLeft.TabIndex = 2;
            this.buttonMoveStringToLeft.Text = "X";
            this.buttonMoveStringToLeft.UseVisualStyleBackColor = true;
            // 
            // buttonMoveStringToRight
            // 
            this.buttonMoveStringToRight.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonMoveStringToRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMoveStringToRight.Location = new System.Drawing.Point(2, 97);
            this.buttonMoveStringToRight.Name = "buttonMoveStringToRight";
            this.buttonMoveStringToRight.Size = new System.Drawing.Size(30, 23);
            this.buttonMoveStringToRight.TabIndex = 3;
            this.buttonMoveStringToRight.Text = "X";
            this.buttonMoveStringToRight.UseVisualStyleBackColor = true;
            // 
            // moveDownButton
            // 
            this.moveDownButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.moveDownButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moveDownButton.Location = new System.Drawing.Point(2, 55);
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Size = new System.Drawing.Size(30, 23);
            this.moveDownButton.TabIndex = 7;
            this.moveDownButton.Text = "v";
            this.moveDownButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.moveDownButton.UseVisualStyleBackColor = true;
            // 
            // moveUpButton
            // 
            this.moveUpButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.moveUpButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moveUpButton.Location = new System.Drawing.Point(2, 16);
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Size = new System.Drawing.Size(30, 23);
            this.moveUpButton.TabIndex = 6;
            this.moveUpButton.Text = "^";
            this.moveUpButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.moveUpButton.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 4;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel.Controls.Add(this.listBoxRight, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.panel2, 3, 0);
            this.tableLayoutPanel.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.listBoxLeft, 0, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 1;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(496, 309);
            this.tableLayoutPanel.TabIndex = 8;
            // 
            // panel2
            // 
            this.panel2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panel2.Controls.Add(this.moveUpButton);
            this.panel2.Controls.Add(this.moveDownButton);
            this.panel2.Location = new System.Drawing.Point(459, 107);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(34, 94);
            this.panel2.TabIndex = 10;
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panel1.Controls.Add(this.removeButton);
            this.panel1.Controls.Add(this.buttonMoveStringToRight);
            this.panel1.Controls.Add(this.buttonMoveToLeft);
            this.panel1.Controls.Add(this.buttonMoveStringToLeft);
            this.panel1.Location = new System.Drawing.Point(211, 65);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(34, 178);
            this.panel1.TabIndex = 9;
            // 
            // MultiFieldListSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.MinimumSize = new System.Drawing.Size(496, 309);
            this.Name = "MultiFieldListSelector";
            this.Size = new System.Drawing.Size(496, 309);
            this.tableLayoutPanel.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Moves the left list's selection into the right list, then puts focus back on the clicked
        /// button.
        /// </summary>
        private void OnButtonMoveToLeftClick(object sender, EventArgs e)
        {
            Swap(listBoxLeft, listBoxRight);
            ((Button)sender).Focus();
        }

        /// <summary>
        /// Moves every item from the left list to the right list.
        /// </summary>
        private void OnButtonMoveStringToLeftClick(object sender, EventArgs e)
        {
            SwapAll(listBoxLeft, listBoxRight);
        }

        private void OnListBoxLeftDoubleClick(object sender, EventArgs e)
        {
            Swap(listBoxLeft, listBoxRight);
        }

        /// <summary>
        /// Selecting on the left clears any selection on the right, so only one list holds a
        /// selection at a time.
        /// </summary>
        private void OnListBoxLeftSelectedIndexChanged(object sender, EventArgs e)
        {
            ClearSelected(listBoxRight);
        }

        /// <summary>
        /// Returns the right list's selection to the left list, then puts focus back on the clicked
        /// button.
        /// </summary>
        private void OnRemoveButtonClick(object sender, EventArgs e)
        {
            Swap(listBoxRight, listBoxLeft);
            ((Button)sender).Focus();
        }

        private void OnButtonMoveStringToRightClick(object sender, EventArgs e)
        {
            ClearSelection();
        }

        private void OnListBoxRightDoubleClick(object sender, EventArgs e)
        {
            Swap(listBoxRight, listBoxLeft);
        }

        private void OnListBoxRightSelectedIndexChanged(object sender, EventArgs e)
        {
            ClearSelected(listBoxLeft);
        }

        /// <summary>
        /// Reordering only ever applies to the chosen items in the right list.
        /// </summary>
        private void OnMoveUpButtonClick(object sender, EventArgs e)
        {
            MoveItems(listBoxRight, MoveDirection.Up);
        }

        private void OnMoveDownButtonClick(object sender, EventArgs e)
        {
            MoveItems(listBoxRight, MoveDirection.Down);
        }
    }
}
