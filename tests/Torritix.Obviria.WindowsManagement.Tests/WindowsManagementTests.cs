using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.WindowsManagement;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using Torritix.Stubs.Device;
using Xunit;
using static Torritix.App.Core.ServiceAccessor.WindowsManagement;
using Manufacturer = Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// Runs the built service (bin/Torritix.Obviria.ServiceShell) on ports, a registry and a
    /// simulated machine of its own: a copy of stubs/device/Machine.xml.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly string _Directory;
        private readonly string _LockFile;

        public string MachineFile { get; }

        public ServiceFixture()
        {
            _Directory = Path.Combine(Path.GetTempPath(), "Torritix.WindowsManagement.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Directory);
            MachineFile = Path.Combine(_Directory, "Machine.xml");
            File.Copy(SimulatedDevice.FilePath, MachineFile);
            _LockFile = Path.Combine(_Directory, "service.lock");
            Environment.SetEnvironmentVariable(SimulatedDevice.FileVariable, MachineFile);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_Directory, "registry"));
            ConfigureConfiguration.Default();
            CommonCfg.TcpPort = FreePortPair();

            string serviceDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Torritix.Obviria.ServiceShell"));
            var startInfo = new ProcessStartInfo("mono-service", $"-l:{_LockFile} -d:{serviceDirectory} Torritix.Obviria.ServiceShell.exe") { UseShellExecute = false };
            startInfo.EnvironmentVariables["MONO_PATH"] = serviceDirectory;
            Process.Start(startInfo).WaitForExit();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    SystemManufacturer.GetSystemManufacturerViaService();
                    return;
                }
                catch (Exception) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Change(Action<XElement> change)
        {
            XDocument machine = XDocument.Load(MachineFile);
            change(machine.Root);
            machine.Save(MachineFile);
        }

        public void Dispose()
        {
            Process service = Process.GetProcessById(int.Parse(File.ReadAllText(_LockFile).Trim()));
            Process.Start("kill", service.Id.ToString()).WaitForExit();
            SpinWait.SpinUntil(() => service.HasExited, 30000);
            Directory.Delete(_Directory, true);
        }

        /// <summary>
        /// The shell listens on TcpPort and TcpPort + 1.
        /// </summary>
        private static int FreePortPair()
        {
            while (true)
            {
                var first = new TcpListener(IPAddress.Loopback, 0);
                first.Start();
                int port = ((IPEndPoint)first.LocalEndpoint).Port;
                var second = new TcpListener(IPAddress.Loopback, port + 1);
                try
                {
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    first.Stop();
                }
            }
        }
    }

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
            IServiceFactory module = ServiceFactoryPool.Get("WindowsManagement.Principal");
            new ServiceHandler<IComputerSystem>(module).ExecuteCommand(computerSystem => Assert.Equal("Voyager 14 7440", computerSystem.Get().Model));
            new ServiceHandler<IWin32_BIOS>(module).ExecuteCommand(bios => Assert.Equal("1.4.0", bios.Get().SMBIOSBIOSVersion));
            new ServiceHandler<IWin32_OperatingSystem>(module).ExecuteCommand(os => Assert.Equal("Microsoft Windows 11 Pro", os.Get().Caption));
        }

        [Theory]
        [InlineData("Torritix Inc.", Manufacturer.Torritix)]
        [InlineData("CYBEREL Corp.", Manufacturer.Cyberel)]
        [InlineData("Acme Computers", Manufacturer.Unknown)]
        public void TheMakersTextGivesTheManufacturer(string maker, Manufacturer expected)
        {
            _Service.Change(machine => machine.Element("Win32_ComputerSystem").SetAttributeValue("Manufacturer", maker));
            Assert.Equal(expected, SystemManufacturer.GetSystemManufacturerViaService());
        }

        [Fact]
        public void ARestartIsRecordedAndMovesTheLastBootTime()
        {
            DateTime before = LastRebootTime();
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
