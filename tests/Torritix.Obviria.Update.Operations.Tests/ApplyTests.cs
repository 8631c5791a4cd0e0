/*
 * Runs UpdateOperation.Apply against a simulated machine. Each test copies the stock machine file
 * into a fresh temporary folder, points TORRITIX_DEVICE_FILE and the service data path there, and
 * edits attributes with SetMachine before applying. Because each package script appends its
 * release ID to ran.txt, that file records which packages ran and in what order, while the
 * per-package result codes show how exit codes, download errors, power, BitLocker and dependencies
 * were handled. The last test checks that a pending reboot clears once the machine's boot time
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Stubs.Device;
using Xunit;

// The tests change the simulated machine that the whole process reads (TORRITIX_DEVICE_FILE).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Obviria.Update.Operations.Tests
{
    /// <summary>
    /// A test on a simulated machine and in a folder of its own.
    /// </summary>
    public abstract class SimulatedMachineTest : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per test instance keeps each test's machine file, scripts and
        /// ran.txt apart, and Dispose deletes it.
        /// </summary>
        protected readonly string _Directory = Path.Combine(Path.GetTempPath(), "Torritix.ApplyTests", Guid.NewGuid().ToString("N"));
        protected readonly string _Machine;

        protected SimulatedMachineTest()
        {
            Directory.CreateDirectory(_Directory);
            _Machine = Path.Combine(_Directory, "Machine.xml");
            // The stock file's path comes from the SimulatedDevice assembly's MachineFile
            // metadata; Single throws if that entry is missing or repeated.
            File.Copy(typeof(SimulatedDevice).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(attribute => attribute.Key == "MachineFile").Value, _Machine);
            Environment.SetEnvironmentVariable(SimulatedDevice.FileVariable, _Machine);
            ServiceCfg.ApplicationData.FullPath = _Directory;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(SimulatedDevice.FileVariable, null);
            Directory.Delete(_Directory, true);
        }

        protected void SetMachine(string element, string attribute, string value)
        {
            // Loads, edits and saves the whole file, changing only the first element of that name
            // under the root; First throws if there is none.
            XDocument machine = XDocument.Load(_Machine);
            machine.Root.Elements(element).First().SetAttributeValue(attribute, value);
            machine.Save(_Machine);
        }
    }

    /// <summary>
    /// UpdateOperation.Apply on a simulated machine of its own, with packages that are shell
    /// scripts: each notes its release ID in ran.txt and exits with its code.
    /// </summary>
    public class ApplyTests : SimulatedMachineTest
    {
        private sealed class Applier : UpdateOperation
        {
            public Applier() : base(new UpdatesApplyRequest(new ApplicationInfo("Test", "1.0"), "Apply", null, false, null), null)
            {
            }

            protected override StageWeight[] StagesToPerform => new[] { new StageWeight(ProgressStage.ApplyingUpdates, 1) };

            protected override OperationResult Main(CancellationToken cancellationToken) => null;

            /// <summary>
            /// Enters the single declared stage, ApplyingUpdates, and calls Apply directly, so the
            /// Main that returns null is never used.
            /// </summary>
            public UpdatesApplyResult Run(bool suspendBitLocker, params UpdateComponentDownloadResult[] downloads)
            {
                EnterStage(ProgressStage.ApplyingUpdates);
                return Apply(downloads.ToList(), CancellationToken.None, null, suspendBitLocker);
            }
        }

        private sealed class Finished : Operation
        {
            public Finished() : base(new OperationRequest(new ApplicationInfo("Test", "1.0"), "Finished"))
            {
            }

            /// <summary>
            /// Its result is built with true; running it through OperationContainer is what makes
            /// IsRebootRequired true in the last test.
            /// </summary>
            protected override OperationResult Main(CancellationToken cancellationToken) => new ApplyOperationResult(true);
        }

        [Fact]
        public void NormalUpdatesGoFirstThenDependenciesBeforeWhatNeedsThemThenTheBios()
        {
            // LEAF gets the id leaf and is required by NEEDS, which has the id dependent and
            // requires leaf, so LEAF must run before NEEDS although it is listed after it.
            Guid leaf = Guid.NewGuid(), dependent = Guid.NewGuid();
            SetMachine("Win32_EncryptableVolume", "ProtectionStatus", "0");

            var result = new Applier().Run(false,
                Downloaded(Package("BIOS", 0, ComponentType.Bios, Category.Bios)),
                Downloaded(Package("NEEDS", 0, requires: leaf, id: dependent)),
                Downloaded(Package("NEEDS_ABSENT", 0, requires: Guid.NewGuid())),
                Downloaded(Package("LEAF", 0, requiredBy: dependent, id: leaf)),
                Downloaded(Package("NORMAL", 0)));

            // NEEDS_ABSENT requires an id that no package has, so it never appears in ran.txt.
            Assert.Equal(new[] { "NORMAL", "LEAF", "NEEDS", "BIOS" }, File.ReadAllLines(Path.Combine(_Directory, "ran.txt")));
            Assert.Equal(ApplyResultCode.MissingDependentPackage, Code(result, "NEEDS_ABSENT"));
        }

        [Fact]
        public void ExitCodesAndDownloadFailuresMapToTheirResultCodes()
        {
            // Exit codes 0, 2, 6 and 9 map to InstallSucceeded, RequiresReboot, RebootingSystem
            // and Failed; each download error maps to its own code, and its script never runs.
            var result = new Applier().Run(false,
                Downloaded(Package("E0", 0)),
                Downloaded(Package("E2", 2)),
                Downloaded(Package("E6", 6)),
                Downloaded(Package("E9", 9)),
                new UpdateComponentDownloadResult(DownloadResultCode.HashError, Package("HASH", 0)),
                new UpdateComponentDownloadResult(DownloadResultCode.SignatureError, Package("SIGNATURE", 0)),
                new UpdateComponentDownloadResult(DownloadResultCode.DownloadTimeout, Package("TIMEOUT", 0)));

            Assert.Equal(
                new[] { ApplyResultCode.InstallSucceeded, ApplyResultCode.RequiresReboot, ApplyResultCode.RebootingSystem, ApplyResultCode.Failed, ApplyResultCode.InvalidChecksum, ApplyResultCode.InvalidDigitalSignature, ApplyResultCode.PackageDownloadTimeout },
                new[] { "E0", "E2", "E6", "E9", "HASH", "SIGNATURE", "TIMEOUT" }.Select(releaseId => Code(result, releaseId)).ToArray());
            Assert.True(result.IsRebootRequired);
            Assert.Equal(new[] { "E0", "E2", "E6", "E9" }, File.ReadAllLines(Path.Combine(_Directory, "ran.txt")));
        }

        [Fact]
        public void OnBatteryOnlyTheBiosAndFirmwareAreSkipped()
        {
            // ACLineStatus 0 takes the machine off AC power.
            SetMachine("SystemPowerStatus", "ACLineStatus", "0");

            var result = new Applier().Run(true,
                Downloaded(Package("BIOS", 0, ComponentType.Bios, Category.Bios)),
                Downloaded(Package("FIRMWARE", 0, ComponentType.Firmware, Category.Firmware)),
                Downloaded(Package("DRIVER", 0)));

            Assert.Equal(new[] { "DRIVER" }, File.ReadAllLines(Path.Combine(_Directory, "ran.txt")));
            Assert.Equal(ApplyResultCode.PackageRequiresAdapter, Code(result, "BIOS"));
            Assert.Equal(ApplyResultCode.PackageRequiresAdapter, Code(result, "FIRMWARE"));
        }

        /// <summary>
        /// The machine's system volume is encrypted (ProtectionStatus 1).
        /// </summary>
        [Theory]
        [InlineData(false, "1", ApplyResultCode.PackageBitLockerSuspensionFailed, 0)]
        [InlineData(true, "1", ApplyResultCode.RequiresReboot, 1)]
        [InlineData(true, "2", ApplyResultCode.PackageBitLockerSuspensionFailed, 0)]
        public void TheBiosWaitsForBitLockerUnlessItMaySuspendIt(bool suspend, string conversionStatus, ApplyResultCode code, int suspensions)
        {
            // Without leave to suspend, the BIOS fails at ConversionStatus 1; with it, one
            // DisableKeyProtectors call is logged and the script's exit 2 gives RequiresReboot; at
            // ConversionStatus 2 suspension fails even when allowed, and nothing is logged.
            SetMachine("Win32_EncryptableVolume", "ConversionStatus", conversionStatus);

            var result = new Applier().Run(suspend, Downloaded(Package("BIOS", 2, ComponentType.Bios, Category.Bios)));

            Assert.Equal(code, Code(result, "BIOS"));
            // Each suspension adds a DisableKeyProtectors element under the machine file's Log
            // element, so the count gives the number of suspensions.
            Assert.Equal(suspensions, XDocument.Load(_Machine).Root.Element("Log").Elements("DisableKeyProtectors").Count());
        }

        [Fact]
        public void ARequiredRebootIsPendingUntilTheMachineBootsAgain()
        {
            var container = new OperationContainer();
            Guid id = container.Start(new Finished());
            container.GetResult(id);
            Assert.True(container.IsRebootRequired);

            // Moves LastBootUpTime far into the future, in WMI datetime form, so the container
            // sees the machine as booted since the reboot was recorded.
            SetMachine("Win32_OperatingSystem", "LastBootUpTime", "20991231235959.000000+000");

            Assert.False(container.IsRebootRequired);
        }

        private static UpdateComponentDownloadResult Downloaded(TorritixUpdatePackageInfo package)
        {
            return new UpdateComponentDownloadResult(DownloadResultCode.NoError, package);
        }

        private static ApplyResultCode Code(UpdatesApplyResult result, string releaseId)
        {
            return result.UpdateComponentApplyResultList.Single(item => item.UpdateComponent.ReleaseId == releaseId).Code;
        }

        /// <summary>
        /// A driver package (unless told otherwise) that is a script exiting with exitCode.
        /// </summary>
        private TorritixUpdatePackageInfo Package(string releaseId, int exitCode, ComponentType? type = null, Category? category = null, Guid? requires = null, Guid? requiredBy = null, Guid? id = null)
        {
            string file = Path.Combine(_Directory, releaseId);
            // chmod makes the script executable, so these tests need a Unix-like system with
            // /bin/sh.
            File.WriteAllText(file, $"#!/bin/sh\necho {releaseId} >> \"{Path.Combine(_Directory, "ran.txt")}\"\nexit {exitCode}\n");
            Process.Start("chmod", $"+x \"{file}\"").WaitForExit();
            // Each of requires and requiredBy becomes a one-element list when given and an empty
            // list otherwise; the third list is always empty.
            var dependency = new UpdateDependency(requires.HasValue ? new List<Guid> { requires.Value } : new List<Guid>(), requiredBy.HasValue ? new List<Guid> { requiredBy.Value } : new List<Guid>(), new List<Guid>());
            // The package's file is the local script, and id defaults to a new GUID, so only
            // packages in a dependency need a known one.
            return new TorritixUpdatePackageInfo(id ?? Guid.NewGuid(), releaseId, releaseId, "1.0", "A00", "2025-01-01", Criticality.Recommended, type ?? ComponentType.Driver, category ?? Category.Audio,
                true, false, new Uri("http://127.0.0.1/" + releaseId), file, 0, null, HashAlgorithm.Md5, releaseId, dependency, requires.HasValue, requiredBy.HasValue, false, false, null);
        }
    }
}
