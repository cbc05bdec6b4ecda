/*
 * A set of observers that can be notified all at once.
 */
using System;

namespace Com.Lego.Flipper.Windows.Util
{
    public interface IObserverableHelper<T>
    {
        void Add(T observer);
        void Remove(T observer);
        void Notify(Action<T> action);
    }
}
