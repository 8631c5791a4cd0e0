/*
 * Holds the side bar's machine and activity values as bindable properties, each setter going
 * through SetProperty so bound controls are notified. Each command is created on first read and
 * then cached, so every binding gets the same instance. Three commands open modal windows owned by
 * the main window and can run only while IsLinksEnabled is true. The feedback command hands
 * FeedbackLinkUrl to the shell and can run only while that URL is non-empty. Refresh does nothing
 * here and is left for derived classes.
 */
using System;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The side bar: the machine's model, service tag and type, the last check and install, the
    /// links to the system details, update history and activity log windows, and the feedback
    /// page.
    /// </summary>
    public class SideBarViewModelBase : ViewModel, ISideBarViewModel
    {
        /// <summary>
        /// Protected so derived classes log through it; typeof is fixed here, so the logger is
        /// named after this base type even in a derived instance.
        /// </summary>
        protected readonly ILog _logger = LogManager.GetLogger(typeof(SideBarViewModelBase));

        private string _modelName;
        private string _serviceTag;
        private string _bios;
        private string _osInfo;
        private string _version;
        private string _modelValue;
        private string _svctag;
        private string _osLanguageSetting;
        private string _feedbackLinkUrl;
        private int _appLanguageId;
        /// <summary>
        /// Both dates stay at DateTime.MinValue until a setter runs.
        /// </summary>
        private DateTime _lastCheckForUpdates;
        private DateTime _lastInstallUpdates;
        private SystemType _systemType;
        /// <summary>
        /// Both flags start true, so the links can be used before anything updates the app's state.
        /// </summary>
        private bool _isAppIdle = true;
        private bool _isLinksEnabled = true;
        private DelegateCommand _systemDetailsCommand;
        private DelegateCommand _updateHistoryCommand;
        private DelegateCommand _activityLogCommand;
        private DelegateCommand _feedbackCommand;

        public string ModelName
        {
            get { return _modelName; }
            set { SetProperty(ref _modelName, value); }
        }

        public string ServiceTag
        {
            get { return _serviceTag; }
            set { SetProperty(ref _serviceTag, value); }
        }

        public string Bios
        {
            get { return _bios; }
            set { SetProperty(ref _bios, value); }
        }

        public string OsInfo
        {
            get { return _osInfo; }
            set { SetProperty(ref _osInfo, value); }
        }

        /// <summary>
        /// The program's version, encoded for the feedback link.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        public string ModelValue
        {
            get { return _modelValue; }
            set { SetProperty(ref _modelValue, value); }
        }

        public string Svctag
        {
            get { return _svctag; }
            set { SetProperty(ref _svctag, value); }
        }

        public string OsLanguageSetting
        {
            get { return _osLanguageSetting; }
            set { SetProperty(ref _osLanguageSetting, value); }
        }

        public string FeedbackLinkUrl
        {
            get { return _feedbackLinkUrl; }
            set { SetProperty(ref _feedbackLinkUrl, value); }
        }

        public int AppLanguageId
        {
            get { return _appLanguageId; }
            set { SetProperty(ref _appLanguageId, value); }
        }

        public DateTime LastCheckForUpdates
        {
            get { return _lastCheckForUpdates; }
            set { SetProperty(ref _lastCheckForUpdates, value); }
        }

        public DateTime LastInstallUpdates
        {
            get { return _lastInstallUpdates; }
            set { SetProperty(ref _lastInstallUpdates, value); }
        }

        public SystemType SystemType
        {
            get { return _systemType; }
            set { SetProperty(ref _systemType, value); }
        }

        public bool IsAppIdle
        {
            get { return _isAppIdle; }
            set { SetProperty(ref _isAppIdle, value); }
        }

        public bool IsLinksEnabled
        {
            get { return _isLinksEnabled; }
            set { SetProperty(ref _isLinksEnabled, value); }
        }

        /// <summary>
        /// Opens the system details window, which lists the inventory that the service collects.
        /// </summary>
        public ICommand SystemDetailsCommand
        {
            get
            {
                if (_systemDetailsCommand == null)
                {
                    // The can-execute lambda reads IsLinksEnabled each time it is queried, so it
                    // sees the current value rather than the value at creation.
                    _systemDetailsCommand = new DelegateCommand(ShowSystemDetails, () => IsLinksEnabled);
                }
                return _systemDetailsCommand;
            }
        }

        public ICommand UpdateHistoryCommand
        {
            get
            {
                if (_updateHistoryCommand == null)
                {
                    // A new window is built on every run; ShowDialog blocks until the user closes
                    // it.
                    _updateHistoryCommand = new DelegateCommand(() => new UpdateHistoryView { Owner = App.Current.MainWindow }.ShowDialog(), () => IsLinksEnabled);
                }
                return _updateHistoryCommand;
            }
        }

        public ICommand ActivityLogCommand
        {
            get
            {
                if (_activityLogCommand == null)
                {
                    // This follows the same pattern as the update history command, but opens the
                    // activity log window.
                    _activityLogCommand = new DelegateCommand(() => new ActivityLogView { Owner = App.Current.MainWindow }.ShowDialog(), () => IsLinksEnabled);
                }
                return _activityLogCommand;
            }
        }

        /// <summary>
        /// Opens the feedback page in the browser.
        /// </summary>
        public ICommand FeedbackCommand
        {
            get
            {
                if (_feedbackCommand == null)
                {
                    // UseShellExecute makes the shell open the URL with its registered handler
                    // instead of starting it as a program; an empty URL disables the command.
                    _feedbackCommand = new DelegateCommand(() => Process.Start(new ProcessStartInfo(FeedbackLinkUrl) { UseShellExecute = true }), () => !string.IsNullOrEmpty(FeedbackLinkUrl));
                }
                return _feedbackCommand;
            }
        }

        /// <summary>
        /// This virtual method is empty here; a derived class overrides it to reload the values
        /// above.
        /// </summary>
        public virtual void Refresh()
        {
        }

        private void ShowSystemDetails()
        {
            // The view model comes from the locator, so each opening reuses one instance and its
            // DetailListing from an earlier load.
            var viewModel = App.Current.ViewModelLocator.SystemDetailsViewModel;
            var view = new SystemDetailsView { Owner = App.Current.MainWindow };
            // The window lists DetailListing, which GetInventoryData replaces when the service answers.
            view.SetBinding(System.Windows.FrameworkElement.DataContextProperty, new Binding(nameof(ISystemDetailsViewModel.DetailListing)) { Source = viewModel });
            // This call comes before ShowDialog because ShowDialog blocks until the window closes;
            // the binding is already set, so a later change to DetailListing reaches the open
            // window.
            viewModel.GetInventoryData();
            view.ShowDialog();
        }
    }
}
