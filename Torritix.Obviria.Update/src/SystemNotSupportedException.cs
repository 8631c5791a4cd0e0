namespace Torritix.Obviria.Update
{
    using System;

    /// <summary>
    /// Raised when the system is not one the requested operation supports.
    /// </summary>
    public sealed class SystemNotSupportedException : UpdateOperationException
    {
        public SystemNotSupportedException(string message) : base(message) { }
    }
}
