/*
 * Base exception for update operations, from which RebootPendingException and ServiceBusyException
 * derive. Its constructors pass their arguments to Exception unchanged.
 */
namespace Torritix.Obviria.Update
{
    using System;

    public class UpdateOperationException : Exception
    {
        public UpdateOperationException() : base() { }

        public UpdateOperationException(string message) : base(message) { }

        public UpdateOperationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
