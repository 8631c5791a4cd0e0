/*
 * Loads an inventory file from disk and turns its full text into a ScanInventory. It throws
 * FileNotFoundException when the path does not exist and InvalidDataException when the file is
 * empty.
 */
using System.IO;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public class Utils
    {
        /// <summary>
        /// Populates a ScanInventory object from the provided string
        /// </summary>
        /// <param name="icPath"></param>
        /// <returns></returns>
        public static ScanInventory GetInventoryData(string icPath)
        {
            string icData = null;
            ScanInventory scanInventory = null;

            if (File.Exists(icPath))
            {
                icData = File.ReadAllText(icPath);
            }
            else
            {
                throw new FileNotFoundException("Inventory file not found", icPath);
            }

            // A file with no characters is rejected here and is not passed to the ScanInventory
            // constructor.
            if (!string.IsNullOrEmpty(icData))
            {
                scanInventory = new ScanInventory(icData);
            }
            else
            {
                throw new InvalidDataException();
            }
            return scanInventory;
        }
    }
}
