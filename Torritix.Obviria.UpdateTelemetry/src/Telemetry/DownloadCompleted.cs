/*
 * Builds a DownloadCompleted event whose fields follow the application name and version in the
 * order FileName, Hash, ReleaseId, Url; an empty value marks it incomplete.
 */
namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// A package was downloaded and verified.
    /// </summary>
    public sealed class DownloadCompleted : TelemetryEvent
    {
        public DownloadCompleted(string fileName, string hash, string releaseId, string url)
            : base("DownloadCompleted")
        {
            Add("FileName", fileName);
            Add("Hash", hash);
            Add("ReleaseId", releaseId);
            Add("Url", url);
        }
    }
}
