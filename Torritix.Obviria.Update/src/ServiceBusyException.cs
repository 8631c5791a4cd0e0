/*
 * Sealed subtype of UpdateOperationException, caught by any handler for that base type. Its
 * constructors only forward their arguments.
 */
namespace Torritix.Obviria.Update
{
    using System;

    public sealed class ServiceBusyException : UpdateOperationException
    {
        public ServiceBusyException() : base() { }

        public ServiceBusyException(string message) : base(message) { }

        public ServiceBusyException(string message, Exception innerException) : base(message, innerException) { }
    }
}
