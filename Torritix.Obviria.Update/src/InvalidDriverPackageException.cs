namespace Torritix.Obviria.Update
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Raised for a driver package that is not valid. Clients recognize it by its type name inside
    /// a WCF fault.
    /// </summary>
    public class InvalidDriverPackageException : Exception
    {
        public InvalidDriverPackageException() : base() { }

        public InvalidDriverPackageException(string message) : base(message) { }

        public InvalidDriverPackageException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// To identify exception type in the container web service.
        /// Exception type is serialized to remote client as  <seealso cref="System.ServiceModel.ExceptionDetail" />
        /// CSharp serialization allows only type information of data objects , so FaultException<ExceptionDetail>type name may vary in other client implementation
        /// Hence needs special handling for this operation. 
        /// </summary>
        /// <param name="ex">Exception generated in service operation</param>
        /// <param name="adrInvalidDriverPackExMsg">specific exception message that can be returned to client side </param>
        /// <returns>is <see cref="InvalidDriverPackageException"/>exception</returns>
        public static bool IsInvalidDriverPackageException(Exception ex, out string adrInvalidDriverPackExMsg)
        {
            adrInvalidDriverPackExMsg = null;
            // The innermost exception is checked, so a fault wrapped in other exceptions is still
            // recognized.
            Exception adrBaseEx = ex.GetBaseException();
            // The match is on the full type name carried in ExceptionDetail, because the exception
            // type itself does not cross the wire. A fault with a null Detail throws here.
            bool isADRInvalidDriverPackageException = (adrBaseEx is FaultException<ExceptionDetail>) &&
               ((FaultException<ExceptionDetail>)adrBaseEx).Detail.Type.Equals(typeof(InvalidDriverPackageException).FullName);

            if (isADRInvalidDriverPackageException)
            {
                // The message is taken from the fault, not from the detail.
                adrInvalidDriverPackExMsg = adrBaseEx.Message;
            }
            return isADRInvalidDriverPackageException;
        }
    }
}
