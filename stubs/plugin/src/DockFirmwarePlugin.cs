// Stands in for the maker's update plugins, which the update engine
// (Torritix.Obviria.Update.Operations, PluginManager) loads from the service's plugin folders: this
// one updates the firmware of a peripheral that only it knows, the Torritix Dock TD22 (device
// 200122 of the simulated machine, stubs/device). Its manifest (catalog/DockFirmware.xml) comes
// from the stub catalog server, at the URL of TORRITIX_DOCK_MANIFEST, else
// http://127.0.0.1:8480/catalog/plugin/DockFirmware.xml. See README.md.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Plugin;
using Torritix.Stubs.Device;

namespace Torritix.Stubs.DockPlugin
{
    /// <summary>
    /// Asks for the manifest, offers each firmware of it that is newer than its device's version
    /// in the machine file, and installs a downloaded firmware image's version there.
    /// </summary>
    public sealed class DockFirmwarePlugin : IUpdatePlugin
    {
        public const string ManifestVariable = "TORRITIX_DOCK_MANIFEST";

        private readonly IPluginContext _Context;

        public DockFirmwarePlugin(IPluginContext context)
        {
            _Context = context;
        }

        public Guid UniqueID { get; } = new Guid("b52e0c8f-71d4-4a3e-8c2f-5e9a1d07b6f4");

        public string DisplayName => "Torritix Dock Firmware";

        private static Uri ManifestUri => new Uri(Environment.GetEnvironmentVariable(ManifestVariable) ?? "http://127.0.0.1:8480/catalog/plugin/DockFirmware.xml");

        private string FolderPath => Path.Combine(_Context.DownloadPath, UniqueID.ToString());

        public Task<ManifestRequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            var manifest = new ComponentRequestItemInfo { RequestUri = ManifestUri, FilePathName = Path.Combine(FolderPath, "DockFirmware.xml") };
            return Task.FromResult(new ManifestRequestInfo { RequestItemList = { manifest } });
        }

        /// <summary>
        /// Null, which the host skips, when the manifest was not downloaded.
        /// </summary>
        public Task<FileRequestInfo> GetFileInfoAsync(ResponseInfo responseInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            ResponseItemInfo manifest = responseInfo.ResponseItemList.FirstOrDefault();
            if (manifest == null || manifest.State != ResponseState.Success)
            {
                return Task.FromResult<FileRequestInfo>(null);
            }

            XElement devices = XDocument.Load(SimulatedDevice.FilePath).Root.Element("Devices");
            var fileInfo = new FileRequestInfo();
            foreach (XElement firmware in XDocument.Load(manifest.FilePathName).Root.Elements("Firmware"))
            {
                XElement device = devices.Elements("Device").FirstOrDefault(element => (string)element.Attribute("componentID") == (string)firmware.Attribute("componentID"));
                var version = Version.Parse((string)firmware.Attribute("version"));
                if (device == null || Version.Parse((string)device.Attribute("version")) >= version)
                {
                    continue;
                }

                string path = (string)firmware.Attribute("path");
                fileInfo.RequestGroupList.Add(new ComponentRequestGroupInfo
                {
                    UniqueID = new Guid((string)firmware.Attribute("identifier")),
                    ReleaseId = (string)firmware.Attribute("releaseID"),
                    Name = (string)firmware.Attribute("name"),
                    Description = $"{device.Attribute("display").Value} firmware {version}",
                    VendorVersion = version,
                    ReleaseDate = DateTime.Parse((string)firmware.Attribute("releaseDate")),
                    Criticality = Criticality.Recommended,
                    ComponentType = ComponentType.Firmware,
                    Category = Category.Firmware,
                    FileSize = (long)firmware.Attribute("size"),
                    RequestItemList =
                    {
                        new ComponentRequestItemInfo
                        {
                            RequestUri = new Uri(manifest.RequestUri, path),
                            FilePathName = Path.Combine(FolderPath, path),
                            Hash = new HashInfo { AlgorithmName = HashAlgorithmName.SHA256, Data = Enumerable.Range(0, 32).Select(i => Convert.ToByte(((string)firmware.Attribute("sha256")).Substring(i * 2, 2), 16)).ToArray() }
                        }
                    }
                });
            }
            return Task.FromResult(fileInfo);
        }

        /// <summary>
        /// Installs each downloaded image: its version goes to its device in the machine file.
        /// </summary>
        public Task<UpdateResultInfo> UpdateAsync(ResponseInfo responseInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
        {
            XDocument machine = XDocument.Load(SimulatedDevice.FilePath);
            foreach (ResponseItemInfo item in responseInfo.ResponseItemList)
            {
                if (item.State != ResponseState.Downloaded)
                {
                    throw new InvalidOperationException($"The firmware image [{item.FilePathName}] was not downloaded ({item.State})");
                }
                XElement image = XDocument.Load(item.FilePathName).Root;
                machine.Root.Element("Devices").Elements("Device").Single(device => (string)device.Attribute("componentID") == (string)image.Attribute("componentID"))
                    .SetAttributeValue("version", (string)image.Attribute("version"));
            }
            machine.Save(SimulatedDevice.FilePath);
            return Task.FromResult(new UpdateResultInfo { RebootSystem = false });
        }
    }
}
