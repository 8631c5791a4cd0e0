using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Runs the service's operations one at a time and keeps them, so that their progress and
    /// results can be asked for by id. The reboot state is the one of the last apply result, until
    /// the machine boots again (on Windows the reboot also restarts the service).
    /// </summary>
    internal sealed class OperationContainer
    {
        private readonly object _Sync = new object();
        private readonly Dictionary<Guid, Operation> _Operations = new Dictionary<Guid, Operation>();
        private Operation _Current;
        private Operation _RebootStateOf;
        private bool _IsRebootRequired;
        private DateTime _BootTime;

        /// <summary>
        /// True when no operation runs.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                lock (_Sync)
                {
                    return _Current == null || _Current.IsCompleted;
                }
            }
        }

        /// <summary>
        /// True when the last finished apply operation asked for a reboot and the machine has not
        /// booted since.
        /// </summary>
        public bool IsRebootRequired
        {
            get
            {
                lock (_Sync)
                {
                    TakeRebootState(_Current);
                    return _IsRebootRequired && _BootTime == new FrameworkCore.WMI.OperatingSystem().LastBootUpTime;
                }
            }
        }

        /// <summary>
        /// Starts the operation and returns its id; refused while another operation runs.
        /// </summary>
        public Guid Start(Operation operation)
        {
            lock (_Sync)
            {
                if (_Current != null && !_Current.IsCompleted)
                {
                    throw new ServiceBusyException($"Unable to start '{operation.InvocationName}' while the '{_Current.InvocationName}' operation is running");
                }

                TakeRebootState(_Current);
                _Current = operation;
                _Operations.Add(operation.Id, operation);
                // Taken when it ends, so that the boot time is the one the operation ran in.
                operation.Completed += (sender, e) => { lock (_Sync) { TakeRebootState(operation); } };
                operation.Start();
                return operation.Id;
            }
        }

        /// <summary>
        /// The current (or last) operation's progress; null when none was started.
        /// </summary>
        public OperationProgress GetProgress()
        {
            lock (_Sync)
            {
                return _Current?.GetProgress();
            }
        }

        public OperationRequest GetRequest()
        {
            lock (_Sync)
            {
                return _Current?.OperationRequest;
            }
        }

        /// <summary>
        /// Waits for the operation to end and returns its result. A faulted or canceled operation
        /// throws the exception that ended it, so that the caller gets it by its type.
        /// </summary>
        public OperationResult GetResult(Guid operationId)
        {
            Operation operation;
            lock (_Sync)
            {
                if (!_Operations.TryGetValue(operationId, out operation))
                {
                    throw new ArgumentException($"No operation has the id '{operationId}'", nameof(operationId));
                }
            }

            try
            {
                return operation.Result;
            }
            catch (AggregateException exception)
            {
                ExceptionDispatchInfo.Capture(exception.Flatten().InnerExceptions.First()).Throw();
                throw;
            }
        }

        /// <summary>
        /// Asks the running operation to stop when the named application started it; nothing
        /// happens when none runs.
        /// </summary>
        public void Cancel(string applicationName)
        {
            lock (_Sync)
            {
                if (_Current != null && !_Current.IsCompleted && _Current.ApplicationName == applicationName)
                {
                    _Current.Cancel();
                }
            }
        }

        private void TakeRebootState(Operation operation)
        {
            if (operation != null && operation != _RebootStateOf && operation.IsCompleted && !operation.IsFaulted && !operation.IsCanceled && operation.Result is ApplyOperationResult applyResult)
            {
                _RebootStateOf = operation;
                _IsRebootRequired = applyResult.IsRebootRequired;
                _BootTime = new FrameworkCore.WMI.OperatingSystem().LastBootUpTime;
            }
        }
    }
}
