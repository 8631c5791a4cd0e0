using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Obviria.Execution;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Where the engine runs Windows' expand.exe to unpack cabs. Off Windows, Debian's cabextract
    /// does the work, given the same request in its own arguments: "-d cab" lists the cab
    /// (cabextract -l), "-r -f:files cab folder" extracts the files into the folder (cabextract
    /// [-F files] -d folder).
    /// </summary>
    internal static class Expand
    {
        private const string CABEXTRACT = "cabextract";

        private static readonly Regex _Argument = new Regex("(?:[^\\s\"]+|\"[^\"]*\")+", RegexOptions.CultureInvariant);

        public static IExecutionOperation CreateExecution(string expandPath, string arguments, bool redirectStandardOutput = false, bool redirectStandardError = false,
            string workingDirectory = null, bool runAsInteractive = false)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT
                ? ExecutionFactory.CreateExecution(expandPath, arguments, redirectStandardOutput, redirectStandardError, workingDirectory, runAsInteractive)
                : ExecutionFactory.CreateExecution(CABEXTRACT, ToCabextractArguments(arguments), redirectStandardOutput, redirectStandardError, workingDirectory, runAsInteractive);
        }

        private static string ToCabextractArguments(string expandArguments)
        {
            var arguments = _Argument.Matches(expandArguments).Cast<Match>().Select(match => match.Value).ToList();
            if (arguments[0] == "-d")
            {
                return "-l " + arguments[1];
            }

            var files = arguments.First(argument => argument.StartsWith("-f:", StringComparison.Ordinal)).Substring(3);
            var paths = arguments.Where(argument => !argument.StartsWith("-", StringComparison.Ordinal)).ToList();
            return (files == "*" ? string.Empty : $"-F {files} ") + $"-q -d {paths[1]} {paths[0]}";
        }
    }
}
