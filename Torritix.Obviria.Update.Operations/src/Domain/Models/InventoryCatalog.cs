using Torritix.Obviria.ServiceShell.Configuration;
using System.IO;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <see cref="ServiceCfg.ApplicationData.TempPath"/>
    /// Don't move it; it makes, the inventory catalog file location inside "temp folder"
    internal class InventoryCatalog
    {
        const string _IcXml = "Inventory.xml";
        /// <summary>
        /// The file name is fixed, and it always resolves under the configured temp folder.
        /// </summary>
        public static string FilePath => Path.Combine((string)ServiceCfg.ApplicationData.TempPath, _IcXml);
    }
}
