namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// Outcome of running a process: Completed when it ran to its end (whatever its exit code),
    /// Failed when it could not be started.
    /// </summary>
    public enum ExecutionStatus
    {
        Completed,
        Failed
    }
}
