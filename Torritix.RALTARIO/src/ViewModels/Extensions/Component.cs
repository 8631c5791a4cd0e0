using System.Xml.Serialization;
using Torritix.Obviria.DataModel;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// The release data of a catalog package.
    /// </summary>
    public class Component
    {
        [XmlAttribute("releaseID")]
        public string ReleaseID = string.Empty;

        [XmlAttribute("vendorVersion")]
        public string VendorVersion = string.Empty;

        [XmlAttribute("torritixVersion")]
        public string TorritixVersion = string.Empty;

        [XmlAttribute("releaseDate")]
        public string ReleaseDate = string.Empty;

        [XmlAttribute("path")]
        public string FilePath = string.Empty;

        [XmlAttribute("size")]
        public long Size;
    }

    /// <summary>
    /// A catalog text: &lt;Name&gt;&lt;Display&gt;...&lt;/Display&gt;&lt;/Name&gt;.
    /// </summary>
    public class DisplayString
    {
        [XmlElement("Display")]
        public CDataString Display = new CDataString();

        public override string ToString()
        {
            return Display?.ToString();
        }
    }

    /// <summary>
    /// A coded value with its display text: &lt;Category value="VI"&gt;&lt;Display&gt;Video&lt;/Display&gt;&lt;/Category&gt;.
    /// </summary>
    public class ComponentValue : DisplayString
    {
        [XmlAttribute("value")]
        public string Value = string.Empty;
    }

    /// <summary>
    /// Catalog elements that the GUI keeps but does not read.
    /// </summary>
    public class ComponentSupportedDevices
    {
    }

    public class ComponentSupportedSystems
    {
    }

    public class ComponentSupportedOSs
    {
    }

    public class ComponentImportantInfo
    {
    }

    public class ComponentISVCertifications
    {
    }

    public class ISVDataReport
    {
    }
}
