/*
 * Holds a component type code string as a distinct type, convertible to and from string; two
 * values are equal when their strings match by ordinal, case-sensitive comparison, so "Bios" and
 * "BIOS" differ.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The catalog's code of a component type, for example "BIOS" or "DRVR".
    /// </summary>
    [Serializable]
    [DataContract(Name = "ComponentTypeValue")]
    public struct ComponentTypeValue
    {
        [DataMember(Name = "Value")]
        private string _Value;

        /// <summary>
        /// Throws on null here, though default(ComponentTypeValue) and deserialized instances are
        /// made without this constructor and can carry a null code.
        /// </summary>
        public ComponentTypeValue(string value)
        {
            _Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Returns 0 for a null code, so such instances hash without a NullReferenceException.
        /// </summary>
        public override int GetHashCode()
        {
            return _Value == null ? 0 : _Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ComponentTypeValue? value = obj as ComponentTypeValue?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        public override string ToString()
        {
            return _Value;
        }

        /// <summary>
        /// Yields null for a default instance.
        /// </summary>
        public static implicit operator string(ComponentTypeValue componentTypeValue)
        {
            return componentTypeValue._Value;
        }

        public static explicit operator ComponentTypeValue(string value)
        {
            return new ComponentTypeValue(value);
        }

        public static bool operator ==(ComponentTypeValue left, ComponentTypeValue right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ComponentTypeValue left, ComponentTypeValue right)
        {
            return !left.Equals(right);
        }
    }
}
