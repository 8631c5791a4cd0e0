/*
 * Loads the custom proxy settings from Settings.General at construction: the authentication and
 * default-proxy flags, server, port, user name and password.
 */
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ProxySettingsViewModel : ProxySettingsViewModelBase
    {
        public ProxySettingsViewModel()
        {
            UseAuthentication = Settings.General.CustomProxySettings.UseAuthentication;
            UseDefaultProxy = Settings.General.CustomProxySettings.UseDefaultProxy;
            // The stored plain password string is converted to a SecureString through
            // PasswordManager before it is assigned.
            Password = PasswordManager.ConvertStringToSecureString(Settings.General.CustomProxySettings.ProxyAuthentication.Password);
            Port = Settings.General.CustomProxySettings.Port;
            Server = Settings.General.CustomProxySettings.Server;
            UserName = Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
        }
    }
}
