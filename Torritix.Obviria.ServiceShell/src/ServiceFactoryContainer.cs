/*
 * Wraps a module loaded into its own AppDomain and adds reference counting and forwarded state
 * events on top of the base container. The counter's callback, set up in the constructor, unloads
 * the module. AddRef pings the embedded container before counting, and Release passes the
 * unregister reason to the counter. After loading, the embedded container's StateChanging and
 * StateChanged events are raised again as this object's events, with this object as sender, which
 * ModuleManager's idle handler casts. Load, unload and unhandled exceptions are logged after the
 * base class handles them.
 */
using System;

using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Loader;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.ServiceShell
{
    public sealed class ServiceFactoryContainer : AppDomainModuleContainer<EmbeddedServiceFactoryContainer>
    {
        #region Private Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceFactoryContainer));
        private readonly IReferenceCountable _ReferenceCountable;

        #endregion // Private Fields

        #region Events

        public event ValueChangeEventHandler<ServiceState> StateChanging;
        public event ValueChangeEventHandler<ServiceState> StateChanged;

        #endregion // Events

        #region Public Properties

        /// <summary>
        /// State and FactoryDescriptor are read from the embedded container on every access.
        /// </summary>
        public ServiceState State
        {
            get { return this.Container.State; }
        }

        public ServiceFactoryDescriptor FactoryDescriptor
        {
            get { return this.Container.FactoryDescriptor; }
        }

        #endregion // Public Properties

        #region Public Methods

        public ServiceFactoryContainer()
        {
            // The callback casts its state argument to ModuleUnloadReason and calls Unload with
            // it.
            this._ReferenceCountable = new ReferenceCountable<ServiceFactoryContainer>(state =>
            {
                this.Unload((ModuleUnloadReason)state);
            });
        }

        /// <summary>
        /// Event subscription happens only after base loading has completed.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.Container.StateChanging += this.Container_StateChanging;
            this.Container.StateChanged += this.Container_StateChanged;
        }

        public int AddRef()
        {
            // If the ping throws, the reference count is not incremented.
            this.Container.Ping();
            return this._ReferenceCountable.AddRef();
        }

        public int Release(ModuleUnregisterReason unregisterReason)
        {
            return this._ReferenceCountable.Release(unregisterReason);
        }

        /// <summary>
        /// Lists the set-up steps for the module's AppDomain, so configuration, user settings and
        /// logging are configured there as in the main domain.
        /// </summary>
        protected override CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            return new CrossAppDomainDelegate[] { 
                ConfigureConfiguration.Default,
                ConfigureUserSettings.Default,
                ConfigureLogManager.Default
            };
        }
        protected override void OnLoadException(Exception exception)
        {
            base.OnLoadException(exception);
            _Logger.Error($"Unable to load '{this.ModulePathName}' service module", exception);
        }

        protected override void OnUnhandledException(Exception exception)
        {
            base.OnUnhandledException(exception);
            _Logger.Fatal($"Unhandled exception in '{this.AppDomainName}' of service module", exception);
        }

        protected override void OnContainerUnloadException(Exception exception)
        {
            base.OnContainerUnloadException(exception);
            _Logger.Warn("Unable to unload service container", exception);
        }

        protected override void OnAppDomainUnloadException(Exception exception)
        {
            base.OnAppDomainUnloadException(exception);
            _Logger.Warn($"Unable to unload '{this.AppDomainName}' AppDomain of service module", exception);
        }

        #endregion // Public Methods

        #region Event Methods

        private void OnStateChanging(ValueChangeEventArgs<ServiceState> e)
        {
            this.StateChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Raised with this container as sender, not the embedded one, so handlers can cast the
        /// sender to ServiceFactoryContainer.
        /// </summary>
        private void OnStateChanged(ValueChangeEventArgs<ServiceState> e)
        {
            this.StateChanged?.Invoke(this, e);
        }

        #endregion // Event Methods

        #region Event Handlers

        private void Container_StateChanging(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            this.OnStateChanging(e);
        }

        private void Container_StateChanged(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            this.OnStateChanged(e);
        }

        #endregion // Event Handlers
    }
}
