using System;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// This exception is thrown to indicate an error or inconsistency in a given storage medium.
    /// </summary>
    public class StorageIntegrityException : ConfigurationException
    {
        /// <summary>
        /// Thrown when stored data cannot be mapped back to the requested type, or when a value has
        /// a type the storage cannot write.
        /// </summary>
        public StorageIntegrityException()
        {
        }

        public StorageIntegrityException(string message) : base(message)
        {
        }

        public StorageIntegrityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
