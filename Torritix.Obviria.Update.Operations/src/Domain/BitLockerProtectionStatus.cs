/*
 * Result codes for BitLocker protection checks: S_OK is zero, plus one locked-volume code.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum BitLockerProtectionStatus : uint
    {
        S_OK,
        FVE_E_LOCKED_VOLUME = 0x80310000,
    }
}
