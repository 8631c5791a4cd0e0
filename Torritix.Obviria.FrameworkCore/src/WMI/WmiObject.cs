using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Base of the typed wrappers: one instance of a WMI class, read through ManagementProvider.
    /// A property is read when it is asked for; a property that is not set reads as its type's
    /// default, and its Is...Null flag is true.
    /// </summary>
    public abstract class WmiObject
    {
        private readonly IManagementInstance _Instance;

        protected WmiObject(string scope, string className, IManagementInstance instance)
        {
            OriginatingNamespace = scope;
            ManagementClassName = className;
            _Instance = instance;
        }

        public string OriginatingNamespace { get; }

        public string ManagementClassName { get; }

        protected static IEnumerable<IManagementInstance> Query(string scope, string className)
        {
            return ManagementProvider.Current.GetInstances(scope, className);
        }

        protected T Get<T>([CallerMemberName] string propertyName = null)
        {
            return To<T>(_Instance[propertyName]);
        }

        /// <summary>
        /// For the flag "Is{Property}Null": whether that property is not set.
        /// </summary>
        protected bool IsNull([CallerMemberName] string flagName = null)
        {
            return _Instance[flagName.Substring(2, flagName.Length - 6)] == null;
        }

        protected IDictionary<string, object> Invoke(string methodName, IDictionary<string, object> inParameters = null)
        {
            return _Instance.InvokeMethod(methodName, inParameters ?? new Dictionary<string, object>());
        }

        /// <summary>
        /// An out-parameter (or ReturnValue) of a method's result; default when it is missing.
        /// </summary>
        internal static T Out<T>(IDictionary<string, object> result, string name)
        {
            return result.TryGetValue(name, out object value) ? To<T>(value) : default(T);
        }

        /// <summary>
        /// Converts a value as WMI or the stand-in gives it: dates come as WMI datetime text
        /// (yyyyMMddHHmmss.ffffff and the offset from UTC in minutes), a list may come as
        /// comma-separated text, the rest converts through ConvertEx.
        /// </summary>
        internal static T To<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (value is T typed)
            {
                return typed;
            }
            if (typeof(T) == typeof(DateTime))
            {
                string text = (string)value;
                DateTime utc = DateTime.ParseExact(text.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                return (T)(object)utc.AddMinutes(-int.Parse(text.Substring(21), CultureInfo.InvariantCulture)).ToLocalTime();
            }
            if (typeof(T).IsArray && value is string list)
            {
                Type elementType = typeof(T).GetElementType();
                object[] items = list.Split(',').Select(item => ConvertEx.ChangeType(item.Trim(), elementType)).ToArray();
                Array array = Array.CreateInstance(elementType, items.Length);
                Array.Copy(items, array, items.Length);
                return (T)(object)array;
            }
            return (T)ConvertEx.ChangeType(value, typeof(T));
        }
    }
}
