using System;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The progress of one running operation, written by the operation and read by the clients'
    /// polls; both sides hold Access() while they touch it.
    /// </summary>
    internal sealed class OperationProgressState
    {
        private readonly object _Sync = new object();

        public ProgressStage Stage;
        public string ItemName;
        public int CurrentItem;
        public int TotalItem;
        public float StageCompletion;
        public float Completion;
        public long BytesDownloaded;
        public long TotalBytesToDownload;

        /// <summary>
        /// Holds the state's lock until disposed; the same thread may take it again.
        /// </summary>
        public IDisposable Access()
        {
            return new Lock(_Sync);
        }

        public OperationProgress ToOperationProgress(Guid operationId, string owner, string invocationName, bool isCancellationRequested,
            bool isFaulted, bool isCanceled, bool isCompleted, Exception exception)
        {
            using (Access())
            {
                return new OperationProgress(operationId, owner, invocationName, Stage, ItemName, CurrentItem, TotalItem, StageCompletion, Completion,
                    BytesDownloaded, TotalBytesToDownload, isCancellationRequested, isFaulted, isCanceled, isCompleted, exception);
            }
        }

        private sealed class Lock : IDisposable
        {
            private object _Sync;

            public Lock(object sync)
            {
                Monitor.Enter(sync);
                _Sync = sync;
            }

            public void Dispose()
            {
                if (_Sync != null)
                {
                    Monitor.Exit(_Sync);
                    _Sync = null;
                }
            }
        }
    }
}
