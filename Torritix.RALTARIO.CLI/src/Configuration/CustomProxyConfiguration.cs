/*
 * Copies the custom proxy settings from the shared settings when constructed: the server, port,
 * default-proxy flag, authentication flag, user name and password. Assigning to these properties
 * later does not change the settings.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.CLI.Configuration
{
    class CustomProxyConfiguration
    {
        public CustomProxyConfiguration()
        {
            this.Password = Settings.General.CustomProxySettings.ProxyAuthentication.Password;
            this.UserName = Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
            this.UseAuthentication = Settings.General.CustomProxySettings.UseAuthentication;
            this.UseDefaultProxy = Settings.General.CustomProxySettings.UseDefaultProxy;
            this.Port = Settings.General.CustomProxySettings.Port;
            this.Server = Settings.General.CustomProxySettings.Server;
        }

        public string Password { get; set; }

        public string UserName { get; set; }

        public bool UseAuthentication { get; set; }

        public bool UseDefaultProxy { get; set; }

        /// <summary>
        /// May be null, because the value is copied from a nullable setting.
        /// </summary>
        public int? Port { get; set; }

        public string Server { get; set; }
    }
}
