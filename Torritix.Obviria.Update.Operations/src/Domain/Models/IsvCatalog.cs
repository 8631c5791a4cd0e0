/*
 * Chooses the ISV catalog file names on each access, based on whether LocalSystem reports a
 * server. Servers use "Catalog", other machines use "ISVCatalogPC", and each name comes in .xml
 * and .cab variants. The extraction directory name is fixed.
 */
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    internal class IsvCatalog
    {
        const string IsvFileNameForServer = "Catalog";
        const string IsvFileNameForPc = "ISVCatalogPC";
        const string CabFileExtension = ".cab";
        const string XmlFileExtension = ".xml";
        public const string TempExctractionDirectory = "IsvCatalog";

        static string IsvFileName => LocalSystem.IsServer() ? IsvFileNameForServer : IsvFileNameForPc;

        public static string XmlFile => IsvFileName + XmlFileExtension;
        public static string CabFile => IsvFileName + CabFileExtension;
    }
}
