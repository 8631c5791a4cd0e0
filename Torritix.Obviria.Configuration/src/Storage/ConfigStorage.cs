using System;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Base for setting stores. Set stores a value only when it differs from the default, and
    /// otherwise deletes it.
    /// </summary>
    public abstract class ConfigStorage
    {
        #region Common Internal Methods

        protected abstract bool CanStore<T>();
        protected abstract bool DoTryGetValue<T>(string fullKey, out T value);
        protected abstract void DoRemove(string fullKey);
        protected abstract void DoSet<T>(string fullKey, T value);

        #endregion

        /// <summary>
        /// Prevents a default instance of the <see cref="ConfigStorage"/> class from being created.
        /// </summary>
        internal ConfigStorage()
        {
        }

        /// <summary>
        /// Attempts to retrieve a stored value specified by a key
        /// </summary>
        /// <typeparam name="T">The type of the value to be retrieved.</typeparam>
        /// <param name="fullKey">The sunk key the value is expected to be stored under.</param>
        /// <param name="value">
        /// When this method returns, if a value has been found in the storage, contains the value;
        /// otherwise <c>default(<typeparamref name="T"/>)</c>.
        /// </param>
        /// <returns><c>true</c> if stored value found in the storage otherwise <c>false</c>.</returns>
        internal bool TryGetValue<T>(string fullKey, out T value)
        {
            return DoTryGetValue(fullKey, out value);
        }

        /// <summary>
        /// Stores the specified value identified by the given sunk key.
        /// </summary>
        /// <typeparam name="T">The type of the value to be stored.</typeparam>
        /// <param name="fullKey">The sunk key to which the key must be stored.</param>
        /// <param name="value">The value to be stored.</param>
        internal void Set<T>(String fullKey, ConfigValue<T> value)
        {
            if (CanStore<T>())
            {
                // If IsDefault is null the value is treated as non-default and written.
                if (!((IConfigValue)value).IsDefault ?? true)
                {
                    DoSet(fullKey, (T)value);
                }
                else
                {
                    // Removing the value which is now default
                    DoRemove(fullKey);
                }
            }
            else
            {
                // Checked before any write or delete, so an unsupported type leaves the storage
                // unchanged.
                throw new ArgumentException(string.Format("Unable to store '{0}' type in the '{1}'", typeof(T).FullName, GetType().Name));
            }
        }
    }
}
