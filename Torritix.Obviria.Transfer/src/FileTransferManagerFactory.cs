/*
 * Caches FileTransferManager instances by application name, creating each on its first request.
 */
using System.Collections.Concurrent;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Hands out one transfer manager per application name.
    /// </summary>
    public static class FileTransferManagerFactory
    {
        private static readonly ConcurrentDictionary<string, FileTransferManager> _Managers = new ConcurrentDictionary<string, FileTransferManager>();

        public static FileTransferManager GetTransferManager(string applicationName)
        {
            // A null name shares the empty-string entry, since ConcurrentDictionary keys cannot be
            // null; concurrent first calls all get the one stored instance.
            return _Managers.GetOrAdd(applicationName ?? string.Empty, name => new FileTransferManager(name));
        }
    }
}
