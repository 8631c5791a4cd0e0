/*
 * Defines a sendable telemetry event: its tag, key-value data, incompleteness flag, and
 * application name and version.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    public interface ITelemetryEvent
    {
        string EventTag { get; }

        bool HasIncompleteData { get; }

        List<KeyValuePair<string, string>> EventData { get; }

        string AppName { get; set; }

        string AppVersion { get; set; }
    }
}
