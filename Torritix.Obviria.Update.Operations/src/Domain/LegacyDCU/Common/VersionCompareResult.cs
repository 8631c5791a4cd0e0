/*
 * Three-way version comparison outcome, numbered 0 to 2 from lesser to greater.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum VersionCompareResult
    {
        VersionLesser,
        VersionEqual,
        VersionGreater
    }
}
