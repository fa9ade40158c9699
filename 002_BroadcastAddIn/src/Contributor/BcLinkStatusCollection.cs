/*
 * A bounded binding list of link status entries. When SyncContext is set, each change notification
 * is posted to that context. After a notification is raised, entries past MaxItemSize are trimmed
 * from the end of the list.
 */
using System.ComponentModel;
using System.Threading;

namespace Broadcast.AddIn.Contributor
{
    public class BcLinkStatusCollection : RealTimeBindingList<BcLinkStatus>
    {
        public static int MaxItemSize = 10000;
        public SynchronizationContext SyncContext;

        public BcLinkStatusCollection() : base(MaxItemSize)
        {
        }

        public BcLinkStatusCollection(int initialCapacity) : base(initialCapacity)
        {
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (SyncContext != null)
                SyncContext.Post(_ => OnListChangedAsync(e), null);
            else
                OnListChangedAsync(e);
        }

        private void OnListChangedAsync(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            // Removes from the tail until Count is no more than MaxItemSize. For example, 10002
            // items lead to two RemoveAt calls.
            while (Count > MaxItemSize)
                RemoveAt(Count - 1);
        }
    }
}
