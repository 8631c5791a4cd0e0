/*
 * Inventory device identified by a numeric component ID, which passes description and applications
 * up to InventoryDevice. Its KnownType list lets the ACPI PnP and TPM subclasses deserialize where
 * this type is expected.
 */
namespace Torritix.Obviria.Update
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [KnownType(typeof(InventoryAcpiPnpDevice))]
    [KnownType(typeof(InventoryTpmDevice))]
    [DataContract(Name = "InventoryComponentDevice")]
    public class InventoryComponentDevice : InventoryDevice
    {
        [DataMember(Name = "ComponentId")]
        public uint ComponentId { get; protected set; }

        public InventoryComponentDevice()
        {
        }

        public InventoryComponentDevice(uint componentId, string description, List<InventoryApplication> applications) :
            base(description, applications)
        {
            this.ComponentId = componentId;
        }
    }
}
