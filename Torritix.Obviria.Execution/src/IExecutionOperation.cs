using System.Threading.Tasks;

namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// One run of a program with its arguments.
    /// </summary>
    public interface IExecutionOperation
    {
        /// <summary>
        /// The process's exit code; -1 until it has ended.
        /// </summary>
        int ExitCode { get; }

        /// <summary>
        /// What the process wrote to standard output, when redirected.
        /// </summary>
        string StandardExecutionOutput { get; }

        /// <summary>
        /// What the process wrote to standard error, when redirected.
        /// </summary>
        string ErrorExecutionOutput { get; }

        /// <summary>
        /// Runs the process and waits for it to end.
        /// </summary>
        ExecutionStatus Start();

        Task<ExecutionStatus> StartAsync();
    }
}
