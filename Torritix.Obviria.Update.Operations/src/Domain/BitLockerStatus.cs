/*
 * BitLocker state values: Off is zero, On is one, then Unknown and Unavailable.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum BitLockerStatus: uint
    {
        Off = 0x00000000,

        On = 0x00000001,

        Unknown = 0x00000002,

        Unavailable = 3
    }
}
