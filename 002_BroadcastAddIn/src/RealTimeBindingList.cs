/*
 * Keeps a List<T> whose changes are reported to data-binding consumers through ListChanged and,
 * before each removal, through Removing. The add, insert and remove methods hide the List<T>
 * versions: they update the list, attach or detach a shared PropertyChanged handler on items that
 * implement INotifyPropertyChanged, then raise the matching event. When a sort property is set,
 * single additions go to their binary-search position, and an item whose sort property changes is
 * moved with a delete-then-add pair. Range additions re-sort the whole list.
 * RaiseListChangedEvents gates every event raised here.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;

using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Utilities;

namespace Broadcast.AddIn
{
   public class RealTimeBindingList<T> : List<T>, IRealTimeBindingList, IBindingList, IRaiseItemChangedEvents
      where T : new()
   {
      /// <summary>
      /// Property descriptors of T, read on first use and then cached; Sort(string) and
      /// ChildPropertyChanged look up names here.
      /// </summary>
      protected PropertyDescriptorCollection PropertyItemCollection
      {
         get
         {
            if (_propertyItemCollection == null)
            {
               _propertyItemCollection = TypeDescriptor.GetProperties(typeof(T));
            }

            return _propertyItemCollection;
         }
      }

      [Browsable(false)]
      public bool AllowEdit
      {
         get { return _allowEdit; }
         set { _allowEdit = value; }
      }

      [Browsable(false)]
      public bool AllowNew
      {
         get { return false; }
      }

      [Browsable(false)]
      public bool AllowRemove
      {
         get { return true; }
      }

      /// <summary>
      /// Sorted state comes only from _sortProperty, so RemoveSort alone clears it while the
      /// comparer keeps its last property and direction.
      /// </summary>
      [Browsable(false)]
      public bool IsSorted
      {
         get { return (null != _sortProperty); }
      }

      [Browsable(false)]
      public ListSortDirection SortDirection
      {
         get { return _sortDirection; }
         set { _sortDirection = value; }
      }

      [Browsable(false)]
      public PropertyDescriptor SortProperty
      {
         get { return _sortProperty; }
         set { _sortProperty = value; }
      }

      /// <summary>
      /// Reports the same flag that gates all events, so turning RaiseListChangedEvents off also
      /// reports no change notification.
      /// </summary>
      [Browsable(false)]
      public bool SupportsChangeNotification
      {
         get { return _raiseListChangedEvents; }
      }

      [Browsable(false)]
      public bool SupportsSearching
      {
         get { return false; }
      }

      [Browsable(false)]
      public bool SupportsSorting
      {
         get { return true; }
      }

      [Browsable(false)]
      public RealTimeComparer<T> Comparer
      {
         get { return _Comparer; }
         set { _Comparer = value; }
      }

      [Browsable(false)]
      public bool RaiseListChangedEvents
      {
         get { return _raiseListChangedEvents; }
         set { _raiseListChangedEvents = value; }
      }

      /// <summary>
      /// True only when T itself implements INotifyPropertyChanged, as decided once in Initialize.
      /// When false, ChildPropertyChanged ignores every item notification, even if an item's
      /// runtime type implements the interface.
      /// </summary>
      [Browsable(false)]
      public bool RaisesItemChangedEvents
      {
         get { return _raiseItemChangedEvents; }
      }

      [Browsable(false)]
      public new Int32 Capacity
      {
         get { return base.Capacity; }
      }

      [Browsable(false)]
      public new Int32 Count
      {
         get { return base.Count; }
      }

      /// <summary>
      /// Like the other new members, this hides rather than overrides, so code holding the list as
      /// List&lt;T&gt; reaches the base member and no event is raised.
      /// </summary>
      [Browsable(false)]
      public new virtual T this[int index]
      {
         get { return base[index]; }
         set
         {
            base[index] = value;
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
         }
      }

      public event ListChangedEventHandler ListChanged;

      /// <summary>
      /// Raised with the index before an item leaves the list, so handlers can still read the item
      /// at that position.
      /// </summary>
      public event RemovingEventHandler Removing;


      private PropertyDescriptorCollection _propertyItemCollection;
      private ListSortDirection _sortDirection;
      private PropertyDescriptor _sortProperty;
      private Boolean _raiseItemChangedEvents;
      private RealTimeComparer<T> _Comparer;
      private Boolean _allowEdit = true;
      private Boolean _raiseListChangedEvents = true;
      /// <summary>
      /// Index of the item that last reported a property change, so repeated notifications from the
      /// same item can skip a linear IndexOf. -1 means no cached position.
      /// </summary>
      private Int32 _lastChangedIndex = -1;
      
      public RealTimeBindingList()
      {
         Initialize();
      }

      public RealTimeBindingList(Int32 initialCapacity)
         : base(initialCapacity)
      {
         Initialize();
      }

      public RealTimeBindingList(IEnumerable<T> collection)
         : base(collection)
      {
         Initialize();
      }

      /// <summary>
      /// With a sort property, the item goes to its sorted position instead of the end, and the
      /// ItemAdded event carries whichever index was used.
      /// </summary>
      public new virtual void Add(T item)
      {
         Int32 index;

         if (null != _sortProperty)
         {
            index = AddSortedItem(item);
         }
         else
         {
            base.Add(item);
            index = Count - 1;
         }

         AddPropertyChangedEvent(item);

         OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
      }

      /// <summary>
      /// If T implements ICloneable, the list stores clones, so later changes to the caller's
      /// instances are not seen here; subscriptions attach to whatever was stored. One Reset, or a
      /// full re-sort when sorted, follows the whole range instead of per-item ItemAdded events.
      /// </summary>
      public new virtual void AddRange(IEnumerable<T> collection)
      {
         if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
         {         
            T t = default(T);
            foreach (T item in collection)
            {
               t = (T)((ICloneable)item).Clone();
               base.Add(t);
               AddPropertyChangedEvent(t);
            }
         }
         else
         {
            base.AddRange(collection);
            foreach (T item in collection)
            {
               AddPropertyChangedEvent(item);
            }
         }

         this.TryUpdateRange();
      }

      /// <summary>
      /// Handlers are detached before the base clear so removed items stop reaching
      /// ChildPropertyChanged. One Reset is raised, and Removing is not raised.
      /// </summary>
      public new virtual void Clear()
      {
         foreach (T t in this)
         {
            RemovePropertyChangedEvent(t);
         }

         base.Clear();

         OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
      }

      /// <summary>
      /// When sorted, the requested index is replaced by the sorted position: with keys [1,3,5], a
      /// new key 4 goes to index 2 whatever index was passed.
      /// </summary>
      public new virtual void Insert(Int32 index, T item)
      {
         if (null != _sortProperty)
         {
            index = AddSortedItem(item);
         }
         else
         {
            base.Insert(index, item);
         }

         AddPropertyChangedEvent(item);

         OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
      }

      /// <summary>
      /// Clones are gathered into a new list first so that one base InsertRange places them
      /// together from index. In the sorted case the whole list is re-sorted afterwards, which can
      /// move them away from index.
      /// </summary>
      public new virtual void InsertRange(Int32 index, IEnumerable<T> collection)
      {
         if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
         {
            T t = default(T);
            var enumerator = collection.GetEnumerator();
            var newCollection = new List<T>();
            while (enumerator.MoveNext())
            {
               t = (T)((ICloneable)enumerator.Current).Clone();
               newCollection.Add(t);
            }

            base.InsertRange(index, newCollection);
            foreach (T item in newCollection)
            {
               AddPropertyChangedEvent(item);
            }
         }
         else
         {
            base.InsertRange(index, collection);

            foreach (T item in collection)
            {
               AddPropertyChangedEvent(item);
            }
         }

         this.TryUpdateRange();
      }

      /// <summary>
      /// The index is found before removal so Removing and ItemDeleted can report it; base.Remove
      /// then drops the first equal element, the same one IndexOf found. An absent item returns
      /// false with no event.
      /// </summary>
      public new virtual Boolean Remove(T item)
      {
         Int32 index = base.IndexOf(item);

         if (index >= 0 && index < Count)
         {
            RemovePropertyChangedEvent(item);
            this.OnRemoving(index);
            Boolean flag = base.Remove(item);

            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));

            return flag;
         }
         else
         {
            return false;
         }
      }

      /// <summary>
      /// An empty list returns quietly; any other out-of-range index throws from the indexer before
      /// anything changes.
      /// </summary>
      public new virtual void RemoveAt(Int32 index)
      {
         if (this.Count == 0) return;
         RemovePropertyChangedEvent(this[index]);
         this.OnRemoving(index);
         base.RemoveAt(index);
         OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
      }

      /// <summary>
      /// Removing is raised for each index while all the items are still in place. The base then
      /// removes them together, and a single Reset replaces per-item ItemDeleted events.
      /// </summary>
      public new virtual void RemoveRange(Int32 index, Int32 count)
      {
         for (Int32 i = index; i < index + count; i++)
         {
            this.RemovePropertyChangedEvent(this[i]);
            this.OnRemoving(i);
         }

         base.RemoveRange(index, count);
         OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
      }

      public void ResetBindings()
      {
         OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
      }

      public void Sort(String propertyName, ListSortDirection direction)
      {
         // The lookup ignores case; an unknown name leaves both the list and the sort state
         // unchanged.
         MemberDescriptor memberDescriptor = PropertyItemCollection.Find(propertyName, true);

         if (null != memberDescriptor)
         {
            ApplySort((PropertyDescriptor)memberDescriptor, direction);
         }
      }

      public void Sort(PropertyDescriptor property, ListSortDirection direction)
      {
         ApplySort(property, direction);
      }

      /// <summary>
      /// The property and direction are stored both here and on the comparer, which is created on
      /// the first sort, so later inserts and GetSortedIndex use the same ordering. List.Sort is
      /// not stable, so items that compare equal may change their relative order; the Reset tells
      /// bound views to reread everything.
      /// </summary>
      public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
      {
        if (Comparer == null)
        {
          Comparer = new RealTimeComparer<T>();
        }

        Comparer.PropertyDescriptor = _sortProperty = property;
        Comparer.Direction = _sortDirection = direction;
        
        base.Sort(Comparer);
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
      }

      /// <summary>
      /// Removing the sort keeps the items in their current order.
      /// </summary>
      public void RemoveSort()
      {
         _sortProperty = null;
      }

      /// <summary>
      /// Subscribes by the item's runtime type, not by T. It uses one lazily created delegate that
      /// RemovePropertyChangedEvent also uses to unsubscribe.
      /// </summary>
      protected void AddPropertyChangedEvent(T item)
      {
         if (item is INotifyPropertyChanged)
         {
            if (_propertyChangedEventHandler == null)
               _propertyChangedEventHandler = ChildPropertyChanged;
            ((INotifyPropertyChanged)item).PropertyChanged += _propertyChangedEventHandler;
         }
      }

      protected void RemovePropertyChangedEvent(T item)
      {
         if ((item as INotifyPropertyChanged) != null)
         {
            if (_propertyChangedEventHandler == null)
               _propertyChangedEventHandler = ChildPropertyChanged;
            (item as INotifyPropertyChanged).PropertyChanged -= _propertyChangedEventHandler;
         }
      }

      /// <summary>
      /// Shared delegate for ChildPropertyChanged, excluded from serialization.
      /// </summary>
      [NonSerialized]
      private PropertyChangedEventHandler _propertyChangedEventHandler = null;

      protected virtual void OnListChanged(ListChangedEventArgs e)
      {
         if (_raiseListChangedEvents)
         {
            if (ListChanged != null)
            {
               ListChanged(this, e);
            }
         }
      }

      protected virtual void OnRemoving(int index)
      {
         if (_raiseListChangedEvents)
         {
            if (Removing != null)
            {
               Removing(this, new RemovingEventArgs(index));
            }
         }
      }

      /// <summary>
      /// Runs after the base constructor, so items passed to the collection constructor get
      /// subscribed. The check is on T, so a T without INotifyPropertyChanged leaves item events
      /// off for the life of the list.
      /// </summary>
      private void Initialize()
      {
         if (typeof(INotifyPropertyChanged).IsAssignableFrom(typeof(T)))
         {
            _raiseItemChangedEvents = true;
            foreach (T item in this)
            {
               AddPropertyChangedEvent(item);
            }
         }
      }

      /// <summary>
      /// Turns one item's PropertyChanged into a ListChanged event. A null sender or an empty
      /// property name is treated as a wholesale change and becomes a Reset.
      /// </summary>
      private void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (!RaiseListChangedEvents) return;
         if (!RaisesItemChangedEvents) return;

         if (sender == null || e == null || String.IsNullOrEmpty(e.PropertyName))
         {
            ResetBindings();
            return;
         }

         T item;
         try
         {
            item = (T)sender;
         }
         catch (InvalidCastException)
         {
            ResetBindings();
            return;
         }

         // The cached index is used only when the element there still equals the sender. Otherwise
         // a fresh IndexOf result is stored, which may be -1.
         Int32 index;
         if (_lastChangedIndex >= 0 && _lastChangedIndex < Count
            && null != this[_lastChangedIndex]
            && this[_lastChangedIndex].Equals(item))
         {
            index = _lastChangedIndex;
         }
         else
         {
            index = base.IndexOf(item);
            _lastChangedIndex = index;
         }

         // A sender that is no longer in the list is unsubscribed, and a Reset is raised.
         if (-1 == index)
         {
            RemovePropertyChangedEvent(item);
            ResetBindings();
            return;
         }

         // A change to the sort property may move the item, so it takes the reorder path instead
         // of a plain ItemChanged.
         if (null != _sortProperty && _sortProperty.Name.Equals(e.PropertyName))
         {
            OnSortedItemChanged(index);
            return;
         }

         // A name that T does not expose as a property raises nothing.
         PropertyDescriptor pd = PropertyItemCollection.Find(e.PropertyName, true);
         if (null == pd)
            return;
         
         OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index, pd));
      }

      /// <summary>
      /// Checks only the two neighbours: the item is reordered when the previous item compares at
      /// or after it, or the next item compares at or before it. With a comparer returning key
      /// differences and keys [1,3,5], changing 3 to 6 gives Compare(5,6) &lt; 0, so it moves;
      /// changing it to 4 passes both checks and stays.
      /// </summary>
      private Boolean NeedReorderItem(Int32 index)
      {
         Int32 prevIndex = index - 1;
         Int32 nextIndex = index + 1;
         Int32 result = 0;

         if (prevIndex >= 0)
         {
            result = Comparer.Compare(this[prevIndex], this[index]);

            if (result >= 0)
            {
               return true;
            }
         }

         if (nextIndex < Count)
         {
            result = Comparer.Compare(this[nextIndex], this[index]);

            if (result <= 0)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Moves the item as a delete at its old index followed by an add at the binary-search
      /// position among the remaining items, so bound views see two events. Its PropertyChanged
      /// subscription is kept, since the same item goes back in.
      /// </summary>
      private void OnSortedItemChanged(Int32 index)
      {
         T item = this[index];
         if (null == item)
            return;

         Int32 newIndex;
         if (null == Comparer)
            return;

        if (NeedReorderItem(index))
        {
          OnRemoving(index);
          base.RemoveAt(index);
          OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));

          newIndex = GetSortedIndex(item);
          base.Insert(newIndex, item);
          OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, newIndex));
        }
        else
        {
          OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index, _sortProperty));
        }
      }

      /// <summary>
      /// GetSortedIndex returns Count for an item that belongs at the end and -1 when there is no
      /// comparer; both cases append.
      /// </summary>
      private Int32 AddSortedItem(T item)
      {
         Int32 index = GetSortedIndex(item);

         if (index >= 0 && index < Count)
         {
            base.Insert(index, item);
         }
         else
         {
            base.Add(item);
            index = Count - 1;
         }

         return index;
      }

      /// <summary>
      /// When no equal element exists, BinarySearch returns the complement of the insertion point:
      /// for keys [1,3,5] and 4 it returns ~2, which is -3, and ~ turns that back into 2. When an
      /// equal element exists, its index is used, so the new item goes just before that match.
      /// </summary>
      private Int32 GetSortedIndex(T item)
      {
         if (null == Comparer)
            return -1;

         Int32 index = base.BinarySearch(item, Comparer);
         if (index < 0)
         {
            index = ~index;
         }

         return index;
      }

      /// <summary>
      /// Re-sorts with the stored settings when sorted, otherwise raises Reset. Any exception from
      /// sorting or from ListChanged handlers is caught and discarded, so the calling range method
      /// returns normally with its items already added.
      /// </summary>
      private void TryUpdateRange()
      {
         try
         {
            if (_sortProperty != null)
            {
               ApplySort(_sortProperty, _sortDirection);
               return;
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
         }
         catch { }
      }

      /// <summary>
      /// Returns a fresh T without adding it to the list; AllowNew reports false.
      /// </summary>
      Object IBindingList.AddNew()
      {
         // avoid CreateInstance for Value Types where default(T) == new T()
         T item = typeof(T).IsValueType ? default(T) : Activator.CreateInstance<T>();
         return item != null ? item : default(T);
      }

      void IBindingList.AddIndex(PropertyDescriptor property)
      {
      }

      /// <summary>
      /// SupportsSearching is false, and every key reports not found.
      /// </summary>
      Int32 IBindingList.Find(PropertyDescriptor property, Object key)
      {
         return -1;
      }

      void IBindingList.RemoveIndex(PropertyDescriptor property)
      {
      }
   }
}
