namespace Torritix.Obviria.Update
{
    using System;

    /// <summary>
    /// Raised when a reboot the caller consented to is awaited; the call is refused until it happens.
    /// </summary>
    public sealed class WaitingForRebootException : UpdateOperationException
    {
        public WaitingForRebootException(string message) : base(message) { }
    }
}
