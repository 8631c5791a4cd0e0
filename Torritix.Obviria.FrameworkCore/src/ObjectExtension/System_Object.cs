using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Object
    {
        /// <summary>
        /// Passes the value to the function: value.Pipe(f) is f(value).
        /// </summary>
        public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> function)
        {
            return function(value);
        }
    }
}
