/*
 * Maps one catalog package and its nested sections for XmlSerializer. String attributes start as
 * empty strings, and Name, Description, ComponentType, Category and Criticality start as empty
 * objects, so a missing one reads as empty text. The optional sections, such as SupportedDevices
 * or Cryptography, stay null when absent and must be checked before use. Fields marked XmlIgnore
 * are filled at run time and are never read from or written to the catalog. Display texts reach
 * callers as strings through DisplayString.ToString and the CDataString conversions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// One package of a catalog (format: see DupCatalogManifest).
    /// </summary>
    public class SoftwareComponent
    {
        [XmlAttribute("identifier")]
        public string Identifier = string.Empty;

        [XmlAttribute("releaseID")]
        public string ReleaseID = string.Empty;

        [XmlAttribute("packageType")]
        public string PackageType = string.Empty;

        [XmlAttribute("path")]
        public string ManifestPath = string.Empty;

        /// <summary>
        /// Stays 0 when the attribute is absent.
        /// </summary>
        [XmlAttribute("size")]
        public long Size;

        [XmlAttribute("vendorVersion")]
        public string VendorVersion = string.Empty;

        [XmlAttribute("torritixVersion")]
        public string TorritixVersion = string.Empty;

        [XmlAttribute("releaseDate")]
        public string ReleaseDate = string.Empty;

        /// <summary>
        /// Unlike the other attributes, it has no default and is null when absent.
        /// </summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue;

        /// <summary>
        /// Created here so that a component without a Name element still prints and converts as
        /// empty text rather than null.
        /// </summary>
        [XmlElement("Name")]
        public DisplayString Name = new DisplayString();

        [XmlElement("Description")]
        public DisplayString Description = new DisplayString();

        [XmlElement("ComponentType")]
        public ComponentValue ComponentType = new ComponentValue();

        [XmlElement("Category")]
        public ComponentValue Category = new ComponentValue();

        [XmlElement("Criticality")]
        public ComponentValue Criticality = new ComponentValue();

        /// <summary>
        /// Null when the catalog has no SupportedDevices element.
        /// </summary>
        [XmlElement("SupportedDevices")]
        public ComponentSupportedDevices SupportedDevices;

        [XmlElement("SupportedSystems")]
        public ComponentSupportedSystems SupportedSystems;

        [XmlElement("SupportedOperatingSystems")]
        public ComponentSupportedOSs SupportedOperatingSystems;

        [XmlElement("ImportantInfo")]
        public ComponentImportantInfo ImportantInfo;

        [XmlElement("Cryptography")]
        public ComponentCryptography Cryptography;

        [XmlElement("SharedModules")]
        public ComponentSharedModules SharedModules;

        [XmlElement("ISVCertifications")]
        public ComponentISVCertifications ISVCertifications;

        /// <summary>
        /// The downloaded file, once there is one; not in the catalog.
        /// </summary>
        [XmlIgnore]
        public string FilePath;

        [XmlIgnore]
        public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

        /// <summary>
        /// Set for the components of an ISV catalog.
        /// </summary>
        [XmlIgnore]
        public bool IsvUpdate;

        public override string ToString()
        {
            // With ReleaseID ABC12, a Name displayed as Intel Graphics Driver and identifier
            // {guid}, this gives ABC12 Intel Graphics Driver ({guid}); Name prints its Display
            // text.
            return string.Format("{0} {1} ({2})", ReleaseID, Name, Identifier);
        }
    }

    /// <summary>
    /// A text shown to the user: &lt;Display lang="en"&gt;text&lt;/Display&gt;.
    /// </summary>
    public class DisplayString
    {
        /// <summary>
        /// A Display's lang attribute is not mapped, so the language of the text is not kept.
        /// </summary>
        [XmlElement("Display")]
        public CDataString Display = new CDataString();

        public override string ToString()
        {
            return Display.Value;
        }
    }

    /// <summary>
    /// The text of a Display element (plain text or CDATA).
    /// </summary>
    public class CDataString
    {
        /// <summary>
        /// XmlText takes the element's character content, so plain text and a CDATA section both
        /// end up here.
        /// </summary>
        [XmlText]
        public string Value = string.Empty;

        /// <summary>
        /// Lets a CDataString be used as a string; a null instance gives null instead of throwing.
        /// </summary>
        public static implicit operator string(CDataString text)
        {
            return text?.Value;
        }

        /// <summary>
        /// Explicit, so wrapping a string into a new CDataString always shows as a cast at the
        /// call.
        /// </summary>
        public static explicit operator CDataString(string text)
        {
            return new CDataString { Value = text };
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A coded value with its display text: &lt;Category value="VI"&gt;&lt;Display&gt;Video&lt;/Display&gt;&lt;/Category&gt;.
    /// </summary>
    public class ComponentValue : DisplayString
    {
        /// <summary>
        /// The coded attribute, for example VI, while the inherited ToString gives the display
        /// text, for example Video.
        /// </summary>
        [XmlAttribute("value")]
        public string Value = string.Empty;
    }

    public class ComponentSupportedDevices
    {
        [XmlElement("Device")]
        public List<ComponentDevice> Devices = new List<ComponentDevice>();
    }

    /// <summary>
    /// A device the component updates: its component ID and/or PCI IDs, and the components it
    /// needs.
    /// </summary>
    public class ComponentDevice
    {
        /// <summary>
        /// Empty when the Device has no componentID attribute.
        /// </summary>
        [XmlAttribute("componentID")]
        public string ComponentID = string.Empty;

        /// <summary>
        /// A Device may list several PCIInfo elements; each becomes one entry.
        /// </summary>
        [XmlElement("PCIInfo")]
        public List<ComponentPci> PCI = new List<ComponentPci>();

        [XmlElement("Dependency")]
        public List<ComponentDependency> Dependencies = new List<ComponentDependency>();
    }

    public class ComponentPci
    {
        [XmlAttribute("vendorID")]
        public string VendorID = string.Empty;

        [XmlAttribute("deviceID")]
        public string DeviceID = string.Empty;

        [XmlAttribute("subVendorID")]
        public string SubVendorID = string.Empty;

        [XmlAttribute("subDeviceID")]
        public string SubDeviceID = string.Empty;
    }

    /// <summary>
    /// Names, by identifier, a component that must be installed before the one that lists it.
    /// </summary>
    public class ComponentDependency
    {
        [XmlAttribute("identifier")]
        public string Identifier = string.Empty;
    }

    public class ComponentSupportedSystems
    {
        [XmlElement("Brand")]
        public List<ComponentBrand> Brands = new List<ComponentBrand>();
    }

    public class ComponentBrand
    {
        [XmlElement("Model")]
        public List<ComponentModel> Models = new List<ComponentModel>();
    }

    public class ComponentModel
    {
        /// <summary>
        /// The system ID as written, for example 0C2A.
        /// </summary>
        [XmlAttribute("systemID")]
        public string SystemID = string.Empty;
    }

    public class ComponentSupportedOSs
    {
        [XmlElement("OperatingSystem")]
        public List<ComponentOS> OSs = new List<ComponentOS>();
    }

    /// <summary>
    /// Version joins the two strings with a dot: majorVersion 10 and minorVersion 0 give 10.0, and
    /// with both attributes absent it is a lone dot.
    /// </summary>
    public class ComponentOS
    {
        [XmlAttribute("osVendor")]
        public string Vendor = string.Empty;

        [XmlAttribute("osArch")]
        public string CpuArchitecture = string.Empty;

        /// <summary>
        /// Kept as text, so a version is never parsed or compared as a number here.
        /// </summary>
        [XmlAttribute("majorVersion")]
        public string MajorVersion = string.Empty;

        [XmlAttribute("minorVersion")]
        public string MinorVersion = string.Empty;

        /// <summary>
        /// "major.minor", as the inventory gives the OS version.
        /// </summary>
        [XmlIgnore]
        public string Version => string.Format("{0}.{1}", MajorVersion, MinorVersion);
    }

    public class ComponentImportantInfo
    {
        /// <summary>
        /// Null when the ImportantInfo element has no URL attribute.
        /// </summary>
        [XmlAttribute("URL")]
        public string Url;
    }

    public class ComponentCryptography
    {
        [XmlElement("Hash")]
        public List<ComponentHash> Hashes = new List<ComponentHash>();
    }

    public class ComponentHash
    {
        /// <summary>
        /// Taken as written; this type does not check the name or its case.
        /// </summary>
        [XmlAttribute("algorithm")]
        public string Algorithm = string.Empty;

        /// <summary>
        /// The hash text between the tags.
        /// </summary>
        [XmlText]
        public string Hash = string.Empty;
    }

    public class ComponentSharedModules
    {
        [XmlElement("Module")]
        public List<SharedModule> SharedModuleList = new List<SharedModule>();
    }

    public class SharedModule
    {
        [XmlAttribute("moduleID")]
        public string ModuleID = string.Empty;
    }

    /// <summary>
    /// The ISV certifications of a component (ISV catalogs):
    /// &lt;ISVCertifications&gt;&lt;ISVCertification&gt;&lt;ISVInfo&gt;&lt;Name&gt;&lt;Display&gt;…&lt;/Display&gt;&lt;/Name&gt;
    /// &lt;ISVProduct productID="1" allVersions="true" version=""&gt;&lt;Display&gt;…&lt;/Display&gt;&lt;/ISVProduct&gt;
    /// &lt;/ISVInfo&gt;&lt;/ISVCertification&gt;&lt;/ISVCertifications&gt;.
    /// </summary>
    public class ComponentISVCertifications
    {
        /// <summary>
        /// Each ISVCertification element becomes one Certification.
        /// </summary>
        [XmlElement("ISVCertification")]
        public List<Certification> ISVCertificationList = new List<Certification>();
    }

    public class Certification
    {
        [XmlElement("ISVInfo")]
        public ISVInfo ISVInfo = new ISVInfo();
    }

    public class ISVInfo
    {
        [XmlElement("Name")]
        public DisplayString Name = new DisplayString();

        [XmlElement("ISVProduct")]
        public List<ISVProduct> ISVProductList = new List<ISVProduct>();
    }

    /// <summary>
    /// An ISV's report on a component; reports are not part of the catalog.
    /// </summary>
    public class ISVDataReport
    {
    }
}
