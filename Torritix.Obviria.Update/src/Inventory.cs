namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The system's inventory: its operating system and its devices with their installed software.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Inventory")]
    public class Inventory
    {
        [DataMember(Name = "OperatingSystem")]
        public InventoryOperatingSystem OperatingSystem { get; protected set; }

        [DataMember(Name = "DeviceList")]
        public List<InventoryDevice> DeviceList { get; protected set; }

        public Inventory(InventoryOperatingSystem operatingSystem, List<InventoryDevice> deviceList)
        {
            this.OperatingSystem = operatingSystem;
            this.DeviceList = deviceList;
        }
    }
}
