/*
 * Runs as a Windows service that, on start, hosts one ModuleManager behind WCF endpoints and can
 * register module assemblies found in the configured module folder. OnStart renews the service
 * trigger and adds the ModuleContainer and ModuleController endpoints that configuration enables.
 * It then sorts module DLLs by kind in a separate AppDomain and registers them, opens the host and
 * stores it in _ServiceHost. OnStop and OnShutdown release all modules through that same
 * ModuleManager and then close the host. If neither endpoint is enabled, no host is created and
 * _ServiceHost stays null, which both stop paths tolerate.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;

using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Triggers;
using Torritix.Obviria.ServiceShell.Loader;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Verification;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// ServiceBase subclass that the process passes to ServiceBase.Run; its ServiceName is also the
    /// name renewed through ServiceTrigger on start.
    /// </summary>
    internal class Main : ServiceBase
    {
        #region Private Fields

        /// <summary>
        /// Handle to the framework logger instance
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Main));

        /// <summary>
        /// Handle to the Module Manager ServiceHost instance
        /// </summary>
        ServiceHost _ServiceHost;

        /// <summary>
        /// Component container
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion Private Fields


        #region Public Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Main()
        {
            // Sets CanShutdown and ServiceName, and OnStart relies on ServiceName being set by
            // then.
            InitializeComponent();
        }

        #endregion Public Constructors


        #region Protected method


        /// <summary>
        /// Main entry point of service called when the service is started
        /// </summary>
        protected override void OnStart(string[] args) //Start
        {
            // A failed renewal is only logged as a warning, and start-up carries on either way.
            if (ServiceTrigger.Open().Update(this.ServiceName))
            {
                _Logger.Info("ServiceShell trigger renewed");
            }
            else
            {
                _Logger.Warn("ServiceShell trigger renew failed");
            }
            try
            {
                // The host is built only when at least one contract is exposed; otherwise OnStart
                // creates no host and registers no module at start.
                if ((bool)ServiceCfg.ModuleContainer.ExposeEndpoint ||
                    (bool)ServiceCfg.ModuleController.ExposeEndpoint)
                {
                    // One ModuleManager instance backs the host, so both contracts and the
                    // start-up Register calls share its state; it is reached again later through
                    // SingletonInstance.
                    ServiceHost serviceHost = new ServiceHost(new ModuleManager());

                    if ((bool)ServiceCfg.ModuleContainer.ExposeEndpoint)
                    {
                        // Binding settings come from the named factory entry, and the lambda
                        // overrides its four timeouts with the ModuleContainer values from
                        // configuration.
                        BindingEndpoint bindingEndpoint = BindingEndpointFactory.Create("ModuleContainer", null, b =>
                        {
                            b.OpenTimeout = ServiceCfg.ModuleContainer.OpenTimeout;
                            b.CloseTimeout = ServiceCfg.ModuleContainer.CloseTimeout;
                            b.ReceiveTimeout = ServiceCfg.ModuleContainer.ReceiveTimeout;
                            b.SendTimeout = ServiceCfg.ModuleContainer.SendTimeout;
                        });
                        serviceHost.AddServiceEndpoint(typeof(IModuleContainer), bindingEndpoint.Binding, bindingEndpoint.EndpointAddress);
                    }

                    if ((bool)ServiceCfg.ModuleController.ExposeEndpoint)
                    {
                        // Same pattern as above, but with the ModuleController timeouts.
                        BindingEndpoint bindingEndpoint = BindingEndpointFactory.Create("ModuleController", null, b =>
                        {
                            b.OpenTimeout = ServiceCfg.ModuleController.OpenTimeout;
                            b.CloseTimeout = ServiceCfg.ModuleController.CloseTimeout;
                            b.ReceiveTimeout = ServiceCfg.ModuleController.ReceiveTimeout;
                            b.SendTimeout = ServiceCfg.ModuleController.SendTimeout;
                        });
                        serviceHost.AddServiceEndpoint(typeof(IModuleController), bindingEndpoint.Binding, bindingEndpoint.EndpointAddress);
                    }

                    if ((bool)ServiceCfg.RegisterAllModulesUponStartup)
                    {
                        // The comparer never returns 0, so the SortedList treats no two keys as
                        // equal and accepts several assemblies with the same order value;
                        // iteration still runs every order 0 entry before order 1 and order 2.
                        SortedList<int, string> sortedList = new SortedList<int, string>(Comparer<int>.Create((int left, int right) =>
                        {
                            return left < right ? -1 : 1;
                        }));

                        // Scanning happens in a separate AppDomain so that assemblies loaded to
                        // classify them are dropped by AppDomain.Unload in the finally block,
                        // rather than staying loaded in the service's own domain.
                        AppDomain domain = AppDomain.CreateDomain("ModuleValidation", null);
                        domain.InitializeLifetimeService();
                        // Unhandled exceptions in the scan domain go to a logging handler, which
                        // is detached again before the domain is unloaded.
                        domain.UnhandledException += ModuleValidation_UnhandledException;
                        try
                        {
                            // Configuration and logging are set up per AppDomain, so they are
                            // initialised in the new domain before the scanner runs there.
                            domain.DoCallBack(ConfigureConfiguration.Default);
                            domain.DoCallBack(ConfigureLogManager.Default);

                            Type type = typeof(ModuleScanner);
                            // The scanner is created inside the scan domain and used through a
                            // proxy, so each Scan call runs there.
                            ModuleScanner moduleScanner = (ModuleScanner)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);

                            // ModulePath is combined with the directory of the service assembly;
                            // an absolute ModulePath replaces that directory, as Path.Combine
                            // does.
                            string directoryPathName = Path.Combine(Path.GetDirectoryName((GetType().Assembly).Location), (string)ServiceCfg.ModulePath);
                            foreach (string assemblyPathName in Directory.EnumerateFiles(directoryPathName, "*.dll"))
                            {
                                ModuleType moduleType = moduleScanner.Scan(assemblyPathName);
                                int order;
                                // Maps the scan result to a load order: services first, then
                                // drivers, then late drivers. Service containers and unknown
                                // assemblies get -1 and are skipped. For example, a Driver a.dll
                                // and a Service b.dll are registered as b.dll, then a.dll.
                                switch (moduleType)
                                {
                                    case ModuleType.ServiceContainer:
                                    case ModuleType.Unknown: order = -1; break;
                                    case ModuleType.Service: order = 0; break;
                                    case ModuleType.Driver: order = 1; break;
                                    case ModuleType.LateDriver: order = 2; break;
                                    // An unlisted type ends the scan; the finally block unloads
                                    // the domain, and the outer catch then logs and rethrows the
                                    // exception.
                                    default: throw new ArgumentOutOfRangeException("moduleType");
                                }

                                if (order >= 0)
                                {
                                    sortedList.Add(order, assemblyPathName);
                                }
                                // Reset is called after every file, before the next Scan on the
                                // same scanner.
                                moduleScanner.Reset();
                            }
                        }
                        finally
                        {
                            domain.UnhandledException -= ModuleValidation_UnhandledException;
                            AppDomain.Unload(domain);
                        }

                        // Registration happens only after the scan domain is unloaded, in
                        // ascending order, and with autoUnregister false, so these modules are not
                        // released when they go idle.
                        foreach (KeyValuePair<int, string> pair in sortedList)
                        {
                            ((ModuleManager)serviceHost.SingletonInstance).Register(pair.Value, false);
                        }
                    }

                    // The host is opened only after the start-up modules are registered, and the
                    // field is set only once Open succeeds.
                    serviceHost.Open();
                    this._ServiceHost = serviceHost;

                    _Logger.Info($"ServiceShell started with {Core.Configuration.CommonCfg.BindingMode}");

                    if (ServiceCfg.DemoMode.IsEnabled)
                    {
                        _Logger.Debug("Demo Mode is ON: ServiceShell started in demo mode");
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged and then rethrown, so the start is reported as failed to
                // the service control manager.
                _Logger.Error("OnStart Error", e);

                throw;
            }
        }

        /// <summary>
        /// Main entry point of service called when the service is stop-requested
        /// </summary>
        protected override void OnStop() //Stop
        {
            // Releases every module with reason Stop; the null-conditional operators cover a start
            // that created no host.
            try
            {
                ((ModuleManager)this._ServiceHost?.SingletonInstance)?.UnregisterAll(ModuleUnregisterReason.Stop);
            }
            catch (Exception e)
            {
                _Logger.Error("OnStop Error", e);
                throw;
            }
            finally
            {
                // Closing runs even if unregistering threw, so the host does not stay open after a
                // stop request.
                this._ServiceHost?.Close();
                _Logger.Info("ServiceShell stopped");
            }
        }

        /// <summary>
        /// Main entry point of service called when the system is shutdown
        /// </summary>
        protected override void OnShutdown()
        {
            // Same sequence as OnStop but with reason Shutdown; this runs at system shutdown
            // because CanShutdown is set in InitializeComponent.
            try
            {
                ((ModuleManager)this._ServiceHost?.SingletonInstance)?.UnregisterAll(ModuleUnregisterReason.Shutdown);
            }
            catch (Exception e)
            {
                _Logger.Error("OnShutdown Error", e);
                throw;
            }
            finally
            {
                this._ServiceHost?.Close();
                _Logger.Info("ServiceShell shutdown");
            }
        }

        #endregion Protected method

        #region Private method

        /// <summary>
        /// Callback method triggered when an unhandled exception is observed on the module validation
        /// </summary>
        private void ModuleValidation_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // Only Exception objects are logged, and any other thrown object is ignored. The
            // domain name comes from the sender and falls back to an empty string.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                string appDomainName = (sender as AppDomain)?.FriendlyName ?? String.Empty;
                _Logger.Error($"Unhandled exception in '{appDomainName}'", exception);
                return;
            }
        }

        #endregion Private method

        #region Component code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// CanShutdown makes the service control manager call OnShutdown at system shutdown.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "TorritixClientManagementService";
        }
        #endregion // Component code
    }
}
