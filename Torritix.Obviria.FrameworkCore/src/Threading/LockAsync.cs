using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// A mutual exclusion lock that is awaited instead of blocking; usable across awaits.
    /// </summary>
    public sealed class LockAsync
    {
        private readonly SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Completes when the lock is held; disposing the result releases it.
        /// </summary>
        public async Task<IDisposable> EnterAsync()
        {
            await _Semaphore.WaitAsync().ConfigureAwait(false);
            return new Releaser(_Semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim _Semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                _Semaphore = semaphore;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _Semaphore, null)?.Release();
            }
        }
    }
}
