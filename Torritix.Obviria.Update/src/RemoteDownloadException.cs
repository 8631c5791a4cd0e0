namespace Torritix.Obviria.Update
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Raised when a remote download fails. It is detected on the client the same way, by fault
    /// type name.
    /// </summary>
    public class RemoteDownloadException : Exception
    {
        public RemoteDownloadException() : base()
        {
        }

        public RemoteDownloadException(string message)
            : base(message)
        {
        }

        public RemoteDownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// To identify exception type in the container web service.
        /// Exception type is serialized to remote client as  <seealso cref="System.ServiceModel.ExceptionDetail" />
        /// CSharp serialization allows only type information of data objects , so FaultException<ExceptionDetail>type name may vary in other client implementation
        /// Hence needs special handling for this operation. 
        /// </summary>
        /// <param name="ex">Exception generated in service operation</param>
        /// <param name="remoteDownloadExMsg">specific exception message that can be returned to client side </param>
        /// <returns>is RemoteDownloadException exception</returns>
        public static bool IsRemoteDownloadException(Exception ex, out string remoteDownloadExMsg)
        {
            remoteDownloadExMsg = null;
            Exception remoteDownloadBaseEx = ex.GetBaseException();
            // A name-only comparison, so renaming or moving this class breaks detection by clients
            // that were built earlier.
            bool isRemoteDownloadException = (remoteDownloadBaseEx is FaultException<ExceptionDetail>) &&
               ((FaultException<ExceptionDetail>)remoteDownloadBaseEx).Detail.Type.Equals(typeof(RemoteDownloadException).FullName);

            if (isRemoteDownloadException)
            {
                remoteDownloadExMsg = remoteDownloadBaseEx.Message;
            }
            return isRemoteDownloadException;
        }
    }
}
