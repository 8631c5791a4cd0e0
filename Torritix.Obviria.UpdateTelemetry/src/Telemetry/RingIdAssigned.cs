namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The machine was given its rollout ring.
    /// </summary>
    public sealed class RingIdAssigned : TelemetryEvent
    {
        public RingIdAssigned(string ringId)
            : base("RingIdAssigned")
        {
            Add("RingId", ringId);
        }
    }
}
