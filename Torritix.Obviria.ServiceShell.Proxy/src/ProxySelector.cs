/*
 * Picks the proxy for a request to a given URI in a fixed order: a ProxyInfo passed in by the
 * caller, then the system default proxy resolved under the logged-on user's identity, then a
 * server and port taken from the custom proxy settings. AutoSelectProxy returns that choice as a
 * ProxyInfo, or null when nothing applies. GetAutoSelectedWebProxy turns that choice into a
 * WebProxy with network credentials. Settings are read again on every call, so changes take effect
 * on the next selection.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.ServiceShell.Proxy
{
    public class ProxySelector
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(ProxySelector));

        /// <summary>
        /// Returns null when no ProxyInfo is passed in, the default proxy is not selected and the
        /// custom server is blank or whitespace.
        /// </summary>
        public static ProxyInfo AutoSelectProxy(Uri uri, ProxyInfo proxyInfo)
        {
            if (proxyInfo is not null)
            {
                Logger.Info("Using proxy information from API");
                return proxyInfo;
            }
            // When UseDefaultProxy is set, the custom server is ignored even if it is filled in. A
            // null from CreateDefaultProxy does not fall through to the custom server.
            if (Settings.General.CustomProxySettings.UseDefaultProxy)
            {
                return CreateDefaultProxy(uri);
            }

            var customProxyServer = Settings.General.CustomProxySettings.Server;
            if (!string.IsNullOrWhiteSpace(customProxyServer))
            {
                return CreateCustomProxy(customProxyServer);
            }

            return null;
        }

        /// <summary>
        /// Impersonates the user who owns the first process named explorer, so that the system
        /// proxy is read from that user's settings.
        /// </summary>
        private static ProxyInfo CreateDefaultProxy(Uri uri)
        {
            Logger.Info("Getting default proxy...");

            try
            {
                // HKEY_CURRENT_USER registry must be accessed in user impersonation.
                var explorerProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
                if (explorerProcess is null)
                {
                    Logger.Debug("Explorer.exe is not running or no user is logged on to system, bypassing proxy");
                    return null;
                }
                // Disposing the context ends impersonation on every return inside this block.
                using (ImpersonationContext.From(explorerProcess).Impersonate())
                {
                    var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(uri);
                    // GetProxy returns the destination URI itself when the request bypasses the
                    // proxy, so an equal result means no proxy applies to this URI.
                    if (!proxyUri.Equals(uri))
                    {
                        Logger.Info($"Default proxy [{proxyUri}]");
                        return new ProxyInfo
                        {
                            Credential = null,
                            Address = proxyUri,
                        };
                    }
                    Logger.Info("No default proxy available.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception from finding the process, impersonating or looking up the proxy is
                // logged at debug level and treated as no proxy.
                Logger.Debug(ex.ToString());
                return null;
            }
        }

        private static ProxyInfo CreateCustomProxy(string customProxyServer)
        {
            Logger.Info("Attempting to use custom proxy");

            var customProxyPort = Settings.General.CustomProxySettings.Port;
            Uri proxy = null;
            Logger.Debug($"Proxy custom server = {customProxyServer}, port = {customProxyPort}");
            // Exceptions inside MakeProxyUri are reported through the callback, and the URI comes
            // back through the out parameter. A null URI ends the attempt whatever the result code
            // is.
            var result = ProxyUriUtility.MakeProxyUri(customProxyServer, customProxyPort, (exc) => Logger.Debug(exc.Message, exc), out proxy);
            if (proxy == null)
            {
                Logger.Debug($"Attempting to create a Proxy URI failed with result = {result}");
                return null;
            }
            if (result != ProxyUriUtility.ReturnCodes.OK)
            {
                // If the result is a warning, still proceed with the created proxy URI in case the user has 
                // intentionally specified some invalid characters in their proxy server name such as "_". 
                // Log the result of MakeProxyUri() so the failure mode can be detected.
                Logger.Warn($"Attempting to create a Proxy URI detected a possible problem. Result = {result}");
            }

            ProxyCredential disConnectedProxyCredential = null;
            // Credentials are copied only when UseAuthentication is set. Blank fields are kept
            // here and filtered later in GetAutoSelectedWebProxy.
            if (Settings.General.CustomProxySettings.UseAuthentication)
            {
                disConnectedProxyCredential = new ProxyCredential
                {
                    UserName = Settings.General.CustomProxySettings.ProxyAuthentication.UserName,
                    Password = Settings.General.CustomProxySettings.ProxyAuthentication.Password,
                    Domain = Settings.General.CustomProxySettings.ProxyAuthentication.Domain,
                };
            }

            return new ProxyInfo 
            {
                Credential = disConnectedProxyCredential,
                Address = proxy,
            };
        }

        /// <summary>
        /// A ProxyInfo passed in by the caller is returned unchanged by AutoSelectProxy. A null
        /// result, or one with a null Address, produces a null WebProxy.
        /// </summary>
        public static WebProxy GetAutoSelectedWebProxy(Uri uri, ProxyInfo proxyInfo)
        {
            WebProxy webProxy = null;
            proxyInfo = AutoSelectProxy(uri, proxyInfo);

            //if we have a proxy address make a WebProxy and return it 
            if (proxyInfo?.Address is not null)
            {
                webProxy = new WebProxy(proxyInfo.Address);
                if (proxyInfo?.Credential is not null)
                {
                    string username;
                    // For example, Domain "D" with UserName "U" gives "D\U". A Domain with a blank
                    // UserName gives an empty name, so the domain alone is dropped.
                    if (!string.IsNullOrWhiteSpace(proxyInfo.Credential.Domain)
                        && !string.IsNullOrWhiteSpace(proxyInfo.Credential.UserName))
                    {
                        username = $"{proxyInfo.Credential.Domain}\\{proxyInfo.Credential.UserName}";
                    }
                    else if (!string.IsNullOrWhiteSpace(proxyInfo.Credential.UserName))
                    {
                        username = proxyInfo.Credential.UserName;
                    }
                    else
                    {
                        username = string.Empty;
                    }

                    // Without a username, no credentials are set on the proxy, even if a password
                    // is stored.
                    if (!string.IsNullOrWhiteSpace(username))
                    {
                        webProxy.Credentials = new NetworkCredential(username, proxyInfo.Credential.Password);
                    }
                }
            }

            return webProxy;
        }
    }
}   
