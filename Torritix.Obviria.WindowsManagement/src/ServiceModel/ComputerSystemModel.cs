/*
 * Data contract for the machine's manufacturer and model, filled by Win32_ComputerSystem.Get from
 * WMI.
 */
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement.ServiceModel
{
    [DataContract]
    public class ComputerSystemModel
    {
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public string Model { get; set; }
    }
}
