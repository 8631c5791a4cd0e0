using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// /scan against the stub catalog (bin/catalog, stubs/catalog), a file or served by the
    /// download server stand-in.
    /// </summary>
    public class ScanTests : IClassFixture<ServiceFixture>, IDisposable
    {
        private const string CLI = "Torritix.RALTARIO.CLI/Torritix.RALTARIO.CLI.exe";
        private static readonly string Catalog = Path.Combine(ServiceFixture.BinDirectory, "catalog", "CatalogPC.xml");
        private readonly ServiceFixture _Service;
        private readonly Process _Server;
        private readonly int _Port;

        public ScanTests(ServiceFixture service)
        {
            _Service = service;
            ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(SettingsStorage.RemoteSettingsRegistryStorage), true);
            _Server = ServiceFixture.StartCatalogServer(out _Port);
        }

        /// <summary>
        /// The settings name the served catalog; a changed setting makes the service scan again.
        /// </summary>
        [Fact]
        public void ScanListsTheUpdatesNewerThanTheMachinesForItsModel()
        {
            Settings.General.CatalogsPath = new[] { $"http://127.0.0.1:{_Port}/catalog/CatalogPC.xml" };
            Assert.Equal("B16X0 F3L2Q P4K9W R2T8N VK7M2", Scan(string.Empty));
        }

        /// <summary>
        /// The audio driver R2T8N needs the video driver VK7M2: no filter removes either.
        /// </summary>
        [Theory]
        [InlineData("-updateType=firmware,application", "F3L2Q P4K9W R2T8N VK7M2")]
        [InlineData("-updateSeverity=critical", "B16X0 R2T8N VK7M2")]
        [InlineData("-updateDeviceCategory=storage", "F3L2Q R2T8N VK7M2")]
        public void EachFilterRemovesWhatItExcludes(string filter, string expected)
        {
            Assert.Equal(expected, Scan($"{filter} -catalogLocation={Catalog}"));
        }

        public void Dispose()
        {
            _Server.Kill();
        }

        /// <summary>
        /// The release IDs of the report that the scan writes.
        /// </summary>
        private string Scan(string options)
        {
            string report = Path.Combine(_Service.Directory, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(report);
            var (exitCode, output) = _Service.Run(CLI, $"/scan {options} -report={report}");
            Assert.True(exitCode == 0, output);
            return string.Join(" ", XDocument.Load(Path.Combine(report, "DCUApplicableUpdates.xml")).Root.Elements("update").Select(update => (string)update.Element("release")).OrderBy(id => id));
        }
    }
}
