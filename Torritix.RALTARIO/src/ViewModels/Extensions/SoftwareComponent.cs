/*
 * Maps one software component to XML for XmlSerializer. The identifier and packageType values are
 * attributes; name, description, type, categories, criticality, supported devices, systems and
 * operating systems, important info and ISV certifications are child elements. Fields marked
 * XmlIgnore hold runtime-only state that serialization neither writes nor reads.
 */
using Torritix.RALTARIO.ViewModels.Base;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class SoftwareComponent : Component
    {
        [XmlAttribute("identifier")]
        public string Identifier = string.Empty;

        [XmlAttribute("packageType")]
        public string PackageType = string.Empty;

        [XmlElement("MSIID")] public string MsiID = string.Empty;

        [XmlElement("Name")]
        public DisplayString Name = null;

        [XmlElement("ComponentType")]
        public ComponentValue ComponentType = null;

        [XmlElement("Description")]
        public DisplayString Description = null;

        [XmlElement("LUCategory")]
        public ComponentValue LUCategory = null;

        [XmlElement("Category")]
        public ComponentValue Category = null;

        /// <summary>
        /// These three fields have no initializer, so they stay null when their elements are absent
        /// from the XML.
        /// </summary>
        [XmlElement("SupportedDevices")]
        public ComponentSupportedDevices SupportedDevices;

        [XmlElement("SupportedSystems")]
        public ComponentSupportedSystems SupportedSystems;

        [XmlElement("SupportedOperatingSystems")]
        public ComponentSupportedOSs SupportedOperatingSystems;

        [XmlElement("ImportantInfo")]
        public ComponentImportantInfo ImportantInfo = null;

        [XmlElement("Criticality")]
        public ComponentValue Criticality = null;

        [XmlElement("ISVCertifications")]
        public ComponentISVCertifications ISVCertifications = null;

        /// <summary>
        /// Starts as an empty list so code can add reports without a null check.
        /// </summary>
        [XmlIgnore]
        public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

        [XmlIgnore]
        public bool StagedDockComponent = false;

        [XmlIgnore]
        public bool IsvUpdate;

        public override string ToString()
        {
            // Formats as "ReleaseID Name (Identifier)" using the inherited ReleaseID.
            // string.Format renders a null Name as empty text.
            return string.Format("{0} {1} ({2})", ReleaseID, Name, Identifier);
        }
    }
}
