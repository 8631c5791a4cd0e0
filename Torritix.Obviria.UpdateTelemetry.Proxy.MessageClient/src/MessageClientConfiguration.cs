/*
 * Exposes a configuration object whose type is loaded at runtime from an assembly file in the
 * application's base directory. Each property is forwarded to that hidden instance through
 * reflection. The static constructor loads the assembly and resolves every property once. Each
 * instance then creates its own target object, and every get or set is a live reflective call on
 * it; only the proxy wrapper is held locally. The loaded assembly is published for the other
 * wrappers, whose static constructors read it and so force this one to run first.
 */
using System;

using System.IO;
using System.Reflection;
using System.Linq.Expressions;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    public sealed class MessageClientConfiguration
    {
        private static readonly Type _OriginalType;
        private static readonly PropertyInfo _WebSvcEndPointPropertyInfo;
        private static readonly PropertyInfo _SecretKeyPropertyInfo;
        private static readonly PropertyInfo _ApiKeyPropertyInfo;
        private static readonly PropertyInfo _TimeoutPropertyInfo;
        private static readonly PropertyInfo _IsValidConfigurationPropertyInfo;
        private static readonly PropertyInfo _UserProxyPropertyInfo;
        private static readonly PropertyInfo _ApplicationVersionPropertyInfo;

        public static Assembly MessageClientAssembly { get; private set; }

        /// <summary>
        /// A missing file or type makes this throw, and every later use of the class then fails
        /// with TypeInitializationException. A missing property instead leaves a null PropertyInfo,
        /// which fails with NullReferenceException only when that property is used.
        /// </summary>
        static MessageClientConfiguration()
        {
            const string PLATINUM_MESSAGE_CLIENT_DLL = "Torritix.Pla.P1.MessageClient.dll";

            MessageClientAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PLATINUM_MESSAGE_CLIENT_DLL));

            _OriginalType = MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.MessageClientConfiguration");

            // nameof ties each lookup to the wrapper's own property name, so renaming a property
            // here breaks the match with the loaded type.
            _WebSvcEndPointPropertyInfo = _OriginalType.GetProperty(nameof(WebSvcEndPoint));
            _SecretKeyPropertyInfo = _OriginalType.GetProperty(nameof(SecretKey));
            _ApiKeyPropertyInfo = _OriginalType.GetProperty(nameof(ApiKey));
            _TimeoutPropertyInfo = _OriginalType.GetProperty(nameof(Timeout));
            _IsValidConfigurationPropertyInfo = _OriginalType.GetProperty(nameof(IsValidConfiguration));
            _UserProxyPropertyInfo = _OriginalType.GetProperty(nameof(UserProxy));
            _ApplicationVersionPropertyInfo = _OriginalType.GetProperty(nameof(ApplicationVersion));
        }

        public MessageClientConfiguration()
        {
            _Original = Activator.CreateInstance(_OriginalType);
        }

        private readonly object _Original;
        public object Original { get { return _Original; } }

        public string WebSvcEndPoint { get { return (string)_WebSvcEndPointPropertyInfo.GetValue(_Original); } set { _WebSvcEndPointPropertyInfo.SetValue(_Original, value); } }
        public string SecretKey { get { return (string)_SecretKeyPropertyInfo.GetValue(_Original); } set { _SecretKeyPropertyInfo.SetValue(_Original, value); } }
        public string ApiKey { get { return (string)_ApiKeyPropertyInfo.GetValue(_Original); } set { _ApiKeyPropertyInfo.SetValue(_Original, value); } }
        public int Timeout { get { return (int)_TimeoutPropertyInfo.GetValue(_Original); } set { _TimeoutPropertyInfo.SetValue(_Original, value); } }
        public bool IsValidConfiguration { get { return (bool)_IsValidConfigurationPropertyInfo.GetValue(_Original); } }

        private ProxySettings userProxy;
        /// <summary>
        /// The getter returns the cached wrapper rather than reading the target. Assigning null
        /// stores null in the field and then throws at value.Original, leaving the target
        /// unchanged.
        /// </summary>
        public ProxySettings UserProxy { get { return userProxy; } set { userProxy = value; _UserProxyPropertyInfo.SetValue(_Original, value.Original); } }

        public string ApplicationVersion { get { return (string)_ApplicationVersionPropertyInfo.GetValue(_Original); } set { _ApplicationVersionPropertyInfo.SetValue(_Original, value); } }
    }
}
