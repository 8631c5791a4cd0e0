using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.ServiceShell.ContinualService
{
    /// <summary>
    /// A module's long-running service: started when its module loads, stopped when it unloads.
    /// </summary>
    public interface IContinual
    {
        Task StartAsync(IProgress<float> progress, CancellationToken cancellationToken);
        Task StopAsync(IProgress<float> progress, CancellationToken cancellationToken);
        Task ShutdownAsync(IProgress<float> progress, CancellationToken cancellationToken);
    }
}
