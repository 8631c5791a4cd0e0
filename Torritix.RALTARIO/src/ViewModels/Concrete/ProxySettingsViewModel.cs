/*
 * When constructed, fills the proxy settings view model from the stored custom proxy settings and
 * turns the saved password into a SecureString through PasswordManager.
 */
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.Clarity.Controls;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ProxySettingsViewModel : ProxySettingsViewModelBase
    {
        public ProxySettingsViewModel()
        {
            UseAuthentication = Settings.General.CustomProxySettings.UseAuthentication;
            UseDefaultProxy = Settings.General.CustomProxySettings.UseDefaultProxy;
            Password = PasswordManager.ConvertStringToSecureString(Settings.General.CustomProxySettings.ProxyAuthentication.Password);
            Port = Settings.General.CustomProxySettings.Port;
            // A stored port equal to DefaultPortIndicator becomes null, so the field shows empty
            // instead of that marker value.
            Port = Port != null && Port == DefaultPortIndicator ? null : Port;
            Server = Settings.General.CustomProxySettings.Server;
            UserName = Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
        }
    }
}
