/*
 * Adapts one static ConfigValue<T> property for ConfigHandler: it gives the property's name and T,
 * reads the value for export and writes it on reset or import. Imported values arrive as untyped
 * objects and are converted to T, element by element for array types. Every write in this class
 * goes through the SetValue override, which drops writes when CanWrite is false.
 */
using System;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.Configuration
{
    internal sealed class ConfigProperty<T> : StaticPropertyAccessor<ConfigValue<T>>, IConfigProperty
    {
        private readonly bool _ExportIgnore;

        public string Name { get { return PropertyInfo.Name; } }

        public ConfigProperty(PropertyInfo propertyInfo) : base(propertyInfo)
        {
            _ExportIgnore=propertyInfo.GetCustomAttributes(false).OfType<ExportIgnoreAttribute>().Any();
        }

        void IConfigProperty.Reset()
        {
            SetValue(ConfigValue<T>.Default);
        }

        Type IConfigProperty.GetPropertyType()
        {
            return typeof(T);
        }

        IConfigValue IConfigProperty.GetValue()
        {
            // Returning Default makes ExportTree skip ignored properties, while import still
            // writes them through SetValue(object).
            return _ExportIgnore ? ConfigValue<T>.Default : GetValue();
        }

        void IConfigProperty.SetValue(object value)
        {
            if (value!=null)
            {
                Type targetType=typeof(T);
                Type valueType=value.GetType();
                // An array target needs an array value. A new array of the element type is filled
                // with each element passed through ConvertEx.ChangeType. Example: T as string[]
                // and an object[] of two items from PropertyItem.Value give a two-element string[]
                // flagged non-default.
                if (targetType.IsArray && targetType.HasElementType)
                {
                    Type targetElementType=targetType.GetElementType();
                    if (valueType.IsArray)
                    {
                        Array valueArray=(Array)value;
                        int length=valueArray.Length;
                        Array targetArray=Array.CreateInstance(targetElementType, length);
                        int index=0;
                        foreach(object element in valueArray)
                        {
                            // ReSharper disable once AssignNullToNotNullAttribute
                            targetArray.SetValue(FrameworkCore.ConvertEx.ChangeType(element, targetElementType), index++);
                        }
                        SetValue(new ConfigValue<T>((T)(object)targetArray, false));
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Value for the property of '{0}' type is expected to be an array", targetType.FullName));
                    }
                }
                else if (valueType.IsArray)
                {
                    throw new ArgumentException(string.Format("Value for the property of '{0}' type is expected to be a non-array", targetType.FullName));
                }
                else
                {
                    SetValue(new ConfigValue<T>((T)(object)FrameworkCore.ConvertEx.ChangeType(value, targetType), false));
                }
            }
            else
            {
                // A null value resets the property to its default.
                SetValue(ConfigValue<T>.Default);
            }
        }

        /// <summary>
        /// When CanWrite is false the write is silently skipped, so Reset and import leave such
        /// properties unchanged.
        /// </summary>
        protected override void SetValue(ConfigValue<T> objValue)
        {
            if (CanWrite)
            {
                base.SetValue(objValue);
            }
        }
    }

}
