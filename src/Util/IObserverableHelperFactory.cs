/*
 * Creates helpers that keep a set of observers and notify them.
 */
namespace Com.Lego.Flipper.Windows.Util
{
    public interface IObserverableHelperFactory
    {
        IObserverableHelper<T> Create<T>();
    }
}
