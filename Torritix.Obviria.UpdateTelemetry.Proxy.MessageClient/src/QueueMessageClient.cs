/*
 * Wraps a queue-based message client from the runtime-loaded assembly. Scheduling, logging,
 * heartbeat and ping calls are forwarded by reflection, and the client's exception event is
 * re-raised with locally typed arguments. Method and event metadata are resolved once in the
 * static constructor. GetInstance produces instances by passing the wrapped configuration to the
 * target's static factory. The constructor compiles a delegate of the target's handler type that
 * routes into Original_Exception, and the event accessors keep it attached to the target only
 * while at least one local handler exists.
 */
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions;

using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    public sealed class QueueMessageClient : IDisposable
    {
        private static readonly Type _OriginalType;
        private static readonly MethodInfo _GetInstanceMethodInfo;
        private static readonly EventInfo _ExceptionEventEventInfo;
        private static readonly MethodInfo _ScheduleStartMethodInfo;
        private static readonly MethodInfo _LogEventAsyncMethodInfo;
        private static readonly MethodInfo _HeartbeatAsyncMethodInfo;
        private static readonly MethodInfo _OneTimePingAsyncMethodInfo;
        private static readonly MethodInfo _ScheduleStopMethodInfo;
        private static readonly MethodInfo _ClearMethodInfo;
        private static readonly MethodInfo _DisposeMethodInfo;

        static QueueMessageClient()
        {
            _OriginalType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.QueueMessageClient");
            _GetInstanceMethodInfo = _OriginalType.GetMethod(nameof(GetInstance));
            _ExceptionEventEventInfo = _OriginalType.GetEvent(nameof(ExceptionEvent));
            _ScheduleStartMethodInfo = _OriginalType.GetMethod(nameof(ScheduleStart));
            // Matching by parameter types keeps this lookup unambiguous; a name-only GetMethod
            // throws AmbiguousMatchException when the name is overloaded.
            _LogEventAsyncMethodInfo = _OriginalType.GetMethod(nameof(LogEventAsync), new Type[] { typeof(string), typeof(List<KeyValuePair<string, string>>) });
            _HeartbeatAsyncMethodInfo = _OriginalType.GetMethod(nameof(HeartbeatAsync));
            _OneTimePingAsyncMethodInfo = _OriginalType.GetMethod(nameof(OneTimePingAsync));
            _ScheduleStopMethodInfo = _OriginalType.GetMethod(nameof(ScheduleStop));
            _ClearMethodInfo = _OriginalType.GetMethod(nameof(Clear));
            _DisposeMethodInfo = _OriginalType.GetMethod(nameof(Dispose));
        }

        public QueueMessageClient(object original)
        {
            var exceptionReachedEventArgsType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.Exceptions.ExceptionReachedEventArgs");
            // The '+' is reflection syntax for a nested type. The compiled delegate must be of
            // this exact type for AddEventHandler to accept it.
            var exceptionEventHandlerType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.QueueMessageClient+ExceptionEventHandler");
            // NonPublic is required because Original_Exception is private.
            var original_ExceptionMethodInfo = typeof(QueueMessageClient).GetMethod(nameof(Original_Exception), BindingFlags.NonPublic | BindingFlags.Instance);
            var newEventArgsConstructorInfo = typeof(Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions.ExceptionReachedEventArgs).GetConstructor(new Type[] { typeof(object) });

            var sender = Expression.Parameter(typeof(object), "sender");
            var sourceEventArgs = Expression.Parameter(exceptionReachedEventArgsType, "sourcee");

            // The compiled lambda takes (sender, source args), builds a local
            // ExceptionReachedEventArgs from the source args object and calls Original_Exception
            // on this instance. It is built once so the very same delegate can later be removed
            // from the target.
            _OriginalExceptionDelegate = Expression.Lambda(exceptionEventHandlerType, Expression.Call(Expression.Constant(this), original_ExceptionMethodInfo, sender, Expression.New(newEventArgsConstructorInfo, sourceEventArgs)), sender, sourceEventArgs).Compile();

            _Original = original;
        }

        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration, Func<string, string> decryptionCallback)
        {
            // Each call creates a new wrapper around whatever object the static method returns. A
            // null configuration throws NullReferenceException before the call.
            return new QueueMessageClient(_GetInstanceMethodInfo.Invoke(null, new object[] { configuration.Original, decryptionCallback }));
        }

        private readonly object _Original;
        public object Original { get { return _Original; } }
        
        private readonly Delegate _OriginalExceptionDelegate;
        private event ExceptionEventHandler _ExceptionEvent;
        /// <summary>
        /// Keeps local subscriptions paired with the single subscription on the target, so
        /// concurrent add and remove cannot attach twice or detach while handlers remain.
        /// </summary>
        private readonly object _ExceptionEventAccessSync = new object();

        public event ExceptionEventHandler ExceptionEvent
        {
            add
            {
                lock (_ExceptionEventAccessSync)
                {
                    // Attach to the target only for the first local handler; later handlers just
                    // join the local multicast.
                    if (_ExceptionEvent == null)
                        _ExceptionEventEventInfo.AddEventHandler(_Original, _OriginalExceptionDelegate);

                    _ExceptionEvent += value;
                }
            }
            remove
            {
                lock (_ExceptionEventAccessSync)
                {
                    _ExceptionEvent -= value;

                    // When the last handler goes, the target drops the compiled delegate and with
                    // it its reference to this wrapper.
                    if (_ExceptionEvent == null)
                        _ExceptionEventEventInfo.RemoveEventHandler(_Original, _OriginalExceptionDelegate);
                }
            }
        }

        public delegate void ExceptionEventHandler(object sender, ExceptionReachedEventArgs e);
        
        public void ScheduleStart()
        {
            try
            {
                // Any exception from starting is discarded, so callers see no failure here.
                _ScheduleStartMethodInfo.Invoke(_Original, new object[] { });
            }
            catch
            {
            }
        }

        public Task LogEventAsync(string eventTag, List<KeyValuePair<string, string>> message)
        {
            // Exceptions thrown synchronously by the target arrive wrapped in
            // TargetInvocationException; later failures surface through the returned task.
            return (Task)_LogEventAsyncMethodInfo.Invoke(_Original, new object[] { eventTag, message });
        }

        public Task HeartbeatAsync()
        {
            return (Task)_HeartbeatAsyncMethodInfo.Invoke(_Original, new object[] { });
        }

        public Task OneTimePingAsync()
        {
            return (Task)_OneTimePingAsyncMethodInfo.Invoke(_Original, new object[] { });
        }

        public void ScheduleStop()
        {
            _ScheduleStopMethodInfo.Invoke(_Original, new object[] { });
        }

        public void Clear()
        {
            _ClearMethodInfo.Invoke(_Original, new object[] { });
        }

        public void Dispose()
        {
            _DisposeMethodInfo.Invoke(_Original, new object[] { });
        }

        private void Original_Exception(object sender, ExceptionReachedEventArgs e)
        {
            // Re-raises with this wrapper as sender in place of the target's sender.
            _ExceptionEvent?.Invoke(this, e);
        }
    }
}
