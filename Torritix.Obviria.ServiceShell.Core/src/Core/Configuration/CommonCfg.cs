using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Core.Configuration
{
    /// <summary>
    /// How the service and its clients reach each other over WCF.
    /// </summary>
    public enum BindingMode
    {
        NamedPipe,
        NetTcp
    }

    /// <summary>
    /// Settings shared by the service and its clients; both must read the same values.
    /// </summary>
    public static class CommonCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(CommonCfg));

        /// <summary>
        /// Named pipes on Windows; TCP on 127.0.0.1 where named pipes are not available (Mono).
        /// </summary>
        public static ConfigValue<BindingMode> BindingMode
        {
            get { return _ConfigHandler.Get(Environment.OSVersion.Platform == PlatformID.Win32NT ? Configuration.BindingMode.NamedPipe : Configuration.BindingMode.NetTcp); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// First TCP port of the shell's endpoints on 127.0.0.1 (NetTcp mode only).
        /// </summary>
        public static ConfigValue<int> TcpPort { get { return _ConfigHandler.Get(50100); } set { _ConfigHandler.Set(value); } }
    }
}
