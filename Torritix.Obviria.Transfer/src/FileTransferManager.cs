using System;
using System.Net;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Creates the transfer operations of one application.
    /// </summary>
    public class FileTransferManager
    {
        public FileTransferManager(string applicationName)
        {
            ApplicationName = applicationName;
        }

        public string ApplicationName { get; }

        /// <summary>
        /// Creates a transfer of <paramref name="remote"/> (http, https or file) to
        /// <paramref name="localPath"/>; it starts with Start().
        /// </summary>
        public Task<IFileTransferOperation> CreateOperationAsync(Uri remote, string localPath, ICredentials serverCredentials)
        {
            return Task.FromResult<IFileTransferOperation>(new FileTransferOperation(remote, localPath, serverCredentials));
        }
    }
}
