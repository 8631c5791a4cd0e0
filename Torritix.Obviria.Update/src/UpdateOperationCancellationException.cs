namespace Torritix.Obviria.Update
{
    using System;

    /// <summary>
    /// Thrown by the update client when the operation it waits for was canceled.
    /// </summary>
    public sealed class UpdateOperationCancellationException : UpdateOperationException
    {
        public UpdateOperationCancellationException(string message) : base(message) { }
    }
}
