/*
 * Contracts for typed cloning, property access by name, a binding list that adds a Removing event,
 * and a subscriber addressed by service, topic and item that connects and disconnects.
 */
using System.Collections;
using System.ComponentModel;

namespace Broadcast.AddIn
{
    public interface ICloneable<T>
    {
        T Clone();
    }

    public interface IPropertyDescriptor
    {
        object this[string propertyName] { get; set; }
    }

    public interface IRealTimeBindingList : IBindingList, IList, ICollection, IEnumerable, IRaiseItemChangedEvents
    {
        event RemovingEventHandler Removing;
    }

    public interface ISubscriber
    {
        string Key { get; }
        string Service { get; }
        string Topic { get; }
        string Item { get; }
        bool Initialized { get; }

        void Connect(AESpcNET.BoolResponseCallback connectionCallback = null);
        void Disconnect();
    }
}
