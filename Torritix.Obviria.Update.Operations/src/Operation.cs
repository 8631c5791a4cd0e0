/*
 * Base class for background work that runs the subclass's Main once on a long-running task and
 * exposes its state, result and progress. The constructor only builds the task: Start runs it,
 * Cancel signals the token passed to Main, and Result blocks until the task ends. When the task
 * finishes in any state, a continuation logs faults or cancellation and raises Completed on the
 * thread that completed the task. Main writes ProgressState, and GetProgress reads it together
 * with the task status and the first flattened exception.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Asynchronous operation with state reporting capabilities.
    /// </summary>
    internal abstract class Operation : IDisposable
    {
        #region Constants

        private const String ServiceName = "TorritixClientManagementService";

        #endregion

        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Operation));

        private readonly CancellationTokenSource _Cancellation;
        private readonly Task<Operation> _Task;

        /// <summary>
        /// Set by the task body when Main returns; stays null if Main throws or the task is
        /// canceled.
        /// </summary>
        private OperationResult _Result;

        #endregion

        #region Methods

        protected abstract OperationResult Main(CancellationToken cancellationToken);

        #endregion

        #region Properties

        private static String ServiceVersion
        {
            get
            {
                // Version of the assembly running this code, used only in the fallback identifier.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        protected OperationProgressState ProgressState
        {
            get;
        }

        public event EventHandler Completed;

        public Boolean IsCompleted
        {
            get
            {
                return _Task.IsCompleted;
            }
        }

        public Boolean IsFaulted
        {
            get
            {
                return _Task.IsFaulted;
            }
        }

        public Boolean IsCanceled
        {
            get
            {
                return _Task.IsCanceled;
            }
        }

        public AggregateException Exception
        {
            get
            {
                return _Task.Exception;
            }
        }

        public Guid Id
        {
            get;
        }

        public ApplicationInfo ApplicationInfo
        {
            get { return OperationRequest?.ApplicationInfo; }
        }

        public String ApplicationName
        {
            get { return ApplicationInfo == null ? String.Empty : ApplicationInfo.Name; }
        }

        public String ApplicationVersion
        {
            get { return ApplicationInfo == null ? String.Empty : ApplicationInfo.Version; }
        }

        /// <summary>
        /// Get application identifier as name/version, falling back to service name/version.
        /// </summary>
        public String ApplicationIdentifier
        {
            get
            {
                // If either the name or the version is blank, the service name and version are
                // used instead: application App with version 2.0 gives App/2.0, while an empty
                // version gives TorritixClientManagementService, a slash and the assembly version.
                return String.IsNullOrWhiteSpace(ApplicationName) || String.IsNullOrWhiteSpace(ApplicationVersion) ? 
                    $"{ServiceName}/{ServiceVersion}" : $"{ApplicationName}/{ApplicationVersion}";
            }
        }

        public String InvocationName
        {
            get { return OperationRequest == null ? String.Empty : OperationRequest.InvocationName; }
        }

        public OperationRequest OperationRequest
        {
            get;
        }

        public OperationResult Result
        {
            get
            {
                // Blocks the caller until Main finishes; a faulted or canceled task makes Wait
                // throw AggregateException instead of returning.
                _Task.Wait();
                return _Result;
            }
        }

        #endregion

        #region Constructor(s)

        protected Operation(OperationRequest operationRequest)
        {
            _Cancellation = new CancellationTokenSource();
            CancellationToken cancellationToken = _Cancellation.Token;
            // The task holds the same token that Main receives, so an OperationCanceledException
            // thrown from it ends the task as canceled rather than faulted.
            _Task = new Task<Operation>(
                () => 
                {
                    _Result = Main(cancellationToken);
                    
                    return this;
                },
                cancellationToken, TaskCreationOptions.LongRunning);
            // With no continuation condition, OnCompleted runs whatever the outcome;
            // ExecuteSynchronously runs it on the thread that completed the task, and the method
            // group binds to the Task overload.
            _Task.ContinueWith(OnCompleted, TaskContinuationOptions.ExecuteSynchronously);

            // These are assigned after the task object is built but before Start can run Main, so
            // Main always sees them set.
            ProgressState = new OperationProgressState();
            Id = Guid.NewGuid();
            OperationRequest = operationRequest;
        }

        ~Operation()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task<Operation> Start()
        {
            // Task.Start throws InvalidOperationException on a task already started, so each
            // Operation can run only once.
            _Task.Start();

            return _Task;
        }

        public OperationProgress GetProgress()
        {
            // Flatten unwraps nested AggregateExceptions; the first inner exception is reported,
            // or null when nothing failed.
            return ProgressState.ToOperationProgress(Id, ApplicationName, InvocationName,
                _Cancellation.IsCancellationRequested, IsFaulted, IsCanceled, IsCompleted, Exception?.Flatten().InnerExceptions.FirstOrDefault());
        }

        public void Cancel()
        {
            // Only signals the token; the work stops only where Main checks it.
            _Cancellation.Cancel();
        }

        protected virtual void Dispose(Boolean disposing)
        {
            _Cancellation.Dispose();
        }

        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        private void OnCompleted(Task task)
        {
            // Faults are logged twice, as an error and as an activity entry under the application
            // name, while cancellation is logged only as info.
            if (task.IsFaulted)
            {
                _Logger.Error("Update operation error", task.Exception);
                _Logger.ActivityNormal(ApplicationName, $"Update operation error: {task.Exception?.Message}");
            }
            else if (task.IsCanceled)
            {
                _Logger.Info("Update operation cancelled");
            }

            OnCompleted(EventArgs.Empty);
        }

        #endregion
    }
}
