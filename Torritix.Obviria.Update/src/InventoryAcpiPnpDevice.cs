namespace Torritix.Obviria.Update
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An ACPI or plug-and-play device, known by its component id.
    /// </summary>
    [DataContract(Name = "InventoryAcpiPnpDevice")]
    public class InventoryAcpiPnpDevice : InventoryComponentDevice
    {
        public InventoryAcpiPnpDevice(uint componentId, string description, List<InventoryApplication> application)
            : base(componentId, description, application)
        {
        }
    }
}
