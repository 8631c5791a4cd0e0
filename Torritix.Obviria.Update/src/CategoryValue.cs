/*
 * Wraps a category code string as its own type, convertible to and from string; equality is the
 * string's ordinal, case-sensitive comparison, so "au" does not equal "AU".
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The catalog's code of a device category, for example "AU" or "NI".
    /// </summary>
    [Serializable]
    [DataContract(Name = "CategoryValue")]
    public struct CategoryValue
    {
        [DataMember(Name = "Value")]
        private string _Value;

        /// <summary>
        /// Rejects a null code here, but default(CategoryValue) and deserialized instances are made
        /// without this constructor and can still hold null.
        /// </summary>
        public CategoryValue(string value)
        {
            _Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override int GetHashCode()
        {
            // The null check covers those instances: two null codes compare equal and both hash to
            // 0.
            return _Value == null ? 0 : _Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CategoryValue? value = obj as CategoryValue?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        public override string ToString()
        {
            return _Value;
        }

        /// <summary>
        /// The reverse conversion is explicit and throws ArgumentNullException on null through the
        /// constructor.
        /// </summary>
        public static implicit operator string(CategoryValue categoryValue)
        {
            return categoryValue._Value;
        }

        public static explicit operator CategoryValue(string value)
        {
            return new CategoryValue(value);
        }

        public static bool operator ==(CategoryValue left, CategoryValue right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CategoryValue left, CategoryValue right)
        {
            return !left.Equals(right);
        }
    }
}
