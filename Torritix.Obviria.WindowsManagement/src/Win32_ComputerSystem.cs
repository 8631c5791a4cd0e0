/*
 * WCF service behind IComputerSystem that reads the Win32_ComputerSystem instance through the WMI
 * wrapper and copies its manufacturer and model.
 */
using System.Linq;
using System.ServiceModel;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.WindowsManagement.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Win32_ComputerSystem : IComputerSystem
    {
        public ComputerSystemModel Get()
        {
            // Single throws unless exactly one instance comes back, and
            // IncludeExceptionDetailInFaults passes that error on to the client.
            ComputerSystem system = ComputerSystem.GetInstances().Single();
            return new ComputerSystemModel { Manufacturer = system.Manufacturer, Model = system.Model };
        }
    }
}
