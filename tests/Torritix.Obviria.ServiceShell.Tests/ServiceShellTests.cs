using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Tests
{
    /// <summary>
    /// Runs against the built service folder (bin/Torritix.Obviria.ServiceShell) with a registry
    /// of its own, so nothing of this machine's settings is touched.
    /// </summary>
    public class ServiceShellTests
    {
        private static readonly string ServiceDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Torritix.Obviria.ServiceShell"));
        private static readonly string SignedModule = Path.Combine(ServiceDirectory, "Modules", "Torritix.Obviria.Storage.dll");
        private static readonly string UnsignedModule = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Torritix.Obviria.Storage.dll");

        static ServiceShellTests()
        {
            string registry = Path.Combine(Path.GetTempPath(), "Torritix.ServiceShell.Tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        [Fact]
        public void ScannerReadsTheModuleAttributeAndTheServices()
        {
            var scanner = new ModuleScanner();
            Assert.Equal(ModuleType.Service, scanner.Scan(SignedModule));
            Assert.Equal("Storage.Principal", scanner.ModuleName);
            var service = Assert.Single(scanner.ServiceInfoList);
            Assert.Equal(typeof(Storage.IRegistry), Assert.Single(service.ContractInfoList).InterfaceType);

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
            // As the clients do: Settings over the service's registry.
            ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(SettingsStorage.RemoteSettingsRegistryStorage), true);
            using (StartService())
            {
                Settings.General.DownloadPath = "/srv/updates";
                Settings.General.CustomProxySettings.Port = 8080;
            }
            using (StartService())
            {
                Assert.Equal("/srv/updates", (string)Settings.General.DownloadPath);
                Assert.Equal(8080, (int?)Settings.General.CustomProxySettings.Port);
            }
        }

        private static IDisposable StartService()
        {
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lock");
            var startInfo = new ProcessStartInfo("mono-service", $"-l:{lockFile} -d:{ServiceDirectory} Torritix.Obviria.ServiceShell.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = ServiceDirectory
            };
            startInfo.EnvironmentVariables["MONO_PATH"] = ServiceDirectory;
            Process.Start(startInfo).WaitForExit();
            var service = new Service(lockFile);
            Exception last = null;
            for (int attempt = 0; attempt < 60; attempt++)
            {
                try
                {
                    using (ServiceFactoryPool.Get("Storage.Principal").Create(out Storage.IRegistry registry))
                    {
                        registry.GetValue(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Probe", null);
                        return service;
                    }
                }
                catch (Exception exception)
                {
                    last = exception;
                    Thread.Sleep(500);
                }
            }
            service.Dispose();
            throw new TimeoutException("The service did not start", last);
        }

        private sealed class Service : IDisposable
        {
            private readonly string _LockFile;

            public Service(string lockFile)
            {
                _LockFile = lockFile;
            }

            public void Dispose()
            {
                Process process = Process.GetProcessById(int.Parse(File.ReadAllText(_LockFile).Trim()));
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                // Mono's WaitForExit does not wait for a process that is not its child.
                SpinWait.SpinUntil(() => process.HasExited, 30000);
            }
        }
    }
}
