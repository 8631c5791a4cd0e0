using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.ServiceShell.Core.Configuration;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// What a contract asks of its endpoint's binding.
    /// </summary>
    public enum BindingBehavior
    {
        Default
    }

    public sealed class BindingEndpoint
    {
        public Binding Binding { get; }
        public Uri EndpointAddress { get; }

        internal BindingEndpoint(Binding binding, Uri endpointAddress)
        {
            Binding = binding;
            EndpointAddress = endpointAddress;
        }
    }

    /// <summary>
    /// Builds the binding and address of an endpoint from CommonCfg.BindingMode, the same way on
    /// the service and on its clients. The shell's named endpoints have fixed addresses; a module
    /// endpoint (named by a new GUID) gets a free port, and its clients learn the address from
    /// the module's ServiceFactoryDescriptor.
    /// </summary>
    public static class BindingEndpointFactory
    {
        private static readonly string[] _WellKnownNames = { "ModuleContainer", "ModuleController" };

        public static BindingEndpoint Create(string name, BindingBehavior? bindingBehavior, Action<Binding> configure)
        {
            Binding binding;
            Uri address;
            switch ((BindingMode)CommonCfg.BindingMode)
            {
                case BindingMode.NamedPipe:
                    binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max
                    };
                    address = new Uri($"net.pipe://localhost/Torritix/ServiceShell/{name}");
                    break;
                case BindingMode.NetTcp:
                    binding = new NetTcpBinding(SecurityMode.None)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max
                    };
                    int index = Array.IndexOf(_WellKnownNames, name);
                    int port = index >= 0 ? CommonCfg.TcpPort + index : GetFreePort();
                    address = new Uri($"net.tcp://127.0.0.1:{port}/Torritix/ServiceShell/{name}");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(CommonCfg.BindingMode));
            }

            configure?.Invoke(binding);
            return new BindingEndpoint(binding, address);
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
