// Stands in for the proprietary telemetry client (Torritix.Pla.P1.MessageClient.dll): see README.md.
using System;

namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    /// <summary>
    /// Argument of QueueMessageClient.ExceptionEvent. The stand-in has no background sending that
    /// could fail, so it never raises the event.
    /// </summary>
    public class ExceptionReachedEventArgs : EventArgs
    {
    }
}
