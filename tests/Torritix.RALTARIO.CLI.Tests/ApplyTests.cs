/*
 * Runs /applyUpdates on a copy of the stub catalog, then checks the simulated machine's BIOS and
 * video driver versions, its reboot log and what a second scan reports.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// /applyUpdates installs the stub catalog's packages (bin/catalog, read from a folder) into
    /// the simulated machine.
    /// </summary>
    public class ApplyTests : IClassFixture<ServiceFixture>
    {
        private const string CLI = "Torritix.RALTARIO.CLI/Torritix.RALTARIO.CLI.exe";
        private readonly ServiceFixture _Service;
        private readonly string _Catalog;

        public ApplyTests(ServiceFixture service)
        {
            _Service = service;
            // The catalog path comes from the fixture's copy of the stub catalog.
            _Catalog = _Service.CopyCatalogWithFolderBase();
        }

        [Fact]
        public void ApplyInstallsTheUpdatesAndTheBiosAsksForTheReboot()
        {
            var (exitCode, output) = _Service.Run(CLI, $"/applyUpdates -catalogLocation={_Catalog} -autoSuspendBitLocker=enable -reboot=enable");
            // Exit code 1 is expected after the BIOS update asks for the reboot, and the output
            // serves as the failure message.
            Assert.True(exitCode == 1, output);

            XElement machine = XDocument.Load(_Service.MachineFile).Root;
            Assert.Equal("1.6.0", (string)machine.Element("Win32_BIOS").Attribute("SMBIOSBIOSVersion"));
            Assert.Equal("31.0.101.5333", (string)machine.Element("Devices").Elements().Single(device => (string)device.Attribute("componentID") == "104151").Attribute("version"));
            Assert.NotEmpty(machine.Element("Log").Elements("Reboot"));
            // A rescan after applying is expected to print return code 500.
            Assert.Contains("return code: 500", _Service.Run(CLI, $"/scan -catalogLocation={_Catalog}").output);
        }
    }
}
