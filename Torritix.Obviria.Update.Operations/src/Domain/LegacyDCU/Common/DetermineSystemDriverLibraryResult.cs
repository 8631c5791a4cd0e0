/*
 * Outcome of choosing a driver library for the system; Success is zero and so the default.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum DetermineSystemDriverLibraryResult
    {
        Success,
        ModelNotFound,
        OsNotFound,
        ModelNotSupported
    }
}
