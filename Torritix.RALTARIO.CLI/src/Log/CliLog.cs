/*
 * Sends the command-line tool's messages to the console and, when enabled, to a log file.
 * ConfigureLogSilent scans the parsed command options for outputlog and silent switches. A valid
 * outputlog path sets LogFilePath, turns on LogEnabled and calls SetLogPath, which registers a
 * debug appender and a file appender that formats lines with CLILOG_PATTERN. LogInfo writes to the
 * logger only once that has happened, and it always hands the message to ShowVerbose. ShowVerbose
 * prints unless Silent is set, but error messages print even in silent mode. All of this state is
 * static and shared across the process.
 */
using System;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using System.Collections.Generic;
using Torritix.App.Core.Utilities;
using System.Linq;

namespace Torritix.RALTARIO.CLI.Log
{
    public class CliLog
    {
        /// <summary>
        /// Stays false until SetOutputLog accepts a path, so LogInfo writes nothing to the logger
        /// before then.
        /// </summary>
        public static bool LogEnabled { get; set; }
        public static bool Silent { get; set; }
        public const string LOGEXTENSION = ".log";
        public static string LogFilePath { get; set; }

        /// <summary>
        /// Builds each file line from the bracketed timestamp, " : ", the sanitized message and a
        /// trailing space. When an exception is present, a newline and the sanitized exception text
        /// follow; otherwise both of those parts are empty.
        /// </summary>
        private static readonly Func<LoggingEvent, string> CLILOG_PATTERN = loggingEvent =>
            string.Format("[{0:yyyy-MM-dd HH:mm:ss}] : ", loggingEvent.Timestamp) +
            string.Format("{0} ", SanitizeString(loggingEvent.Message)) +
            string.Format("{0}", InsertNewlineIfStringNotNullOrEmpty(loggingEvent.ExceptionObject?.ToString())) +
            string.Format("{0}", SanitizeString(loggingEvent.ExceptionObject?.ToString()));


        public static ILog Logger
        {
            get
            {
                // Looks up the logger keyed to Program on every access instead of caching it.
                return LogManager.GetLogger(typeof(Program));
            }
        }
        private static string SanitizeString(string logString)
        {
            if (string.IsNullOrEmpty(logString))
            {
                return logString;
            }

            // Replaces every occurrence of this text in messages and exception text. Null or empty
            // input was already returned unchanged above.
            var textToReplace = "Torritix.Asimov";
            return logString.Replace(textToReplace, "Torritix.UpdateService");
        }

        private static string InsertNewlineIfStringNotNullOrEmpty(string logString)
        {
            if (string.IsNullOrEmpty(logString))
            {
                return string.Empty;
            }

            // Returns only the separator, never the text itself; the pattern appends the exception
            // text separately.
            return Environment.NewLine;
        }

        public static void SetLogPath()
        {
            var currentAssembly = typeof(Program).Assembly;

            LogAppender[] appenders = new LogAppender[2];

            // Passes only events at exactly the Debug level to the debug output.
            appenders[0] = new DebugAppender()
            {
                Layout = new SimpleLayout(),
                FilterList =
                {
                    new LevelMatchFilter()
                    {
                        LogLevelToMatch = LogLevel.Debug
                    }
                }
            };
            // Reads LogFilePath at this moment, so the path must be set before the call. The
            // inter-process lock lets several processes write to the same file, and the range
            // filter admits every level from Debug through Fatal.
            appenders[1] = new FileAppender
            {
                File = LogFilePath,
                LockingModel = new FileAppender.InterProcessLock(),
                Layout = new PatternLayout(CLILOG_PATTERN)
                {
                    IgnoresException = false
                },
                FilterList =
                {
                    new LevelRangeFilter()
                    {
                        LogLevelMax = LogLevel.Fatal,
                        LogLevelMin=LogLevel.Debug
                    }
                }
            };

            LogManager.Configure(currentAssembly, appenders);
        }


        /// <summary> Logs the information. </summary>
        /// <param name="message"> The message. </param>
        public static void LogInfo(string message, bool isErrorMessage = false, bool newline = true)
        {
            // The file logger is used only after a valid outputlog path has been accepted.
            if (LogEnabled == true)
            {
                Logger.Info(message);
            }
            // Console output happens whether or not file logging is enabled.
            ShowVerbose(message, isErrorMessage: isErrorMessage, newline: newline);
        }

