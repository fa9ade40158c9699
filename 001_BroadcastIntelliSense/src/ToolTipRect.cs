/*
 * Tracks a tooltip's position and size in ToolTipRect and carries a control-change notification in
 * ControlChangedEventArgs. ToolTipRect keeps X and Height in an inner Rectangle and the other
 * coordinates in plain fields, while MaxWidth records the largest Width assigned so far.
 * ControlChangedEventArgs is filled once by its constructor and is read-only to the handlers that
 * receive it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Broadcast.IntelliSense
{
    public struct ToolTipRect
    {
        private int _width;
        private int _y;
        private int _left;
        private int _top;
        /// <summary>
        /// Backing store for X and Height only; Y, Left, Top and Width have their own fields.
        /// </summary>
        private Rectangle _innerRectangle;
        /// <summary>
        /// Largest Width ever set; only the Width setter and the constructor change it.
        /// </summary>
        private int _maxWidth;

        public int X
        {
            get
            {
                return _innerRectangle.X;
            }
            set
            {
                _innerRectangle.X = value;
            }
        }

        public int Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        public int Left
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
            }
        }

        public int Top
        {
            get
            {
                return _top;
            }
            set
            {
                _top = value;
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                // MaxWidth only ever grows: setting Width to 50 and then 30 leaves Width at 30 and
                // MaxWidth at 50.
                if (value > MaxWidth)
                    MaxWidth = value;

                _width = value;
            }
        }

        public int Height
        {
            get
            {
                return _innerRectangle.Height;
            }
            set
            {
                _innerRectangle.Height = value;
            }
        }

        public int MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            private set
            {
                 _maxWidth = value;
            }
        }

        /// <summary>
        /// `this()` zeroes every field first, so the struct is fully assigned before any property
        /// setter runs.
        /// </summary>
        public ToolTipRect (int x, int y)
            : this()
        {
            Left = X = x;
            Top = Y = y;
            // Width is set to 0 after MaxWidth is reset, so MaxWidth stays 0, because 0 > 0 is
            // false.
            MaxWidth = 0;
            Width = 0;
            Height = 0;
        }
    }

    public partial class ControlChangedEventArgs : EventArgs
    {
        private IntPtr _handle;
        private System.Windows.Rect _location;
        private string _text;
        private ControlChangeType _changeType;

        public Broadcast.IntelliSense.ControlChangeType ChangeType
        {
            get
            {
                return _changeType;
            }
            private set
            {
                _changeType = value;
            }
        }

        public IntPtr Handle
        {
            get
            {
                return _handle;
            }
            private set
            {
                _handle = value;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            private set
            {
                _text = value;
            }
        }

        public System.Windows.Rect Bounds
        {
            get
            {
                return _location;
            }
            private set
            {
                _location = value;
            }
        }

        /// <summary>
        /// Each property has a private setter and is set only here, so handlers cannot change the
        /// values they receive.
        /// </summary>
        public ControlChangedEventArgs (ControlChangeType changeType
                                        , IntPtr handle
                                        , string text
                                        , System.Windows.Rect bounds)
        {
            ChangeType = changeType;
            Handle = handle;
            Text = text;
            Bounds = bounds;
        }
    }
}
