/*
 * Maps language values to known Language instances. Each public static Language field is found by
 * reflection and placed in a lookup keyed by its LanguageValue, and Create or TryCreate resolve a
 * value through that map. Equality and hashing use only the value, not the display name.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "Language")]
    public struct Language
    {
        /// <summary>
        /// Must stay declared before the map field. Static initializers run in textual order, so
        /// the reflection read would otherwise see this field before it is assigned.
        /// </summary>
        public static readonly Language English = new Language(new LanguageValue("en"), "English");

        /// <summary>
        /// Currently holds one entry, English keyed by "en". Any further public static Language
        /// field joins the map automatically, and two fields with the same value make ToDictionary
        /// throw during type initialization.
        /// </summary>
        private static readonly Dictionary<LanguageValue, Language> _LanguageValueToLanguageMap = typeof(Language)
            .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Where(item => item.FieldType == typeof(Language))
            .Select(item => item.GetValue(null))
            .Cast<Language>()
            .ToDictionary(item => item.Value, item => item);

        private LanguageValue _Value;
        private string _Name;

        [DataMember(Name = "Value")]
        public LanguageValue Value
        {
            get { return _Value; }
            private set { _Value = value; }
        }

        [DataMember(Name = "Name")]
        public string Name
        {
            get { return _Name; }
            private set { _Name = value; }
        }

        private Language(LanguageValue value, string name)
            : this()
        {
            _Value = value;
            _Name = name;
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        /// <summary>
        /// Compares only Value, so two instances with the same value but different names are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Language? value = obj as Language?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        /// <summary>
        /// Returns the tag text through LanguageValue's implicit string conversion, for example
        /// "en" for English.
        /// </summary>
        public override string ToString()
        {
            return _Value;
        }

        public static bool operator ==(Language left, Language right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(Language left, Language right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Throws ArgumentException for a value with no mapped Language, for example "fr" while
        /// only English is defined.
        /// </summary>
        public static Language Create(LanguageValue languageValue)
        {
            Language result;
            if (TryCreate(languageValue, out result))
            {
                return result;
            }

            throw new ArgumentException(string.Format("Unable to map component type value '{0}' to a Language", languageValue));
        }

        /// <summary>
        /// On a miss, this returns false and sets language to default(Language).
        /// </summary>
        public static bool TryCreate(LanguageValue languageValue, out Language language)
        {
            return _LanguageValueToLanguageMap.TryGetValue(languageValue, out language);
        }
    }
}
