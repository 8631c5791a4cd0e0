/*
 * Builds a DownloadStarted event carrying Url, FileName and ReleaseId, in that order, after the
 * application name and version; a blank value marks it incomplete.
 */
namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// A package's download began.
    /// </summary>
    public sealed class DownloadStarted : TelemetryEvent
    {
        public DownloadStarted(string url, string fileName, string releaseId)
            : base("DownloadStarted")
        {
            Add("Url", url);
            Add("FileName", fileName);
            Add("ReleaseId", releaseId);
        }
    }
}
