/*
 * Builds a DownloadFailed event: Error, Hash, FileName, FileSize, ReleaseId and Url follow the
 * application name and version. FileSize travels as a string, and any blank value marks the event
 * incomplete.
 */
namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// A package's download or its checks failed.
    /// </summary>
    public sealed class DownloadFailed : TelemetryEvent
    {
        public DownloadFailed(string error, string hash, string fileName, string fileSize, string releaseId, string url)
            : base("DownloadFailed")
        {
            Add("Error", error);
            Add("Hash", hash);
            Add("FileName", fileName);
            Add("FileSize", fileSize);
            Add("ReleaseId", releaseId);
            Add("Url", url);
        }
    }
}
