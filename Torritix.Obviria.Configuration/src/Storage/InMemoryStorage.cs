using System;
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Stores properties as a set of named values in a memory.
    /// </summary>
    public sealed class InMemoryStorage : ConfigStorage
    {
        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override Boolean CanStore<T>()
        {
            // Values are held as objects, so every type is accepted.
            return true;
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override Boolean DoTryGetValue<T>(String fullKey, out T value)
        {
            lock (_Map)
                return FrameworkCore.ObjectExtension.System_Collections_Generic_IDictionary.TryGetValue<String, Object, T>(_Map, fullKey, out value);
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override void DoSet<T>(String fullKey, T value)
        {
            lock (_Map)
                _Map[fullKey] = value;
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override void DoRemove(String fullKey)
        {
            lock (_Map)
                _Map.Remove(fullKey);
        }

        private readonly Dictionary<String, Object> _Map = new Dictionary<String, Object>();
    }
}
