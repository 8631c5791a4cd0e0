/*
 * Checks which catalog components DupCatalogAnalyzer offers as updates for one fixed inventory,
 * and how it links a component's dependency to another update. Each test writes its components
 * into a temporary catalog file, loads it as a Pdk catalog and pairs it with the parsed inventory.
 * GetSystemUpdates picks the components that apply, and GetDependencyInformation builds the
 * dependency tree from that list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.XmlModels;
using Xunit;

namespace Torritix.Obviria.Update.Operations.Tests
{
    public class DupCatalogAnalyzerTests
    {
        /// <summary>
        /// The scanned machine has system ID 0C2A and 64-bit Windows 10. Its devices are a video
        /// driver found by component ID 104151, a driver found only by its PCI IDs, driver 105893,
        /// and BIOS 159 at 1.4.0.
        /// </summary>
        private const string Inventory = @"<SVMInventory><System systemID='0C2A' />
  <OperatingSystem osVendor='Microsoft' osArch='x64' majorVersion='10' minorVersion='0' />
  <Device componentID='104151' vendorID='8086' deviceID='A7A0' subVendorID='1F5E' subDeviceID='0C2A'><Application componentType='DRVR' version='31.0.101.4502' /></Device>
  <Device vendorID='8086' deviceID='51F0' subVendorID='8086' subDeviceID='0094'><Application componentType='DRVR' version='1.9.0' /></Device>
  <Device componentID='105893'><Application componentType='DRVR' version='6.0.9549.1' /></Device>
  <Device componentID='159'><Application componentType='BIOS' version='1.4.0' /></Device>
</SVMInventory>";

        private static string Component(string releaseId, string version, string type, string device, string systemId = "0C2A", string dependency = "")
        {
            // The device text goes straight into the Device start tag, so passing "><PCIInfo ...
            // /" closes that tag early. That yields <Device ><PCIInfo ... /></Device>, which
            // matches the device by PCI IDs instead of a component ID.
            return $@"<SoftwareComponent identifier='{releaseId}' releaseID='{releaseId}' path='{releaseId}.exe' vendorVersion='{version}'>
  <ComponentType value='{type}' /><SupportedDevices><Device {device}>{dependency}</Device></SupportedDevices>
  <SupportedSystems><Brand><Model systemID='{systemId}' /></Brand></SupportedSystems>
  <SupportedOperatingSystems><OperatingSystem osVendor='Microsoft' osArch='x64' majorVersion='10' minorVersion='0' /></SupportedOperatingSystems>
</SoftwareComponent>";
        }

        private static DupCatalogAnalyzer Analyzer(params string[] components)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Manifest>" + string.Concat(components) + "</Manifest>");
            // The temporary file is needed only while loading, and it is deleted before the
            // analyzer is built.
            var catalogInfo = new CatalogInfo { Manifest = CatalogInfo.LoadCatalogFile(path, null, ClientCatalogType.Pdk) };
            File.Delete(path);
            return new DupCatalogAnalyzer(new ScanInventory(Inventory), catalogInfo, ClientCatalogType.Pdk);
        }

        [Fact]
        public void OnlyNewerVersionsOfTheModelsDevicesApply()
        {
            // Only two components should survive: 31.0.101.5000 beats 31.0.101.4502, and 1.10.0
            // beats 1.9.0 when compared part by part, though not as text, on a PCI match with a
            // wildcard sub-vendor and an empty sub-device. The rest fail on an equal version, a
            // lower BIOS version, a type the device has no application of, another system ID, or a
            // device the machine lacks.
            var analyzer = Analyzer(
                Component("NEWER_BY_ID", "31.0.101.5000", "DRVR", "componentID='104151'"),
                Component("NEWER_BY_PCI", "1.10.0", "DRVR", "><PCIInfo vendorID='8086' deviceID='51F0' subVendorID='*' subDeviceID='' /"),
                Component("EQUAL", "6.0.9549.1", "DRVR", "componentID='105893'"),
                Component("OLDER", "1.3.9", "BIOS", "componentID='159'"),
                Component("OTHER_TYPE", "9.9.9", "FRMW", "componentID='159'"),
                Component("OTHER_MODEL", "99.0", "DRVR", "componentID='104151'", "0AAA"),
                Component("ABSENT_DEVICE", "9.9.9", "DRVR", "componentID='424242'"));

            var updates = analyzer.GetSystemUpdates("", new List<SoftwareComponent>());

            // The IDs are sorted because the assertion compares the sequences in order.
            Assert.Equal(new[] { "NEWER_BY_ID", "NEWER_BY_PCI" }, updates.Select(update => update.ReleaseID).OrderBy(id => id));
        }

        [Fact]
        public void AComponentsDependencyOnAnotherUpdateFormsTheTree()
        {
            var analyzer = Analyzer(
                Component("BIOS", "1.5.0", "BIOS", "componentID='159'"),
                Component("VIDEO", "31.0.101.5000", "DRVR", "componentID='104151'", dependency: "<Dependency identifier='BIOS' />"),
                Component("AUDIO", "7.0", "DRVR", "componentID='105893'"));

            var updates = analyzer.GetDependencyInformation(analyzer.GetSystemUpdates("", new List<SoftwareComponent>())).ToDictionary(update => update.ReleaseID);

            Assert.True(updates["VIDEO"].HasDependency);
            Assert.Equal("BIOS", updates["VIDEO"].Dependency.ChildDependencyComponents.Single().ComponentID);
            Assert.True(updates["BIOS"].IsDependency);
            Assert.Equal("VIDEO", updates["BIOS"].Dependency.RootComponentNode.Single().ComponentID);
            Assert.Null(updates["AUDIO"].Dependency);
        }
    }
}
