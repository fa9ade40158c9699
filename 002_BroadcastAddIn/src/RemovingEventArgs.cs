/*
 * Passes handlers the index of an item being removed, fixed at construction.
 */
using System;

namespace Broadcast.AddIn
{
    public class RemovingEventArgs : EventArgs
    {
        public int Index { get; private set; }

        public RemovingEventArgs(int index)
            : base()
        {
            Index = index;
        }
    }
}
