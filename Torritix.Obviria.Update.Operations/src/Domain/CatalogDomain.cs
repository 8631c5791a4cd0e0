/*
 * Fetches the index, system, precedence and ISV catalogs into per-kind subfolders of the service's
 * Catalogs temp folder, and reads catalog headers into PdkCatalog values. Every Get method goes
 * through FetchCatalog, which empties the kind's subfolder and downloads a remote location or uses
 * a local one. For a cab it also checks the signature, unpacks it and picks the XML file.
 * GetSystemCatalog chains the others: without a user or settings path, it fetches the index, reads
 * the system ID from the inventory and fetches the matching group's manifest. Cancellation is
 * checked before and after each download and is never swallowed by the fallbacks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Gets the catalogs into the service's temp folder. A catalog is a cab signed by Torritix
    /// (unpacked here) or a plain XML file, at a URL or a local path.
    /// </summary>
    internal static class CatalogDomain
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CatalogDomain));

        /// <summary>
        /// Each catalog kind gets its own subfolder here, named by FetchCatalog's folderName.
        /// </summary>
        private static string CatalogsFolder => Path.Combine((string)ServiceCfg.ApplicationData.TempPath, "Catalogs");

        /// <summary>
        /// True when the user's settings name the catalog to use (Settings.General.CatalogsPath).
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom => ((string[])Settings.General.CatalogsPath)?.Length > 0;

        /// <summary>
        /// The vendor's catalog index, from the first catalog folder that has it.
        /// </summary>
        public static string GetIndexCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            Exception lastException = null;
            // Folders are tried in order and the first that yields the index wins; a cancellation
            // is not caught and ends the loop at once.
            foreach (var folderUrl in PdkCatalog.CatalogFolderUrlStrings)
            {
                try
                {
                    return FetchCatalog(appName, proxyInfo, cancellationToken, folderUrl + PdkCatalog.CatalogIndexPcCabFile, "Index", PdkCatalog.CatalogIndexPcXmlFile);
                }
                catch (Exception exception) when (!(exception is OperationCanceledException))
                {
                    _Logger.Warn($"Catalog index not available from [{folderUrl}]: {exception.Message}");
                    lastException = exception;
                }
            }
            // Only the last folder's error is rethrown; the earlier ones are only logged.
            throw lastException;
        }

        /// <summary>
        /// The index's base location and all the system IDs it serves.
        /// </summary>
        public static PdkCatalog GetCatalogInformationFromIndexCatalog(string indexCatalogPath, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            var index = XmlSerialized.LoadFromFile<CatalogIndexManifest>(indexCatalogPath);
            // A version that does not parse becomes 0.0, and SystemIds flattens every group's
            // brands and models, keeping duplicates.
            return new PdkCatalog
            {
                Path = indexCatalogPath,
                BaseLocation = index.BaseLocation,
                Version = Version.TryParse(index.Version, out Version version) ? version : new Version(0, 0),
                SystemIds = index.GroupManifests.SelectMany(group => group.SupportedSystems.Brands).SelectMany(brand => brand.Models).Select(model => model.SystemID).ToList()
            };
        }

        /// <summary>
        /// The system catalog: the user's (a URL or path), else the one the settings name, else
        /// the vendor's catalog for this system's ID.
        /// </summary>
        public static string GetSystemCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string userCatalogPath)
        {
            // A caller's path wins over the settings, which in turn win over the index lookup.
            if (!string.IsNullOrEmpty(userCatalogPath))
            {
                return FetchCatalog(appName, proxyInfo, cancellationToken, userCatalogPath, "System");
            }

            if (IsCatalogRegistrySettingCustom)
            {
                // Only the first configured path is used.
                return FetchCatalog(appName, proxyInfo, cancellationToken, ((string[])Settings.General.CatalogsPath)[0], "System");
            }

            var indexCatalogPath = GetIndexCatalog(appName, proxyInfo, cancellationToken);
            var index = XmlSerialized.LoadFromFile<CatalogIndexManifest>(indexCatalogPath);
            var systemId = InventoryDomain.GetSystemIdFromInventory(appName, proxyInfo, cancellationToken);
            // The first group listing the system ID is used, and any later group that also lists
            // it is ignored.
            var group = index.GroupManifests.FirstOrDefault(item => item.SupportedSystems.Brands.SelectMany(brand => brand.Models).Any(model => model.SystemID == systemId));
            if (group == null)
            {
                throw new SystemNotSupportedException($"No catalog for the system ID '{systemId}'");
            }

            // The group's manifest path is resolved against the index's base location through the
            // Uri(base, relative) constructor, so an absolute path in the manifest replaces the
            // base.
            var baseLocationUri = new PdkCatalog { BaseLocation = index.BaseLocation }.BaseLocationUri;
            return FetchCatalog(appName, proxyInfo, cancellationToken, new Uri(baseLocationUri, group.ManifestInformation.Path).AbsoluteUri, "System");
        }

        /// <summary>
        /// The precedence catalog; an empty path when it cannot be had, as the scan goes on
        /// without it.
        /// </summary>
        public static string GetPrecedenceCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            try
            {
                return FetchCatalog(appName, proxyInfo, cancellationToken, PrecedenceCatalog.RemoteCabLocation, "Precedence", PrecedenceCatalog.XmlFileName);
            }
            catch (Exception exception) when (!(exception is OperationCanceledException))
            {
                _Logger.Warn($"Precedence catalog not available: {exception.Message}");
                return string.Empty;
            }
        }

        public static string GetIsvCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            // There is no fallback here, so a failure reaches the caller; the subfolder name comes
            // from IsvCatalog.TempExctractionDirectory.
            return FetchCatalog(appName, proxyInfo, cancellationToken, PdkCatalog.CatalogFolderUrl + IsvCatalog.CabFile, IsvCatalog.TempExctractionDirectory, IsvCatalog.XmlFile);
        }

        public static PdkCatalog GetCatalogInformationFromSystemCatalog(string catalogPath)
        {
            // Reads only the header of a system catalog that has already been fetched; SystemIds
            // stays unset.
            var manifest = XmlSerialized.LoadFromFile<DupCatalogManifest>(catalogPath);
            return new PdkCatalog
            {
                Path = catalogPath,
                BaseLocation = manifest.BaseLocation,
                Version = Version.TryParse(manifest.Version, out Version version) ? version : new Version(0, 0)
            };
        }

        /// <summary>
        /// Downloads a remote catalog into the folder (a local one is read where it is); a cab must
        /// be signed by Torritix and is unpacked, and its XML file (xmlFileName, else the first one)
        /// is returned.
        /// </summary>
        private static string FetchCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string location, string folderName, string xmlFileName = null)
        {
            // Checked first, so that a canceled scan does not wipe the folder.
            Updates.AbortIfCanceled(appName, cancellationToken);
            _Logger.Info($"Getting catalog [{location}]");

            // The folder is emptied on every call, so the later "first *.xml" lookup cannot pick
            // up files from an earlier fetch of the same kind; a local catalog outside the folder
            // is not touched.
            var folder = Path.Combine(CatalogsFolder, folderName);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);

            var localPath = location;
            // A remote URL is downloaded under its own file name, a file Uri is read at its local
            // path, and any other string is taken as a local path as it stands.
            if (RemoteFile.IsValidUri(location))
            {
                var remote = new Uri(location);
                localPath = Path.Combine(folder, Path.GetFileName(remote.LocalPath));
                if (!RemoteFile.Download(appName, remote, localPath, proxyInfo, cancellationToken))
                {
                    throw new RemoteDownloadException($"Unable to download the catalog [{location}]");
                }
            }
            else if (Uri.TryCreate(location, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                localPath = uri.LocalPath;
            }

            // Checked again, because the download can take long.
            Updates.AbortIfCanceled(appName, cancellationToken);
            if (!File.Exists(localPath))
            {
                throw new FileNotFoundException($"Catalog not found [{location}]", localPath);
            }

            // Anything other than a .cab, such as plain XML, is returned where it lies, without
            // unpacking.
            if (!string.Equals(Path.GetExtension(localPath), ".cab", StringComparison.OrdinalIgnoreCase))
            {
                return localPath;
            }

            // The signature is checked before anything from the cab is unpacked.
            if (!localPath.SafeIsTorritixSigned())
            {
                throw new InvalidDataException($"The catalog [{location}] is not signed by Torritix");
            }

            var extractedFolder = Path.Combine(folder, "Extracted");
            if (!RemoteFile.ExtractAllFilesFromCab(localPath, extractedFolder))
            {
                throw new InvalidDataException($"Unable to extract the catalog [{location}]");
            }

            // Without a name, which of several XML files comes first depends on the directory
            // listing.
            var xmlPath = xmlFileName != null
                ? Path.Combine(extractedFolder, xmlFileName)
                : Directory.GetFiles(extractedFolder, "*.xml").FirstOrDefault();
            if (xmlPath == null || !File.Exists(xmlPath))
            {
                // Throws when the named file is absent from the cab or when no XML file was
                // unpacked.
                throw new FileNotFoundException($"No catalog XML in [{location}]", xmlPath ?? extractedFolder);
            }
            return xmlPath;
        }
    }
}
