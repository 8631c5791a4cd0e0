using System;
using System.Linq;
using System.Reflection;

using Torritix.RALTARIO.ViewModels.Interface;

using Unity;

using Torritix.GUI.Core.Windows;
using Torritix.App.Core.Configuration;

namespace Torritix.RALTARIO.ViewModels
{
    /**
     * ViewModels within UI contain several properties and require different XAML styles and come in 3 main variants:
     *  -   Concrete    These look and work the same as the prototype and provide full view model design data and a functioning experience
     *  -   Mock        These look the same as concrete view model but provide no functionality and instead provide a subset of design data to get the appropriate look.
     *  -   Prototype   These ViewModels do not come with a code implementation and instead are backed by the GenericViewModel class and its XAML styles.
     */
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public sealed class ViewModelLocator
    {
        #region -- Private Fields --
        /// <summary>
        /// Container holds the interface to class map built in the constructor; it is never
        /// disposed.
        /// </summary>
        private readonly UnityContainer _Container;
        private ISideBarViewModel               _SideBarViewModel;
        private IActivityLogViewModel           _ActivityLogViewModel;
        private IMainViewModel                  _MainViewModel;
        private ISystemDetailsViewModel         _SystemDetailsViewModel;
        private IUpdateHistoryViewModel         _UpdateHistoryViewModel;
        private IUpdateViewModel                _UpdateViewModel;
        private ISettingsViewModel              _SettingsViewModel;
        private IToastResultViewModel           _ToastResultViewModel;
        private IAdvancedDriverRestoreSettingsViewModel _AdvancedDriverRestoreSettingsViewModel;
        private IDownloadLocationSettingsViewModel      _DownloadLocationSettingsViewModel;
        private ISourceLocationSettingsViewModel        _SourceLocationSettingsViewModel;
        private ISetupViewModel _SetupViewModel;
        private IUpdateFilterTabViewModel       _FilterSettingsViewModel;
        private IProxySettingsViewModel         _ProxySettingsViewModel;
        private IScheduleTabViewModel           _scheduleTabViewModel;
        private IImportExportTabViewModel       _importExportTabViewModel;
        private IBIOSSettingsViewModel          _biosSettingsViewModel;
        private IThirdPartyLicensesTabViewModel _thirdPartyLicensesViewModel;
        private IUserConsentViewModel           _userConsentViewModel;

        #endregion Private Fields

        #region -- Constructor --
        /// <summary>
        /// This class is the main view model locator for the DCU GUI project.
        /// </summary>
        public ViewModelLocator()
        {
            // The namespace alone decides whether Mock or Concrete classes are used for every view
            // model.
            _Container = new UnityContainer();

            // Checks whether running in design mode
            string concreteNamespace = GetType().Namespace;
            // Design mode or the UseMockViewModel setting picks Mock; for example, with this type
            // in Torritix.DCU.ViewModels the result is Torritix.DCU.ViewModels.Mock.
            string strViewModelNamespace = (DesignerMode.IsEnabled || DCUCfg.UseMockViewModel) ? $"{concreteNamespace}.Mock" : $"{concreteNamespace}.Concrete";

            // In assembly find all the types defined in the view model namespace;
            // from the ones implementing a ViewModel (abstract class, but not interface) interface, but NOT the ViewModel interface itself,
            // only the ones that implement a subclassed interface (of IViewModel) get registered then map   
            // This allows the ViewModelLocator to retrieve the correct concrete implementation;
            var viewModelDefinitions = GetType().GetTypeInfo().Assembly.DefinedTypes.Where(item => item.Namespace == strViewModelNamespace && item.IsClass &&
                                                                                                item.ImplementedInterfaces.Any(subItem => subItem == typeof(IViewModel)))
                                                                             .Select(item => new { InterfaceType = item.ImplementedInterfaces.Single(subItem => subItem.GetTypeInfo().ImplementedInterfaces.Any(subSubItem => subSubItem == typeof(IViewModel))), ClassType = item.AsType() });

            // Register each type after getting the concreteTypeMap
            foreach (var concreteTypeMap in viewModelDefinitions)
            {
                // If two classes map to the same interface, the later one replaces the earlier
                // registration, and enumeration order decides which one wins.
                _Container.RegisterType(concreteTypeMap.InterfaceType, concreteTypeMap.ClassType);
            }
        }
        #endregion Constructors

        #region -- Properties --

        /// <summary>
        /// Each property creates its view model on first access and then returns the same instance;
        /// access is not synchronized, so it expects use from a single thread.
        /// </summary>
        public ISideBarViewModel SideBarViewModel
        {
            get
            {
                // Resolve throws for an interface with no class registered in the selected
                // namespace.
                return _SideBarViewModel ?? (_SideBarViewModel = _Container.Resolve<ISideBarViewModel>());
            }
        }

        public IActivityLogViewModel ActivityLogViewModel
        {
            get
            {
                return _ActivityLogViewModel ?? (_ActivityLogViewModel = _Container.Resolve<IActivityLogViewModel>());
            }
        }

        public IMainViewModel MainViewModel
        {
            get
            {
                return _MainViewModel ?? (_MainViewModel = _Container.Resolve<IMainViewModel>());
            }
        }

        public ISystemDetailsViewModel SystemDetailsViewModel
        {
            get
            {
                return _SystemDetailsViewModel ?? (_SystemDetailsViewModel = _Container.Resolve<ISystemDetailsViewModel>());
            }
        }

        public IUpdateHistoryViewModel UpdateHistoryViewModel
        {
            get
            {
                return _UpdateHistoryViewModel ?? (_UpdateHistoryViewModel = _Container.Resolve<IUpdateHistoryViewModel>());
            }
        }

        public IUpdateViewModel UpdateViewModel
        {
            get
            {
                return _UpdateViewModel ?? (_UpdateViewModel = _Container.Resolve<IUpdateViewModel>());
            }
        }

        public ISettingsViewModel SettingsViewModel
        {
            get
            {
                return _SettingsViewModel ?? (_SettingsViewModel = _Container.Resolve<ISettingsViewModel>());
            }
        }

        public IToastResultViewModel ToastResultViewModel
        {
            get
            {
                return _ToastResultViewModel ?? (_ToastResultViewModel = _Container.Resolve<IToastResultViewModel>());
            }
        }

        public IAdvancedDriverRestoreSettingsViewModel AdvancedDriverRestoreSettingsViewModel
        {
            get
            {
                return _AdvancedDriverRestoreSettingsViewModel ?? (_AdvancedDriverRestoreSettingsViewModel = _Container.Resolve<IAdvancedDriverRestoreSettingsViewModel>());
            }
        }

        public IDownloadLocationSettingsViewModel DownloadLocationSettingsViewModel
        {
            get
            {
                return _DownloadLocationSettingsViewModel ?? (_DownloadLocationSettingsViewModel = _Container.Resolve<IDownloadLocationSettingsViewModel>());
            }
        }

        public ISourceLocationSettingsViewModel SourceLocationSettingsViewModel
        {
            get
            {
                return _SourceLocationSettingsViewModel ?? (_SourceLocationSettingsViewModel = _Container.Resolve<ISourceLocationSettingsViewModel>());
            }
        }

        public ISetupViewModel SetupViewModel
        {
            get
            {
                return _SetupViewModel ?? (_SetupViewModel = _Container.Resolve<ISetupViewModel>());
            }
        }
       /// <summary>
       /// The property name differs from the interface, which is IUpdateFilterTabViewModel.
       /// </summary>
       public IUpdateFilterTabViewModel FilterSettingsViewModel
        {
            get
            {
                return _FilterSettingsViewModel ?? (_FilterSettingsViewModel = _Container.Resolve<IUpdateFilterTabViewModel>());
            }
        }
        public IProxySettingsViewModel ProxySettingsViewModel
        {
            get
            {
                return _ProxySettingsViewModel ?? (_ProxySettingsViewModel = _Container.Resolve<IProxySettingsViewModel>());
            }
        }
        
        public IScheduleTabViewModel ScheduleTabViewModel
        {
            get
            {
                return _scheduleTabViewModel ?? (_scheduleTabViewModel = _Container.Resolve<IScheduleTabViewModel>());
            }
        }

        public IImportExportTabViewModel ImportExportTabViewModel
        {
            get
            {
                return _importExportTabViewModel ?? (_importExportTabViewModel = _Container.Resolve<IImportExportTabViewModel>());
            }
        }

        public IBIOSSettingsViewModel BIOSSettingsViewModel
        {
            get
            {
                return _biosSettingsViewModel ?? (_biosSettingsViewModel = _Container.Resolve<IBIOSSettingsViewModel>());
            }
        }

        public IThirdPartyLicensesTabViewModel ThirdPartyLicensesTabViewModel
        {
            get
            {
                return _thirdPartyLicensesViewModel ?? (_thirdPartyLicensesViewModel = _Container.Resolve<IThirdPartyLicensesTabViewModel>());
            }
        }

        public IUserConsentViewModel UserConsentViewModel
        {
            get
            {
                return _userConsentViewModel ?? (_userConsentViewModel = _Container.Resolve<IUserConsentViewModel>());
            }
        }

        #endregion Properties

    }
}
