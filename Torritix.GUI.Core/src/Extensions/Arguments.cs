using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace Torritix.GUI.Core.Extensions
{
    public class Arguments
    {
        #region Const
        /// <summary>
        /// Auto-Update option name
        /// </summary>
        public const string OPTION_AUTOMATION = "Automation";

        /// <summary>
        /// Regex Auto-Update option name
        /// </summary>
        private const string REGEX_AUTOMATION = "^(?:/|-){1}(auto|a)$";

        /// <summary>
        /// Out of Box Experience option name
        /// </summary>
        public const string OPTION_OOBE = "OutOfBoxExperience";

        /// <summary>
        /// Regex Out of Box expression option name
        /// </summary>
        private const string REGEX_OOBE = "^(?:/|-){1}oobe$";

        /// <summary>
        /// Chained update option name
        /// </summary>
        public const string OPTION_CHAINED_UPDATE = "ChainedUpdate";
        /// <summary>
        /// Regex Chained Update option name
        /// </summary>
        private const string REGEX_CHAINED_UPDATE = "^(?:/|-){1}(chainedupdate|cu)$";

        /// <summary>
        /// New Updates To Download param
        /// </summary>
        public const string NEW_UPDATES_TO_DOWNLOAD = "NewUpdatesToDownload";

        /// <summary>
        /// New Updates Ready To Apply param
        /// </summary>
        public const string NEW_UPDATES_READY_TO_APPLY = "NewUpdatesReadyToApply";

        /// <summary>
        /// A system reboot has been scheduled to apply updates param
        /// </summary>
        public const string SYSTEM_REBOOT_SCHEDULED = "SystemRebootScheduled";

        /// <summary>
        /// Ac Power Is Required To Update param
        /// </summary>
        public const string AC_REQUIRED = "acRequired";

        /// <summary>
        /// First Scan After OOBE param
        /// </summary>
        public const string FIRST_SCAN_AFTER_OOBE = "FirstScanAfterOOBE";

        /// <summary>
        /// System On Metered Connection param
        /// </summary>
        public const string METERED_CONNECTION = "MeteredConnection";

        /// <summary>
        /// Updates Applied Async param
        /// </summary>
        public const string UPDATES_APPLIED = "UpdatesApplied";

        /// <summary>
        /// New Updates Ready To Apply Async param
        /// </summary>
        public const string UPDATES_APPLIED_REQUIRES_REBOOT = "UpdatesAppliedRequiresReboot";

        /// <summary>
        /// BIOS Update applied during install but requires reboot
        /// </summary>
        public const string BIOS_UPDATES_REQUIRES_REBOOT = "BIOSUpdatesRequiresReboot";

        /// <summary>
        /// System shutdown after updates applied param
        /// </summary>
        public const string SHUTDOWN = "Shutdown";

        /// <summary>
        /// Invalid arguments
        /// </summary>
        public const string INVALID_ARGUMENTS = "Invalid Command Line Argument";
        #endregion

        #region Private Members
        /// <summary>
        /// Static and never cleared, so calling ParseCommandLine twice in one process can throw on
        /// the duplicate Add.
        /// </summary>
        private static Dictionary<string, string> CmdLineOptions = new Dictionary<string, string>();
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Arguments));
        #endregion

        #region Public Members
        /// <summary>
        /// Set only for the RALTARIO (Torritix Command Update) application namespace; otherwise it keeps its previous value.
        /// </summary>
        public static string commandLineResult = string.Empty;
        /// <summary>
        /// Rebuilt on every parse; values are always boolean true for flags that were present.
        /// </summary>
        public static Dictionary<string, object> argumentResult = new Dictionary<string, object>();
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Precheck of command line 
        /// </summary>
        /// <param name="args">command line arguments</param>
        public static void ParseCommandLine(string[] args, Application application)
        {
            _Logger.Info("Parse CommandLine");
            try
            {
                // if OOBE launch get the arguments
                if (string.Compare(application.GetType().Namespace, "Torritix.RALTARIO", true) == 0)
                {
                    var indx = 0;
                    while (indx < args.Length)
                    {
                        var argU = args[indx];
                        // The three option checks are independent, so the same option given twice
                        // makes Add throw; the catch then stops all parsing, including the culture
                        // switch.
                        if (Arguments.MatchOption(argU, Arguments.REGEX_OOBE))
                        {
                            Arguments.CmdLineOptions.Add(Arguments.OPTION_OOBE, string.Empty);
                        }
                        if (Arguments.MatchOption(argU, Arguments.REGEX_AUTOMATION))
                        {
                            Arguments.CmdLineOptions.Add(Arguments.OPTION_AUTOMATION, string.Empty);
                        }
                        if (Arguments.MatchOption(argU, Arguments.REGEX_CHAINED_UPDATE))
                        {
                            Arguments.CmdLineOptions.Add(Arguments.OPTION_CHAINED_UPDATE, string.Empty);
                        }
                        indx++;
                    }
                    // Priority when several are given: OOBE, then Automation, then ChainedUpdate.
                    if (Arguments.CmdLineOptions.ContainsKey(Arguments.OPTION_OOBE))
                    {
                        Arguments.commandLineResult = Arguments.OPTION_OOBE;
                    }
                    else
                    {
                        if (Arguments.CmdLineOptions.ContainsKey(Arguments.OPTION_AUTOMATION))
                        {
                            Arguments.commandLineResult = Arguments.OPTION_AUTOMATION;
                        }
                        else
                        {
                            if (Arguments.CmdLineOptions.ContainsKey(Arguments.OPTION_CHAINED_UPDATE))
                            {
                                Arguments.commandLineResult = Arguments.OPTION_CHAINED_UPDATE;
                            }
                        }
                    }
                }

                // if service launch get the arguments
                var selectedCulture = string.Empty;
                var key = 0;
                // Flag names are matched exactly but case-insensitively, with no leading slash or
                // dash, unlike the regex options above.
                Arguments.argumentResult = new Dictionary<string, object>();
                foreach (var option in args)
                {
                    _Logger.Info("Command Line Argument from Service :" + option);
                    if (option.Equals(Arguments.NEW_UPDATES_TO_DOWNLOAD, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A repeated flag throws on Add and aborts the rest of the parse.
                        Arguments.argumentResult.Add(Arguments.NEW_UPDATES_TO_DOWNLOAD, true);
                        continue;
                    }
                    if (option.Equals(Arguments.NEW_UPDATES_READY_TO_APPLY, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.NEW_UPDATES_READY_TO_APPLY, true);
                        continue;
                    }
                    if (option.Equals(Arguments.SYSTEM_REBOOT_SCHEDULED, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.SYSTEM_REBOOT_SCHEDULED, true);
                        continue;
                    }
                    if (option.Equals(Arguments.AC_REQUIRED, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.AC_REQUIRED, true);
                        continue;
                    }
                    if (option.Equals(Arguments.FIRST_SCAN_AFTER_OOBE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.FIRST_SCAN_AFTER_OOBE, true);
                        continue;
                    }
                    if (option.Equals(Arguments.METERED_CONNECTION, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.METERED_CONNECTION, true);
                        continue;
                    }
                    if (option.Equals(Arguments.UPDATES_APPLIED, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.UPDATES_APPLIED, true);
                        continue;
                    }
                    if (option.Equals(Arguments.UPDATES_APPLIED_REQUIRES_REBOOT, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.UPDATES_APPLIED_REQUIRES_REBOOT, true);
                        continue;
                    }
                    if (option.Equals(Arguments.BIOS_UPDATES_REQUIRES_REBOOT, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.BIOS_UPDATES_REQUIRES_REBOOT, true);
                        continue;
                    }
                    if (option.Equals(Arguments.SHUTDOWN, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Arguments.argumentResult.Add(Arguments.SHUTDOWN, true);
                    }
                }

                // Multiple args are allowed here so loop until found
                foreach (var arg in args)
                {
                    // key is the index just past the current argument, e.g. for args
                    // {"/c","fr-FR"} at "/c" key is 1 and args[1] is read.
                    key++;
                    // "/c" as the last argument has no value and is ignored.
                    if (arg.ToLower() == "/c" && args.Length > key)
                    {
                        selectedCulture = args[key].Trim();
                    }

                    // Runs on every later argument once a culture is known, so the last "/c" wins;
                    // an unknown culture name throws and is only logged.
                    if (!string.IsNullOrEmpty(selectedCulture))
                    {
                        Thread.CurrentThread.CurrentUICulture =
                            new CultureInfo(selectedCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// returns true if key exist in command line arguments
        /// </summary>
        /// <param name="key">command key to check</param>
        /// <returns>true if available</returns>
        public static bool CheckOption(string key)
        {
            // The bool cast assumes every stored value is a bool, which ParseCommandLine keeps.
            return Arguments.argumentResult.ContainsKey(key) && (bool)Arguments.argumentResult[key];
        }
        #endregion

        #region Private Static APIs

        /// <summary>
        /// Matches regex text with argument text
        /// </summary>
        /// <param name="argText">Argument</param>
        /// <param name="regexOption">Regex text to match</param>
        /// <returns>true if match</returns>
        private static bool MatchOption(string argText, string regexOption)
        {
            // Anchored with ^ and $, so only the whole argument matches, e.g. "-A" or "/auto" but
            // not "/autox".
            return Regex.IsMatch(argText, regexOption, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        }
        #endregion
    }
}
