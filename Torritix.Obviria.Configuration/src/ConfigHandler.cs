/*
 * Links a static container class's ConfigValue<T> properties to a ConfigSelector and to export and
 * import streams. The constructor wraps each such property in a ConfigProperty<T> and builds two
 * backslash-delimited base keys from the chain of handlers that ConfigManager.FindHandler returns
 * for the enclosing types. Get and Set add the calling member's name to the short key and pass it
 * to the selector. Export and Import walk the same tree in the same shape: one scope per container
 * type name, its properties inside it, then nested handlers when recursive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.Configuration
{
    ///<summary>
    ///Handles the statically exposed ConfigValue<T> fields and properies present in a class decorated with <see cref="ConfigManager.Configure"/>.
    ///</summary>
    public sealed class ConfigHandler
    {
        internal ConfigHandler(Type containerType, string nameOverride, bool skipRootHanlderName, ConfigSelector configSelector)
        {
            _ContainerType=containerType;
            _NameOverride=nameOverride;
            // Only declared properties typed ConfigValue<X> are kept, each wrapped by reflection
            // in a ConfigProperty<X>. Other properties map to null and are filtered out below, and
            // fields are not scanned at all.
            _PropertyList=containerType.GetTypeInfo().DeclaredProperties.Select
                (
                    propertyInfo =>
                    {
                        Type genericConfigPropertyType=typeof(ConfigProperty<>);
                        Type propertyType=propertyInfo.PropertyType;
                        // IsGenericType is checked first because GetGenericTypeDefinition throws
                        // for a non-generic type.
                        if(propertyType.GetTypeInfo().IsGenericType && propertyType.GetGenericTypeDefinition()==typeof(ConfigValue<>))
                        {
                            Type innerType=propertyType.GenericTypeArguments[0];
                            IConfigProperty configProperty=(IConfigProperty)Activator.CreateInstance(genericConfigPropertyType.MakeGenericType(innerType), propertyInfo);
                            return configProperty;
                        }
                        return null;
                    }
                )
                .Where(configProperty => configProperty!=null).ToList();

            //1) make base key
            StringBuilder unabridgedKeyBuilder=new StringBuilder();
            StringBuilder keyBuilder=new StringBuilder();
            bool isRootHandler=true;
            // The sequence is this handler followed by the handlers for
            // containerType.DeclaringTypes(), then reversed, so this handler is visited last and
            // its name is appended after the others. The first visited handler counts as the root.
            // Keys are written only while still null, so a handler that already holds keys keeps
            // them. Example with skipRootHanlderName true and a chain visited as App then Net: the
            // unabridged keys are \App and \App\Net, and the short keys are empty and \Net.
            foreach
            (
                ConfigHandler curHandler in
                Enumerable.Repeat(this, 1).Concat(containerType.DeclaringTypes().Select(ConfigManager.FindHandler)).Reverse()
            )
            {
                //NOTE we use a name defined in GetHandler method of the ConfigManager class ONLY for the displayed key, not for the transform
                string curName=curHandler._NameOverride ?? curHandler._ContainerType.Name;
                unabridgedKeyBuilder.Append(CHAR_KEY_DELIMITER).Append(curName);
                if (curHandler._UnabridgedBaseKey==null)
                {
                    curHandler._UnabridgedBaseKey=unabridgedKeyBuilder.ToString();
                }
                // Only the root's name is ever dropped, and only from the short key. The
                // unabridged key keeps every name and appears in error messages.
                if (!isRootHandler || !skipRootHanlderName)
                {
                   keyBuilder.Append(CHAR_KEY_DELIMITER).Append(curName);
                }
                if(curHandler._BaseKey == null)
                {
                    curHandler._BaseKey = keyBuilder.ToString();
                }
                isRootHandler=false;
            }
            _ConfigSelector=configSelector;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a getter that passes no name
        /// is keyed by its own property name.
        /// </summary>
        public ConfigValue<T> Get<T>(T defaultValue, [CallerMemberName] string propertyName=null)
        {
            return Get<T>(()=>defaultValue, propertyName);
        }

        public ConfigValue<T> Get<T>(Func<T> getDefaultValue, [CallerMemberName]string propertyName=null)
        {
            // With FirstReadLastWriteSelector the first storage holding the key wins.
            // getDefaultValue is called only when no storage has the key.
            return _ConfigSelector.Get<T>(GetFullKey(propertyName), getDefaultValue);
        }

        public void Set<T>(ConfigValue<T> value, [CallerMemberName]string propertyName=null)
        {
            _ConfigSelector.Set<T>(GetFullKey(propertyName), value);
        }

        /// <summary>
        /// Reset writes ConfigValue&lt;T&gt;.Default, which ConfigProperty ignores for properties
        /// it cannot write. With recursively set, each nested handler from NestedHandlerList resets
        /// its own subtree.
        /// </summary>
        public void ResetAll(bool recursively)
        {
            _PropertyList.Execute(property=>property.Reset());
            if (recursively)
            {
                NestedHandlerList.Execute(handler=>handler.ResetAll(true));
            }
        }

        /// <summary>
        /// Finish is in a finally block, so the exporter is finished even when exporting a property
        /// throws.
        /// </summary>
        public void Export(ConfigExporter configExporter, bool recursively)
        {
            configExporter.Start();
            try
            {
                ExportTree(configExporter, recursively);
            }
            finally
            {
                configExporter.Finish();
            }
        }

        public void Import(ConfigImporter configImporter, bool recursively)
        {
            // The first item must be a ScopeItem, taken as this handler's opening scope; its name
            // and occurrence are not checked. The item after it is passed in so that ImportTree
            // starts inside the scope.
            if(configImporter.Read() is ScopeItem)    //open scope
            {
                ImportTree(configImporter.Read(), configImporter, recursively);
            }
            else
            {
                throw new InvalidFormatException(string.Format("ScopeItem was expected for '{0}' handler", _UnabridgedBaseKey));
            }
        }

        /// <summary>
        /// Name-to-property lookup for import, built from _PropertyList on first use and then
        /// cached.
        /// </summary>
        private Dictionary<string, IConfigProperty> PropertyMap
        {
            get
            {
                return _PropertyMap ?? (_PropertyMap=_PropertyList.ToDictionary(item=>item.Name, item=>item));
            }
        }

        private List<ConfigHandler> NestedHandlerList
        {
            get
            {
                // FindHandler gives null for a nested type with no ConfigHandler field, and that
                // type is dropped here. More than one such field makes SingleOrDefault throw.
                return _NestedHandlerList ?? (_NestedHandlerList=_ContainerType.GetTypeInfo().DeclaredNestedTypes
                    .Select(typeInfo=>typeInfo.AsType())
                    .Select(ConfigManager.FindHandler)
                    .Where(handler=>handler!=null)
                    .ToList());
            }
        }

        private Dictionary<string, ConfigHandler> NestedHandlerMap
        {
            get
            {
                // Keyed by container type Name, not the override, to match the scope names that
                // ExportTree writes.
                return _NestedHandlerMap ?? (_NestedHandlerMap=NestedHandlerList.ToDictionary(item=>item._ContainerType.Name, item=>item));
            }
        }

        private void ExportTree(ConfigExporter configExporter, bool recursively)
        {
            // The scope takes the type name, and ExitScope runs in finally so it is closed even if
            // a nested export throws.
            string containerName=_ContainerType.Name;
            configExporter.EnterScope(containerName);
            try
            {
                _PropertyList.Execute
                (
                    property =>
                    {
                        IConfigValue configValue=property.GetValue();
                        // A value passes when IsDefault is false or null; null comes from the
                        // implicit conversion from T. ExportIgnore properties report Default, so
                        // they are never written.
                        if(configValue.IsDefault!=true)
                        {
                            configExporter.Add(property.Name, property.GetPropertyType(), configValue.Value);
                        }
                    }
                );
                if (recursively)
                {
                    NestedHandlerList.Execute(handler=>handler.ExportTree(configExporter, true));
                }
            }
            finally
            {
                configExporter.ExitScope(containerName);
            }
        }

        /// <summary>
        /// Consumes items until this level's Ending scope or until Read returns null. A Beginning
        /// scope hands the following items to the nested handler with that name. That handler
        /// returns after its own Ending, so this loop resumes with the item after the nested scope.
        /// </summary>
        private void ImportTree(ImportItem importItem, ConfigImporter configImporter, bool recursively)
        {
            do
            {
                switch (importItem)
                {
                    case ScopeItem scopeItem:
                        switch (scopeItem.Occurence)
                        {
                            case ScopeOccurence.Beginning when recursively:
                                if (NestedHandlerMap.TryGetValue(scopeItem.Name, out ConfigHandler nestedHandler))
                                {
                                    nestedHandler.ImportTree(configImporter.Read(), configImporter, true);
                                }
                                else
                                {
                                    throw new InvalidFormatException(string.Format("Unable to find '{0}' sub-handler in '{1}' handler", scopeItem.Name, _UnabridgedBaseKey));
                                }
                                break;
                            case ScopeOccurence.Beginning:break;
                            // This handler's scope is closed, so control returns to the caller's
                            // loop.
                            case ScopeOccurence.Ending:return;
                            default:
                                throw new ArgumentOutOfRangeException("Occurence");
                        }
                        break;
                    case PropertyItem propertyItem:
                        // An unknown property name throws instead of being skipped. The value goes
                        // through ConfigProperty's conversion, where null resets the property.
                        if (PropertyMap.TryGetValue(propertyItem.Name, out IConfigProperty configProperty))
                        {
                            configProperty.SetValue(propertyItem.Value);
                        }
                        else
                        {
                            throw new InvalidFormatException(string.Format("Unable to find '{0}' property in '{1}' handler", propertyItem.Name, _UnabridgedBaseKey));
                        }
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Unexpected '{0}' import item", importItem.GetType().Name));
                }
                importItem=configImporter.Read();
            } while (importItem!=null);
        }

        /// <summary>
        /// Example: base key \Net and property Timeout give \Net\Timeout.
        /// </summary>
        private string GetFullKey(string lastKeyPart)
        {
            return string.Join(STRING_KEY_DELIMITER, _BaseKey, lastKeyPart);
        }

        /// <summary>
        /// Both hold the same backslash: the char is used for StringBuilder appends and the string
        /// for string.Join.
        /// </summary>
        internal const string STRING_KEY_DELIMITER="\\";
        internal const char CHAR_KEY_DELIMITER='\\';

        private readonly Type _ContainerType;
        private readonly string _NameOverride;
        /// <summary>
        /// May also be set by a nested handler's constructor while it is still null, as may
        /// _BaseKey.
        /// </summary>
        private string _UnabridgedBaseKey;
        private string _BaseKey;
        private readonly List<IConfigProperty> _PropertyList;
        private readonly ConfigSelector _ConfigSelector;
        private Dictionary<string, IConfigProperty> _PropertyMap;
        private List<ConfigHandler> _NestedHandlerList;
        private Dictionary<string, ConfigHandler> _NestedHandlerMap;
    }
}
