using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    /// <summary>
    /// The manifest of a driver cab (Manifest.xml): the drivers of each model, under a folder of
    /// the cab. &lt;DriverLibraryManifest timestamp="2025-01-31T00:00:00"&gt;&lt;System model="Voyager 14 7440" root="7440"&gt;
    /// &lt;Driver releaseID="" releaseType="" category="" vendorVersion="" sortOrder="1" installAll="false"
    /// path="audio" description="" /&gt;&lt;/System&gt;&lt;/DriverLibraryManifest&gt;
    /// </summary>
    [XmlRoot("DriverLibraryManifest")]
    public class DriverLibraryManifest
    {
        [XmlAttribute("timestamp")]
        public DateTime Timestamp;

        [XmlElement("System")]
        public List<DriverLibrarySystem> Systems = new List<DriverLibrarySystem>();

        /// <summary>
        /// The drivers of the model, with their folders made full under the package; the model's
        /// root folder comes back in systemRootPath. Null when the model is not in the manifest.
        /// </summary>
        public List<ReleaseDriverInfo> GetDriverReleases(string packagePath, global::Torritix.Obviria.Update.Inventory inventory, string model, out string systemRootPath)
        {
            var system = Systems.FirstOrDefault(item => string.Equals(item.Model, model, StringComparison.OrdinalIgnoreCase));
            if (system == null)
            {
                systemRootPath = null;
                return null;
            }

            systemRootPath = Path.Combine(packagePath, system.Root);
            foreach (var driver in system.Drivers)
            {
                driver.DriverFilePath = Path.Combine(systemRootPath, driver.DriverFilePath);
            }

            return system.Drivers;
        }
    }

    public class DriverLibrarySystem
    {
        [XmlAttribute("model")]
        public string Model = string.Empty;

        [XmlAttribute("root")]
        public string Root = string.Empty;

        [XmlElement("Driver")]
        public List<ReleaseDriverInfo> Drivers = new List<ReleaseDriverInfo>();
    }

    /// <summary>
    /// One driver of a driver cab; DriverFilePath is its folder.
    /// </summary>
    public class ReleaseDriverInfo
    {
        [XmlAttribute("description")]
        public string DeviceDescription = string.Empty;

        [XmlAttribute("path")]
        public string DriverFilePath = string.Empty;

        [XmlAttribute("installAll")]
        public bool InstallAll;

        [XmlAttribute("releaseID")]
        public string ReleaseID = string.Empty;

        [XmlAttribute("releaseType")]
        public string ReleaseType = string.Empty;

        [XmlAttribute("category")]
        public string Category = string.Empty;

        [XmlAttribute("vendorVersion")]
        public string VendorVersion = string.Empty;

        [XmlAttribute("sortOrder")]
        public int SortOrder;
    }

    /// <summary>
    /// Byte positions in DPInst's exit code 0xWWXXYYZZ.
    /// </summary>
    public static class DPInstReturnCodes
    {
        public const int DriverPkgInstalled = 0;
        public const int DriverPkgsCopied = 1;
        public const int DriverPkgFailed = 2;
        public const int DriverPkgFailedInstallOrRestart = 3;
        public const int DataSize = 4;
    }
}
