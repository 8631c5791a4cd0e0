using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// The update plugin stand-in (stubs/plugin) in the service's global plugin folder, its
    /// manifest served by the download server stand-in.
    /// </summary>
    public class PluginTests : IClassFixture<ServiceFixture>, IDisposable
    {
        private const string CLI = "Torritix.RALTARIO.CLI/Torritix.RALTARIO.CLI.exe";
        private readonly ServiceFixture _Service;
        private readonly Process _Server;
        private readonly string _Catalog;

        public PluginTests(ServiceFixture service)
        {
            _Service = service;
            _Server = ServiceFixture.StartCatalogServer(out int port);
            Environment.SetEnvironmentVariable("TORRITIX_DOCK_MANIFEST", $"http://127.0.0.1:{port}/catalog/plugin/DockFirmware.xml");
            _Service.Restart();
            _Catalog = _Service.CopyCatalogWithFolderBase();
        }

        [Fact]
        public void ThePluginsUpdateIsListedBesideTheCatalogsAndInstalledThroughThePlugin()
        {
            string scan = _Service.Run(CLI, $"/scan -catalogLocation={_Catalog}").output;
            Assert.Contains("TD22F: Torritix Dock TD22 Firmware", scan);
            // VK7M2 is an entry from the catalog, listed beside the plugin's TD22F.
            Assert.Contains("VK7M2:", scan);

            // Only firmware updates are applied, and device 200122 is expected to carry the
            // plugin's 1.1.0 afterwards.
            var (exitCode, output) = _Service.Run(CLI, $"/applyUpdates -updateType=firmware -reboot=disable -catalogLocation={_Catalog}");
            Assert.True(exitCode == 0, output);
            Assert.Equal("1.1.0", (string)XDocument.Load(_Service.MachineFile).Root.Element("Devices").Elements().Single(device => (string)device.Attribute("componentID") == "200122").Attribute("version"));
            Assert.DoesNotContain("TD22F:", _Service.Run(CLI, $"/scan -catalogLocation={_Catalog}").output);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORRITIX_DOCK_MANIFEST", null);
            _Server.Kill();
        }
    }
}
