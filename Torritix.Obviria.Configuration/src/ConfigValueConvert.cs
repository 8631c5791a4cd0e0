using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.Configuration
{
    ///<summary>Encapsulates a pair of methods: ConfigValue<T> to T value extraction and T value to ConfigValue<T> creation.</summary>
    public static class ConfigValueConvert
    {
        ///<summary>Creates ConfigValue<T> structure from the specified value and returns is converted to an object despite that the actual type is ConfigValue<T>.</summary>
        ///<param name="value">Value of any type.</param>
        ///<returns>Object containing an instance of ConfigValue<T> structure where T is the same as the type of the specified value.</returns>
        public static object FromSimple(object value)
        {
            if (value==null)
            {
                throw new ArgumentNullException("value");
            }
            return FromSimple(value.GetType(), value);
        }

        ///<summary>Creates ConfigValue<T> structure from the specified value and returns is converted to an object despite that the actual type is ConfigValue<T>.</summary>
        ///<param name="valueType">T type.</param>
        ///<param name="value">The value of the specified type.</param>
        ///<returns>Object containing an instance of ConfigValue<T> structure where T is the same as the type of the specified value.</returns>
        public static object FromSimple(Type valueType, object value)
        {
            Func<object, object> createConfigValue;
            lock (_TypeToCreateMap)
            {
                if (!_TypeToCreateMap.TryGetValue(valueType, out createConfigValue))
                {
                    // Looks up the non-public (T, bool?) constructor. The cache is a plain Dictionary,
                    // so all access to it is done under a lock.
                    ConstructorInfo configValueContructorInfo=typeof(ConfigValue<>).MakeGenericType(valueType).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new []{valueType, typeof(bool?)}, null);
                    ParameterExpression parameterExpression=Expression.Parameter(typeof(object), "Value");
                    // The compiled delegate unboxes or casts the object to T and boxes the result. The
                    // null flag marks the value as neither default nor explicitly custom.
                    _TypeToCreateMap.Add(valueType, createConfigValue=Expression.Lambda<Func< object, object>>
                        (
                            Expression.Convert
                                (
                                    Expression.New
                                        (
                                            configValueContructorInfo,
                                            Expression.Convert(parameterExpression, valueType),
                                            Expression.Constant(null, typeof(bool?))
                                        ),
                                    typeof(object)
                                ),
                            parameterExpression
                        ).Compile()
                      );
                }
            }
            return createConfigValue(value);
        }

        ///<summary>Extracts the simple value from the ConfigValue<T> structure.</summary>
        ///<param name="configValue">Instance of ConfigValue<T> struct that has usually been boxed into an object.</param>
        ///<returns>Simple value.</returns>
        public static object ToSimple(object configValue)
        {
            if (configValue is IConfigValue configValueObj)
            {
                return configValueObj.Value;
            }
            throw new ArgumentException("Value expected to be of ConfigValue<T> type", "configValue");
        }

        private static readonly Dictionary<Type, Func<object, object>> _TypeToCreateMap=new Dictionary<Type, Func<object, object>>();
    }
}
