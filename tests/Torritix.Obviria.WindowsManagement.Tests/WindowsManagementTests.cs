/*
 * Queries the running service's WindowsManagement module through the shared service fixture and
 * checks what it reports for the simulated machine. The checks cover its description, its maker,
 * its last boot time after a restart and its BitLocker state. Change edits the fixture's machine,
 * and because xUnit shares one fixture across the class, one test's edit is still there for the
 * next.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using Torritix.Tests.Shared;
using Xunit;
using static Torritix.App.Core.ServiceAccessor.WindowsManagement;
using Manufacturer = Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    public class WindowsManagementTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _Service;

        public WindowsManagementTests(ServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void TheServiceDescribesTheSimulatedMachine()
        {
            // Each ServiceHandler runs its command against one interface of the module found in
            // the pool under this name.
            IServiceFactory module = ServiceFactoryPool.Get("WindowsManagement.Principal");
            new ServiceHandler<IComputerSystem>(module).ExecuteCommand(computerSystem => Assert.Equal("Voyager 14 7440", computerSystem.Get().Model));
            new ServiceHandler<IWin32_BIOS>(module).ExecuteCommand(bios => Assert.Equal("1.4.0", bios.Get().SMBIOSBIOSVersion));
            new ServiceHandler<IWin32_OperatingSystem>(module).ExecuteCommand(os => Assert.Equal("Microsoft Windows 11 Pro", os.Get().Caption));
        }

        [Theory]
        [InlineData("Torritix Inc.", Manufacturer.Torritix)]
        [InlineData("CYBEREL Corp.", Manufacturer.Cyberel)]
        [InlineData("Acme Computers", Manufacturer.Unknown)]
        [InlineData("OEM Systems", Manufacturer.Unknown)]
        public void TheMakersTextGivesTheManufacturer(string maker, Manufacturer expected)
        {
            _Service.Change(machine => machine.Element("Win32_ComputerSystem").SetAttributeValue("Manufacturer", maker));
            // The maker's text decides the value: the Torritix and Cyberel names map to their own
            // values, and the two other texts give Unknown.
            Assert.Equal(expected, SystemManufacturer.GetSystemManufacturerViaService());
        }

        [Fact]
        public void ARestartIsRecordedAndMovesTheLastBootTime()
        {
            DateTime before = LastRebootTime();
            // Single holds only if the class's fixture had no earlier reboot logged, so a second
            // restart in this class would change that count.
            Assert.True(DoSystemRestart());
            Assert.True(LastRebootTime() > before);
            Assert.Single(XDocument.Load(_Service.MachineFile).Root.Element("Log").Elements("Reboot"));
        }

        /// <summary>
        /// Only the boot volume (C:) counts: D: is protected and decrypting throughout.
        /// </summary>
        [Theory]
        [InlineData(1, 1, true, false)]
        [InlineData(0, 0, false, false)]
        [InlineData(0, 2, false, true)]
        public void BitLockerStateComesFromTheBootVolume(int protectionStatus, int conversionStatus, bool enabled, bool inProgress)
        {
            // The first encryptable volume takes the row's values, while the second is pinned to
            // protected with conversion status 3. A result that read the second volume would
            // therefore show enabled in every row.
            _Service.Change(machine =>
            {
                XElement[] volumes = machine.Elements("Win32_EncryptableVolume").ToArray();
                volumes[0].SetAttributeValue("ProtectionStatus", protectionStatus);
                volumes[0].SetAttributeValue("ConversionStatus", conversionStatus);
                volumes[1].SetAttributeValue("ProtectionStatus", 1);
                volumes[1].SetAttributeValue("ConversionStatus", 3);
            });
            Assert.Equal(enabled, BitLocker.IsBitLockerEnabled());
            Assert.Equal(inProgress, BitLocker.IsBitLockerOperationInProgress());
        }
    }
}
