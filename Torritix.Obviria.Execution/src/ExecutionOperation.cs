using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// Runs a program through Process.Start (under Mono a .NET .exe runs with mono) and keeps its
    /// exit code and redirected output.
    /// </summary>
    internal class ExecutionOperation : IExecutionOperation
    {
        private readonly ProcessStartInfo _StartInfo;

        public ExecutionOperation(string file, string arguments, bool redirectStandardOutput, bool redirectStandardError, string workingDirectory, bool runAsInteractive)
        {
            _StartInfo = new ProcessStartInfo(file, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardOutput = redirectStandardOutput,
                RedirectStandardError = redirectStandardError,
                CreateNoWindow = !runAsInteractive
            };
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                _StartInfo.WorkingDirectory = workingDirectory;
            }
        }

        public int ExitCode { get; private set; } = -1;

        public string StandardExecutionOutput { get; private set; } = string.Empty;

        public string ErrorExecutionOutput { get; private set; } = string.Empty;

        public ExecutionStatus Start()
        {
            Process process;
            try
            {
                process = Process.Start(_StartInfo);
            }
            catch (Exception exception)
            {
                ErrorExecutionOutput = exception.Message;
                return ExecutionStatus.Failed;
            }

            using (process)
            {
                // Both streams are read while the process runs, so a full pipe never blocks it.
                var output = _StartInfo.RedirectStandardOutput ? process.StandardOutput.ReadToEndAsync() : Task.FromResult(string.Empty);
                var error = _StartInfo.RedirectStandardError ? process.StandardError.ReadToEndAsync() : Task.FromResult(string.Empty);
                process.WaitForExit();
                StandardExecutionOutput = output.Result;
                ErrorExecutionOutput = error.Result;
                ExitCode = process.ExitCode;
            }
            return ExecutionStatus.Completed;
        }

        public Task<ExecutionStatus> StartAsync()
        {
            return Task.Factory.StartNew(Start, TaskCreationOptions.LongRunning);
        }
    }
}
