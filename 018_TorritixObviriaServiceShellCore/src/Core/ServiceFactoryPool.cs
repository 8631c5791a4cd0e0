using System;
using System.Collections.Concurrent;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Opens channels to the contracts of one module hosted by the service.
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// Opens a channel to contract T; disposing the result closes it.
        /// </summary>
        IDisposable Create<T>(out T service);
    }

    /// <summary>
    /// Client side of the service shell: one factory per module name ("Storage.Principal", ...).
    /// Each channel asks the shell's ModuleContainer endpoint where the module's contract is
    /// served, so a module that was reloaded is still found.
    /// </summary>
    public static class ServiceFactoryPool
    {
        private static readonly ConcurrentDictionary<string, IServiceFactory> _FactoryMap = new ConcurrentDictionary<string, IServiceFactory>();

        public static IServiceFactory Get(string moduleName)
        {
            return _FactoryMap.GetOrAdd(moduleName, name => new ServiceFactory(name));
        }

        private sealed class ServiceFactory : IServiceFactory
        {
            private readonly string _ModuleName;

            public ServiceFactory(string moduleName)
            {
                _ModuleName = moduleName;
            }

            public IDisposable Create<T>(out T service)
            {
                BindingEndpoint containerEndpoint = BindingEndpointFactory.Create("ModuleContainer", null, null);
                ServiceFactoryDescriptor descriptor;
                using (var containerFactory = new ChannelFactory<IModuleContainer>(containerEndpoint.Binding, new EndpointAddress(containerEndpoint.EndpointAddress)))
                {
                    descriptor = containerFactory.CreateChannel().Request(_ModuleName);
                }

                if (descriptor == null || !descriptor.TypeToEndpointMap.TryGetValue(typeof(T).FullName, out string address))
                {
                    throw new EndpointNotFoundException($"'{_ModuleName}' module does not serve '{typeof(T).FullName}'");
                }

                var factory = new ChannelFactory<T>(containerEndpoint.Binding, new EndpointAddress(address));
                MessageInspectorBehavior.AddServiceKnownTypes(factory.Endpoint.Contract);
                service = factory.CreateChannel();
                return new Channel(factory, (ICommunicationObject)service);
            }
        }

        private sealed class Channel : IDisposable
        {
            private readonly ChannelFactory _Factory;
            private readonly ICommunicationObject _Channel;

            public Channel(ChannelFactory factory, ICommunicationObject channel)
            {
                _Factory = factory;
                _Channel = channel;
            }

            public void Dispose()
            {
                // A faulted channel can only be aborted.
                if (_Channel.State == CommunicationState.Faulted)
                {
                    _Channel.Abort();
                    _Factory.Abort();
                }
                else
                {
                    _Channel.Close();
                    _Factory.Close();
                }
            }
        }
    }
}
