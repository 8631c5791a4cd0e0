/*
 * Names the extended parameter keys and checks dictionary entries against a fixed key-to-type
 * table. A caller gets a value only when its key is known and its runtime type matches exactly.
 * The public helpers treat a null dictionary as empty instead of throwing.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class ExtendedParameters
    {
        public const string BIOS_PASSWORD_BLOB = "BIOS_PASSWORD_BLOB";
        public const string BIOS_PASSWORD_ENCRYPTION_KEY = "BIOS_PASSWORD_ENCRYPTION_KEY";
        public const string SUSPEND_BITLOCKER = "SUSPEND_BITLOCKER";
        public const string SUPPRESS_NOTIFICATION = "SUPPRESS_NOTIFICATION";
        /// <summary>
        /// Maps each known key to the exact runtime type its value must have; a key absent from
        /// this table is never valid.
        /// </summary>
        private static Dictionary<string, Type> _validParameters = new Dictionary<string, Type>()
        {
            {BIOS_PASSWORD_BLOB, typeof(string)},
            {BIOS_PASSWORD_ENCRYPTION_KEY, typeof(string)},
            {SUSPEND_BITLOCKER, typeof(bool)},
            {SUPPRESS_NOTIFICATION, typeof(bool)}
        };

        internal static bool IsValidParameter(string key, object value)
        {
            System.Type expectedType = null;
            if (!_validParameters.TryGetValue(key, out expectedType))
            {
                return false;
            }

            // Requires an exact type match, so an int stored under a bool key fails.
            return expectedType.Equals(value.GetType());
        }

        public static bool CheckExtendedParamsExists(Dictionary<string, object> extendedParameters)
        {
            return ((extendedParameters != null) && (extendedParameters.Count > 0));
        }

        /// <summary>
        /// Returns null when the dictionary is null, the key is missing, or the value fails
        /// validation. For example, SUSPEND_BITLOCKER mapped to the string "true" returns null,
        /// while the bool true returns the boxed bool.
        /// </summary>
        public static object GetValidExtendedParameter(string key, Dictionary<string, object> extendedParameters)
        {
            object result = null;

            if (extendedParameters != null && extendedParameters.TryGetValue(key, out result))
            {
                if (!ExtendedParameters.IsValidParameter(key, result))
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Never returns null: a null dictionary yields an empty list, so callers can iterate the
        /// result directly. Entries are not validated here.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> EnumerateExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            var result = (extendedParameters != null) ? extendedParameters.AsEnumerable() : null;
            if (result == null)
            {
                result = new List<KeyValuePair<string, object>>();
            }

            return result;
        }
    }
}
