using System;
using System.Diagnostics;

namespace Torritix.Obviria.Configuration
{
    ///<summary>Encapsulates a Value and a boolean flag indicating if this value is the same as the default value.</summary>
    ///<typeparam name="T">Type of the Value.</typeparam>
    [DebuggerDisplay(@"{_Value}:({(_IsDefault != true) ? ValueGist.Custom : ValueGist.Default})")]
    public struct ConfigValue<T> : IConfigValue
    {
        ///<summary>Instance of the structure whose Value is the same as the T type default value.</summary>
        public static readonly ConfigValue<T> Default=new ConfigValue<T>(default(T), true);

        /// <summary>
        /// Exposes the value boxed so that non-generic code can read it.
        /// </summary>
        object IConfigValue.Value { get { return _Value; } }
        /// <summary>
        /// Null means unknown origin, as produced by the implicit conversion from T.
        /// </summary>
        bool? IConfigValue.IsDefault { get { return _IsDefault; } }

        private readonly T _Value;
        private readonly bool? _IsDefault;

        internal ConfigValue(T value, bool? isDefault)
        {
            _Value=value;
            _IsDefault=isDefault;
        }

        ///<summary>Returns the hash code for this structure.</summary>
        ///<returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Ignores IsDefault, which keeps it consistent with Equals.
            return _Value==null ? 0 : _Value.GetHashCode();
        }

        ///<summary>Returns a value indicating whether this instance is equal to a specified object.</summary>
        ///<param name="obj">An object to compare with this instance.</param>
        ///<returns>true if obj is an instance of ConfigValue<T> and equals the value of this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            ConfigValue<T>? configValue=obj as ConfigValue<T>?;
            // Compares only the values. Two instances that differ only in their IsDefault flag are
            // equal.
            return configValue!=null && object.Equals(_Value, configValue.Value._Value);
        }

        ///<summary>Converts the value of this instance to its equivalent string representation.</summary>
        ///<returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            // Returns an empty string when the value is null.
            return _Value==null ? string.Empty : _Value.ToString();
        }

        ///<summary>Extracts Value from the ConfigValue<T> structure and returns it with casting to the <see cref="T"/> type.</summary>
        ///<param name="configValue">ConfigValue<T> instance.</param>
        ///<returns>The value of the type <see cref="T"/></returns>
        ///<remarks>IsDefault flag is dropped.</remarks>
        public static implicit operator T(ConfigValue<T> configValue)
        {
            return configValue._Value;
        }

        ///<summary>Initializes a new instance of ConfigValue<T> structure with the specified value and a null IsDefault flag.</summary>
        ///<param name="value">Value to initialize the Value field.</param>
        ///<returns>New instance of ConfigValue<T> structure.</returns>
        public static implicit operator ConfigValue<T>(T value)
        {
            // A plain T assignment carries a null flag. Export then treats it as custom.
            return new ConfigValue<T>(value, default(bool?));
        }
    }
}
