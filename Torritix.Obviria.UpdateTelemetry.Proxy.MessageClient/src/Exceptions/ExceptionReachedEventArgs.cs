/*
 * Event data carrying one exception, received as an untyped object, cast once in the constructor,
 * then exposed read-only.
 */
using System;


namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions
{
    public sealed class ExceptionReachedEventArgs : EventArgs
    {
        private Exception _exception;

        public ExceptionReachedEventArgs(object original)
        {
            _exception = (Exception)original;
        }

        public Exception ExceptionDetails
        {
            get { return _exception; }
        }
    }
}
