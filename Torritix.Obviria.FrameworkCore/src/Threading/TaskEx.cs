using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public static class TaskEx
    {
        /// <summary>
        /// Lets the task run on without waiting for it; its exception, if any, is observed so it
        /// does not surface as an unobserved task exception.
        /// </summary>
        public static void GoOn(Task task)
        {
            task.ContinueWith(faulted => faulted.Exception, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Ends like the task, except that once the token fires the task gets abandonInterval more
        /// to finish; after that the result ends as Canceled while the task is left running.
        /// </summary>
        public static async Task AsCancellable(this Task task, CancellationToken cancellationToken, TimeSpan abandonInterval)
        {
            var abandoned = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => Task.Delay(abandonInterval).ContinueWith(delay => abandoned.TrySetCanceled())))
            {
                await await Task.WhenAny(task, abandoned.Task).ConfigureAwait(false);
            }
        }
    }
}
