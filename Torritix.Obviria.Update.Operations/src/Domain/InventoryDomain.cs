using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The system's inventory: the inventory collector (InvColPC.exe) writes it to Inventory.xml
    /// in the service's temp folder, which the scans read.
    /// </summary>
    internal static class InventoryDomain
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InventoryDomain));

        private static string ArchiveFilePath => Path.ChangeExtension(InventoryCatalog.FilePath, ".archive.xml");

        /// <summary>
        /// Runs the collector's updater (InvColPC_Update.exe beside it) with the catalog and the
        /// proxy, to bring the collector up to the catalog's; without the updater the installed
        /// collector is used. The collector must then be there.
        /// </summary>
        public static void UpdateInventoryCollector(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string catalogPath)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            if (File.Exists(InventoryCollector.UpdateExecutablePathName))
            {
                var arguments = string.Join(" ", new[] { catalogPath == null ? null : $"-catalog=\"{catalogPath}\"", proxyInfo?.Address == null ? null : $"-proxy=\"{proxyInfo.Address}\"" }.Where(argument => argument != null));
                var execution = ExecutionFactory.CreateExecution(InventoryCollector.UpdateExecutablePathName, arguments, true, true);
                var status = execution.Start();
                _Logger.Info($"Inventory collector updater [{InventoryCollector.UpdateExecutablePathName} {arguments}]: {status}, exit code {execution.ExitCode}. {execution.StandardExecutionOutput}{execution.ErrorExecutionOutput}".Trim());
            }
            else
            {
                _Logger.Info($"No inventory collector updater [{InventoryCollector.UpdateExecutablePathName}]: the installed collector is used");
            }
            if (!File.Exists(InventoryCollector.ExecutablePathName))
            {
                throw new FileNotFoundException("The inventory collector is missing", InventoryCollector.ExecutablePathName);
            }
            _Logger.Info($"Inventory collector [{InventoryCollector.ExecutablePathName}]");
        }

        /// <summary>
        /// Runs the collector and returns the path of the inventory it wrote.
        /// </summary>
        public static string GetLatestInventoryXmlFile(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, InventoryScanProgress progress)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            var inventoryFile = InventoryCatalog.FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(inventoryFile));
            File.Delete(inventoryFile);

            _Logger.Info($"Collecting inventory to [{inventoryFile}]");
            var execution = ExecutionFactory.CreateExecution(InventoryCollector.ExecutablePathName, $"-outc=\"{inventoryFile}\"", true, true);
            if (execution.Start() != ExecutionStatus.Completed || execution.ExitCode != 0 || !File.Exists(inventoryFile) || ScanInventory.IsICDataInvalid(inventoryFile))
            {
                throw new InvalidDataException($"The inventory collector failed (exit code {execution.ExitCode}): {execution.ErrorExecutionOutput}");
            }

            progress?.Invoke(1, 1);
            return inventoryFile;
        }

        /// <summary>
        /// The inventory as the clients see it; with useExistingInventory the last collected one
        /// is read when it is still there.
        /// </summary>
        public static Inventory GetInventory(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, InventoryScanProgress progress = null, bool useExistingInventory = false)
        {
            var inventoryFile = useExistingInventory && File.Exists(InventoryCatalog.FilePath)
                ? InventoryCatalog.FilePath
                : GetLatestInventoryXmlFile(appName, proxyInfo, cancellationToken, progress);

            var scanInventory = Utils.GetInventoryData(inventoryFile);
            var os = scanInventory.GetOperatingSystemInfo();
            return new Inventory(new InventoryOperatingSystem(os.Version, $"{os.SPMajorVersion}.{os.SPMinorVersion}", os.Arch),
                scanInventory.GetSystemDevices().Select(ToInventoryDevice).ToList());
        }

        public static string GetSystemIdFromInventory(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            return Utils.GetInventoryData(GetLatestInventoryXmlFile(appName, proxyInfo, cancellationToken, null)).GetSystemID();
        }

        /// <summary>
        /// Moves the last inventory aside, so that the next reader collects a fresh one.
        /// </summary>
        public static void ArchiveInventoryXmlFile()
        {
            if (File.Exists(InventoryCatalog.FilePath))
            {
                File.Delete(ArchiveFilePath);
                File.Move(InventoryCatalog.FilePath, ArchiveFilePath);
            }
        }

        /// <summary>
        /// A device with PCI IDs is a PCI device, one with a numeric component ID a component
        /// device.
        /// </summary>
        private static InventoryDevice ToInventoryDevice(InvColDevice device)
        {
            var applications = device.DeviceApplications.Select(application => new InventoryApplication(ToComponentType(application.ComponentType), application.Version, application.PackageVersion)).ToList();

            if (!string.IsNullOrEmpty(device.VendorID) && !string.IsNullOrEmpty(device.DeviceID))
            {
                return new InventoryPciDevice(device.VendorID, device.DeviceID, device.SubVendorID, device.SubDeviceID, device.Display, applications);
            }

            return uint.TryParse(device.ComponentID, out uint componentId)
                ? new InventoryComponentDevice(componentId, device.Display, applications)
                : new InventoryDevice(device.Display, applications);
        }

        private static InventoryComponentType ToComponentType(string code)
        {
            switch (code)
            {
                case "DRVR":
                    return InventoryComponentType.Driver;
                case "FRMW":
                    return InventoryComponentType.Firmware;
                case "BIOS":
                    return InventoryComponentType.Bios;
                case "APAC":
                    return InventoryComponentType.Application;
                default:
                    return InventoryComponentType.Unknown;
            }
        }
    }
}
