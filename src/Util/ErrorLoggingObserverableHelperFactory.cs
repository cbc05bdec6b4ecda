/*
 * Creates observer sets that are safe to change from any thread. Notify calls every observer in
 * turn; an observer that throws is logged and the others still run.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Com.Lego.Flipper.Windows.Util
{
    public class ErrorLoggingObserverableHelperFactory : IObserverableHelperFactory
    {
        private readonly ILogger _logger;

        public ErrorLoggingObserverableHelperFactory(ILogger<ErrorLoggingObserverableHelperFactory> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each call returns a new, empty observer set that uses the factory's logger.
        /// </summary>
        public IObserverableHelper<T> Create<T>()
        {
            return new Helper<T>(_logger);
        }

        private class Helper<T> : IObserverableHelper<T>
        {
            private readonly ILogger _logger;
            /// <summary>
            /// Used as a concurrent set: only the keys matter, and every value is true. Adding the
            /// same observer twice keeps one entry, so it is notified once; equality follows T's
            /// Equals and GetHashCode.
            /// </summary>
            private readonly ConcurrentDictionary<T, bool> _observers = new ConcurrentDictionary<T, bool>();

            public Helper(ILogger logger)
            {
                _logger = logger;
            }

            public void Add(T observer)
            {
                // The indexer adds or overwrites, so a duplicate Add never throws.
                _observers[observer] = true;
            }

            public void Remove(T observer)
            {
                // Removing an observer that was never added does nothing.
                _observers.TryRemove(observer, out _);
            }

            public void Notify(Action<T> action)
            {
                // Keys is a snapshot of the dictionary. Observers added or removed while this loop
                // runs don't change the current round.
                foreach (var observer in _observers.Keys)
                {
                    try
                    {
                        action(observer);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed. The rest of the observers still
                        // run, and the caller of Notify never sees the error.
                        _logger.LogError(ex, "Error notifying observer");
                    }
                }
            }
        }
    }
}
