namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Type of software installed for a device; the inventory's codes are BIOS, DRVR, FRMW and
    /// APAC.
    /// </summary>
    public enum InventoryComponentType
    {
        Unknown,
        Bios,
        Driver,
        Firmware,
        Application
    }

    /// <summary>
    /// Software installed for a device, with its version.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InventoryApplication")]
    public class InventoryApplication
    {
        [DataMember(Name = "ComponentType")]
        public InventoryComponentType ComponentType { get; protected set; }

        [DataMember(Name = "Version")]
        public string Version { get; protected set; }

        [DataMember(Name = "PackageVersion")]
        public string PackageVersion { get; protected set; }

        public InventoryApplication(InventoryComponentType componentType, string version, string packageVersion)
        {
            this.ComponentType = componentType;
            this.Version = version;
            this.PackageVersion = packageVersion;
        }
    }
}
