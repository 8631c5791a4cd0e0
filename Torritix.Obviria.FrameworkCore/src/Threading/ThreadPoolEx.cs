using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public static class ThreadPoolEx
    {
        /// <summary>
        /// Awaiting the result always goes on on a thread pool thread, whatever the caller's
        /// synchronization context.
        /// </summary>
        public static YieldAwaitable Yield()
        {
            return new YieldAwaitable();
        }

        public struct YieldAwaitable : INotifyCompletion
        {
            public YieldAwaitable GetAwaiter()
            {
                return this;
            }

            public bool IsCompleted
            {
                get { return false; }
            }

            public void OnCompleted(Action continuation)
            {
                ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation);
            }

            public void GetResult()
            {
            }
        }
    }
}
