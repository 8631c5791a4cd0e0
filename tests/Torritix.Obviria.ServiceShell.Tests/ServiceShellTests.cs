/*
 * Exercises the service shell's module handling and remote settings. ModuleScanner must report the
 * Storage module in the service folder as a service module with one IRegistry contract.
 * ModuleManager must refuse the copy in the test folder, and must keep the signed one requestable
 * until every registration is undone. The last test writes Settings through the service's registry
 * and reads them back after a restart.
 */
using System;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Tests
{
    public class ServiceShellTests
    {
        /// <summary>
        /// The signed module is taken from the service's output folder beside the test folder,
        /// while UnsignedModule is the copy in the test's own folder, which Register rejects.
        /// </summary>
        private static readonly string ServiceDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Torritix.Obviria.ServiceShell"));
        private static readonly string SignedModule = Path.Combine(ServiceDirectory, "Modules", "Torritix.Obviria.Storage.dll");
        private static readonly string UnsignedModule = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Torritix.Obviria.Storage.dll");

        [Fact]
        public void ScannerReadsTheModuleAttributeAndTheServices()
        {
            var scanner = new ModuleScanner();
            Assert.Equal(ModuleType.Service, scanner.Scan(SignedModule));
            Assert.Equal("Storage.Principal", scanner.ModuleName);
            var service = Assert.Single(scanner.ServiceInfoList);
            Assert.Equal(typeof(Storage.IRegistry), Assert.Single(service.ContractInfoList).InterfaceType);

            // Reset clears the previous scan; the shell's own assembly then scans as Unknown.
            scanner.Reset();
            Assert.Equal(ModuleType.Unknown, scanner.Scan(typeof(ModuleScanner).Assembly.Location));
        }

        [Fact]
        public void RegistrationIsReferenceCountedAndNeedsASignature()
        {
            var manager = new ModuleManager();
            Assert.Null(manager.Register(UnsignedModule, false));

            ServiceFactoryDescriptor descriptor = manager.Register(SignedModule, false);
            Assert.NotNull(descriptor);
            Assert.Contains(typeof(Storage.IRegistry).FullName, descriptor.TypeToEndpointMap.Keys);
            // A second Register of the same file returns null yet still counts: two Unregister
            // calls are needed before Request stops finding the module.
            Assert.Null(manager.Register(SignedModule, false));
            Assert.Equal(descriptor.Token, manager.Request("Storage.Principal").Token);

            Assert.True(manager.Unregister(descriptor.Token));
            Assert.NotNull(manager.Request("Storage.Principal"));
            Assert.True(manager.Unregister(descriptor.Token));
            Assert.Null(manager.Request("Storage.Principal"));
        }

        [Fact]
        public void RemoteRegistryValueSurvivesAServiceRestart()
        {
            using (var service = new ServiceFixture())
            {
                // As the clients do: Settings over the service's registry.
                ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(SettingsStorage.RemoteSettingsRegistryStorage), true);
                Settings.General.DownloadPath = "/srv/updates";
                Settings.General.CustomProxySettings.Port = 8080;
                service.Restart();
                Assert.Equal("/srv/updates", (string)Settings.General.DownloadPath);
                Assert.Equal(8080, (int?)Settings.General.CustomProxySettings.Port);
            }
        }
    }
}
