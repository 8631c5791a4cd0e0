namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The application is running.
    /// </summary>
    public sealed class ApplicationHeartbeat : TelemetryEvent
    {
        public ApplicationHeartbeat()
            : base("ApplicationHeartbeat")
        {
        }
    }
}
