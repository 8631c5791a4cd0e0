using Torritix.GUI.Core.Constants;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// Download Status
    /// </summary> 
    public class DownloadStatus
    {
        #region Constructors

        /// <summary>
        /// Message defaults to an empty string and Code to 0 when omitted.
        /// </summary>
        public DownloadStatus(DownloadStatusValue status, string message = "", int code = 0)
        {
            this.Status = status;
            this.Message = message;
            this.Code = code;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the status.
        /// </summary>
        public DownloadStatusValue Status { get; private set; }

        /// <summary>
        /// Gets the extended message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the extended ExitCode.
        /// </summary>
        public int Code { get; private set; }

        #endregion Public Properties
    }
}
