using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Xunit;

namespace Torritix.Obviria.Update.Operations.Tests
{
    /// <summary>
    /// DriverLibraryInstaller on an extracted driver library of the test's own (a Manifest.xml and
    /// driver folders) and the simulated machine, a "Voyager 14 7440".
    /// </summary>
    public class DriverLibraryInstallerTests : SimulatedMachineTest
    {
        [Fact]
        public void OnlyALibraryWithOneManifestNamingTheMachinesModelIsValid()
        {
            string error;
            Library("Voyager 16 7640", ("VIDEO", false));
            Assert.False(new DriverLibraryInstaller(_Directory, null).Validate(out error));
            Assert.Equal("The driver package is not for this system.", error);

            Library("Voyager 14 7440", ("VIDEO", false));
            var installer = new DriverLibraryInstaller(_Directory, null);
            Assert.True(installer.Validate(out error));
            Assert.Equal(Path.Combine(_Directory, "7440", "VIDEO"), installer.Drivers.Single().DriverFilePath);

            Directory.CreateDirectory(Path.Combine(_Directory, "copy"));
            File.Copy(Path.Combine(_Directory, "Manifest.xml"), Path.Combine(_Directory, "copy", "Manifest.xml"));
            Assert.False(new DriverLibraryInstaller(_Directory, null).Validate(out error));
            Assert.Equal("Cannot read driver library manifest file.", error);
        }

        /// <summary>
        /// DPInst is not there: its run ends with -1, which counts as a failed pass with nothing
        /// installed; pnputil (the stand-in, from its build folder) installs the driver.
        /// </summary>
        [Fact]
        public void WithoutDPInstPnputilInstallsAndTheFailedRunCountsAsFailed()
        {
            ServiceCfg.InstallPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "pnputil"));
            Library("Voyager 14 7440", ("VIDEO", false), ("CHIPSET", true));
            var installer = new DriverLibraryInstaller(_Directory, null);
            Assert.True(installer.Validate(out _));

            installer.InstallAll(null);

            Assert.Equal(new[] { "VIDEO True False False", "CHIPSET True False False" }, installer.InstallResults.Select(result => $"{result.DeviceName} {result.IsCompleted} {result.IsInstalled} {result.IsRebootRequired}"));
            Assert.False(installer.IsRebootRequired);
            Assert.Equal("31.9.0.1", (string)XDocument.Load(_Machine).Root.Element("Devices").Elements("Device").Single(device => (string)device.Attribute("componentID") == "104151").Attribute("version"));
        }

        /// <summary>
        /// A Manifest.xml for the model, and for each driver a folder with an INF for the machine's
        /// video device.
        /// </summary>
        private void Library(string model, params (string name, bool installAll)[] drivers)
        {
            new XElement("DriverLibraryManifest", new XAttribute("timestamp", "2026-11-30T00:00:00"),
                new XElement("System", new XAttribute("model", model), new XAttribute("root", "7440"),
                    drivers.Select((driver, index) => new XElement("Driver", new XAttribute("releaseID", driver.name), new XAttribute("sortOrder", index),
                        new XAttribute("installAll", driver.installAll), new XAttribute("path", driver.name), new XAttribute("description", driver.name))))).Save(Path.Combine(_Directory, "Manifest.xml"));
            foreach (var (name, _) in drivers)
            {
                Directory.CreateDirectory(Path.Combine(_Directory, "7440", name));
                File.WriteAllText(Path.Combine(_Directory, "7440", name, name + ".inf"), "[Version]\nDriverVer=11/30/2026,31.9.0.1\n[Models]\n%Device%=Install,PCI\\VEN_8086&DEV_A7A0&SUBSYS_0C2A1F5E\n");
            }
        }
    }
}
