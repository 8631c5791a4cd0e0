using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// The index of the vendor's system catalogs (CatalogIndexPC.xml): which catalog cab serves
    /// which system IDs, relative to baseLocation.
    /// &lt;ManifestIndex baseLocation="downloads.vendor.example" version="1.0"&gt;&lt;GroupManifest&gt;
    /// &lt;ManifestInformation path="catalog/CatalogPC_0C2A.cab" /&gt;&lt;SupportedSystems&gt;&lt;Brand&gt;
    /// &lt;Model systemID="0C2A" /&gt;&lt;/Brand&gt;&lt;/SupportedSystems&gt;&lt;/GroupManifest&gt;&lt;/ManifestIndex&gt;
    /// </summary>
    [XmlRoot("ManifestIndex")]
    public class CatalogIndexManifest
    {
        [XmlAttribute("baseLocation")]
        public string BaseLocation = string.Empty;

        [XmlAttribute("version")]
        public string Version = string.Empty;

        [XmlElement("GroupManifest")]
        public List<GroupManifest> GroupManifests = new List<GroupManifest>();
    }

    public class GroupManifest
    {
        [XmlElement("ManifestInformation")]
        public ManifestInformation ManifestInformation = new ManifestInformation();

        [XmlElement("SupportedSystems")]
        public ComponentSupportedSystems SupportedSystems = new ComponentSupportedSystems();
    }

    public class ManifestInformation
    {
        [XmlAttribute("path")]
        public string Path = string.Empty;
    }
}
