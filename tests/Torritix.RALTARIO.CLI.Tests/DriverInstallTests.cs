using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// /driverInstall restores the drivers of the stub driver library (bin/driverlibrary,
    /// stubs/driverlibrary) on the simulated machine.
    /// </summary>
    public class DriverInstallTests : IClassFixture<ServiceFixture>
    {
        private const string CLI = "Torritix.RALTARIO.CLI/Torritix.RALTARIO.CLI.exe";
        private readonly ServiceFixture _Service;

        public DriverInstallTests(ServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void TheLibraryOfTheModelInstallsItsDrivers()
        {
            // A path relative to the program's working folder, the fixture's.
            File.Copy(Path.Combine(ServiceFixture.BinDirectory, "driverlibrary", "DriverLibrary_7440.cab"), Path.Combine(_Service.Directory, "DriverLibrary_7440.cab"), true);
            var (exitCode, output) = _Service.Run(CLI, "/driverInstall -driverLibraryLocation=DriverLibrary_7440.cab");
            Assert.True(exitCode == 0, output);
            Assert.Contains("4 of 4 successfully installed.", output);
            XElement devices = XDocument.Load(_Service.MachineFile).Root.Element("Devices");
            Assert.Equal("31.0.101.5592", (string)devices.Elements().Single(device => (string)device.Attribute("componentID") == "104151").Attribute("version"));
        }
    }
}
