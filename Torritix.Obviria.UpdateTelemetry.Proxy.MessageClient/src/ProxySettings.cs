/*
 * Mirrors proxy settings onto an instance of a type from the assembly loaded by
 * MessageClientConfiguration, so that instance can be handed to the configuration through
 * Original. Reading MessageClientAssembly in the static constructor runs that class's static
 * initializer first. Each property then reads or writes the hidden instance by reflection on every
 * access.
 */
using System;
using System.Net;
using System.Reflection;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    public sealed class ProxySettings
    {
        private static readonly Type _OriginalType;
        private static readonly PropertyInfo _ProxyUriPropertyInfo;
        private static readonly PropertyInfo _UsernamePropertyInfo;
        private static readonly PropertyInfo _PasswordPropertyInfo;
        private static readonly PropertyInfo _DomainPropertyInfo;
        private static readonly PropertyInfo _ProxyPropertyInfo;

        static ProxySettings()
        {
            // Lookups by nameof require the loaded type to use the same property names. An
            // unmatched name leaves a null PropertyInfo that fails only when that property is
            // accessed.
            _OriginalType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ProxySettings");
            _ProxyUriPropertyInfo = _OriginalType.GetProperty(nameof(ProxyUri));
            _UsernamePropertyInfo = _OriginalType.GetProperty(nameof(Username));
            _PasswordPropertyInfo = _OriginalType.GetProperty(nameof(Password));
            _DomainPropertyInfo = _OriginalType.GetProperty(nameof(Domain));
            _ProxyPropertyInfo = _OriginalType.GetProperty(nameof(Proxy));
        }
        
        public ProxySettings()
        {
            _Original = Activator.CreateInstance(_OriginalType);
        }

        private readonly object _Original;
        public object Original { get { return _Original; } }

        public Uri ProxyUri { get { return (Uri)_ProxyUriPropertyInfo.GetValue(_Original); } set { _ProxyUriPropertyInfo.SetValue(_Original, value); } }
        public string Username { get { return (string)_UsernamePropertyInfo.GetValue(_Original); } set { _UsernamePropertyInfo.SetValue(_Original, value); } }
        public string Password { get { return (string)_PasswordPropertyInfo.GetValue(_Original); } set { _PasswordPropertyInfo.SetValue(_Original, value); } }
        public string Domain { get { return (string)_DomainPropertyInfo.GetValue(_Original); } set { _DomainPropertyInfo.SetValue(_Original, value); } }
        /// <summary>
        /// The proxy object passes through as is, with no wrapper, unlike UserProxy on the
        /// configuration.
        /// </summary>
        public IWebProxy Proxy { get { return (IWebProxy)_ProxyPropertyInfo.GetValue(_Original); } set { _ProxyPropertyInfo.SetValue(_Original, value); } }
    }
}
