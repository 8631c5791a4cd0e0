using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// The precedence catalog (PrecedenceCatalog.xml): components to prefer (no install delay),
    /// withdrawn ones, and the hidden (mandatory) ones, each a SoftwareComponent as in the system
    /// catalog (format: see DupCatalogManifest):
    /// &lt;PrecedenceCatalog&gt;&lt;GreenList&gt;&lt;SoftwareComponent …/&gt;&lt;/GreenList&gt;&lt;BlackList&gt;…&lt;/BlackList&gt;
    /// &lt;HiddenList&gt;…&lt;/HiddenList&gt;&lt;/PrecedenceCatalog&gt;.
    /// </summary>
    [XmlRoot("PrecedenceCatalog")]
    public class PresedenceCatalog
    {
        [XmlElement("GreenList")]
        public PriorityList GreenList = new PriorityList();

        [XmlElement("BlackList")]
        public DemotedList BlackList = new DemotedList();

        [XmlElement("HiddenList")]
        public MandatoryList HiddenList = new MandatoryList();
    }

    public class PriorityList
    {
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> PriorityUpdates = new List<SoftwareComponent>();
    }

    public class DemotedList
    {
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> DemotedUpdates = new List<SoftwareComponent>();
    }

    public class MandatoryList
    {
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> MandatoryUpdates = new List<SoftwareComponent>();
    }
}
