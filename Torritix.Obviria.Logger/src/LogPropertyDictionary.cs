using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.Logger
{
    public interface ILogPropertyDictionary : IEnumerable<KeyValuePair<string, object>>
    {
    }

    /// <summary>
    /// Named values carried by a LoggingEvent. A value may itself be a LogPropertyDictionary.
    /// </summary>
    public class LogPropertyDictionary : ILogPropertyDictionary
    {
        private readonly Dictionary<string, object> _Items = new Dictionary<string, object>();

        /// <summary>
        /// Null when the key is absent; setting adds or replaces the value.
        /// </summary>
        public object this[string key]
        {
            get { return _Items.TryGetValue(key, out var value) ? value : null; }
            set { _Items[key] = value; }
        }

        /// <summary>
        /// Throws ArgumentException when the key is already present.
        /// </summary>
        public void Add(string key, object value)
        {
            _Items.Add(key, value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
