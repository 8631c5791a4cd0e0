/*
 * Outcome of checking a driver library against the system; ValidForSystem is zero and so the
 * default.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum VerifyDriverLibraryResult
    {
        ValidForSystem,
        ModelMismatch,
        OsMismatch,
        NoDriverDataFound
    }
}
