using System;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.Configuration.Selector
{
    ///<summary>Base class for config selectors.  Config selector determines how requested config values are resolved and returned, and how config values are saved (or not) during config value Set operation.</summary>
    public abstract class ConfigSelector
    {
        ///<summary>List of config storages.</summary>
        public ConfigStorage[] ConfigStorageArray { get; }

        internal ConfigSelector(params ConfigStorage[] configStorageArray)
        {
            // Stored as passed. FirstReadLastWriteSelector requires at least one storage.
            ConfigStorageArray=configStorageArray;
        }

        internal abstract ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue);
        internal abstract void Set<T>(string fullKey, ConfigValue<T> value);
    }
}
