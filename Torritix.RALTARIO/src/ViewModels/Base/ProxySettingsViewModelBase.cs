/*
 * View model for the proxy settings, holding the values the user edits plus the enabled and
 * validation flags the view binds to. Setting UseDefaultProxy or UseAuthentication recomputes the
 * enabled flags through UpdateEnabledStates, which also reads the settings lock from
 * Common.IsControlEnabled. The Mandatory* and Validate* flags are plain stored values that only
 * outside code sets.
 */
using System.Security;
using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The proxy part of the general settings tab (Settings.General.CustomProxySettings, which
    /// SettingsViewModelBase saves by property name). The Mandatory* and Validate* flags show the
    /// validation messages that SettingsViewModelBase sets.
    /// </summary>
    public class ProxySettingsViewModelBase : ViewModel, IProxySettingsViewModel
    {
        private bool _useAuthentication;
        private bool _useAuthenticationIsEnabled;
        /// <summary>
        /// Starts true while every *Enabled field starts false; UpdateEnabledStates first runs when
        /// one of the two check-box properties is set, so until then those flags keep their false
        /// start.
        /// </summary>
        private bool _useDefaultProxy = true;
        /// <summary>
        /// Null until assigned; EnableShowPassword treats null and empty alike, as no stored
        /// password.
        /// </summary>
        private SecureString _password;
        /// <summary>
        /// Nullable, so an empty port box is held as null here rather than as
        /// DefaultPortIndicator's -1.
        /// </summary>
        private int? _port;
        private string _server = string.Empty;
        private string _userName = string.Empty;
        private bool _serverEnabled;
        private bool _portEnabled;
        private bool _useAuthenticationEnabled;
        private bool _showPasswordIsEnabled;
        private bool _mandatoryServerTextIsEnabled;
        private bool _mandatoryUnameTextIsEnabled;
        private bool _validatePortIsEnabled;
        private bool _validateServerIsEnabled;
        private DelegateCommand<bool?> _useDefaultProxyCommand;

        /// <summary>
        /// The stored port that means "no port given" (ProxyUriUtility ignores it).
        /// </summary>
        public int DefaultPortIndicator
        {
            get { return -1; }
        }

        public bool UseDefaultProxyEnabled
        {
            // Read anew on every get and never announced as changed; when it is false,
            // UpdateEnabledStates turns off every custom-proxy field whatever the check boxes say.
            get { return Common.IsControlEnabled(); }
        }

        public bool UseDefaultProxy
        {
            get { return _useDefaultProxy; }
            set
            {
                // UpdateEnabledStates runs after the store, even when the value is unchanged, so
                // it always sees the new check state.
                SetProperty(ref _useDefaultProxy, value);
                UpdateEnabledStates();
            }
        }

        public bool UseAuthentication
        {
            get { return _useAuthentication; }
            set
            {
                // Same order as UseDefaultProxy: store first, then recompute, because
                // UseAuthenticationEnabled depends on this value.
                SetProperty(ref _useAuthentication, value);
                UpdateEnabledStates();
            }
        }

        /// <summary>
        /// Set by UpdateEnabledStates from the custom-proxy state alone, whereas
        /// UseAuthenticationEnabled, a near-identical name, also needs UseAuthentication to be
        /// true.
        /// </summary>
        public bool UseAuthenticationIsEnabled
        {
            get { return _useAuthenticationIsEnabled; }
            set { SetProperty(ref _useAuthenticationIsEnabled, value); }
        }

        public SecureString Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public int? Port
        {
            get { return _port; }
            set { SetProperty(ref _port, value); }
        }

        public string Server
        {
            get { return _server; }
            // A null from a binding is stored as empty, so Server and UserName are never null.
            set { SetProperty(ref _server, value ?? string.Empty); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value ?? string.Empty); }
        }

        public bool ServerEnabled
        {
            get { return _serverEnabled; }
            set { SetProperty(ref _serverEnabled, value); }
        }

        public bool PortEnabled
        {
            get { return _portEnabled; }
            set { SetProperty(ref _portEnabled, value); }
        }

        public bool UseAuthenticationEnabled
        {
            get { return _useAuthenticationEnabled; }
            set { SetProperty(ref _useAuthenticationEnabled, value); }
        }

        public bool ShowPasswordIsEnabled
        {
            get { return _showPasswordIsEnabled; }
            set { SetProperty(ref _showPasswordIsEnabled, value); }
        }

        public bool MandatoryServerTextIsEnabled
        {
            get { return _mandatoryServerTextIsEnabled; }
            set { SetProperty(ref _mandatoryServerTextIsEnabled, value); }
        }

        public bool MandatoryUnameTextIsEnabled
        {
            get { return _mandatoryUnameTextIsEnabled; }
            set { SetProperty(ref _mandatoryUnameTextIsEnabled, value); }
        }

        public bool ValidatePortIsEnabled
        {
            get { return _validatePortIsEnabled; }
            set { SetProperty(ref _validatePortIsEnabled, value); }
        }

        public bool ValidateServerIsEnabled
        {
            get { return _validateServerIsEnabled; }
            set { SetProperty(ref _validateServerIsEnabled, value); }
        }

        /// <summary>
        /// The "use the system's proxy" check box; its parameter is the new check state.
        /// </summary>
        public ICommand UseDefaultProxyCommand
        {
            get
            {
                // Created on first read and then reused; a null parameter, as from an
                // indeterminate check box, counts as checked and keeps the system proxy.
                if (_useDefaultProxyCommand == null)
                {
                    _useDefaultProxyCommand = new DelegateCommand<bool?>(isChecked => UseDefaultProxy = isChecked ?? true);
                }
                return _useDefaultProxyCommand;
            }
        }

        /// <summary>
        /// The show-password button is offered while the user types a new password or none is
        /// stored, so a stored password is never shown.
        /// </summary>
        public void EnableShowPassword(bool isUserTyping)
        {
            // With authentication enabled and a stored 8-character password, the button is off
            // unless isUserTyping is true; with no password, or one of length 0, it is on; with
            // authentication disabled it is always off.
            ShowPasswordIsEnabled = UseAuthenticationEnabled && (isUserTyping || Password == null || Password.Length <= 0);
        }

        /// <summary>
        /// A custom proxy's fields can be edited only when it is used and settings are not locked.
        /// </summary>
        private void UpdateEnabledStates()
        {
            // E.g. with settings unlocked, UseDefaultProxy false and UseAuthentication false,
            // Server, Port and the authentication check box are enabled while
            // UseAuthenticationEnabled stays false. ShowPasswordIsEnabled is not recomputed here;
            // it changes only through EnableShowPassword.
            bool isCustomProxy = UseDefaultProxyEnabled && !UseDefaultProxy;
            ServerEnabled = isCustomProxy;
            PortEnabled = isCustomProxy;
            UseAuthenticationIsEnabled = isCustomProxy;
            UseAuthenticationEnabled = isCustomProxy && UseAuthentication;
        }
    }
}
