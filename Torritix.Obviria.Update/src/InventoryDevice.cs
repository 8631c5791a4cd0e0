/*
 * Data contract for one inventoried device: a description plus the list of software installed for
 * it. InventoryPciDevice and InventoryComponentDevice are registered as known types, so either can
 * be serialized where an InventoryDevice is declared.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A device of the inventory and the software installed for it.
    /// </summary>
    [Serializable]
    [KnownType(typeof(InventoryPciDevice))]
    [KnownType(typeof(InventoryComponentDevice))]
    [DataContract(Name = "InventoryDevice")]
    public class InventoryDevice
    {
        [DataMember(Name = "Description")]
        public string Description { get; protected set; }

        [DataMember(Name = "Application")]
        public List<InventoryApplication> Application { get; protected set; }

        /// <summary>
        /// Leaves Description and Application null.
        /// </summary>
        public InventoryDevice()
        {
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes to it show in this device.
        /// </summary>
        public InventoryDevice(string description, List<InventoryApplication> application)
        {
            this.Description = description;
            this.Application = application;
        }
    }
}
