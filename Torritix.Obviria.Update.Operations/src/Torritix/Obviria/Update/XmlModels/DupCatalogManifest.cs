using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// A system catalog (CatalogPC.xml, also the content of a catalog cab). Plain XML without a
    /// namespace; element and attribute names are case-sensitive:
    /// <code>
    /// &lt;Manifest baseLocation="127.0.0.1:8080/catalog" version="1.0"&gt;
    ///   &lt;SoftwareComponent identifier="{guid}" releaseID="ABC12" packageType="LWXP" path="drivers/ABC12.exe"
    ///       size="1024" vendorVersion="31.0.101.5000" torritixVersion="A03" releaseDate="2025-03-01" hashMD5="…"&gt;
    ///     &lt;Name&gt;&lt;Display lang="en"&gt;Intel Graphics Driver&lt;/Display&gt;&lt;/Name&gt;
    ///     &lt;Description&gt;&lt;Display lang="en"&gt;…&lt;/Display&gt;&lt;/Description&gt;
    ///     &lt;ComponentType value="DRVR"&gt;&lt;Display lang="en"&gt;Driver&lt;/Display&gt;&lt;/ComponentType&gt;
    ///     &lt;Category value="VI"&gt;&lt;Display lang="en"&gt;Video&lt;/Display&gt;&lt;/Category&gt;
    ///     &lt;Criticality value="1"&gt;&lt;Display lang="en"&gt;Recommended&lt;/Display&gt;&lt;/Criticality&gt;
    ///     &lt;SupportedDevices&gt;
    ///       &lt;Device componentID="104151"&gt;
    ///         &lt;PCIInfo vendorID="8086" deviceID="A7A0" subVendorID="1F5E" subDeviceID="0C2A" /&gt;
    ///         &lt;Dependency identifier="{guid of a component this one needs}" /&gt;
    ///       &lt;/Device&gt;
    ///     &lt;/SupportedDevices&gt;
    ///     &lt;SupportedSystems&gt;&lt;Brand&gt;&lt;Model systemID="0C2A" /&gt;&lt;/Brand&gt;&lt;/SupportedSystems&gt;
    ///     &lt;SupportedOperatingSystems&gt;
    ///       &lt;OperatingSystem osVendor="Microsoft" osArch="x64" majorVersion="10" minorVersion="0" /&gt;
    ///     &lt;/SupportedOperatingSystems&gt;
    ///     &lt;ImportantInfo URL="https://…" /&gt;
    ///     &lt;Cryptography&gt;&lt;Hash algorithm="SHA256"&gt;hex&lt;/Hash&gt;&lt;/Cryptography&gt;
    ///     &lt;SharedModules&gt;&lt;Module moduleID="107714" /&gt;&lt;/SharedModules&gt;
    ///   &lt;/SoftwareComponent&gt;
    ///   &lt;Prerequisites&gt;&lt;SoftwareComponent …/&gt;&lt;/Prerequisites&gt;
    /// &lt;/Manifest&gt;
    /// </code>
    /// Codes: ComponentType APAC, BIOS, DRVR, FRMW, UTIL; Category AP, AU, BI, CS, FW, IN, NI, ST,
    /// VI; Criticality 1 Recommended, 2 Critical (urgent), 3 Optional. The ComponentType display
    /// text (Application, BIOS, Driver, Firmware, Utility) is what the analyzer reads as the update
    /// type. identifier is a GUID; path is relative to baseLocation, which is a URL, a folder, or a
    /// host and path that https:// is put before. The Hash algorithm is Md5, Sha1, Sha256, Sha384
    /// or Sha512 (any case); without a Hash, hashMD5 is used. A component without identifier,
    /// Criticality or any hash is left out of the results.
    /// A component applies when the system ID is one of its Models (or it names none), the OS
    /// matches one of its OperatingSystems (or it names none; osArch "all" takes any
    /// architecture), and either one of its Devices is in the inventory (by componentID, else by
    /// PCI IDs, where an empty or "*" sub-ID matches any) with an installed application of the same
    /// ComponentType whose version is older than vendorVersion, or it names no Devices at all. A
    /// Dependency names another component (or a Prerequisites one) that is installed first when it
    /// applies too; both then have dependency data, which the clients' filters never remove.
    /// packageType LLXP (Linux) is never offered.
    /// </summary>
    [XmlRoot("Manifest")]
    public class DupCatalogManifest
    {
        [XmlAttribute("baseLocation")]
        public string BaseLocation = string.Empty;

        [XmlAttribute("version")]
        public string Version = string.Empty;

        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> SoftwareComponents = new List<SoftwareComponent>();

        [XmlElement("Prerequisites")]
        public ComponentPrerequisites Prerequisites = new ComponentPrerequisites();

        /// <summary>
        /// Where the manifest was read from.
        /// </summary>
        [XmlIgnore]
        public string FilePath;
    }

    /// <summary>
    /// Components that other components need, but that are not offered for themselves.
    /// </summary>
    public class ComponentPrerequisites
    {
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> SoftwareComponents = new List<SoftwareComponent>();
    }
}
