using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Concrete;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class SettingsViewModelBase : ViewModel, ISettingsViewModel
    {
        #region Private Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(SideBarViewModelBase));
        private DelegateCommand<Torritix_Window> _restoreDefaultSettingsCmd;
        private DelegateCommand<Torritix_Window> _saveUserOrCancelSettingsCommand;
        private List<ViewModel> _dirtySettingsList = new List<ViewModel>();
        private bool _isRestoreDefaultsEnabled = RALTARIO.ViewModels.Extensions.Common.IsControlEnabled();
        private bool _isSaveRequired;
        private SettingsTab _selectedTab;
        private bool _isOk = false;

        /// <summary>
        /// Property for saving and cancel
        /// </summary>
        private bool _canSave = true;

        /// <summary>
        /// The max value of a proxy port.
        /// </summary>
        private const int _proxyPortMaxValue = 65535;

        /// <summary>
        /// The length of a valid server name.
        /// RFC1035 defines the max length of a host name to be 255 octets (inclusive of the length bytes).
        /// </summary>
        private const int _validServerNameLength = 253;

        /// <summary>
        /// The label length of a valid server name.
        /// RFC1035 defines the max length of a single part of a host name (a label) to be 63 octets or less.
        /// </summary>
        private const int _serverNameLabelMaxLength = 63;

        /// <summary>
        /// The event id used to register the scheduled updates event.
        /// </summary>
        private const int _scheduledUpdatesEventId = 1;

        /// <summary>
        /// Server validation result.
        /// </summary>
        private bool _serverValidationResult = false;

        /// <summary>
        /// Port validation result.
        /// </summary>
        private bool _portValidationResult = false;

        #endregion Private Fields

        #region Public Properties

        // declare sub viewmodel interfaces
        public IDownloadLocationSettingsViewModel DownloadLocation { get; private set; }

        public ISourceLocationSettingsViewModel UpdateSourceLocation { get; private set; }

        public IAdvancedDriverRestoreSettingsViewModel AdvancedDriverRestore { get; private set; }

        public IBIOSSettingsViewModel BIOSSettings { get; private set; }

        public IProxySettingsViewModel Proxy { get; private set; }

        public IScheduleTabViewModel Schedule { get; private set; }

        public IUpdateFilterTabViewModel UpdateFilter { get; private set; }

        public IUserConsentViewModel UserConsent { get; private set; }

        public bool IsRestoreDefaultEnabled
        {
            get
            {
                return _isRestoreDefaultsEnabled;
            }
            set
            {
                SetProperty(ref _isRestoreDefaultsEnabled, value, "IsRestoreDefaultEnabled");
            }
        }

        /// <summary>
        /// Flag indicating that the settings have been modified by the user and a save is needed should
        /// the user elect not to cancel.
        /// </summary>
        public bool IsSaveRequired
        {
            get { return _isSaveRequired; }
            private set { SetProperty(ref _isSaveRequired, value, "IsSaveRequired"); }
        }

        public SettingsTab SelectedTab
        {
            get { return _selectedTab; }
            set { SetProperty(ref _selectedTab, value, "SelectedTab"); }
        }

        #endregion Public Properties

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsViewModelBase()
        {
            DownloadLocation = App.Current.ViewModelLocator.DownloadLocationSettingsViewModel;
            DownloadLocation.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            UpdateSourceLocation = App.Current.ViewModelLocator.SourceLocationSettingsViewModel;
            UpdateSourceLocation.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            Proxy = App.Current.ViewModelLocator.ProxySettingsViewModel;
            Proxy.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            AdvancedDriverRestore = App.Current.ViewModelLocator.AdvancedDriverRestoreSettingsViewModel;
            AdvancedDriverRestore.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            BIOSSettings = App.Current.ViewModelLocator.BIOSSettingsViewModel;
            BIOSSettings.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            Schedule = App.Current.ViewModelLocator.ScheduleTabViewModel;
            Schedule.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            UpdateFilter = App.Current.ViewModelLocator.FilterSettingsViewModel;
            UpdateFilter.PropertyChanged += SettingsSubViewModel_PropertyChanged;
            UserConsent = App.Current.ViewModelLocator.UserConsentViewModel;
            UserConsent.PropertyChanged += SettingsSubViewModel_PropertyChanged;
        }

        #region Command Properties

        /// <summary>
        /// Restores the settings to their defaults values.
        /// </summary>
        public ICommand RestoreSettingsCommand
        {
            get
            {
                if (_restoreDefaultSettingsCmd == null)
                {
                    // Both commands use CanSave, which returns _canSave. That field is always true
                    // in this class.
                    _restoreDefaultSettingsCmd = new DelegateCommand<Torritix_Window>(DoRestoreProgramDefaultSettings, CanSave);
                }
                return _restoreDefaultSettingsCmd;
            }
        }

        /// <summary>
        /// Either saves the user changes or simply ignores them by closing all settings dialogs.
        /// </summary>
        public ICommand SaveOrCancelUserChangesCommand
        {
            get
            {
                if (_saveUserOrCancelSettingsCommand == null)
                {
                    _saveUserOrCancelSettingsCommand = new DelegateCommand<Torritix_Window>(DoSaveOrCancelUserSettings, CanSave);
                }
                return _saveUserOrCancelSettingsCommand;
            }
        }

        #endregion Command Properties

        #region Event Handlers

        /// <summary>
        /// Property changed event handler for the settings view model.
        /// This method is called when a property of one of the sub view models changes on the settings dialog.
        /// We set the Dirty property in this case so that we know what settings we must alert the user to on a call to Save or Cancel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsSubViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any sub view model marks a save as needed, even a change made
            // in code rather than by the user.
            IsSaveRequired = true;
            // Each view model is listed at most once, however many of its properties change.
            if (sender is ViewModel && !(_dirtySettingsList.Contains(sender)))
            {
                _dirtySettingsList.Add((ViewModel)sender);
            }
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Prompts the user to ensure that resetting all values to their defaults is the desired course of action.
        /// Should the user proceed with the restore, this method will also reset the values of its subordinate view models.
        /// </summary>
        private void DoRestoreProgramDefaultSettings(Torritix_Window owner)
        {
            // Without a reference to the parent, we can't do anything
            if (owner == null)
            {
                // With no owner there is no parent for the confirmation box, so nothing is reset.
                return;
            }

            // get the Warning message string
            string warningMessage = (string)App.Current.FindResource("localOverwriteWarningMessage");
            string warningHeading = (string)App.Current.FindResource("localOverwriteWarningHeading");
            // Prompt the user to ensure they are sure they want to overwrite.
            MessageBoxResult dlgResult = Torritix_MessageBox.Show(owner, warningHeading, warningMessage, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (dlgResult == MessageBoxResult.Yes)
            {
                try
                {
                    // Restore the default settings
                    RestoreDefaultSettings();

                    // We need to clear the dirty status of the data so the user doesn't
                    // get prompted to confirm about which we don't care.
                    this.IsSaveRequired = false;
                    // Restoring defaults sets view model properties, and that fires the change
                    // handler. Clearing afterwards drops those changes from the save.
                    this._dirtySettingsList.Clear();
                    _logger.Info("Default Application Settings Restored");
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception Occurred.", ex);
                }
            }
        }

        /// <summary>
        /// Prior to saving the user's changes, we must check to see if any of its sub view models
        /// are currently showing validation warnings to the user.  If so, we will want to move the
        /// selected tab to the viewmodel specific to the selected item.
        /// Once we check for validation we simply allow the owning dialog to close and
        /// allow the mainwindow to continue under previously selected settings.
        /// </summary>
        /// <param name="dialog">the parent dialog.</param>
        private void DoSaveOrCancelUserSettings(Torritix_Window dialog)
        {
            // Without a reference to the parent, we can't do anything
            if (dialog == null)
            {
                return;
            }

            try
            {
                // getting proxy and filter viewmodel.
                IProxySettingsViewModel proxyViewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;
                IUpdateFilterTabViewModel filterSettingsViewModel = App.Current.ViewModelLocator.FilterSettingsViewModel;

                // Checking Sub tabs
                if (dialog is SettingsView)
                {
                    // Save and Cancel share one command; the view records which of them ran it.
                    // Cancel skips validation and rolls the values back.
                    _isOk = (dialog as SettingsView).IsOkClicked;

                    if (_isOk)
                    {
                        // A non-empty validation message means the catalog path is invalid. Focus
                        // moves to that field and the dialog stays open.
                        if (!string.IsNullOrEmpty(App.Current.ViewModelLocator.SourceLocationSettingsViewModel.CatalogPathValidationMessage))
                        {
                            ((SettingsView)dialog).generalTabView.catalogSourceView.SetFocus();
                            App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.General;
                            return;
                        }

                        if (!ProxyValidation(proxyViewModel))
                        {
                            ((SettingsView)dialog).generalTabView.proxyView.SetFocus();
                            App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.General;
                            return;
                        }

                        // At least one filter must apply before the dialog can be saved.
                        if (!Extensions.Common.IsFiltersApplied(filterSettingsViewModel))
                        {
                            ((SettingsView)dialog).updateFilterView.updateFilterMessage.Focus();
                            App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.UpdateFilter;
                            return;
                        }
                    }

                    // Resetting the custom catalog path value.
                    App.Current.ViewModelLocator.SourceLocationSettingsViewModel.CustomCatalogPath = string.Empty;

                    // Validate filter and server success
                    ValidationSuccess();
                }
                else if (dialog is SetupView)
                {
                    _isOk = (dialog as SetupView).IsOkClicked;

                    // The Schedule settings are always saved from the setup view
                    _dirtySettingsList.Add(App.Current.ViewModelLocator.ScheduleTabViewModel as ViewModel);
                }
                else
                {
                    return;
                }

                // Convert any proxy settings from null to whatever the appropriate default value is for that setting
                // so that we can save the settings
                bool converted;
                // The order of these three steps matters. A null port becomes the default
                // indicator so it can be written, the settings are saved, and then the port is set
                // back to null for display.
                ConvertAnyProxySettingsBeforeSave(proxyViewModel, out converted);

                GetAndSetSettingsValue();

                // Convert any proxy settings back to null after we saves its settings
                ConvertBackAnyProxySettingsAfterSave(converted, proxyViewModel);

                // Refresh the view
                RefreshViewsOnSettingsChanges();

            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                // The list is also cleared after a failure, so half-processed entries do not carry
                // over into the next dialog session.
                this._dirtySettingsList.Clear();
            }

            // Close Dialog
            if (dialog != null && dialog.IsVisible)
            {
                dialog.DialogResult = true;
                dialog.Close();
            }
        }

        /// <summary>
        /// Converts the viewmodels Nullable Port value to the desired value so the setting will be saved properly
        /// if the user never changed it.
        /// This method gets called only if the Proxy Settings ViewModel in the dirty list.
        /// </summary>
        /// <param name="proxySettingsViewModel"></param>
        /// <param name="isAnySettingsConverted"></param>
        private void ConvertAnyProxySettingsBeforeSave(IProxySettingsViewModel proxySettingsViewModel, out bool isAnySettingsConverted)
        {
            // The caller's flag starts false, so the conversion is undone only when this method
            // changed the port.
            isAnySettingsConverted = false;
            // Guard against running this for any other viewmodel
            if (!(_dirtySettingsList.Contains(proxySettingsViewModel as ViewModel)))
            {
                return;
            }

            // A port is filled in only when it is empty and the proxy view model is dirty. A port
            // the user typed is never replaced.
            if (!proxySettingsViewModel.Port.HasValue)
            {
                proxySettingsViewModel.Port = proxySettingsViewModel.DefaultPortIndicator;
                isAnySettingsConverted = true;
            }
        }

        /// <summary>
        /// Converts the viewmodels proxy setting values after to the desired value proper after we save.
        /// </summary>
        /// <param name="isAnySettingsConverted"></param>
        /// <param name="proxySettingsViewModel"></param>
        private void ConvertBackAnyProxySettingsAfterSave(bool isAnySettingsConverted, IProxySettingsViewModel proxySettingsViewModel)
        {
            // Determine if we must convert anything, there is no need to proceed if we did not do anything to modify the
            // viewmodels port settings.
            if (!isAnySettingsConverted)
            {
                return;
            }

            // If the viewmodels property has the proxy convert code value in it, we want it plain and simple - null
            // If we took any action to convert the port, we may now need to convert it back for the client.
            if (proxySettingsViewModel.Port == proxySettingsViewModel.DefaultPortIndicator)
            {
                proxySettingsViewModel.Port = null;
            }
        }

        /// <summary>
        /// Some Settings values are required for display elsewhere in the GUI.  This method
        /// handles changes to settings that affect other views and triggers their respective updates.
        /// </summary>
        private void RefreshViewsOnSettingsChanges()
        {
            // The DownloadPath setting needs to update both the Settings GUI as well as the MainView
            App.Current.ViewModelLocator.DownloadLocationSettingsViewModel.DownloadPath = (string)Settings.General.DownloadPath;
            App.Current.ViewModelLocator.UpdateViewModel.RefreshViewOnSettingsChanges();
        }

        /// <summary>
        /// This method validates the proxy settings.
        /// 1.Skips the validation when saving is not requested or the default proxy is used.
        /// 2.Validates the proxy settings using the ProxyUriUtility class.
        /// 3.Returns True if all the settings are valid else False is returned.
        /// </summary>
        private bool ProxyValidation(IProxySettingsViewModel proxySettingsViewModel)
        {
            try
            {
                // All warning flags are reset first, so only the failure found in this pass is
                // shown to the user.
                proxySettingsViewModel.MandatoryServerTextIsEnabled = false;
                proxySettingsViewModel.MandatoryUnameTextIsEnabled = false;
                proxySettingsViewModel.ValidateServerIsEnabled = false;
                proxySettingsViewModel.ValidatePortIsEnabled = false;

                // Cancel and the default proxy skip all checks, and either one counts as valid.
                if (!_isOk || proxySettingsViewModel.UseDefaultProxy)
                {
                    return true;
                }

                // Outcomes by input: no server and no port fails with a server-required message;
                // no server with a port also checks the port, then fails on the server; a server
                // alone needs a valid host name; a server with a port must pass each check and the
                // combined check.
                if (proxySettingsViewModel.Server == string.Empty)
                {
                    if (!proxySettingsViewModel.Port.HasValue)
                    {
                        proxySettingsViewModel.MandatoryServerTextIsEnabled = true;
                        return false;
                    }
                }

                if (proxySettingsViewModel.Server == string.Empty)
                {
                    if (proxySettingsViewModel.Port.HasValue)
                    {
                        ValidatePort();
                        proxySettingsViewModel.MandatoryServerTextIsEnabled = true;
                        return false;
                    }
                }

                if (proxySettingsViewModel.Server != string.Empty)
                {
                    if (!proxySettingsViewModel.Port.HasValue)
                    {
                        ValidateServerName();
                        if (!_serverValidationResult)
                        {
                            return false;
                        }
                    }
                }

                if (proxySettingsViewModel.Server != string.Empty)
                {
                    if (proxySettingsViewModel.Port.HasValue)
                    {
                        ValidateServerName();
                        ValidatePort();

                        if (!_serverValidationResult || !_portValidationResult)
                        {
                            return false;
                        }

                        // Make sure server and port work well together
                        ValidateCombinedServerNameAndPort();
                        if (!_serverValidationResult || !_portValidationResult)
                        {
                            return false;
                        }
                    }
                }

                // A user name is required only when authentication is on. The password is never
                // checked.
                if (!proxySettingsViewModel.UseAuthentication)
                {
                    return true;
                }

                if (proxySettingsViewModel.UserName == string.Empty)
                {
                    proxySettingsViewModel.MandatoryUnameTextIsEnabled = true;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                return false;
            }
        }

        /// <summary>
        /// Validates the filter and proxy ValidationSuccess.
        /// </summary>
        public void ValidationSuccess()
        {
            try
            {
                IProxySettingsViewModel proxySettingsViewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;
                IUpdateFilterTabViewModel updateFilterViewModel = App.Current.ViewModelLocator.FilterSettingsViewModel;
                IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

                proxySettingsViewModel.ValidateServerIsEnabled = false;
                proxySettingsViewModel.ValidatePortIsEnabled = false;
                proxySettingsViewModel.MandatoryServerTextIsEnabled = false;
                proxySettingsViewModel.MandatoryUnameTextIsEnabled = false;
                updateFilterViewModel.MandatoryFilterTextIsVisible = false;
                updateViewModel.WarningMessage = string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// This method validates the ServerName using the value specified for the Proxy Server setting.
        /// ServerName validation uses ProxyUriUtility to confirm that the value is a valid hostname.
        /// Empty value is considered as invalid
        /// </summary>
        private void ValidateServerName()
        {
            try
            {
                IProxySettingsViewModel proxySettingsViewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;

                // An empty or blank server fails before ProxyUriUtility is called.
                if (string.IsNullOrWhiteSpace(proxySettingsViewModel.Server))
                {
                    _logger.Error("Proxy Server setting is null or white space.");
                    proxySettingsViewModel.ValidateServerIsEnabled = true;
                    _serverValidationResult = false;
                    return;
                }

                Uri proxyUri = null;
                // The port is passed as null, so only the host part is checked here.
                ProxyUriUtility.ReturnCodes result = ProxyUriUtility.MakeProxyUri(proxySettingsViewModel.Server, null, exc => _logger.Warn(exc.Message, exc), out proxyUri);

                if (result == ProxyUriUtility.ReturnCodes.OK)
                {
                    _serverValidationResult = true;
                }
                else
                {
                    LogProxyUriValidationResult(result);
                    proxySettingsViewModel.ValidateServerIsEnabled = true;
                    _serverValidationResult = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to validate the Proxy Server setting.", ex);
                _serverValidationResult = false;
            }
        }

        /// <summary>
        /// This validates the Proxy port number.
        /// An empty port is considered as valid.
        /// Proxy is considered as valid if the port number is between 0 and 65535.
        /// </summary>
        public void ValidatePort()
        {
            try
            {
                IProxySettingsViewModel proxySettingsViewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;

                // An empty port passes, and a default is filled in later, at save time.
                if (!proxySettingsViewModel.Port.HasValue)
                {
                    _portValidationResult = true;
                    return;
                }

                // Valid ports are 0 through 65535, both ends included. For example, 65536 or -1
                // sets the port warning.
                if (proxySettingsViewModel.Port < 0 || proxySettingsViewModel.Port > _proxyPortMaxValue)
                {
                    proxySettingsViewModel.ValidatePortIsEnabled = true;
                    _portValidationResult = false;
                    return;
                }
                else
                {
                    _portValidationResult = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to validate the Proxy Port setting.", ex);
                _portValidationResult = false;
            }
        }

        /// <summary>
        /// This method validates the ServerName and the Port using the values specified for those settings.
        ///
        /// ServerName validation uses ProxyUriUtility to confirm that the value is a valid hostname.
        /// Port validation uses ProxyUriUtility to confirm that the value correctly corresponds to the value the user specified for the
        /// ServerName.
        ///
        /// This method assumes that ServerName and Port are valid on their own. It does not validate Server nor Port on their own. Instead it
        /// only validates the combination of ServerName and Port.
        /// </summary>
        private void ValidateCombinedServerNameAndPort()
        {
            // Both results start as valid, and only a failing branch below sets one of them back
            // to false.
            _serverValidationResult = _portValidationResult = true;

            try
            {
                IProxySettingsViewModel proxySettingsViewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;

                if (string.IsNullOrWhiteSpace(proxySettingsViewModel.Server))
                {
                    _logger.Error("Proxy Server setting is null or white space.");
                    _serverValidationResult = false;
                    proxySettingsViewModel.ValidateServerIsEnabled = true;
                    return;
                }

                Uri proxyUri = null;
                ProxyUriUtility.ReturnCodes result = ProxyUriUtility.MakeProxyUri(proxySettingsViewModel.Server, proxySettingsViewModel.Port, exc => _logger.Warn(exc.Message, exc), out proxyUri);

                if (result == ProxyUriUtility.ReturnCodes.OK)
                {
                    return;
                }

                LogProxyUriValidationResult(result);

                // Format and scheme errors are blamed on the server, while conflict and range
                // errors are blamed on the port. Any other code flags both fields.
                switch (result)
                {
                    case ProxyUriUtility.ReturnCodes.BadlyFormatted:
                    case ProxyUriUtility.ReturnCodes.BadScheme:
                        _serverValidationResult = false;
                        proxySettingsViewModel.ValidateServerIsEnabled = true;
                        break;
                    case ProxyUriUtility.ReturnCodes.Conflict:
                    case ProxyUriUtility.ReturnCodes.HostBadPortNum:
                        _portValidationResult = false;
                        proxySettingsViewModel.ValidatePortIsEnabled = true;
                        break;
                    case ProxyUriUtility.ReturnCodes.OK:
                        // We should never hit this case, as we only go to this portion of the code if the return result
                        // was NOT ReturnCodes.OK; we are simply satisfying a build warning by adding all enumeration declarations to this switch statement
                        break;
                    default:
                        _serverValidationResult = false;
                        proxySettingsViewModel.ValidateServerIsEnabled = true;
                        _portValidationResult = false;
                        proxySettingsViewModel.ValidatePortIsEnabled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to validate the combination of Proxy Server and Proxy Port settings.", ex);
                _serverValidationResult = false;
                _portValidationResult = false;
            }
        }

        /// <summary>
        /// Writes Proxy URI validation results to the logger
        /// <param name="result"></param>
        /// </summary>
        private void LogProxyUriValidationResult(ProxyUriUtility.ReturnCodes result)
        {
            string errorMessage = null;

            switch (result)
            {
                case ProxyUriUtility.ReturnCodes.BadlyFormatted:
                    errorMessage = string.Format("The value specified for the {0} setting is badly formatted.", "Proxy Server");
                    break;
                case ProxyUriUtility.ReturnCodes.BadScheme:
                    errorMessage = string.Format("The value specified for the {0} setting has an invalid scheme.", "Proxy Server");
                    break;
                case ProxyUriUtility.ReturnCodes.Conflict:
                    errorMessage = string.Format("The value specified for the {0} setting conflicts with the value specified for the ({1}) setting.",
                        "Proxy Port", "Proxy Server");
                    break;
                case ProxyUriUtility.ReturnCodes.HostBadPortNum:
                    errorMessage = string.Format("The value specified for the {0} setting is out of range.",
                         "Proxy Port");
                    break;
                case ProxyUriUtility.ReturnCodes.OK:
                    // We should never hit this case, as we only go to this portion of the code if the return result
                    // was NOT ReturnCodes.OK; we are simply satisfying a build warning by adding all enumeration declarations to this switch statement
                    break;
                default:
                    errorMessage = "The configured custom proxy settings are invalid.";
                    break;
            }

            if (errorMessage != null)
            {
                _logger.Warn(errorMessage);
            }
        }

        /// <summary>
        /// Retrieves the values contained in the named viewmodel and sets the config settings to those values.
        /// </summary>
        private void GetAndSetSettingsValue()
        {
            foreach (ViewModel viewModel in _dirtySettingsList)
            {
                // The view model's runtime type name is parsed case-insensitively against
                // SettingsViewModels. An unmapped name gives a null type, and that view model is
                // skipped.
                Type type = GetTypeValue(viewModel.GetType().Name);
                if (type != null)
                {
                    // Public static properties of the settings class and of its direct nested
                    // classes are collected into one list. Classes nested deeper are not searched.
                    List<PropertyInfo> configProperties = type.GetProperties(BindingFlags.Static | BindingFlags.Public).ToList();
                    Type[] nestedClasses = type.GetNestedTypes();
                    foreach (Type nestedClass in nestedClasses)
                    {
                        var nestedProperties = nestedClass.GetProperties(BindingFlags.Static | BindingFlags.Public).ToList();
                        foreach (var nestedProperty in nestedProperties)
                        {
                            configProperties.Add(nestedProperty);
                        }
                    }
                    CompareAndSetValues(viewModel, configProperties);
                }
            }

            // Change notifications are raised only after every dirty view model has been written,
            // so listeners read the final configuration.
            foreach (ViewModel viewModel in _dirtySettingsList)
            {
                if (viewModel is IUpdateFilterTabViewModel)
                {
                    // Download Filter change
                    MainViewModelBase.DownloadFilterChanged(this);
                }
                else if (viewModel is IAdvancedDriverRestoreSettingsViewModel)
                {
                    MainViewModelBase.AdvancedDriverRestoreIsAvailableChanged(this);
                }
            }

            // Clearing the list here means the next save or cancel starts with no dirty view
            // models.
            this._dirtySettingsList.Clear();
        }

        /// <summary>
        /// Gets the settings type based on viewmodel.
        /// </summary>
        /// <param name="viewModel">Name of the view model</param>
        /// <returns>settings type</returns>
        private Type GetTypeValue(string viewModel)
        {
            System.Type type = null;
            SettingsViewModels sViewModel;
            // The result is ignored. On a failed parse, sViewModel holds the enum's zero value,
            // and the switch acts on that value.
            Enum.TryParse(viewModel, true, out sViewModel);

            switch (sViewModel)
            {
                case SettingsViewModels.ProxySettingsViewModel:
                    type = typeof(Settings.General.CustomProxySettings);
                    break;
                case SettingsViewModels.AdvancedDriverRestoreSettingsViewModel:
                    type = typeof(Settings.AdvancedDriverRestore);
                    break;
                case SettingsViewModels.DownloadLocationSettingsViewModel:
                case SettingsViewModels.SourceLocationSettingsViewModel:
                case SettingsViewModels.BIOSSettingsViewModel:
                case SettingsViewModels.UserConsentViewModel:
                    type = typeof(Settings.General);
                    break;
                case SettingsViewModels.FilterSettingsViewModel:
                    type = typeof(Settings.UpdateFilter);
                    break;
                case SettingsViewModels.ScheduleTabViewModel:
                    type = typeof(Torritix.Obviria.UserSettings.Configuration.Settings.Schedule);
                    break;
                case SettingsViewModels.SettingsViewModel:
                    type = null;
                    break;
                default:
                    type = null;
                    break;
            }
            return type;
        }

        /// <summary>
        /// This method compares and sets appropriate values.
        /// </summary>
        /// <param name="viewModel">viewmodel</param>
        /// <param name="configProperties">configuration properties</param>
        private void CompareAndSetValues(ViewModel viewModel, List<PropertyInfo> configProperties)
        {
            // The schedule is registered only on OK, and before the settings loop runs. The
            // schedule's own configuration properties are then written by the loop below.
            if (_isOk)
            {
                ScheduleTabViewModel scheduleViewModel;
                if ((scheduleViewModel = viewModel as ScheduleTabViewModel) != null)
                {
                    // The scheduler is disposed after registering, and it uses the storage path
                    // from the service configuration.
                    using (IScheduler scheduler = Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
                    {
                        // Look up the previously scheduled event
                        IScheduledEvent existingEvent = scheduler.GetEvents(App.ApplicationInfo.Name)
                            .FirstOrDefault(o => o.AppID.Equals(App.ApplicationInfo.Name) && o.EventID == _scheduledUpdatesEventId);
                        switch (scheduleViewModel.ScheduleMode)
                        {
                            case ScheduleModeOption.Everyday:
                                // The daily mode uses the configured interval and the current time
                                // of day. The time chosen in the view model is not used for this
                                // mode.
                                scheduler.RegisterEveryNumberOfDaysEvent(App.ApplicationInfo.Name, _scheduledUpdatesEventId, ServiceCfg.UpdateScheduler.AutoUpdateIntervalDays, DateTime.Now.TimeOfDay);
                                break;

                            case ScheduleModeOption.Weekly:
                                scheduler.RegisterWeeklyEvent(App.ApplicationInfo.Name, _scheduledUpdatesEventId, scheduleViewModel.DayOfWeek, scheduleViewModel.Time.TimeOfDay);
                                break;

                            case ScheduleModeOption.Monthly:
                                // If the day of month is outside the Int16 range, Convert.ToInt16
                                // throws. That exception reaches the catch in
                                // DoSaveOrCancelUserSettings, which clears the dirty list and
                                // still closes the dialog.
                                scheduler.RegisterMonthlyEvent(App.ApplicationInfo.Name, _scheduledUpdatesEventId, Convert.ToInt16(scheduleViewModel.DayOfMonth), scheduleViewModel.Time.TimeOfDay);
                                break;
                        }
                    }
                }
            }

            // Set the settings value.
            foreach (PropertyInfo property in configProperties)
            {
                // A configuration property is copied only when the view model has a public
                // property with exactly the same name. Properties without a match are ignored.
                PropertyInfo source = viewModel.GetType().GetProperty(property.Name);
                if (source != null)
                {
                    var modelProp = source.GetValue(viewModel);
                    var configProp = property.GetValue(null);
                    // Values are compared by their string form, and a null view model value counts
                    // as an empty string. A string[] is always treated as changed, because its
                    // ToString gives the type name rather than the contents.
                    bool isViewModelAndSettingsDifferent = !(modelProp == null ? string.Empty : modelProp.ToString()).Equals(configProp.ToString()) || modelProp is string[];
                    if (isViewModelAndSettingsDifferent)
                    {
                        // The same loop serves both buttons. On OK the view model value is written
                        // to the configuration; otherwise the view model is rolled back to the
                        // stored configuration value.
                        if (_isOk)
                        {
                            if (modelProp is SecureString)
                            {
                                // Secure strings are turned into plain strings before they are
                                // stored, because the configuration property holds a simple string
                                // value.
                                property.SetValue(null, Torritix.Obviria.Configuration.ConfigValueConvert.FromSimple(typeof(string), PasswordManager.ConvertSecureStringToString((SecureString)modelProp)));
                            }
                            else
                            {
                                property.SetValue(null, Torritix.Obviria.Configuration.ConfigValueConvert.FromSimple(source.PropertyType, modelProp));
                            }
                        }
                        else if (modelProp is SecureString)
                        {
                            // On cancel the stored plain value is wrapped back into a
                            // SecureString, so the password box gets the same type it exposes.
                            source.SetValue(viewModel, PasswordManager.ConvertStringToSecureString(Torritix.Obviria.Configuration.ConfigValueConvert.ToSimple(configProp).ToString()));
                        }
                        else
                        {
                            source.SetValue(viewModel, Torritix.Obviria.Configuration.ConfigValueConvert.ToSimple(configProp));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method Determines whether or not the currently open settings dialog is able to
        /// save it's state.  Currently unnecessary as there are no failure scenarios, but
        /// we should extend this method should that change.
        /// </summary>
        /// <param name="dialog">The settings dialog to evaluate</param>
        /// <returns>A boolean that indicates whether or not the dialog can be saved.</returns>
        private bool CanSave(Torritix_Window dialog)
        {
            return _canSave;
        }

        /// <summary>
        /// Resets settings for all settings viewmodels to their defaults.
        /// </summary>
        private void RestoreDefaultSettings()
        {
            try
            {
                // Set all values back to their default
                Obviria.Configuration.ConfigManager.ResetAll(typeof(Settings), true);

                // Assign the reset default values to the View Models
                AssignViewModelValues();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Assigns the settings values to their respective View Models.
        /// </summary>
        public void AssignViewModelValues()
        {
            try
            {
                // getting viewmodels
                IDownloadLocationSettingsViewModel downloadLocatinoViewModel = App.Current.ViewModelLocator.DownloadLocationSettingsViewModel;
                ISourceLocationSettingsViewModel sourceLocationSettingsViewModel = App.Current.ViewModelLocator.SourceLocationSettingsViewModel;
                IProxySettingsViewModel proxySettingsViewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;
                IBIOSSettingsViewModel biosSettingsViewModel = App.Current.ViewModelLocator.BIOSSettingsViewModel;
                IScheduleTabViewModel scheduleViewModel = App.Current.ViewModelLocator.ScheduleTabViewModel;
                IUpdateFilterTabViewModel updateFilterViewModel = App.Current.ViewModelLocator.FilterSettingsViewModel;
                IAdvancedDriverRestoreSettingsViewModel driverRestoreViewViewModel = App.Current.ViewModelLocator.AdvancedDriverRestoreSettingsViewModel;
                IUserConsentViewModel userConsentViewModel = App.Current.ViewModelLocator.UserConsentViewModel;

                // Bind Download path
                downloadLocatinoViewModel.DownloadPath = (string)Settings.General.DownloadPath;

                // Bind Source location
                sourceLocationSettingsViewModel.CatalogsPath = Settings.General.CatalogsPath;

                // Bind Proxy path
                proxySettingsViewModel.UseDefaultProxy = Settings.General.CustomProxySettings.UseDefaultProxy;
                proxySettingsViewModel.Server = Settings.General.CustomProxySettings.Server;
                proxySettingsViewModel.Port = Settings.General.CustomProxySettings.Port;

                // The default port indicator is shown to the user as an empty port.
                proxySettingsViewModel.Port = proxySettingsViewModel.Port == proxySettingsViewModel.DefaultPortIndicator ? null : proxySettingsViewModel.Port;
                proxySettingsViewModel.UseAuthentication = Settings.General.CustomProxySettings.UseAuthentication;
                proxySettingsViewModel.UserName = Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
                proxySettingsViewModel.Password = PasswordManager.ConvertStringToSecureString(Settings.General.CustomProxySettings.ProxyAuthentication.Password);
                // Proxy warnings are cleared so that none remain from values the user typed
                // before.
                ValidationSuccess();

                // Bind BIOS Settings
                biosSettingsViewModel.BIOSPassword = PasswordManager.ConvertStringToSecureString(Settings.General.BIOSPassword);
                biosSettingsViewModel.SuspendBitLocker = Settings.General.SuspendBitLocker;
                App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableShowPassword(true);
                // Bind userConsent settings
                userConsentViewModel.UserConsent = Settings.General.UserConsent;

                // Bind Schedule settings
                scheduleViewModel.AutomationMode = Settings.Schedule.AutomationMode;
                scheduleViewModel.RebootWait = Settings.Schedule.RebootWait;
                scheduleViewModel.ScheduleMode = Settings.Schedule.ScheduleMode;
                scheduleViewModel.Time = Settings.Schedule.Time;
                scheduleViewModel.DayOfWeek = Settings.Schedule.DayOfWeek;
                scheduleViewModel.DayOfMonth = Settings.Schedule.DayOfMonth;

                // Bind UpdateFilter settings
                updateFilterViewModel.FilterApplicableMode = Settings.UpdateFilter.FilterApplicableMode;
                updateFilterViewModel.IsCriticalUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
                updateFilterViewModel.IsOptionalUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;
                updateFilterViewModel.IsRecommendedUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
                updateFilterViewModel.IsDriverSelected = Settings.UpdateFilter.UpdateType.IsDriverSelected;
                updateFilterViewModel.IsApplicationSelected = Settings.UpdateFilter.UpdateType.IsApplicationSelected;
                updateFilterViewModel.IsBiosSelected = Settings.UpdateFilter.UpdateType.IsBiosSelected;
                updateFilterViewModel.IsFirmwareSelected = Settings.UpdateFilter.UpdateType.IsFirmwareSelected;
                updateFilterViewModel.IsUtilitySelected = Settings.UpdateFilter.UpdateType.IsUtilitySelected;
                updateFilterViewModel.IsUpdateTypeOtherSelected = Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected;
                updateFilterViewModel.IsAudioSelected = Settings.UpdateFilter.DeviceCategory.IsAudioSelected;
                updateFilterViewModel.IsChipsetSelected = Settings.UpdateFilter.DeviceCategory.IsChipsetSelected;
                updateFilterViewModel.IsInputSelected = Settings.UpdateFilter.DeviceCategory.IsInputSelected;
                updateFilterViewModel.IsNetworkSelected = Settings.UpdateFilter.DeviceCategory.IsNetworkSelected;
                updateFilterViewModel.IsStorageSelected = Settings.UpdateFilter.DeviceCategory.IsStorageSelected;
                updateFilterViewModel.IsVideoSelected = Settings.UpdateFilter.DeviceCategory.IsVideoSelected;
                updateFilterViewModel.IsDeviceCategoryOtherSelected = Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected;

                // Bind DriverRestore settings
                driverRestoreViewViewModel.IsCabSourceTorritix = Settings.AdvancedDriverRestore.IsCabSourceTorritix;
                driverRestoreViewViewModel.CabPath = Settings.AdvancedDriverRestore.CabPath;
                driverRestoreViewViewModel.IsAdvancedDriverRestoreEnabled = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        #endregion Private Methods
    }
}
