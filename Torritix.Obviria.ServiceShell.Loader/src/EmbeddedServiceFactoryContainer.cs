/*
 * Loads a module, hosts each service class found in it as a WCF ServiceHost with generated
 * endpoints, starts each continual service it finds, and tears all of this down again on unload.
 * Load opens hosts and starts services as parallel tasks and waits for all of them. Those that
 * succeed go into lock-guarded lists, which Unload snapshots, closes or stops, and then clears.
 * Every incoming request passes through a shared message inspector that calls Ping, marking the
 * state Active and restarting a one-shot timer that later marks it Idle. Load and Unload must
 * alternate, and Unload ends by scheduling the object's release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Threading;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.ContinualService;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Loader
{
    public sealed class EmbeddedServiceFactoryContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        #region Constants

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EmbeddedServiceFactoryContainer));

        /// <summary>
        /// Continual services get this long to start before their token cancels itself; the abandon
        /// interval is passed alongside, and Unload's warning treats timeout plus abandon interval
        /// as the total wait, here 30 + 5 = 35 seconds.
        /// </summary>
        static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(30);
        static readonly TimeSpan START_ABANDON_INTERVAL = TimeSpan.FromSeconds(5);

        static readonly TimeSpan STOP_TIMEOUT = TimeSpan.FromSeconds(30);
        static readonly TimeSpan STOP_ABANDON_INTERVAL = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Shutdown uses far shorter limits than Stop: 5 + 1 gives 6 seconds per service.
        /// </summary>
        static readonly TimeSpan SHUTDOWN_TIMEOUT = TimeSpan.FromSeconds(5);
        static readonly TimeSpan SHUTDOWN_ABANDON_INTERVAL = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Shared shape of StopAsync and ShutdownAsync, so Unload can pick one by reason and run
        /// both through the same timeout pipeline.
        /// </summary>
        private delegate Task ContinualActionDelegate(IContinual continual, IProgress<float> progress, CancellationToken cancellationToken);

        #endregion
        

        #region Fields

        readonly ModuleScanner _ModuleScanner;
        /// <summary>
        /// Set at the start of Load even if loading later fails, and cleared by Unload; a second
        /// Load without an Unload in between throws.
        /// </summary>
        bool _Loaded;
        /// <summary>
        /// Null before Load and after Unload; OnPing and Unload read and replace it only under
        /// _IdleTimeoutTimerAccessSync, since pings arrive on request threads.
        /// </summary>
        Timer _IdleTimeoutTimer;
        readonly object _IdleTimeoutTimerAccessSync;
        /// <summary>
        /// Holds only hosts that opened successfully; code locks on the list itself whenever it
        /// touches it.
        /// </summary>
        readonly List<ServiceHost> _ServiceHostList;
        readonly List<IContinual> _PersistentServiceList;
        ServiceState _State;
        /// <summary>
        /// Maps contract full names to endpoint addresses; built during Load and set back to null
        /// by Unload.
        /// </summary>
        ServiceFactoryDescriptor _FactoryDescriptor;

        #endregion

        #region Properties
        
        public event ValueChangeEventHandler<ServiceState> StateChanging;

        public event ValueChangeEventHandler<ServiceState> StateChanged;

        public ServiceState State
        {
            get { return _State; }
        }

        public ServiceFactoryDescriptor FactoryDescriptor
        {
            get { return _FactoryDescriptor; }
        }

        public string ModulePathName
        {
            get { return _ModuleScanner.ModulePathName; }
        }
        public Guid ModuleGuid
        {
            get { return _ModuleScanner.ModuleGuid; }
        }

        #endregion

        #region Methods

        public EmbeddedServiceFactoryContainer()
        {
            _IdleTimeoutTimerAccessSync = new Object();

            _ModuleScanner = new ModuleScanner();
            _ServiceHostList = new List<ServiceHost>();
            _PersistentServiceList = new List<IContinual>();
        }

        public bool Load(string modulePathName)
        {
            if (_Loaded)
            {
                throw new InvalidOperationException("Unload must be called before next Load");
            }
            _Loaded = true;

            var moduleType = _ModuleScanner.Scan(modulePathName);
            // None and Zero mean nothing to host, so Load returns false without creating a timer
            // or a descriptor.
            switch (moduleType)
            {
                case ModuleType.IdleTimeout:
                case ModuleType.Persistent:
                case ModuleType.Both:
                    try
                    {
                        lock (_IdleTimeoutTimerAccessSync)
                        {
                            // Built with only a callback, the timer has no due time and stays
                            // dormant until the first Ping calls Change on it.
                            _IdleTimeoutTimer = new Timer(IdleTimeout_Elapsed);
                        }

                        _FactoryDescriptor = ServiceFactoryDescriptor.Create();
                        // One inspector instance is shared by every endpoint, so a request on any
                        // contract resets the same idle timer.
                        var messageInspectorBehavior = new MessageInspectorBehavior(new IdleTimeoutHanlder(this));

                        var openServiceHostTaskList = new List<Task>();
                        foreach (var objServiceInfo in _ModuleScanner.ServiceInfoList)
                        {
                            var serviceHost = new ServiceHost(objServiceInfo.ClassType);

                            foreach (var objServiceContractInfo in objServiceInfo.ContractInfoList)
                            {
                                // Each contract gets a fresh GUID-based address, so addresses
                                // differ on every Load; callers find them through
                                // FactoryDescriptor.
                                var endpointAddressGuid = Guid.NewGuid();
                                var bindingEndpoint = BindingEndpointFactory.Create(endpointAddressGuid.ToString(), objServiceContractInfo.BindingBehavior,
                                    binding =>
                                    {
                                        binding.OpenTimeout = ServiceCfg.Service.OpenTimeout;
                                        binding.CloseTimeout = ServiceCfg.Service.CloseTimeout;
                                        binding.ReceiveTimeout = ServiceCfg.Service.ReceiveTimeout;
                                        binding.SendTimeout = ServiceCfg.Service.SendTimeout;
                                    });
                                var serviceEndpoint = serviceHost.AddServiceEndpoint(objServiceContractInfo.InterfaceType, bindingEndpoint.Binding, bindingEndpoint.EndpointAddress);
                                serviceEndpoint.Behaviors.Add(messageInspectorBehavior);

                                _FactoryDescriptor.TypeToEndpointMap.Add(objServiceContractInfo.InterfaceType.FullName, bindingEndpoint.EndpointAddress.OriginalString);
                            }

                            #region Task

                            // The continuation rethrows a failure or cancellation so WaitAll below
                            // sees it. Only on success does it record the host and ping, which
                            // makes the state Active and arms the idle timer.
                            openServiceHostTaskList.Add(Task.Factory.FromAsync(serviceHost.BeginOpen, serviceHost.EndOpen, null)
                                .ContinueWith(task =>
                                {
                                    if (task.IsFaulted)
                                    {
                                        throw task.Exception.Flatten().InnerException.ReThrow();
                                    }
                                    if (task.IsCanceled)
                                    {
                                        throw new OperationCanceledException();
                                    }

                                    lock (_ServiceHostList)
                                    {
                                        _ServiceHostList.Add(serviceHost);
                                    }

                                    Ping();
                                }));

                            #endregion
                        }
                        
                        var startPersistentServiceTaskList = new List<Task>();
                        foreach (var objPersistentServiceType in _ModuleScanner.ContinualServiceList)
                        {
                            // Needs a public parameterless constructor; an exception here goes
                            // directly to the catch below instead of through WaitAll.
                            var objPersistentService = (IContinual)Activator.CreateInstance(objPersistentServiceType);

                            #region Task

                            // The token cancels itself after START_TIMEOUT and is disposed in the
                            // continuation once the start has finished or been abandoned.
                            var timeoutCancellation = new CancellationTokenSource(START_TIMEOUT);

                            // StartNew returns a Task<Task>; Unwrap yields the inner StartAsync
                            // task, so the chain follows the service's own completion rather than
                            // just the call returning.
                            startPersistentServiceTaskList.Add(Task.Factory.StartNew(() => objPersistentService.StartAsync(null, timeoutCancellation.Token))
                                    .Unwrap()
                                    .AsCancellable(timeoutCancellation.Token, START_ABANDON_INTERVAL)
                                    .ContinueWith(task =>
                                    {
                                        timeoutCancellation.Dispose();

                                        if (task.IsFaulted)
                                        {
                                            throw task.Exception.Flatten().InnerException.ReThrow();
                                        }
                                        if (task.IsCanceled)
                                        {
                                            throw new OperationCanceledException();
                                        }

                                        lock (_PersistentServiceList)
                                        {
                                            _PersistentServiceList.Add(objPersistentService);
                                        }
                                    }));

                            #endregion
                        }
                        
                        // If any open or start faults or is cancelled, WaitAll throws
                        // AggregateException, so Load logs the error and returns false. Hosts and
                        // services already recorded stay in the lists for Unload to clean up.
                        Task.WaitAll(openServiceHostTaskList.Concat(startPersistentServiceTaskList).ToArray());

                        return true;
                    }
                    catch (Exception exception)
                    {
                        _Logger.Error(String.Format("EmbeddedServiceFactoryContainer::Load Error for '{0}'", modulePathName), exception);
                    }
                    // Falls out of the switch to return false.
                    break;
                case ModuleType.None:
                case ModuleType.Zero:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("moduleType");
            }

            return false;
        }
        public void Ping()
        {
            // Sets the state to Active through ChangeEvent, which raises the state events, and
            // passes OnPing as a callback to rearm the idle timer.
            ChangeEvent.Report(ref _State, ServiceState.Active, OnStateChanging, OnStateChanged, OnPing);
        }
        public void Unload(ModuleUnloadReason unloadReason)
        {
            try
            {
                // Cleared first, so Load can run again even if the rest of Unload throws.
                _Loaded = false;

                // Disposing the timer and nulling it under the lock makes any later OnPing return
                // early, so a request arriving during unload cannot rearm it.
                lock (_IdleTimeoutTimerAccessSync)
                {
                    if (_IdleTimeoutTimer != null)
                    {
                        _IdleTimeoutTimer.Dispose();
                        _IdleTimeoutTimer = null;
                    }
                }

                List<ServiceHost> serviceHostToClose;
                lock (_ServiceHostList)
                {
                    // Snapshot taken under the lock so that closing happens without holding it.
                    serviceHostToClose = _ServiceHostList.ToList();
                }

                #region Task

                var closeHostingTaskList =
                    serviceHostToClose
                        .Select(serviceHost =>
                            Task.Factory
                            .FromAsync(serviceHost.BeginClose, serviceHost.EndClose, null)
                                .ContinueWith(task =>
                                {
                                    if (task.IsFaulted)
                                    {
                                        // Handle returning true marks every close exception as
                                        // observed, so a failing close neither surfaces through
                                        // WaitAll nor goes unobserved.
                                        task.Exception.Handle(exception => { return true; });
                                    }
                                })
                        )
                        .ToList();

                #endregion

                #region Task

                ContinualActionDelegate continualAction;
                TimeSpan timeout;
                TimeSpan abandonInterval;
                // Stop and Shutdown differ only in their time limits and in which IContinual
                // method runs. Any other reason throws after hosts have already begun closing, and
                // the finally block still schedules release.
                switch (unloadReason)
                {
                    case ModuleUnloadReason.Stop:
                        timeout = STOP_TIMEOUT;
                        abandonInterval = STOP_ABANDON_INTERVAL;
                        continualAction = (continual, progress, cancellationToken) => continual.StopAsync(progress, cancellationToken);
                        break;
                    case ModuleUnloadReason.Shutdown:
                        timeout = SHUTDOWN_TIMEOUT;
                        abandonInterval = SHUTDOWN_ABANDON_INTERVAL;
                        continualAction = (continual, progress, cancellationToken) => continual.ShutdownAsync(progress, cancellationToken);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("unloadReason", unloadReason, null);
                }

                List<IContinual> persistentServiceToUnload;
                lock (_PersistentServiceList)
                {
                    persistentServiceToUnload = _PersistentServiceList.ToList();
                }

                var unloadTaskList = new List<Task>();

                foreach (var objPersistentService in persistentServiceToUnload)
                {
                    // Each service gets its own token source, so one slow service does not shorten
                    // another's time limit.
                    var timeoutCancellation = new CancellationTokenSource(timeout);

                    unloadTaskList.Add(
                        Task.Factory.StartNew(() => continualAction(objPersistentService, null, timeoutCancellation.Token))
                            .Unwrap()
                            .AsCancellable(timeoutCancellation.Token, abandonInterval)
                            .ContinueWith(task =>
                            {
                                timeoutCancellation.Dispose();

                                // Failures and timeouts are only logged, so one misbehaving
                                // service cannot keep the others from unloading.
                                if (task.IsFaulted)
                                {
                                    _Logger.Warn(String.Format("Unable to stop '{0}' continual service", objPersistentService.GetType().FullName), task.Exception);
                                }
                                else if (task.IsCanceled)
                                {
                                    // The reported limit is timeout plus abandon interval: 35
                                    // seconds for Stop and 6 for Shutdown.
                                    _Logger.Warn(String.Format("'{0}' continual service stop did not respond in {1:g}", objPersistentService.GetType().FullName, timeout + abandonInterval), task.Exception);
                                }
                            })
                        );
                }

                // The lists are cleared only after every close and stop task has ended, whether or
                // not it succeeded.
                Task.WaitAll(closeHostingTaskList.Concat(unloadTaskList).ToArray());
                lock (_ServiceHostList)
                {
                    _ServiceHostList.Clear();
                }

                lock (_PersistentServiceList)
                {
                    _PersistentServiceList.Clear();
                }
                #endregion
                
                _FactoryDescriptor = null;
                // Returns the state to Undefined with no OnPing callback, so the disposed timer is
                // not touched.
                ChangeEvent.Report(ref _State, ServiceState.Undefined, OnStateChanging, OnStateChanged, null);
            }
            finally
            {
                // Runs even if Unload throws, so release is still scheduled.
                ScheduleForRelease();
            }
        }

        #endregion

        #region EventHandlers

        private void OnStateChanging(ValueChangeEventArgs<ServiceState> e)
        {
            // Copying the event to a local means a handler removed concurrently cannot null it
            // between the check and the call.
            var handler = StateChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnStateChanged(ValueChangeEventArgs<ServiceState> e)
        {
            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        
        /// <summary>
        /// Fires once, IdleTimeout after the last rearm; with a 10-minute timeout and requests at
        /// minutes 0 and 4, the state moves to Idle at minute 14.
        /// </summary>
        private void IdleTimeout_Elapsed(Object state)
        {
            ChangeEvent.Report(ref _State, ServiceState.Idle, OnStateChanging, OnStateChanged, null);
        }
        #endregion

        /// <summary>
        /// Dispatch inspector that treats each incoming request as activity for its owning
        /// container.
        /// </summary>
        private sealed class IdleTimeoutHanlder : IDispatchMessageInspector
        {
            readonly EmbeddedServiceFactoryContainer _Owner;

            public IdleTimeoutHanlder(EmbeddedServiceFactoryContainer objOwner)
            {
                _Owner = objOwner;
            }

            /// <summary>
            /// Returns null as correlation state because BeforeSendReply does nothing with it.
            /// </summary>
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                _Owner.Ping();
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
            }
        }

        /// <summary>
        /// The changed flag is not used, so the timer restarts whenever this runs, not only on a
        /// transition to Active.
        /// </summary>
        void OnPing(bool changed)
        {
            lock (_IdleTimeoutTimerAccessSync)
            {
                var idleTimeoutTimer = _IdleTimeoutTimer;
                if (idleTimeoutTimer == null)
                {
                    return;
                }

                // An infinite period makes the timer one-shot, and Change replaces any pending due
                // time, pushing the Idle transition back.
                idleTimeoutTimer.Change(ServiceCfg.Loader.IdleTimeout, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
