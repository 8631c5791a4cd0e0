/*
 * Data contract for a PCI device. It adds the vendor, device, subvendor and subdevice id strings
 * to the description and software list that the base constructor stores. InventoryDevice names
 * this type as a KnownType, so it serializes where an InventoryDevice is declared, such as in an
 * inventory's device list.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A PCI device, known by its vendor, device and subsystem ids (hex text as the inventory
    /// gives them).
    /// </summary>
    [Serializable]
    [DataContract(Name = "InventoryPciDevice")]
    public class InventoryPciDevice : InventoryDevice
    {
        [DataMember(Name = "VendorId")]
        public string VendorId { get; protected set; }

        [DataMember(Name = "DeviceId")]
        public string DeviceId { get; protected set; }

        [DataMember(Name = "SubVendorId")]
        public string SubVendorId { get; protected set; }

        [DataMember(Name = "SubDeviceId")]
        public string SubDeviceId { get; protected set; }

        /// <summary>
        /// The ids are kept as given, not parsed, so their letter case and padding stay as the
        /// inventory wrote them.
        /// </summary>
        public InventoryPciDevice(string vendorId, string deviceId, string subVendorId, string subDeviceId, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            this.VendorId = vendorId;
            this.DeviceId = deviceId;
            this.SubVendorId = subVendorId;
            this.SubDeviceId = subDeviceId;
        }
    }
}
