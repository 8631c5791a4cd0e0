/*
 * XML containers where XmlElement on a list reads each repeated OperatingSystem or Brand element
 * directly as one item, with no wrapping element.
 */
using Torritix.Data.Core.Catalog;
using Torritix.RALTARIO.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class SupportedOSs
    {
        [XmlElement("OperatingSystem")]
        public List<PackageOS> OSs = new List<PackageOS>();
    }


    public class SupportedSystems
    {
        [XmlElement("Brand")]
        public List<Brand> Brands = new List<Brand>();
    }
}
