/*
 * WCF service that lists every system enclosure WMI reports and maps each one's raw chassis-type
 * numbers to ChassisTypesValues.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using ChassisTypesValues = Torritix.Obviria.WindowsManagement.ServiceModel.Win32_SystemEnclosureModel.ChassisTypesValues;

namespace Torritix.Obviria.WindowsManagement
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Win32_SystemEnclosure : IWin32_SystemEnclosure
    {
        /// <summary>
        /// One model per enclosure; chassis types without a name here are left out.
        /// </summary>
        public Win32_SystemEnclosureModel[] Get()
        {
            // Trace: a reading of {3, 5, 9} yields [Desktop, Laptop], since the cast keeps 5 but
            // Enum.IsDefined drops it; a null ChassisTypes gives an empty array, and no enclosures
            // give an empty result.
            return SystemEnclosure.GetInstances().Select(enclosure => new Win32_SystemEnclosureModel
            {
                ChassisTypes = (enclosure.ChassisTypes ?? new ushort[0])
                    .Select(type => (ChassisTypesValues)type)
                    .Where(type => Enum.IsDefined(typeof(ChassisTypesValues), type))
                    .ToArray()
            }).ToArray();
        }
    }
}
