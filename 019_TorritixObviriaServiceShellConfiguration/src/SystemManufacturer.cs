using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using Manufacturer = Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    public static class SystemManufacturer
    {
        /// <summary>
        /// The machine's maker as the service reads it (Win32_ComputerSystem.Manufacturer): the
        /// first Manufacturer name that stands as a word in the maker's text, ignoring case
        /// ("Torritix Inc." gives Torritix); Unknown when none does.
        /// </summary>
        public static Manufacturer GetSystemManufacturerViaService()
        {
            string maker;
            using (ServiceFactoryPool.Get("WindowsManagement.Principal").Create(out IComputerSystem computerSystem))
            {
                maker = computerSystem.Get().Manufacturer ?? string.Empty;
            }
            return Enum.GetValues(typeof(Manufacturer)).Cast<Manufacturer>()
                .FirstOrDefault(manufacturer => manufacturer != Manufacturer.Unknown && Regex.IsMatch(maker, $@"\b{manufacturer}\b", RegexOptions.IgnoreCase));
        }
    }
}
