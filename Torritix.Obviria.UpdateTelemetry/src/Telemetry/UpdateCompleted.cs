/*
 * Builds an UpdateCompleted event with six fields after the application name and version. The
 * fields are the same, in the same order, as in UpdateFailed; only the tag differs, and a blank
 * field marks it incomplete.
 */
namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// A package's install ended well.
    /// </summary>
    public sealed class UpdateCompleted : TelemetryEvent
    {
        public UpdateCompleted(string componentId, string componentType, string releaseId, string version, string exitCode, string message)
            : base("UpdateCompleted")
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