        /// <summary> Logs the information. </summary>
        /// <param name="message"> The message. </param>
        /// <param name="exception"> The exception. </param>
        public static void LogInfo(string message, Exception exception, bool isErrorMessage = false, bool newline = true)
        {
            if (LogEnabled == true)
            {
                // When the exception is null, only the message is logged.
                if (exception != null)
                {
                    Logger.Info(message, exception);
                }
                else
                {
                    Logger.Info(message);
                }

            }

            ShowVerbose(message, exception, isErrorMessage, newline);
        }

        /// <summary>
        /// Prints verbose messages to the command window for verbose flag
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        /// <param name="isErrorMessage"></param>
        /// <param name="newline"></param>
        public static void ShowVerbose(string message, Exception exception = null, bool isErrorMessage = false, bool newline = true)
        {
            if (isErrorMessage)
            {
                // Error messages bypass Silent. With an exception, the message "Copy failed" and
                // the exception message "Access denied" print as "Copy failed : Access denied".
                Program.SendMessageToConsole(Equals(null, exception) ? message : message + " : " + exception.Message, newline) ;
            }
            else
            {
                // Ordinary messages are suppressed entirely when the silent switch was given.
                if (!Silent)
                {
                    Program.SendMessageToConsole(message, newline) ;
                }
            }
        }

        /// <summary> Logs the debug. </summary>
        /// <param name="message"> The message. </param>
        /// <param name="exception"> The exception. </param>
        public static void LogDebug(string message, Exception exception = null)
        {

        }

        /// <summary> Logs the debug line of an operation (sender). </summary>
        public static void LogDebug(string message, object sender)
        {
            LogDebug(message);
        }

        /// <summary> Configures the logger for log file that is output. </summary>
        /// <param name="commands"> The commands. </param>
        public static void ConfigureLogSilent(List<CommandInfo> commands)
        {
            // Every command is scanned, so a later command's outputlog value replaces the log path
            // set by an earlier one.
            foreach (var item in commands)
            {
                var dict = item.CommandOption;
                if (dict != null)
                {
                    // Drops the first character of each key, the switch prefix, so both
                    // "-outputlog" and "/OutputLog" match, compared case-insensitively.
                    var isOutPutlogEnabled = dict.Any(x => x.Key.Substring(1).Equals("outputlog", StringComparison.OrdinalIgnoreCase));
                    var isSilentEnabled = dict.Any(x => x.Key.Substring(1).Equals("silent", StringComparison.InvariantCultureIgnoreCase));

                    if (isOutPutlogEnabled)
                    {
                        // The path is the value of the first matching key.
                        var filePath = dict.FirstOrDefault(x => x.Key.Substring(1).Equals("outputlog", StringComparison.InvariantCultureIgnoreCase)).Value;
                        SetOutputLog(isOutPutlogEnabled, filePath);
                    }

                    // Silent can only be switched on here; it is never reset to false.
                    if (isSilentEnabled)
                    {
                        Silent = isSilentEnabled;
                    }
                }
            }
        }

        /// <summary> Sets the output log. </summary>
        /// <param name="isOutPutlogEnabled"> The is out putlog enabled. </param>
        /// <param name="filePath"> The file path. </param>
        private static void SetOutputLog(bool isOutPutlogEnabled, string filePath)
        {
            // Validates the path against the .log extension. Only on Success is the path returned
            // by the validator stored and logging enabled.
            if (FilePathUtility.ValidateFilePath(filePath, out var logPath, extension: LOGEXTENSION) == FilePathUtility.PathValidationResult.Success)
            {
                LogFilePath = logPath;
                LogEnabled = isOutPutlogEnabled;
                // Must run after LogFilePath is assigned, because the file appender takes the path
                // when it is built.
                SetLogPath();
            }
            else
            {
                // On failure, logging stays disabled and the only signal is this console message.
                Program.SendMessageToConsole("Invalid file format provided for output log");
            }
        }
    }
}
