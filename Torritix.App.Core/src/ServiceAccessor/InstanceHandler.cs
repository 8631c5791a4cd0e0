using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Update;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Runs an action on a new UpdateClient, trying again while the service cannot be reached.
    /// </summary>
    public class InstanceHandler
    {
        private static readonly TimeSpan RETRY_DELAY = TimeSpan.FromSeconds(1);
        private readonly ApplicationInfo _ApplicationInfo;

        public InstanceHandler(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo;
        }

        public void ExecuteClient(Action<Obviria.UpdateClient.UpdateClient> action, int retries = 3)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var client = new Obviria.UpdateClient.UpdateClient(_ApplicationInfo))
                    {
                        action(client);
                        return;
                    }
                }
                catch (Exception exception) when (attempt < retries && IsUnreachable(exception))
                {
                    Thread.Sleep(RETRY_DELAY);
                }
            }
        }

        public Task ExecuteClientTask(Action<Obviria.UpdateClient.UpdateClient> action, int retries = 3)
        {
            return Task.Run(() => ExecuteClient(action, retries));
        }

        /// <summary>
        /// A fault is the service's answer; only a failure to reach the service is retried.
        /// </summary>
        private static bool IsUnreachable(Exception exception)
        {
            Exception inner = (exception as AggregateException)?.Flatten().InnerException ?? exception;
            return inner is CommunicationException && !(inner is FaultException);
        }
    }
}
