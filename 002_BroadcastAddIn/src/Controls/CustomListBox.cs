using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Rows are measured and drawn here, so the default string drawing is not used.
    /// </summary>
    public class CustomListBox : ListBox
    {
        //============================================================ fields
        const int firstColumnWidth = 70;

        IContainer components = null;

        //============================================================ lifespan
        public CustomListBox()
        {
            this.InitializeComponent();
            
            this.Setup();
        }

        public CustomListBox(IContainer container)
        {
            container.Add(this);
            this.InitializeComponent();

            this.Setup();
        }

        //============================================================ public methods
        public void SetItems(IEnumerable<Item> items)
        {
            this.Items.Clear();
            this.Items.AddRange(items.ToArray());
        }

        //============================================================ inherited methods
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            //--------------------------------- should have at least one item to display
            base.OnDrawItem(e);
            // A negative index arrives when an empty list is painted; nothing is drawn beyond the
            // background the base call left.
            if (e.Index < 0)
            {
                return;
            }

            if (e.Index >= this.Items.Count)
            {
                return;
            }

            e.DrawBackground();
            // Every item must be an Item, because a null from the cast fails on the next line.
            var item = this.Items[e.Index] as Item;
            var key = item.Key;
            var description = item.Description;
            
            //--------------------------------- pick the text brush from the selection state
            bool isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            var brush = isSelected ? SystemBrushes.HighlightText : SystemBrushes.WindowText;

            //--------------------------------- measure the key text height
            var keySize = e.Graphics.MeasureString(key as string, e.Font);
            // Truncated to whole pixels, so the centring below can be off by up to one pixel.
            int y = (int)keySize.Height;
            var bounds = e.Bounds;

            //--------------------------------- measure the vertical offset to center
            int y2 = bounds.Y + (int)(bounds.Height - y) / 2;

            //--------------------------------- draw the item to the left edge of the bounding rectangle
            var keyRect = e.Bounds;
            keyRect.Y = y2;
            keyRect.Width = firstColumnWidth;

            // The key is clipped to the fixed 70-pixel column, so long keys are cut off rather
            // than pushing the description right.
            e.Graphics.DrawString((string)key, e.Font, (Brush)brush, (RectangleF)keyRect);

            //--------------------------------- stick the Description Text to Key Column
            var descRect = e.Bounds;
            descRect.Y = y2;
            // The description starts at the column edge; its rectangle keeps the full row width,
            // so its right end extends past the row.
            descRect.X += keyRect.Width;

            e.Graphics.DrawString((string)description, e.Font, (Brush)brush, (RectangleF)descRect);

            //--------------------------------- draw the marker for the selection
            if (isSelected)
            {
                e.DrawFocusRectangle();
            }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            //----------------------------------- check for index within bounds
            base.OnMeasureItem(e);
            // Out-of-range indexes keep the default size that the base call left in place.
            if (e.Index < 0)
            {
                return;
            }

            if (e.Index >= this.Items.Count)
            {
                return;
            }

            //----------------------------------- measure text label of text content
            var item = this.Items[e.Index] as Item;
            var key = item.Key;
            var description = item.Description;

            //--------------------------------- measure the description text
            int firstColumnWidth = CustomListBox.firstColumnWidth;
            // The Graphics of the event is used, so no Graphics is created for each measured row.
            var g = e.Graphics;
            var font = this.Font;
            var size = g.MeasureString((string)description, font);
            int width = (int)size.Width;
            // Adds the vertical scrollbar width so the end of the text is not hidden under it.
            // With a 120-pixel description and a 17-pixel scrollbar the row needs 70 + 120 + 17 =
            // 207 pixels.
            e.ItemWidth = firstColumnWidth + width + SystemInformation.VerticalScrollBarWidth;

            //----------------------------------- use the font height as item height
            e.ItemHeight = (int)font.GetHeight() + 2;

            //----------------------------------- calculate horizontal scope
            if (e.ItemWidth > this.HorizontalExtent)
            {
                // The extent only ever grows; clearing or replacing items never shrinks it.
                this.HorizontalExtent = e.ItemWidth;
            }
        }

        //------------------------------------------------------------ helper methods
        void Setup()
        {
            //----------------------------------------------------- use variable, owner drawn
            this.DrawMode = DrawMode.OwnerDrawVariable;

            this.HorizontalScrollbar = true;
            this.ItemHeight = 15;
        }

        //============================================================ destructive
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {

            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
