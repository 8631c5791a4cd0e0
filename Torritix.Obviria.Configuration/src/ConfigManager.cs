using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration
{
    ///<summary>Manages the statically exposed ConfigValue<T> fields and properies present in a class decorated with <see cref="Configure"/>.</summary>
    public static class ConfigManager
    {
        ///<summary>Retrieves the config handler that provides access to config values specified in the given container type.</summary>
        ///<param name="containerType">Container type (class).</param>
        ///<param name="nameOverride">Specifies the name of the node under which all values are stored.  By default, container type name is used as a config node name.</param>
        ///<remarks>If the config handler was not configured before calling this method then default config handler will be used.
        ///Consider <see cref="Configure"/> method to configure the config handler.</remarks>
        public static ConfigHandler GetHandler(Type containerType, string nameOverride=null)
        {
            // Walks outward through declaring types until a configured top container is found, so
            // nested classes inherit its selector and root-skip setting.
            Type curType=containerType;
            Type declaringType;
            do
            {
                if(_TypeToConfigHandlerInfoMap.TryGetValue(curType, out ConfigHandlerInfo configHandlerInfo))
                {
                    return new ConfigHandler(containerType, nameOverride, configHandlerInfo.SkipRootHandlerName, configHandlerInfo.ConfigSelector);
                }
                declaringType=curType.DeclaringType;
                curType=declaringType;
            } while(declaringType!=null);

            // An unconfigured type gets its own in-memory storage, so its values are never
            // persisted anywhere shared.
            return new ConfigHandler(containerType, nameOverride, true, new FirstReadLastWriteSelector(new InMemoryStorage()));
        }

        ///<summary>Configures the config handler for configuration of the given top container type (class).</summary>
        ///<param name="topContainerType">Highest level container type (class).</param>
        ///<param name="configSelector">Config selector.</param>
        ///<param name="skipRootHanlderName">When container contains nested container types, the name of the top container will be ignored during config value resolving.</param>
        ///<remarks>Nested config handlers will inherit all parameters of the current config handler (config selector, etc.) if the nested config handlers are not explicitly configured with <see cref="Configure"/> method.</remarks>
        public static void Configure(Type topContainerType, ConfigSelector configSelector, bool skipRootHanlderName=true)
        {
            TypeInfo topContainerTypeInfo=topContainerType.GetTypeInfo();
            // Abstract plus sealed at the type level is how a C# static class appears through
            // reflection.
            if (topContainerTypeInfo.IsAbstract && topContainerTypeInfo.IsSealed && !topContainerType.IsNested)
            {
                // A plain Dictionary is used, so configuring while handlers are being created on
                // other threads is not synchronized. Re-configuring replaces the earlier entry,
                // but it does not affect handlers that are already created.
                _TypeToConfigHandlerInfoMap[topContainerType]=new ConfigHandlerInfo(configSelector, skipRootHanlderName);
            }
            else
            {
                throw new ArgumentException("Top container type must be a not nested static class");
            }
        }

        ///<summary>Resets all the shared config values from the container class specified by the <see cref="containerType"/> attrubute to their default values.</summary>
        ///<param name="containerType">Container type (class).</param>
        ///<param name="recursively">Specifies if the method should be applied to the containers nod directly under the specified container node only, or recursively.</param>
        public static void ResetAll(Type containerType, bool recursively=true)
        {
            // Throws NullReferenceException when the type has no static ConfigHandler field,
            // because FindHandler returns null.
            FindHandler(containerType).ResetAll(recursively);
        }

        ///<summary>Exports the shared config values from the container class specified by the <see cref="containerType"/> attrubute according to the specified format.</summary>
        ///<param name="containerType">Container type (class).</param>
        ///<param name="configExporter">Config exporter of the specified format.</param>
        ///<param name="recursively">Specifies if the method should be applied to the containers nod directly under the specified container node only, or recursively.</param>
        public static void Export(Type containerType, ConfigExporter configExporter, bool recursively=true)
        {
            FindHandler(containerType).Export(configExporter, recursively);
        }

        ///<summary>Imports the shared config values defined in the container class specified by the <see cref="containerType"/> attrubute from the stream recognized by the specified config importer.</summary>
        ///<param name="containerType">Container type (class).</param>
        ///<param name="configImporter">Config importer of the given format.</param>
        ///<param name="recursively">Specifies if the method should be applied to the containers nod directly under the specified container node only, or recursively.</param>
        public static void Import(Type containerType, ConfigImporter configImporter, bool recursively=true)
        {
            FindHandler(containerType).Import(configImporter, recursively);
        }

        internal static ConfigHandler FindHandler(Type containerType)
        {
            // Reads the type's own static ConfigHandler field. Reading it triggers the type's
            // static initializer. A null result is cached too. More than one such field makes
            // SingleOrDefault throw.
            return _TypeToConfigHandlerMap.GetOrAdd
            (
                containerType,
                key =>
                {
                    FieldInfo handlerFieldInfo=key.GetTypeInfo().DeclaredFields.SingleOrDefault(field=>field.FieldType==typeof(ConfigHandler));
                    return (ConfigHandler)handlerFieldInfo?.GetValue(null);
                }
            );
        }

        private sealed class ConfigHandlerInfo
        {
            public ConfigSelector ConfigSelector { get; }
            public bool SkipRootHandlerName { get; }

            public ConfigHandlerInfo(ConfigSelector configSelector, bool skipRootHandlerName)
            {
                ConfigSelector=configSelector;
                SkipRootHandlerName=skipRootHandlerName;
            }
        }

        private static readonly Dictionary<Type, ConfigHandlerInfo> _TypeToConfigHandlerInfoMap=new Dictionary<Type, ConfigHandlerInfo>();
        private static readonly ConcurrentDictionary<Type, ConfigHandler> _TypeToConfigHandlerMap=new ConcurrentDictionary<Type, ConfigHandler>();
    }
}
