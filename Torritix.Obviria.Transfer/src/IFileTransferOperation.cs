using System;
using System.Net;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// One download of a remote file to a local path, run in the background and polled by the
    /// caller through TransferStatus.
    /// </summary>
    public interface IFileTransferOperation
    {
        /// <summary>
        /// Proxy for HTTP(S) transfers; null uses the system's proxy settings.
        /// </summary>
        WebProxy Proxy { get; set; }

        /// <summary>
        /// Seconds to wait before retrying after a transient error.
        /// </summary>
        uint MinimumRetryDelay { get; set; }

        /// <summary>
        /// Seconds without progress after which a transient error fails the transfer.
        /// </summary>
        uint NoProgressTimeout { get; set; }

        TransferOperationStatus TransferStatus { get; }

        /// <summary>
        /// The last error met, or null.
        /// </summary>
        Exception Exception { get; }

        long BytesTransferred { get; }

        /// <summary>
        /// -1 while the size is not known.
        /// </summary>
        long TotalBytesToTransfer { get; }

        void Start();

        void Cancel();
    }
}
