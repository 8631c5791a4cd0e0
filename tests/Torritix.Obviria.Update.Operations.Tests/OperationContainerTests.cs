/*
 * Drives OperationContainer with an operation that stops partway until its gate is opened, so the
 * test can look at the running state and then at the finished or failed one. The container hands
 * out an ID for the started operation, refuses a second start while it runs, and reports its
 * progress and then its result or its exception.
 */
using System;
using System.Threading;
using Xunit;

namespace Torritix.Obviria.Update.Operations.Tests
{
    public class OperationContainerTests
    {
        private sealed class GatedOperation : Operation
        {
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();
            private readonly Func<OperationResult> _Result;

            public GatedOperation(Func<OperationResult> result) : base(new OperationRequest(new ApplicationInfo("Test", "1.0"), "Gated"))
            {
                _Result = result;
            }

            protected override OperationResult Main(CancellationToken cancellationToken)
            {
                using (ProgressState.Access())
                {
                    ProgressState.Stage = ProgressStage.DownloadingUpdates;
                    ProgressState.Completion = 0.5f;
                }
                // Main blocks here until the test sets Gate, which keeps the operation running
                // while the progress written above can be read.
                Gate.Wait(cancellationToken);
                return _Result();
            }
        }

        [Fact]
        public void AnOperationReportsProgressThenItsResultAndOthersWaitForIt()
        {
            var container = new OperationContainer();
            var result = new ApplyOperationResult(true);
            var operation = new GatedOperation(() => result);

            Guid id = container.Start(operation);
            // Waits up to five seconds for Main to publish its half-done progress before checking
            // it.
            SpinWait.SpinUntil(() => container.GetProgress().Completion > 0, 5000);

            OperationProgress progress = container.GetProgress();
            Assert.Equal(id, progress.OperationId);
            Assert.Equal(ProgressStage.DownloadingPackage, progress.Stage);
            Assert.False(progress.IsCompleted);
            Assert.False(container.IsCompleted);
            Assert.Throws<ServiceBusyException>(() => container.Start(new GatedOperation(() => null)));

            operation.Gate.Set();
            // GetResult is called right after the gate opens, so the assertion relies on it
            // returning the finished result. The same object comes back, and its true flag shows
            // as the container's IsRebootRequired.
            Assert.Same(result, container.GetResult(id));
            Assert.True(container.GetProgress().IsCompleted);
            Assert.True(container.IsRebootRequired);
        }

        [Fact]
        public void AFaultedOperationsResultThrowsItsException()
        {
            var container = new OperationContainer();
            var operation = new GatedOperation(() => throw new RemoteDownloadException("no network"));
            // The gate opens before Start, so Main runs straight through and the result delegate
            // throws at once.
            operation.Gate.Set();

            Guid id = container.Start(operation);

            Assert.Equal("no network", Assert.Throws<RemoteDownloadException>(() => container.GetResult(id)).Message);
            Assert.True(container.GetProgress().IsFaulted);
        }
    }
}
