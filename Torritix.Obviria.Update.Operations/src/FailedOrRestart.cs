namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Byte flags. 0x80 marks failure and 0x40 marks that a restart is needed, so 0xC0 carries both
    /// bits.
    /// </summary>
    public enum FailedOrRestart : byte
    {
        // field = 0 = 0x00
        DriverPkgSucceeded = 0x00,
        // field = 128 = 0x80
        DriverPkgFailedToInstall = 0x80,

        // field = 64 = 0x40
        SystemRestartRequired1 = 0x40,
        // field = 192 = 0xC0
        SystemRestartRequired2 = 0xC0,
    }
}
