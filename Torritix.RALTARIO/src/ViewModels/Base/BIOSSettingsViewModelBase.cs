namespace Torritix.RALTARIO.ViewModels.Base
{
    // Using Directives
    using System.Security;
    using System.Windows;
    using System.Windows.Input;
    using Obviria.UserSettings.Configuration;
    using Clarity.Controls;
    using Clarity.MVVM;
    using RALTARIO.ViewModels.Extensions;
    using RALTARIO.ViewModels.Interface;
    using DialogResult = System.Windows.Forms.DialogResult;

    /// <summary>
    /// BIOSSettingsViewModelBase class
    /// </summary>
    public class BIOSSettingsViewModelBase : ViewModel, IBIOSSettingsViewModel
    {
        private SecureString _password;
        private bool _showPasswordIsEnabled;
        private bool _suspendBitLocker;

        private DelegateCommand<Torritix_Window> _clearPasswordCmd = null;

        /// <summary>
        /// Gets and sets a value indicating whether the "Show Password" button is enabled or not.
        /// </summary>
        public bool ShowPasswordIsEnabled
        {
            get { return _showPasswordIsEnabled; }
            set { SetProperty(ref _showPasswordIsEnabled, value); }
        }

        /// <summary>
        /// Gets and sets the user input for the BIOS password.
        /// </summary>
        public SecureString BIOSPassword
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Gets and sets the status of BIOS related controls.
        /// </summary>
        public bool IsBIOSPasswordEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Gets and sets the value of Suspend BitLocker.
        /// </summary>
        public bool SuspendBitLocker
        {
            get { return _suspendBitLocker; }
            set { SetProperty(ref _suspendBitLocker, value); }
        }

        /// <summary>
        /// Gets and sets the status of isSuspendBitLockerEnabled.
        /// </summary>
        public bool IsSuspendBitLockerEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Initializes a new instance of the BIOSSettingsViewModelBase class.
        /// </summary>
        public BIOSSettingsViewModelBase()
        {
            // The stored password is converted once at construction; later changes to the setting
            // are not picked up here.
            this.BIOSPassword = PasswordManager.ConvertStringToSecureString((string)Settings.General.BIOSPassword);
            this.SuspendBitLocker = Settings.General.SuspendBitLocker;
        }

        /// <summary>
        /// To enable the Show Passoword button
        /// </summary>
        /// <param name="isUserTyping"></param>
        public void EnableShowPassword(bool isUserTyping)
        {
            // The non-short-circuit | gives isUserTyping alone the power to enable the button, and
            // && binds tighter, so this is (enabled && empty) | isUserTyping.
            ShowPasswordIsEnabled = IsBIOSPasswordEnabled && 
                (BIOSPassword == null || BIOSPassword.Length <= 0) | 
                isUserTyping;                
        }

        public ICommand ClearPasswordCommand
        {
            get
            {
                if (_clearPasswordCmd == null)
                {
                    _clearPasswordCmd = new DelegateCommand<Torritix_Window>(DoClearPassword, null);
                }

                return _clearPasswordCmd;
            }
        }

        private void DoClearPassword(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }
            // The new SecureString is set through the locator instance, which may be this same
            // object; Clear then empties whatever BIOSPassword now holds.
            App.Current.ViewModelLocator.BIOSSettingsViewModel.BIOSPassword = new SecureString();
            this.BIOSPassword.Clear();
            App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableShowPassword(true);
        }
    }
}
