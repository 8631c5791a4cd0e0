/*
 * Runs real processes through ExecutionFactory: a shell command that writes to both streams and
 * exits with 3 must come back Completed with that exit code and each stream's text, and a path
 * with no program must give Failed.
 */
using Torritix.Obviria.Execution;
using Xunit;

public class ExecutionTests
{
    [Fact]
    public void RunKeepsExitCodeAndBothOutputs()
    {
        var execution = ExecutionFactory.CreateExecution("/bin/sh", "-c \"echo out; echo err >&2; exit 3\"", true, true);

        Assert.Equal(ExecutionStatus.Completed, execution.StartAsync().Result);
        Assert.Equal(3, execution.ExitCode);
        Assert.Equal("out", execution.StandardExecutionOutput.Trim());
        Assert.Equal("err", execution.ErrorExecutionOutput.Trim());
    }

    [Fact]
    public void MissingProgramFails()
    {
        Assert.Equal(ExecutionStatus.Failed, ExecutionFactory.CreateExecution("/nonexistent/program", "").Start());
    }
}
