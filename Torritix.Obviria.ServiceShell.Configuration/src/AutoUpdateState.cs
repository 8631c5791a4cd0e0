namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// Where the scheduled update cycle stands.
    /// </summary>
    public enum AutoUpdateState
    {
        Idle
    }
}
