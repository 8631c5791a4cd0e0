using System;
using System.Linq;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using Manufacturer = Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    public static class SystemManufacturer
    {
        /// <summary>
        /// The machine's maker as the service reads it (Win32_ComputerSystem.Manufacturer), mapped
        /// as Torritix.GUI.Core's ComputerSystem.MapManufacturer does: Torritix, then Cyberel, when
        /// the maker's text contains the name, ignoring case; else Unknown.
        /// </summary>
        public static Manufacturer GetSystemManufacturerViaService()
        {
            string maker;
            using (ServiceFactoryPool.Get("WindowsManagement.Principal").Create(out IComputerSystem computerSystem))
            {
                maker = computerSystem.Get().Manufacturer ?? string.Empty;
            }
            return new[] { Manufacturer.Torritix, Manufacturer.Cyberel }
                .FirstOrDefault(manufacturer => maker.IndexOf(manufacturer.ToString(), StringComparison.InvariantCultureIgnoreCase) >= 0);
        }
    }
}
