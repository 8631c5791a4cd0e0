using System;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.Configuration.Selector
{
    ///<summary>Config selector that has an ordered list of config storages.  During a Get operation, the config selector attempts to read the value from the config storages one by one until the value is found.  During the Set operation, the config selector writes the value to the last config storage only.</summary>
    public sealed class FirstReadLastWriteSelector : ConfigSelector
    {
        ///<summary>Creates new instance of the class using specified list of storages.</summary>
        ///<param name="configStorageArray">List of config storages.</param>
        public FirstReadLastWriteSelector(params ConfigStorage[] configStorageArray) : base(configStorageArray)
        {
        }

        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            // Storage order is priority: the first storage that has the key wins.
            foreach (ConfigStorage configStorage in ConfigStorageArray)
            {
                T value;
                if (configStorage.TryGetValue(fullKey, out value))
                {
                    return new ConfigValue<T>(value, false);
                }
            }
            // The default factory runs only on a miss and is never cached, so each miss calls it
            // again.
            return new ConfigValue<T>(getDefaultValue(), true);
        }

        internal override void Set<T>(string fullKey, ConfigValue<T> value)
        {
            // Throws IndexOutOfRangeException when no storages were given. The IsDefault flag is
            // passed to the storage along with the value.
            ConfigStorageArray[ConfigStorageArray.Length-1].Set(fullKey, value);
        }
    }
}
