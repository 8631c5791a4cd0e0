using System;
using System.ServiceModel;
using System.Threading;
using Torritix.Obviria.ServiceShell.Core;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Runs commands on contract T of one of the service's modules, each on a channel of its own.
    /// </summary>
    public class ServiceHandler<T>
    {
        private readonly IServiceFactory _Factory;

        public ServiceHandler(IServiceFactory factory)
        {
            _Factory = factory;
        }

        /// <summary>
        /// Makes up to attempts tries while the service cannot be reached (a second apart); a fault
        /// that the service returns is not retried.
        /// </summary>
        public void ExecuteCommand(Action<T> command, int attempts = 1)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (_Factory.Create(out T service))
                    {
                        command(service);
                    }
                    return;
                }
                catch (CommunicationException exception) when (!(exception is FaultException) && attempt < attempts)
                {
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
