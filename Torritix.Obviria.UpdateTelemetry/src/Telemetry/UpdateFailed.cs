/*
 * Builds an UpdateFailed event with the same six fields and order as UpdateCompleted; only the tag
 * differs. The exit code and message travel as strings, and a blank one marks it incomplete.
 */
namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// A package's install failed.
    /// </summary>
    public sealed class UpdateFailed : TelemetryEvent
    {
        public UpdateFailed(string componentId, string componentType, string releaseId, string version, string exitCode, string message)
            : base("UpdateFailed")
        {
            Add("ComponentId", componentId);
            Add("ComponentType", componentType);
            Add("ReleaseId", releaseId);
            Add("Version", version);
            Add("ExitCode", exitCode);
            Add("Message", message);
        }
    }
}
