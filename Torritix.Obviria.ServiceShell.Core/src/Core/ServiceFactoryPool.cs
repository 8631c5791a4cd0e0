using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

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
                using (Open(containerEndpoint.Binding, containerEndpoint.EndpointAddress.ToString(), out IModuleContainer container))
                {
                    descriptor = container.Request(_ModuleName);
                }

                if (descriptor == null || !descriptor.TypeToEndpointMap.TryGetValue(typeof(T).FullName, out string address))
                {
                    throw new EndpointNotFoundException($"'{_ModuleName}' module does not serve '{typeof(T).FullName}'");
                }

                return Open(containerEndpoint.Binding, address, out service);
            }

            /// <summary>
            /// Opens a channel to contract T at the address. Mono's NetTcp listener can miss a
            /// connection that comes while it starts waiting for the next one: the connection is
            /// queued and nothing wakes the listener, so the opening client waits for the answer
            /// to its preamble forever. The next connection wakes the listener: an open that has
            /// not ended after a few seconds is aborted (with its factory, which Mono then
            /// disposes) and made again, until the binding's OpenTimeout.
            /// </summary>
            private static Channel Open<T>(Binding binding, string address, out T service)
            {
                var elapsed = Stopwatch.StartNew();
                while (true)
                {
                    var factory = new ChannelFactory<T>(binding, new EndpointAddress(address));
                    MessageInspectorBehavior.AddServiceKnownTypes(factory.Endpoint.Contract);
                    service = factory.CreateChannel();
                    var channel = new Channel(factory, (ICommunicationObject)service);
                    Task open = Task.Run(() => channel.Open());
                    if (Task.WaitAny(new[] { open }, TimeSpan.FromSeconds(5)) == 0)
                    {
                        open.GetAwaiter().GetResult();
                        return channel;
                    }
                    channel.Abort();
                    if (elapsed.Elapsed > binding.OpenTimeout)
                    {
                        throw new TimeoutException($"The channel to {address} did not open");
                    }
                }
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

            public void Open()
            {
                _Channel.Open();
            }

            public void Abort()
            {
                _Channel.Abort();
                _Factory.Abort();
            }

            public void Dispose()
            {
                // A faulted channel can only be aborted.
                if (_Channel.State == CommunicationState.Faulted)
                {
                    Abort();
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
