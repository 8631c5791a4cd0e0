/*
 * Builds an UpdateStarted event carrying ComponentId, ComponentType, ReleaseId and Version after
 * the application name and version; a blank value marks it incomplete.
 */
namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// A package's install began.
    /// </summary>
    public sealed class UpdateStarted : TelemetryEvent
    {
        public UpdateStarted(string componentId, string componentType, string releaseId, string version)
            : base("UpdateStarted")
        {
            Add("ComponentId", componentId);
            Add("ComponentType", componentType);
            Add("ReleaseId", releaseId);
            Add("Version", version);
        }
    }
}
