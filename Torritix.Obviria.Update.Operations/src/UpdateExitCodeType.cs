namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Exit codes of an update package (DUP). 3.x packages report an error with 1 and a warning
    /// with 3, and a soft reboot need with 9.
    /// </summary>
    internal enum UpdateExitCodeType
    {
        Success = 0,
        Legacy3xDupError = 1,
        RebootRequired = 2,
        Legacy3xDupWarning = 3,
        RebootStarted = 6,
        Legacy3XDupRebootRequired = 9
    }

    /// <summary>
    /// The scheduler's event ids for the service's own operations; apart from the clients' scheduled
    /// update event (1), since the scheduler keys its events by id alone.
    /// </summary>
    internal static class ScheduledOperationType
    {
        public const int Reboot = 100;
        public const int InstallUpdates = 101;
    }
}
