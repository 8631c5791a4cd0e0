using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Collections_Generic_IDictionary
    {
        /// <summary>
        /// Looks the key up and casts the found value to TResult (InvalidCastException when it is
        /// of another type).
        /// </summary>
        public static bool TryGetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, out TResult value)
        {
            if (dictionary.TryGetValue(key, out TValue found))
            {
                value = (TResult)(object)found;
                return true;
            }
            value = default(TResult);
            return false;
        }
    }
}
