/*
 * Holds a language tag such as "en" or "en-US", validated at construction and split into language
 * and country codes. Only the raw string is serialized. The codes are cached in private fields and
 * re-parsed on first access whenever they are null, as after deserialization. Equality, hashing
 * and string conversion all use the raw string.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "LanguageValue")]
    public struct LanguageValue
    {
        private const string FORMAT_ERROR_TEMPLATE = "Language value '{0}' does not match expected pattern - " +
            "2 lower case characters language code (ISO 639-1) with optional dash 2 upper case characters country code (ISO 3166-1 alpha-2)";

        /// <summary>
        /// The only data member. Though readonly, it is filled by the serializer, which leaves the
        /// two cached code fields null.
        /// </summary>
        [DataMember(Name = "Value")]
        private readonly string _Value;
        private string _LanguageCode;
        private string _CountryCode;

        /// <summary>
        /// Parsed lazily: a deserialized instance starts with null caches, and the first read of
        /// either code fills both. Because this is a struct, the cache fills only in the copy the
        /// getter runs on.
        /// </summary>
        public string LanguageCode
        {
            get
            {
                if (_LanguageCode == null)
                {
                    Parse(_Value, out _LanguageCode, out _CountryCode);
                }

                return _LanguageCode;
            }
        }

        public string CountryCode
        {
            get
            {
                if (_CountryCode == null)
                {
                    Parse(_Value, out _LanguageCode, out _CountryCode);
                }

                return _CountryCode;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException for malformed text before
        /// storing the value. Every instance built through this constructor therefore parses
        /// cleanly.
        /// </summary>
        public LanguageValue(string value)
            : this()
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            LanguageValue.Parse(value, out _LanguageCode, out _CountryCode);
            _Value = value;
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            LanguageValue? value = obj as LanguageValue?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        public override string ToString()
        {
            return _Value;
        }

        /// <summary>
        /// Validates and splits the tag. "en-US" gives language "en" and country "US", and "en"
        /// gives "en" with an empty country. "en-us", "EN" and "en-US-x" each throw
        /// ArgumentException.
        /// </summary>
        private static void Parse(string value, out string languageCode, out string countryCode)
        {
            // Country defaults to empty rather than null, which also stops the lazy getters from
            // parsing again for dash-free tags.
            countryCode = string.Empty;

            string[] values = value.Split('-');
            if (values.Length == 2)
            {
                if (!(from item in values[1] select char.IsUpper(item)).All(item => item))
                {
                    throw new ArgumentException(string.Format(FORMAT_ERROR_TEMPLATE, value));
                }

                countryCode = values[1];
            }
            else if (values.Length != 1)
            {
                throw new ArgumentException(string.Format(FORMAT_ERROR_TEMPLATE, value));
            }

            if (!(from item in values[0] select char.IsLower(item)).All(item => item))
            {
                throw new ArgumentException(string.Format(FORMAT_ERROR_TEMPLATE, value));
            }

            languageCode = values[0];
        }

        /// <summary>
        /// Converting to string is implicit and returns the raw tag, which is null for
        /// default(LanguageValue). Converting from string is explicit and can throw on a malformed
        /// tag.
        /// </summary>
        public static implicit operator string(LanguageValue languageValue)
        {
            return languageValue._Value;
        }

        public static explicit operator LanguageValue(string value)
        {
            return new LanguageValue(value);
        }

        public static bool operator ==(LanguageValue left, LanguageValue right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(LanguageValue left, LanguageValue right)
        {
            return !object.Equals(left, right);
        }
    }
}
