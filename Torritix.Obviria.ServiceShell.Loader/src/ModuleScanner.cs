using System.Linq;

namespace Torritix.Obviria.ServiceShell.Loader
{
    /// <summary>
    /// How a module is hosted: WCF services that may go idle, continual services that run until
    /// the module unloads, or both. None is not a module; Zero is a module with nothing to host.
    /// </summary>
    internal enum ModuleType
    {
        None,
        Zero,
        IdleTimeout,
        Persistent,
        Both
    }

    /// <summary>
    /// The loader's view of Core.ModuleScanner: the same scan, answered as a hosting mode.
    /// </summary>
    internal sealed class ModuleScanner : Core.ModuleScanner
    {
        public new ModuleType Scan(string modulePathName)
        {
            if (base.Scan(modulePathName) == Core.ModuleType.Unknown)
            {
                return ModuleType.None;
            }

            bool hasServices = ServiceInfoList.Any();
            bool hasContinualServices = ContinualServiceList.Any();
            return hasServices ? (hasContinualServices ? ModuleType.Both : ModuleType.IdleTimeout)
                               : (hasContinualServices ? ModuleType.Persistent : ModuleType.Zero);
        }
    }
}
