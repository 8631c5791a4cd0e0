/*
 * Data contract for the inventoried operating system, held as three strings: version, service pack
 * version and architecture. The constructor sets them, and after that only derived types can
 * change them.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "InventoryOperatingSystem")]
    public class InventoryOperatingSystem
    {
        [DataMember(Name = "Version")]
        public string Version { get; protected set; }

        /// <summary>
        /// The service pack version; empty when there is none.
        /// </summary>
        [DataMember(Name = "SpVersion")]
        public string SpVersion { get; protected set; }

        [DataMember(Name = "Architecture")]
        public string Architecture { get; protected set; }

        /// <summary>
        /// Stores the values as given, with no check for null or empty.
        /// </summary>
        public InventoryOperatingSystem(string version, string spVersion, string architecture)
        {
            this.Version = version;
            this.SpVersion = spVersion;
            this.Architecture = architecture;
        }
    }
}
