using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Runs its ProgressChanged handlers on the reporting thread before Report returns, so that
    /// every report of an operation has been handled when the service call returns. A
    /// Progress&lt;T&gt; made on a pool thread queues its handlers to the pool instead.
    /// </summary>
    public sealed class SynchronousProgress<T> : IProgress<T>
    {
        public event EventHandler<T> ProgressChanged;

        public void Report(T value)
        {
            ProgressChanged?.Invoke(this, value);
        }
    }
}
