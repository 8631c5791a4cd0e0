using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Maps each given key to its position, so that a switch can branch on keys that are not
    /// constants (for example types).
    /// </summary>
    public sealed class CaseMap<T>
    {
        private readonly Dictionary<T, int> _Map = new Dictionary<T, int>();

        public CaseMap(params T[] cases)
        {
            for (int index = 0; index < cases.Length; index++)
            {
                _Map.Add(cases[index], index);
            }
        }

        /// <summary>
        /// The position of the key among the constructor arguments, or -1 when it is not there.
        /// </summary>
        public int this[T key]
        {
            get { return _Map.TryGetValue(key, out int index) ? index : -1; }
        }
    }
}
