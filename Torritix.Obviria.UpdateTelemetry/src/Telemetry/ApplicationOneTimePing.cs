namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// An application used the service for the first time.
    /// </summary>
    public sealed class ApplicationOneTimePing : TelemetryEvent
    {
        public ApplicationOneTimePing()
            : base("ApplicationOneTimePing")
        {
        }
    }
}
