/*
 * Maps the driver pack catalog for XmlSerializer and picks from it the package for this computer.
 * The model comes from WMI, the OS version and architecture come from the inventory, and the first
 * package that matches all three wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Torritix.Obviria.FrameworkCore.WMI;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    /// <summary>
    /// The driver pack catalog (DriverPackCatalog.xml): one driver cab per model and OS.
    /// &lt;DriverPackManifest baseLocation="host/path"&gt;&lt;DriverPackage path="…/x.cab" releaseID=""
    /// torritixVersion="" releaseDate="" size="" hashMD5=""&gt;&lt;SupportedSystems&gt;&lt;Brand&gt;&lt;Model
    /// name="Voyager 14 7440" /&gt;&lt;/Brand&gt;&lt;/SupportedSystems&gt;&lt;SupportedOperatingSystems&gt;
    /// &lt;OperatingSystem osArch="x64" majorVersion="10" minorVersion="0" /&gt;&lt;/SupportedOperatingSystems&gt;
    /// &lt;/DriverPackage&gt;&lt;/DriverPackManifest&gt;
    /// </summary>
    [XmlRoot("DriverPackManifest")]
    public class DriverLibraryCatalogManifest
    {
        [XmlAttribute("baseLocation")]
        public string BaseLocation = string.Empty;

        [XmlElement("DriverPackage")]
        public List<DriverPackage> DriverPackages = new List<DriverPackage>();

        /// <summary>
        /// The package for this computer's model and the inventory's OS version and architecture;
        /// null when there is none.
        /// </summary>
        public DriverPackage GetDriverPackageBySystem(global::Torritix.Obviria.Update.Inventory inventory)
        {
            // Single throws when WMI reports no ComputerSystem instance or more than one.
            var model = ComputerSystem.GetInstances().Single().Model;
            // Models compare case-insensitively, as do architectures, but versions must be equal
            // strings: majorVersion 10 and minorVersion 0 give 10.0, which matches an inventory
            // version of 10.0 and not 10.0.19045. An osArch of all is not treated as a wildcard
            // here.
            return DriverPackages.FirstOrDefault(package =>
                package.Models.Any(item => string.Equals(item.Name, model, StringComparison.OrdinalIgnoreCase))
                && package.OperatingSystems.Any(os => os.Version == inventory.OperatingSystem.Version
                    && string.Equals(os.CpuArchitecture, inventory.OperatingSystem.Architecture, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class DriverPackage
    {
        [XmlAttribute("path")]
        public string Path = string.Empty;

        [XmlAttribute("releaseID")]
        public string ReleaseID = string.Empty;

        [XmlAttribute("torritixVersion")]
        public string TorritixVersion = string.Empty;

        [XmlAttribute("releaseDate")]
        public string ReleaseDate = string.Empty;

        [XmlAttribute("size")]
        public long Size;

        /// <summary>
        /// It has no default, so it stays null when the attribute is absent, unlike the
        /// empty-string fields.
        /// </summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue;

        [XmlArray("SupportedSystems")]
        [XmlArrayItem("Model")]
        public List<DriverPackageModel> Models = new List<DriverPackageModel>();

        [XmlArray("SupportedOperatingSystems")]
        [XmlArrayItem("OperatingSystem")]
        public List<ComponentOS> OperatingSystems = new List<ComponentOS>();

        /// <summary>
        /// For a path of packs/7440/x.cab this gives x.cab; System.IO is spelled out because the
        /// Path field hides the Path class inside this class.
        /// </summary>
        public string DriverCabFileName => System.IO.Path.GetFileName(Path);
    }

    public class DriverPackageModel
    {
        [XmlAttribute("name")]
        public string Name = string.Empty;
    }
}
