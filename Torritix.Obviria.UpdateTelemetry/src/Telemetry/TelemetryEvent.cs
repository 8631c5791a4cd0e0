using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// An event whose data are the application's name and version followed by the event's own
    /// fields. It is incomplete when any value is empty.
    /// </summary>
    public abstract class TelemetryEvent : ITelemetryEvent
    {
        private readonly List<KeyValuePair<string, string>> _Fields = new List<KeyValuePair<string, string>>();

        protected TelemetryEvent(string eventTag)
        {
            EventTag = eventTag;
        }

        public string EventTag { get; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public List<KeyValuePair<string, string>> EventData
        {
            get
            {
                var data = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(nameof(AppName), AppName),
                    new KeyValuePair<string, string>(nameof(AppVersion), AppVersion)
                };
                data.AddRange(_Fields);
                return data;
            }
        }

        public bool HasIncompleteData
        {
            get { return EventData.Any(pair => string.IsNullOrWhiteSpace(pair.Value)); }
        }

        /// <summary>
        /// The tag and every key=value pair, for the log.
        /// </summary>
        public string GetStateAsString()
        {
            return $"{EventTag} [{string.Join(", ", EventData.Select(pair => $"{pair.Key}={pair.Value ?? "<null>"}"))}]";
        }

        protected void Add(string key, string value)
        {
            _Fields.Add(new KeyValuePair<string, string>(key, value));
        }
    }
}
