/*
 * Component device for a TPM that adds a flag saying whether the TPM is impacted. The ID,
 * description and applications pass through to InventoryComponentDevice.
 */
namespace Torritix.Obviria.Update
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Name = "InventoryTpmDevice")]
    public class InventoryTpmDevice : InventoryComponentDevice
    {
        [DataMember(Name = "IsTpmImpacted")]
        public bool IsTpmImpacted { get; protected set; }

        public InventoryTpmDevice()
        {
        }

        public InventoryTpmDevice(bool isTpmImpacted, uint componentId, string description, List<InventoryApplication> applications) :
            base(componentId, description, applications)
        {
            this.IsTpmImpacted = isTpmImpacted;
        }
    }
}
