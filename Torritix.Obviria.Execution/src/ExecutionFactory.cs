namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// Creates process runs.
    /// </summary>
    public static class ExecutionFactory
    {
        /// <summary>
        /// A run of <paramref name="file"/>; with runAsInteractive the process gets a window
        /// instead of running hidden.
        /// </summary>
        public static IExecutionOperation CreateExecution(string file, string arguments, bool redirectStandardOutput = false, bool redirectStandardError = false, string workingDirectory = null, bool runAsInteractive = false)
        {
            return new ExecutionOperation(file, arguments, redirectStandardOutput, redirectStandardError, workingDirectory, runAsInteractive);
        }
    }
}
