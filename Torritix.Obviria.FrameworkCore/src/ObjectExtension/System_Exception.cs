using System;
using System.Runtime.ExceptionServices;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Exception
    {
        /// <summary>
        /// Throws the exception again with its original stack trace. Never returns; the return type
        /// only lets callers write <c>throw exception.ReThrow();</c>.
        /// </summary>
        public static Exception ReThrow(this Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
            return exception;
        }
    }
}
