/*
 * Holds a single settable flag for suspending BitLocker, which starts false.
 */
namespace Torritix.RALTARIO.CLI.Configuration
{
    class AutoSuspendBitLocker
    {
        public bool SuspendBitLocker { get; set; }
    }
}
