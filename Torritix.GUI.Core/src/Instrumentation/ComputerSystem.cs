using System;
using System.Linq;
using System.Management;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.GUI.Core.Instrumentation
{
    /// <summary>
    /// Provides service methods to get the system details
    /// </summary>
    public static class ComputerSystem
    {
        /// <summary>
        /// Gets the Manufacturer
        /// </summary>
        /// <returns>The Manufacturer value</returns>
        public static Manufacturer GetManufacturer()
        {
            // Use WMI to get the manufacturer
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            // Stays Unknown when the query returns no rows.
            var manufacturer = Manufacturer.Unknown;
            // Only the first Win32_ComputerSystem row is read; the loop breaks after mapping it.
            foreach (var queryObj in searcher.Get())
            {
                // Either property may be null; the "as" casts turn a missing or mistyped value
                // into null.
                var manufacturerName = queryObj["Manufacturer"] as string;
                var oemStringArray = queryObj["OEMStringArray"] as string[];

                manufacturer = MapManufacturer(manufacturerName, oemStringArray);
                break;
            }

            return manufacturer;
        }

        /// <summary>
        /// Attempt to map strings to a manufacturer value.
        /// </summary>
        /// <param name="manufacturer">The string containing the manufacturer.</param>
        /// <param name="oemStringArray">
        /// Array of other strings to check for the manufacturer.
        /// </param>
        /// <returns>The mapped value or Unknown.</returns>
        private static Manufacturer MapManufacturer(
            string manufacturer,
            string[] oemStringArray)
        {
            // Torritix is checked before Cyberel, so a machine whose strings name both maps to
            // Torritix.
            var manufacturerType = Manufacturer.Torritix;
            if (IsSameManufacturer(manufacturer, manufacturerType) ||
                IsManufacturerInOemStringArray(oemStringArray, manufacturerType))
            {
                return manufacturerType;
            }

            manufacturerType = Manufacturer.Cyberel;
            if (IsSameManufacturer(manufacturer, manufacturerType) ||
                IsManufacturerInOemStringArray(oemStringArray, manufacturerType))
            {
                return manufacturerType;
            }

            return Manufacturer.Unknown;
        }

        /// <summary>
        /// Returns true if the manufacturerType is contained within the computer manufacturer's name.
        /// </summary>
        /// <param name="manufacturerName">The computer's manufacturer name.</param>
        /// <param name="manufacturerType">The expected manufacturer.</param>
        /// <returns></returns>
        private static bool IsSameManufacturer(
            string manufacturerName,
            Manufacturer manufacturerType)
        {
            // Matching uses the enum member name as a case-insensitive substring, so renaming a
            // Manufacturer member changes detection.
            var searchString = manufacturerType.ToString();
            // A null manufacturer name throws here; GetManufacturer passes the WMI value through
            // unchecked.
            var index = manufacturerName.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase);
            return index >= 0;
        }

        private static bool IsManufacturerInOemStringArray(
            string[] oemStrings,
            Manufacturer manufacturerType)
        {
            // A missing OEMStringArray just means no match from this source.
            if (oemStrings == null)
            {
                return false;
            }

            var manufacturerTypeString = manufacturerType.ToString().ToLowerInvariant();
            bool result = oemStrings.Any(oemString =>
            {
                // A null entry inside the array would throw on ToLowerInvariant.
                return oemString.ToLowerInvariant().Contains(manufacturerTypeString);
            });

            return result;
        }
    }
}
