/*
 * Exceptions whose message is built from the service name, such as "'Foo' service is disabled",
 * marked serializable so they can cross AppDomains.
 */
using System;

namespace Torritix.Obviria.ServiceShell.Core
{
    [Serializable]
    public class ServiceNotInstalledException : Exception
    {
        public ServiceNotInstalledException(string serviceName) : base($"'{serviceName}' service is not installed") { }
    }

    [Serializable]
    public class ServiceDisabledException : Exception
    {
        public ServiceDisabledException(string serviceName) : base($"'{serviceName}' service is disabled") { }
    }
}
