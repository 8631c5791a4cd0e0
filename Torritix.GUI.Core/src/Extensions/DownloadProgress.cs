using Torritix.GUI.Core.Constants;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// DownloadProgress is a class which holds the data associated with download progress.
    /// This is set by Download Controller and read by anyone subscribing to the DownloadProgressEvent
    /// </summary> 
    public class DownloadProgress
    {
        /// <summary>
        /// Status is not set by this constructor and stays null.
        /// </summary>
        public DownloadProgress(int downloadCurrent, int downloadTotal, long bytesDownloaded, long bytesTotal)
        {
            CurrentDownloads = downloadCurrent;
            TotalDownloads = downloadTotal;
            DownloadedBytes = bytesDownloaded;
            TotalBytes = bytesTotal;
        }
        #region Public Properties

        /// <summary>
        /// Gets the CurrentDownloads.
        /// </summary>
        public int CurrentDownloads { get; private set; }

        /// <summary>
        /// Gets the TotalDownloads.
        /// </summary>
        public int TotalDownloads { get; private set; }

        /// <summary>
        /// Gets the DownloadedBytes.
        /// </summary>
        public long DownloadedBytes { get; private set; }

        /// <summary>
        /// Gets the TotalBytes.
        /// </summary>
        public long TotalBytes { get; private set; }

        /// <summary>
        /// Gets the Status.
        /// </summary>
        public DownloadStatus Status { get; private set; }

        #endregion Public Properties
    }
}
