/*
 * Checks what survives when update contracts cross the wire through DataContractSerializer:
 * package identity, apply result codes and a filter expression. RoundTrip writes a value to a
 * memory stream and reads it back as the same declared type. Package builds a critical BIOS
 * package that varies only by release ID and file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using Xunit;

namespace Torritix.Obviria.Update.Tests
{
    public class UpdateContractTests
    {
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinds the stream so ReadObject starts at what was just written.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private static TorritixUpdatePackageInfo Package(string releaseId, string file)
        {
            return new TorritixUpdatePackageInfo(new Guid("8c4d5a3e-0d7f-4c1e-9a55-3f0c2b6d9e11"), releaseId, "BIOS", "1.2.0", "A02", "2024-01-01",
                Criticality.Critical, ComponentType.Bios, Category.Bios, true, false, new Uri("http://127.0.0.1/p.exe"), file,
                10, "00", HashAlgorithm.Md5, "d", null, false, false, false, false, null);
        }

        [Fact]
        public void PackageSentBackOrDownloadedEqualsTheScannedOneButAnotherReleaseDoesNot()
        {
            // A hash set makes Contains go through the package's hashing and equality. A copy read
            // back, or one whose file is a full download path, is expected to match, while another
            // release ID is not.
            var scanned = new HashSet<TorritixUpdatePackageInfo> { Package("R1", "p.exe") };

            Assert.Contains(RoundTrip(Package("R1", "p.exe")), scanned);
            Assert.Contains(Package("R1", "/var/dl/p.exe"), scanned);
            Assert.DoesNotContain(Package("R2", "p.exe"), scanned);
        }

        [Fact]
        public void EngineResultCodesReadAsTheClientsNamesAfterCrossingTheWire()
        {
            var written = new UpdatesApplyResult(new List<UpdateComponentApplyResult>
            {
                new UpdateComponentApplyResult(ApplyResultCode.PackageInstalled, Package("R1", "p.exe")),
                new UpdateComponentApplyResult(ApplyResultCode.Reboot_Required, Package("R2", "p.exe")),
                new UpdateComponentApplyResult(ApplyResultCode.PackageDownloadTimeout, Package("R3", "p.exe")),
            }, true);

            // The result is serialized as the base OperationResult type, so the derived result
            // must come back through it.
            var read = ((UpdatesApplyResult)RoundTrip<OperationResult>(written)).UpdateComponentApplyResultList;

            Assert.Equal(ApplyResultCode.Success, read[0].Code);
            Assert.Equal(ApplyResultCode.RestartRequired, read[1].Code);
            Assert.True(read[2].Code == ApplyResultCode.DownloadFailure && new ApplyResultCodeUnit(read[2].Code).IsFailed);
        }

        [Fact]
        public void FilterExpressionCrossesAsExpressionNodeAndFiltersTheSame()
        {
            Expression<Predicate<SoftwareComponentFilter>> filter = item =>
                (item.Criticality == Criticality.Critical || item.Criticality == Criticality.Recommended)
                && (item.ComponentType == ComponentType.Bios || item.Category == Category.Network)
                && !item.IsIsvLocked;

            // The expression is turned into a Serialize.Linq node tree, serialized, read back,
            // rebuilt into an expression and compiled.
            var predicate = RoundTrip(filter.ToExpressionNode()).ToExpression<Predicate<SoftwareComponentFilter>>().Compile();

            // Package R1 is Critical with the BIOS component type, so it passes every clause. The
            // second package is Optional, so it already fails the first clause.
            Assert.True(predicate(new SoftwareComponentFilter(Package("R1", "p.exe"))));
            Assert.False(predicate(new SoftwareComponentFilter(new TorritixUpdatePackageInfo(Guid.Empty, "R2", "Audio", "1", "A00", "",
                Criticality.Optional, ComponentType.Driver, Category.Audio, true, false, null, "a.exe", 1, "00", HashAlgorithm.Md5, "", null,
                false, false, false, false, null))));
        }
    }
}
