/*
 * Runs a module inside an AppDomain of its own. Load builds the domain from the current domain's
 * setup and runs the subclass's initialization callbacks there. It then scans the module for its
 * name and creates the embedded container T in that domain to load the module. Unload unloads the
 * container first, then the domain, and passes each failure to a virtual hook instead of throwing.
 */
using System;
using System.IO;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Loads a module into an AppDomain of its own, with an embedded container T created there,
    /// and unloads the domain with the module.
    /// </summary>
    public abstract class AppDomainModuleContainer<T> : CustomLifetimeMarshalByRefObject where T : MarshalByRefObject, IEmbeddedModuleContainer
    {
        /// <summary>
        /// Null before Load and set back to null by Unload, so the domain is unloaded at most once
        /// per Load.
        /// </summary>
        private AppDomain _AppDomain;

        public T Container { get; private set; }
        public string ModulePathName { get; private set; }
        public string ModuleName { get; private set; }
        /// <summary>
        /// Valid only after Load has created Container; the value is read across the domain
        /// boundary.
        /// </summary>
        public Guid ModuleGuid { get { return Container.ModuleGuid; } }
        public string AppDomainName { get; private set; }

        public bool Load(string modulePathName)
        {
            ModulePathName = modulePathName;
            AppDomainName = Path.GetFileNameWithoutExtension(modulePathName);
            try
            {
                // Reusing the current domain's setup gives the new domain the same base directory
                // and configuration file.
                _AppDomain = AppDomain.CreateDomain(AppDomainName, null, AppDomain.CurrentDomain.SetupInformation);
                _AppDomain.UnhandledException += AppDomain_UnhandledException;
                foreach (CrossAppDomainDelegate initialize in GetAppDomainInitializeDelegates())
                {
                    // The callbacks run before any object is created in the domain, so their
                    // effects are in place when the scanner and container start.
                    _AppDomain.DoCallBack(initialize);
                }

                Type scannerType = typeof(ModuleScanner);
                ModuleScanner moduleScanner = (ModuleScanner)_AppDomain.CreateInstanceAndUnwrap(scannerType.Assembly.FullName, scannerType.FullName);
                moduleScanner.Scan(modulePathName);
                ModuleName = moduleScanner.ModuleName;

                Container = (T)_AppDomain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
                // On refusal the domain is left in place and OnLoaded is skipped; Unload removes
                // it.
                if (!Container.Load(modulePathName))
                {
                    return false;
                }

                OnLoaded();
                return true;
            }
            catch (Exception exception)
            {
                // A failure at any step lands here, and whatever was created so far is left for
                // Unload.
                OnLoadException(exception);
                return false;
            }
        }

        public void Unload(ModuleUnloadReason unloadReason)
        {
            if (Container != null)
            {
                try
                {
                    // The container unloads while its domain still exists; a failure here does not
                    // stop the domain from being unloaded.
                    Container.Unload(unloadReason);
                }
                catch (Exception exception)
                {
                    OnContainerUnloadException(exception);
                }
            }

            if (_AppDomain != null)
            {
                try
                {
                    // Detaching first keeps the handler from firing for exceptions raised during
                    // the domain's teardown.
                    _AppDomain.UnhandledException -= AppDomain_UnhandledException;
                    AppDomain.Unload(_AppDomain);
                }
                catch (Exception exception)
                {
                    OnAppDomainUnloadException(exception);
                }
                // Cleared even when unloading threw, so a later call does not try again.
                _AppDomain = null;
            }
        }

        protected virtual void OnLoaded() { }
        protected virtual CrossAppDomainDelegate[] GetAppDomainInitializeDelegates() { return new CrossAppDomainDelegate[0]; }
        protected virtual void OnLoadException(Exception exception) { }
        protected virtual void OnUnhandledException(Exception exception) { }
        protected virtual void OnContainerUnloadException(Exception exception) { }
        protected virtual void OnAppDomainUnloadException(Exception exception) { }

        private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, in which case the hook receives null.
            OnUnhandledException(e.ExceptionObject as Exception);
        }
    }
}
