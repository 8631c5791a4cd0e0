namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The BIOS was updated.
    /// </summary>
    public sealed class BiosUpdated : TelemetryEvent
    {
        public BiosUpdated(string version)
            : base("BiosUpdated")
        {
            Add("Version", version);
        }
    }
}
