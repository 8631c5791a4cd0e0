using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Stubs.Device;

// The test classes of an assembly that start the service run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Tests.Shared
{
    /// <summary>
    /// Runs the built service (bin/Torritix.Obviria.ServiceShell) under mono-service with a
    /// registry and a simulated machine of its own (a copy of stubs/device/Machine.xml). This process and
    /// the programs it starts share them through the environment.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public static readonly string BinDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        private static readonly string ServiceDirectory = Path.Combine(BinDirectory, "Torritix.Obviria.ServiceShell");

        /// <summary>
        /// Mono reads MONO_REGISTRY_PATH once per process: the test process and the services it
        /// starts share one registry, which each fixture clears of the service's keys.
        /// </summary>
        private static readonly string RegistryDirectory = Path.Combine(Path.GetTempPath(), "Torritix.Tests", "registry-" + Guid.NewGuid().ToString("N"));

        private readonly string _LockFile;
        private readonly FileStream _MachineLock;

        public string Directory { get; }
        public string MachineFile { get; }

        public ServiceFixture()
        {
            // One service at a time on this machine: the programs reach it on the default ports.
            _MachineLock = new FileStream(Path.Combine(Path.GetTempPath(), "Torritix.Tests.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            while (!SpinWait.SpinUntil(() => TryLock(_MachineLock), 200))
            {
            }
            Directory = Path.Combine(Path.GetTempPath(), "Torritix.Tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            MachineFile = Path.Combine(Directory, "Machine.xml");
            // A fresh copy of the machine as stubs/device describes it.
            File.Copy(typeof(SimulatedDevice).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(attribute => attribute.Key == "MachineFile").Value, MachineFile);
            // Where the Service Control Manager's stand-in looks for mono-service's lock file.
            _LockFile = Path.Combine(Directory, "TorritixClientManagementService.lock");
            Environment.SetEnvironmentVariable("TORRITIX_SERVICE_LOCK_DIR", Directory);
            Environment.SetEnvironmentVariable(SimulatedDevice.FileVariable, MachineFile);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryDirectory);
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TORRITIX\UpdateService", false);
            ConfigureConfiguration.Default();
            // Data and a scheduler store of its own: the service offers again what another
            // service installed and runs no event of the machine's store.
            ServiceCfg.ApplicationData.FullPath = Path.Combine(Directory, "UpdateService");
            ServiceCfg.UpdateScheduler.SchedulerStorageFullPath = Path.Combine(Directory, "Scheduler.xml");
            Start();
        }

        /// <summary>
        /// Runs a program of bin/ (e.g. "Torritix.RALTARIO.CLI/Torritix.RALTARIO.CLI.exe") in the
        /// fixture's folder and returns its exit code and output.
        /// </summary>
        public (int exitCode, string output) Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(BinDirectory, program)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Directory
            };
            using (Process process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    // Mono prints every thread's stack on SIGQUIT.
                    Process.Start("kill", $"-QUIT {process.Id}").WaitForExit();
                    Thread.Sleep(2000);
                    process.Kill();
                    throw new TimeoutException($"{program} {arguments} did not end: {output.Result}");
                }
                return (process.ExitCode, output.Result);
            }
        }

        /// <summary>
        /// Starts the download server stand-in, serving bin/catalog on a free port; the caller
        /// kills it.
        /// </summary>
        public static Process StartCatalogServer(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Process server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(BinDirectory, "Torritix.Stubs.CatalogServer", "CatalogServer.exe")}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine(); // "Serving …": it listens
            return server;
        }

        /// <summary>
        /// A copy of the stub catalog in the fixture's folder, whose packages are read from
        /// bin/catalog.
        /// </summary>
        public string CopyCatalogWithFolderBase()
        {
            string path = Path.Combine(Directory, "CatalogPC.xml");
            XDocument catalog = XDocument.Load(Path.Combine(BinDirectory, "catalog", "CatalogPC.xml"));
            catalog.Root.SetAttributeValue("baseLocation", Path.Combine(BinDirectory, "catalog"));
            catalog.Save(path);
            return path;
        }

        public void Change(Action<XElement> change)
        {
            XDocument machine = XDocument.Load(MachineFile);
            change(machine.Root);
            machine.Save(MachineFile);
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public void Dispose()
        {
            Stop();
            System.IO.Directory.Delete(Directory, true);
            _MachineLock.Dispose();
        }

        private static bool TryLock(FileStream stream)
        {
            try
            {
                stream.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private void Start()
        {
            var startInfo = new ProcessStartInfo("mono-service", $"-l:{_LockFile} -d:{ServiceDirectory} Torritix.Obviria.ServiceShell.exe") { UseShellExecute = false };
            startInfo.EnvironmentVariables["MONO_PATH"] = ServiceDirectory;
            startInfo.EnvironmentVariables["MONO_THREADS_PER_CPU"] = "32"; // as the README says
            Process.Start(startInfo).WaitForExit();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // The lock file is mono-service's own: the service that answers is this one.
                    if (File.Exists(_LockFile))
                    {
                        SystemManufacturer.GetSystemManufacturerViaService();
                        return;
                    }
                    throw new FileNotFoundException(_LockFile);
                }
                catch (Exception) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Process.WaitForExit and HasExited are not reliable on Mono for a process that is not a
        /// child: the service is gone when its /proc entry is.
        /// </summary>
        private void Stop()
        {
            Process service = Process.GetProcessById(int.Parse(File.ReadAllText(_LockFile).Trim()));
            Process.Start("kill", service.Id.ToString()).WaitForExit();
            SpinWait.SpinUntil(() => !System.IO.Directory.Exists($"/proc/{service.Id}"), 30000);
            File.Delete(_LockFile);
        }
    }
}
