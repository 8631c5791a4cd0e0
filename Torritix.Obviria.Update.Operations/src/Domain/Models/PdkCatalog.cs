/*
 * Describes one downloaded catalog: its file path, version, base location, hash values and the
 * system ids it covers. BaseLocationUri turns the base location text into a Uri. The static
 * members give fixed index file names and the catalog folder URLs.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    using Torritix.Obviria.Verification;

    public class PdkCatalog
    {
        public const string CatalogIndexPcCabFile = "CatalogIndexPC.cab";
        public const string CatalogIndexPcXmlFile = "CatalogIndexPC.xml";

        /// <summary>
        /// Catalog file path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Catalog version
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Catalog base location
        /// </summary>
        public string BaseLocation { get; set; }

        static readonly Torritix.Obviria.Logger.ILog Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(PdkCatalog));

        /// <summary>
        /// Catalog Base Location Protocol
        /// </summary>
        public string BaseLocationProtocols { get; set; }

        /// <summary>
        /// Computed on every read, and logs the result each time.
        /// </summary>
        public Uri BaseLocationUri
        {
            get
            {
                try
                {
                    // For a URL, a network path or an existing directory, all trailing backslashes
                    // are trimmed and exactly one is appended, so "dir\\\\" and "dir" both become
                    // "dir\".
                    if (Interop.Shell.PathIsURL(BaseLocation) || Interop.Shell.PathIsNetworkPath(BaseLocation) || Interop.Shell.PathIsDirectory(BaseLocation))
                    {
                        var uri = new Uri(BaseLocation.TrimEnd(new char[] { '\\' }) + '\\');
                        Logger.Info($"Base location Uri: {uri}");
                        return uri;
                    }

                    // Any other text is taken as a host and path without a scheme and prefixed
                    // with RemoteFile's default protocol, e.g. "host/path" becomes
                    // "<protocol>://host/path".
                    var uriDownload = new Uri($"{RemoteFile.GetDefaultProtocol()}://{BaseLocation}");
                    Logger.Info($"Base location Uri: {uriDownload}");
                    return uriDownload;
                }
                catch
                {
                    // Logs the bad value and rethrows the original exception, for example a
                    // UriFormatException.
                    Logger.Error($"Incorrect baseLocation in catalog: {BaseLocation}");
                    throw;
                }
            }
        }

        /// <summary>
        /// CAB name.
        /// </summary>
        public static string CabFile { get; set; }

        /// <summary>
        /// XML name.
        /// </summary>
        public static string XmlFile { get; set; }

        /// <summary>
        /// CAB dir used by the KEX. Currently it can contain only Inventory Collector data.
        /// </summary>
        public string InventoryAppPath { get; set; }

        public Dictionary<HashType, string> HashDictionary { get; set; }

        /// <summary>
        /// No initializer and not set by the constructor, so it is null until assigned.
        /// </summary>
        public List<string> SystemIds { get; set; }

        private static string CpgAkamaiFolderUrl = $"{RemoteFile.GetDefaultProtocol()}://updater.vendor.example/non_du/ClientService/Catalog/";
        public static string CatalogFolderUrl = $"{RemoteFile.GetDefaultProtocol()}://downloads.vendor.example/catalog/";

        /// <summary>
        /// Built once at type initialization from the two strings' values at that time. Later
        /// changes to CatalogFolderUrl do not change this array; CatalogFolderUrl is listed first.
        /// </summary>
        public static string[] CatalogFolderUrlStrings = new string[] { CatalogFolderUrl, CpgAkamaiFolderUrl };

        public PdkCatalog()
        {
            Path = string.Empty;
            Version = new System.Version("0.0.0.0");
            BaseLocation = string.Empty;
            BaseLocationProtocols = string.Empty;
            InventoryAppPath = string.Empty;
            HashDictionary = new Dictionary<HashType, string>();
        }
    }
}
