/*
 * Holds the outcome of one scan run: the arguments used, the raw exit code, whether the process
 * exited, and its standard output. Setters replace null arguments with a new ScanArguments and
 * null output with an empty string. The constructor assigns through those setters, so the
 * properties are never null. ExitState turns the raw code into a ScanExitStates value.
 */
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ScanResults
    {
        private ScanArguments _scanArgs = new ScanArguments();
        private int _exitCode = (int)ScanExitStates.Unknown;
        private string _stdOut = string.Empty;
        private bool _exited;

        internal ScanResults(ScanArguments scanArgs, int exitCode, bool exited, string standardOut)
        {
            ExitCode = exitCode;
            StandardOut = standardOut;
            ScanArguments = scanArgs;
            Exited = exited;
        }

        public ScanArguments ScanArguments
        {
            get
            {
                return _scanArgs;
            }

            set
            {
                _scanArgs = value;
                if (_scanArgs == null)
                {
                    _scanArgs = new ScanArguments();
                }
            }
        }

        public string StandardOut
        {
            get
            {
                return _stdOut;
            }

            set
            {
                _stdOut = value;
                if (_stdOut == null)
                {
                    _stdOut = string.Empty;
                }
            }
        }

        public int ExitCode
        {
            get
            {
                return _exitCode;
            }

            set
            {
                _exitCode = value;
            }
        }

        public bool Exited
        {
            get
            {
                return _exited;
            }

            set
            {
                _exited = value;
            }
        }

        public ScanExitStates ExitState
        {
            get
            {
                // A code that is not a defined ScanExitStates member maps to Unknown instead of
                // being cast to an undefined value.
                if (typeof(ScanExitStates).IsEnumDefined(_exitCode))
                {
                    return (ScanExitStates)_exitCode;
                }

                return ScanExitStates.Unknown;
            }
        }
    }
}
