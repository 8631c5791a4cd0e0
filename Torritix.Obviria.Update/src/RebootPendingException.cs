/*
 * Sealed subtype of UpdateOperationException, so handlers that catch UpdateOperationException also
 * catch it. Its constructors only forward the message and inner exception.
 */
namespace Torritix.Obviria.Update
{
    using System;

    public sealed class RebootPendingException : UpdateOperationException
    {
        public RebootPendingException() : base() { }

        public RebootPendingException(string message) : base(message) { }

        public RebootPendingException(string message, Exception innerException) : base(message, innerException) { }
    }
}
