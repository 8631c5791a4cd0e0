// Stands in for the vendor's inventory collector updater InvColPC_Update.exe, which the update
// engine (Torritix.Obviria.Update.Operations, InventoryDomain.UpdateInventoryCollector) runs from
// the collector's folder before a scan: InvColPC_Update.exe [-catalog=<catalog file>]
// [-proxy=<proxy URL>]. It reads the catalog's InventoryComponent (path, version, hashMD5; see
// stubs/catalog) and, when that version is newer than the installed InvColPC.exe's, downloads the
// collector from the catalog's baseLocation, checks its MD5 hash and puts it in place. Exit code 0
// when the collector is current, 1 otherwise (the reason on standard error).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Torritix.Stubs.InvColPC
{
    public static class Updater
    {
        public static int Main(string[] args)
        {
            string catalog = Argument(args, "-catalog="), proxy = Argument(args, "-proxy=");
            string collector = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InvColPC.exe");
            try
            {
                XElement manifest = XDocument.Load(Uri.UnescapeDataString(catalog ?? throw new ArgumentException("No catalog was named."))).Root;
                XElement component = manifest.Element("InventoryComponent") ?? throw new InvalidDataException("The catalog names no inventory collector.");
                Version installed = AssemblyName.GetAssemblyName(collector).Version;
                Version offered = Version.Parse((string)component.Attribute("version"));
                if (offered <= installed)
                {
                    Console.WriteLine($"The inventory collector {installed} is current (the catalog's: {offered}).");
                    return 0;
                }

                Uri source = new Uri(new Uri(((string)manifest.Attribute("baseLocation")).TrimEnd('/') + "/"), (string)component.Attribute("path"));
                string download = collector + ".download";
                using (var client = new WebClient())
                {
                    client.Proxy = proxy == null ? null : new WebProxy(proxy);
                    client.DownloadFile(source, download);
                }
                string hash;
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(download))
                {
                    hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                }
                if (!hash.Equals((string)component.Attribute("hashMD5"), StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(download);
                    throw new InvalidDataException($"{source} does not have the catalog's hash.");
                }
                File.Copy(download, collector, true);
                File.Delete(download);
                Console.WriteLine($"The inventory collector {installed} was updated to {offered} from {source}.");
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"The inventory collector was not updated: {exception.Message}");
                return 1;
            }
        }

        private static string Argument(string[] args, string name)
        {
            return args.Where(arg => arg.StartsWith(name, StringComparison.OrdinalIgnoreCase)).Select(arg => arg.Substring(name.Length).Trim('"')).FirstOrDefault();
        }
    }
}
