using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.App.Core.Utilities;
using Torritix.App.Core;
using Torritix.RALTARIO.CLI.Log;
using Torritix.RALTARIO.CLI.Configuration;

namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// The collection of arguments that are passed into the process. 
    /// </summary>
    public sealed class Arguments
    {
        #region Final strings

        // The various commands
        public const string COMMAND_SCAN = "scan";
        public const string COMMAND_CONFIGURE = "configure";
        public const string COMMAND_APPLYUPDATES = "applyupdates";
        public const string COMMAND_DRIVERINSTALL = "driverinstall";
        public const string COMMAND_ENCRYPTPSWD = "generateencryptedpassword";
        public const string COMMAND_VERSION = "version";

        // The various options
        public const string OPTION_CATLOC = "cataloglocation";
        public const string OPTION_DVRLIBLOC = "driverlibrarylocation";
        public const string OPTION_DOWNLOADLOC = "downloadlocation";
        public const string OPTION_BIOSPSWD = "biospassword";
        public const string OPTION_IMPORT = "importsettings";
        public const string OPTION_EXPORT = "exportsettings";
        public const string OPTION_LOCK = "locksettings";
        public const string OPTION_ADR = "advanceddriverrestore";
        public const string OPTION_TELEMETRYCONSENT = "userconsent";
        public const string OPTION_REPORT = "report";
        public const string OPTION_REBOOT = "reboot";
        public const string OPTION_SILENT = "silent";
        public const string OPTION_UPDATE_SEVERITY = "updateseverity";
        public const string OPTION_UPDATE_TYPE = "updatetype";
        public const string OPTION_UPDATE_DEVICE_CATEGORY = "updatedevicecategory";
        public const string OPTION_CUSTOMPROXY = "customproxy";
        public const string OPTION_PROXYHOST = "proxyhost";
        public const string OPTION_PROXYPORT = "proxyport";
        public const string OPTION_PROXYUSERNAME = "proxyusername";
        public const string OPTION_PROXYPASSWORD = "proxypassword";
        public const string OPTION_OUTPUTLOG = "outputlog";
        public const string OPTION_SCHEDULE_WEEKLY = "scheduleweekly";
        public const string OPTION_SCHEDULE_MONTHLY = "schedulemonthly";
        public const string OPTION_SCHEDULE_AUTO = "scheduleauto";
        public const string OPTION_SCHEDULE_MANUAL = "schedulemanual";
        public const string OPTION_SCHEDULE_ACTION = "scheduleaction";
        public const string OPTION_SCHEDULED_REBOOT = "scheduledreboot";
        public const string OPTION_ENCRYPTEDPASSWORD = "encryptedpassword";
        public const string OPTION_ENCRYPTIONKEY = "encryptionkey";
        public const string OPTION_ENCRYPTEDPASSWORDFILE = "encryptedpasswordfile";
        public const string OPTION_OUTPUTPATH = "outputpath";
        public const string OPTION_PASSWORD = "password";
        public const string OPTION_PROXYAUTHENTICATION = "proxyauthentication";
        public const string OPTION_RESTOREDEFAULTS = "restoredefaults";
        public const string OPTION_AUTOSUSPENDBITLOCKER = "autosuspendbitlocker";

        // Common values
        public const string ENABLE = "enable";
        public const string DISABLE = "disable";

        // Parser indicators (options are internal only)
        const string COMMAND_IDENTIFIER = "/";
        const string OPTION_IDENTIFIER = "-";
        const string CMDREGEX_STARTWITH = "^(?:" + COMMAND_IDENTIFIER + "){1}(?:";
        const string CMDREGEX_ENDWITH = "$)";
        const string OPTREGEX_STARTWITH = "^(?:" + OPTION_IDENTIFIER + "){1}(?:";
        const string OPTREGEX_ENDWITH = "$)";

        public const string USERPROFILE = "USERPROFILE";

        public static readonly string[] HELP_SYNONYMS = new[] { "help", "?" };

        /// <summary>
        /// Plain passwords for encryption are limited to this many characters.
        /// </summary>
        public const int MAX_PLAIN_PASSWORD_LENGTH = 64;

        #endregion Final strings

        #region Supported Command and options

        /// <summary>
        /// Hashmap of supported options for supported commands
        /// </summary>
        private static readonly Dictionary<string, List<string>> SupportedCommandAndOptions = new Dictionary<string, List<string>>()
        {
            {
                Arguments.COMMAND_SCAN, new List<string> {
                    Arguments.OPTION_CATLOC,
                    Arguments.OPTION_REPORT,
                    Arguments.OPTION_SILENT,
                    Arguments.OPTION_OUTPUTLOG,
                    Arguments.OPTION_UPDATE_TYPE,
                    Arguments.OPTION_UPDATE_SEVERITY,
                    Arguments.OPTION_UPDATE_DEVICE_CATEGORY
                }
            },
            {
                Arguments.COMMAND_APPLYUPDATES, new List<string> {
                    Arguments.OPTION_CATLOC,
                    Arguments.OPTION_REBOOT,
                    Arguments.OPTION_SILENT,
                    Arguments.OPTION_OUTPUTLOG,
                    Arguments.OPTION_UPDATE_TYPE,
                    Arguments.OPTION_UPDATE_SEVERITY,
                    Arguments.OPTION_UPDATE_DEVICE_CATEGORY,
                    Arguments.OPTION_AUTOSUSPENDBITLOCKER,
                    Arguments.OPTION_ENCRYPTEDPASSWORD,
                    Arguments.OPTION_ENCRYPTEDPASSWORDFILE,
                    Arguments.OPTION_ENCRYPTIONKEY
                }
            },
            {
                Arguments.COMMAND_DRIVERINSTALL, new List<string> {
                    Arguments.OPTION_DVRLIBLOC,
                    Arguments.OPTION_REBOOT,
                    Arguments.OPTION_SILENT,
                    Arguments.OPTION_OUTPUTLOG
                }
            },
            {
                Arguments.COMMAND_CONFIGURE, new List<string> {
                    Arguments.OPTION_CATLOC,
                    Arguments.OPTION_DVRLIBLOC,
                    Arguments.OPTION_ADR,
                    Arguments.OPTION_DOWNLOADLOC,
                    Arguments.OPTION_BIOSPSWD,
                    Arguments.OPTION_TELEMETRYCONSENT,
                    Arguments.OPTION_IMPORT,
                    Arguments.OPTION_EXPORT,
                    Arguments.OPTION_LOCK,
                    Arguments.OPTION_SILENT,
                    Arguments.OPTION_OUTPUTLOG,
                    Arguments.OPTION_UPDATE_TYPE,
                    Arguments.OPTION_UPDATE_SEVERITY,
                    Arguments.OPTION_UPDATE_DEVICE_CATEGORY,
                    Arguments.OPTION_CUSTOMPROXY,
                    Arguments.OPTION_PROXYHOST,
                    Arguments.OPTION_PROXYPORT,
                    Arguments.OPTION_PROXYUSERNAME,
                    Arguments.OPTION_PROXYPASSWORD,
                    Arguments.OPTION_PROXYAUTHENTICATION,
                    Arguments.OPTION_RESTOREDEFAULTS,
                    Arguments.OPTION_SCHEDULED_REBOOT,
                    Arguments.OPTION_SCHEDULE_ACTION,
                    Arguments.OPTION_SCHEDULE_AUTO,
                    Arguments.OPTION_SCHEDULE_MANUAL,
                    Arguments.OPTION_SCHEDULE_MONTHLY,
                    Arguments.OPTION_SCHEDULE_WEEKLY,
                    Arguments.OPTION_AUTOSUSPENDBITLOCKER
                }
            },
            {
                Arguments.COMMAND_ENCRYPTPSWD, new List<string> {
                    Arguments.OPTION_PASSWORD,
                    Arguments.OPTION_ENCRYPTIONKEY,
                    Arguments.OPTION_OUTPUTPATH
                }
            }
        };

        #endregion Supported Command and options

        #region Option data constraint constants

        /// <summary>
        /// Only one schedule option may be given per command.
        /// </summary>
        private static readonly List<string> MutuallyExclusiveScheduleOptions = new List<string> {
            Arguments.OPTION_SCHEDULE_AUTO,
            Arguments.OPTION_SCHEDULE_MANUAL,
            Arguments.OPTION_SCHEDULE_WEEKLY,
            Arguments.OPTION_SCHEDULE_MONTHLY
        };

        /// <summary>
        /// Only one of these settings options may be given, and it may appear only with the shared
        /// options listed below.
        /// </summary>
        private static readonly List<string> MutuallyExclusiveSettingsOptions = new List<string> {
            Arguments.OPTION_LOCK,
            Arguments.OPTION_EXPORT,
            Arguments.OPTION_IMPORT
        };

        /// <summary>
        /// Options that may accompany an exclusive settings option.
        /// </summary>
        private static readonly List<string> SharedCommandOptions = new List<string>() {
            Arguments.OPTION_OUTPUTLOG,
            Arguments.OPTION_SILENT
        };

        #endregion Option data constraint constants

        #region Non-exposed Members

        /// <summary>
        /// A list of commands associated with their corresponding options and option values
        /// typically populated from the command line arguments.
        /// </summary>
        private static List<CommandInfo> _commandsList = new List<CommandInfo>();

        /// <summary>
        /// These proxy fields are static and are not cleared per command. A host or port seen for
        /// one command is still set when a later command in the same run is validated, and in later
        /// calls to ParseAndEvaluateCommands.
        /// </summary>
        private static int? _proxyPortOption = null;

        private static string _proxyHostOption = null;

        /// <summary>
        /// This flag is reset at the start of each command's option validation. It is set by any
        /// proxy-related option value, and ValidateCustomProxy runs only when it is set.
        /// </summary>
        private static bool _customProxyValidationNeeded = false;

        /// <summary>
        /// Parses the arguments provided by the user and transforms them {'commands' and their corresponding 'options'}
        /// </summary>
        /// <param name="args">Arguments provided by the user in console</param>
        private static void ParseCommands(string[] args)
        {
            // Create list of string to accept command line arguments
            List<string> originalArgs = new List<string>();

            // Create temporary list of list of command information which will be splitted based on commands
            List<string[]> commandInfoArg = new List<string[]>();

            // Check for input data from user   
            if (args.Any(x => string.IsNullOrEmpty(x)))
            {
                CliLog.LogInfo("Invalid input provided.", true);
                Program.Exit(ReturnCodes.ParseNoInputArgumentsError);
            }

            // Check if help is asked for. Closes the application if it is.
            if (IsHelpSpecified(args))
            {
                Program.DisplayHelp();
                Program.Exit(ReturnCodes.Normal);
            }

            // Check for duplicate commands
            bool duplicateCommandsSpecified = false;

            // This compares whole argument strings, case-sensitively. "/scan" twice is rejected,
            // but "/scan" with "/SCAN" is not. Two identical options are caught here even when
            // they belong to different commands.
            foreach (string argument in args)
            {
                if (originalArgs.Contains(argument))
                {
                    duplicateCommandsSpecified = true;
                    break;
                }
                originalArgs.Add(argument);
            }

            if (duplicateCommandsSpecified)
            {
                CliLog.LogInfo("Duplicate commands provided.", true);
                Program.Exit(ReturnCodes.ParseInvalidDuplicateCommandError);
                return;
            }

            // First argument after exe has to be a command
            if (!originalArgs[0].StartsWith(COMMAND_IDENTIFIER))
            {
                CliLog.LogInfo("Invalid command syntax.", true);
                Program.Exit(ReturnCodes.ParseInvalidCommandSyntaxError);
            }
            else
            {
                //Split the consolidated arguments by commands and associated options
                commandInfoArg = SplitArgs(originalArgs.ToArray(), COMMAND_IDENTIFIER);
            }

            //Parse each command and construct them as a list.
            List<CommandInfo> cmdInfoList = new List<CommandInfo>();

            foreach (string[] cmdData in commandInfoArg)
            {
                cmdInfoList.Add(GetCommandInfo(cmdData));
            }

            // The list is replaced as a whole, so each call to ParseAndEvaluateCommands drops the
            // commands from earlier calls.
            _commandsList = cmdInfoList;
        }

        /// <summary>
        /// Converts command info arguments to corresponding Command object
        /// </summary>
        /// <param name="cmdData">List of arguments associated with the command</param>
        /// <returns></returns>
        private static CommandInfo GetCommandInfo(string[] cmdData)
        {
            CommandInfo cmdInfo = new CommandInfo();

            // Get command from cmdData
            if (!cmdData[0].StartsWith(COMMAND_IDENTIFIER))
            {
                CliLog.LogInfo("Invalid command syntax.", null, true, true);
                Program.Exit(ReturnCodes.ParseInvalidCommandSyntaxError);
            }
            else
            {
                cmdInfo.Command = cmdData[0];
            }

            // If command info data has only command and no options
            if (cmdData.Length == 1)
            {
                return cmdInfo;
            }

            List<string> options = cmdData.Skip(1).ToList<string>();

            if (!options.All(x => x.StartsWith(OPTION_IDENTIFIER)))
            {
                CliLog.LogInfo("Invalid option syntax.", true);
                Program.Exit(ReturnCodes.ParseInvalidOptionSyntaxError);
            }

            cmdInfo.CommandOption = new Dictionary<string, string>();

            // Split each option as a separate string and if it has any data,
            // separate it from the option and construct dictionary
            foreach (string option in options)
            {
                string optionKey = string.Empty;
                string optionValue = string.Empty;
                // Splitting on '=' keeps null and empty values apart. "-silent" gives a null
                // value, while "-silent=" gives two parts and so an empty value. IsValueRequired
                // and the unary-option check rely on that difference.
                string[] optionSplit = option.Split(new char[] { '=' });

                // For option which contains more than one '='
                // For e.g. -cataloglocation=C:\Packages\Catalog.xml
                if (optionSplit.Length > 2)
                {
                    optionKey = optionSplit[0];

                    int firstIndexOfEquals = option.IndexOf('=');
                    optionValue = option.Substring(firstIndexOfEquals + 1);
                }
                else
                {
                    optionKey = optionSplit[0];
                    optionValue = optionSplit.Length == 1 ? null : optionSplit[1];
                }

                // Keys are compared as typed, so "-Silent" and "-silent" are both kept as separate
                // keys. Exact repeats are already stopped by the whole-argument duplicate check.
                if (!cmdInfo.CommandOption.ContainsKey(optionKey))
                {
                    cmdInfo.CommandOption.Add(optionKey, optionValue);
                }
                else
                {
                    CliLog.LogInfo(String.Format(CultureInfo.CurrentUICulture, "Duplicate option was provided: '{0}'", optionKey), true);
                    Program.Exit(ReturnCodes.ParseInvalidDuplicateOptionError);
                }
            }

            return cmdInfo;
        }

        /// <summary>
        /// Split arguments by command string
        /// </summary>
        /// <param name="givenArgs">Arguments from commmand line</param>
        /// <param name="splitString">Split string by which to split arguments</param>
        /// <returns>Group of arguments split by command</returns>
        private static List<string[]> SplitArgs(string[] givenArgs, string splitChar)
        {
            //Group of args split by command
            List<string[]> commandGroup = new List<string[]>();

            //Find indexes of the arguments which match the split criteria
            int[] commandIndexes = givenArgs.Select((value, index) => value.StartsWith(splitChar) ? index : -1).Where(index => index != -1).ToArray();

            //Start taking args from 0th position
            string[] go = givenArgs;

            //Create variable for length
            int startIndex = 0;

            //Get the elements from the indexes obtained
            for (int i = 0; i < commandIndexes.Length; i++)
            {
                //If it is not the last command
                if (i + 1 < commandIndexes.Length)
                {
                    //Calculate start index of next command
                    startIndex = commandIndexes[i + 1] - commandIndexes[i];
                    {
                        //Group the command and its args together
                        commandGroup.Add(go.Take(startIndex).ToArray());

                        //Substract the command and its args from the args list
                        go = RemoveElements(go, 0, startIndex);
                    }
                }
                else
                {
                    //Group the last command and its args
                    commandGroup.Add(go);
                }
            }
            return commandGroup;
        }

        /// <summary>
        /// Method to remove elements from array based on positions
        /// </summary>
        /// <param name="args">Original array</param>
        /// <param name="startIndex">Start index in the array</param>
        /// <param name="length">Length of the elements to be removed</param>
        /// <returns>Array with required elements removed</returns>
        private static string[] RemoveElements(string[] args, int startIndex, int length)
        {
            if (length > 0)
            {
                // With startIndex 0, as SplitArgs always passes, this is the same as skipping the
                // first length elements.
                return args.TakeWhile((x, ind) => ind < startIndex).Concat(args.Skip(startIndex + length)).ToArray();
            }
            return args.TakeWhile((x, ind) => ind < (startIndex + length + 1)).Concat(args.Skip(startIndex + 1)).ToArray();
        }

        /// <summary>
        /// Get command regex pattern
        /// </summary>
        /// <param name="arg">Command text</param>
        /// <returns>Command regex string</returns>
        private static String GetCmdRegexPattern(String arg)
        {
            // For "scan", the pattern is "^(?:/){1}(?:scan$)". It matches one '/' followed by
            // exactly the command name, ignoring case.
            return CMDREGEX_STARTWITH + arg + CMDREGEX_ENDWITH;
        }

        /// <summary>
        /// Get option regex pattern
        /// </summary>
        /// <param name="arg">Option text</param>
        /// <returns>Option regex string</returns>
        public static String GetOptRegexPattern(String arg)
        {
            // For "silent", the pattern is "^(?:-){1}(?:silent$)". Only the key part is matched,
            // because the value was split off earlier.
            return OPTREGEX_STARTWITH + arg + OPTREGEX_ENDWITH;
        }

        /// <summary>
        /// Validate command line arguments
        /// </summary>
        private static void ValidateArgs()
        {
            // Commands are validated before options because IsSupportedOption looks up the allowed
            // options by command name.
            if (!IsValidCommands())
            {
                Program.Exit(ReturnCodes.ParseInvalidCommandsProvidedError);
            }
            if (!IsValidOptions())
            {
                Program.Exit(ReturnCodes.ParseInvalidOptionsError);
            }
        }

        /// <summary>
        /// Are the commands valid for execution
        /// </summary>
        /// <returns></returns>
        private static bool IsValidCommands()
        {
            foreach (string cmd in _commandsList.Select(x => x.Command).ToList())
            {
                String cmdRegexPattern = String.Empty;
                if (cmd != null)
                {
                    // The switch accepts names in any case. The regex then also requires exactly
                    // one '/' prefix and no trailing text.
                    switch (cmd.Substring(1).ToLowerInvariant())
                    {
                        case COMMAND_SCAN:
                            cmdRegexPattern = GetCmdRegexPattern(COMMAND_SCAN);
                            break;
                        case COMMAND_APPLYUPDATES:
                            cmdRegexPattern = GetCmdRegexPattern(COMMAND_APPLYUPDATES);
                            break;
                        case COMMAND_DRIVERINSTALL:
                            cmdRegexPattern = GetCmdRegexPattern(COMMAND_DRIVERINSTALL);
                            break;
                        case COMMAND_CONFIGURE:
                            cmdRegexPattern = GetCmdRegexPattern(COMMAND_CONFIGURE);
                            break;
                        case COMMAND_ENCRYPTPSWD:
                            cmdRegexPattern = GetCmdRegexPattern(COMMAND_ENCRYPTPSWD);
                            break;
                        case COMMAND_VERSION:
                            cmdRegexPattern = GetCmdRegexPattern(COMMAND_VERSION);
                            break;
                        default:
                            CliLog.LogInfo(String.Format("Invalid command provided: '{0}'.", cmd), true);
                            return false;
                    }

                    if (!IsValidMatch(cmd, cmdRegexPattern))
                    {
                        CliLog.LogInfo(String.Format(CultureInfo.CurrentCulture, "Invalid command provided: '{0}'.", cmd), true);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Function to validate command line arguments
        /// </summary>
        /// <returns>Status of command line arguments</returns>
        private static bool IsValidOptions()
        {
            //Loop through list of commands
            foreach (CommandInfo info in _commandsList)
            {
                //Check if commandInfo has options
                if (info.CommandOption != null)
                {
                    // The flag is reset before this command's options are read, so a proxy option
                    // on an earlier command does not force proxy validation here.
                    _customProxyValidationNeeded = false;

                    if (ValidateIndividualOptions(info))
                    {
                        // Since all options here are processed in dictionary, it is safe to access an option even if its not there
                        if (!_customProxyValidationNeeded || ValidateCustomProxy())
                        {
                            continue;
                        }
                        else // custom proxy validation failed
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                else
                {
                    //Check if /configure or /generateencryptedpassword commandInfo has no option
                    if (info.Command.Substring(1).Equals(COMMAND_CONFIGURE, StringComparison.InvariantCultureIgnoreCase)
                        || info.Command.Substring(1).Equals(COMMAND_ENCRYPTPSWD, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (info.CommandOption == null)
                        {
                            CliLog.LogInfo("Command line options are missing or invalid.", true);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates individual options
        /// </summary>
        /// <param name="command">Command associated with options</param>
        /// <returns>Returns true if options are valid</returns>
        private static bool ValidateIndividualOptions(CommandInfo command)
        {
            String message = null;

            //Loop through list of options associated with command
            foreach (string opt in command.CommandOption.Keys)
            {
                String optRegexPattern = String.Empty;

                switch (opt.Substring(1).ToLowerInvariant())
                {
                    case OPTION_ADR:
                        optRegexPattern = GetOptRegexPattern(OPTION_ADR);
                        break;
                    case OPTION_BIOSPSWD:
                        optRegexPattern = GetOptRegexPattern(OPTION_BIOSPSWD);
                        break;
                    case OPTION_CATLOC:
                        optRegexPattern = GetOptRegexPattern(OPTION_CATLOC);
                        break;
                    case OPTION_DVRLIBLOC:
                        optRegexPattern = GetOptRegexPattern(OPTION_DVRLIBLOC);
                        break;
                    case OPTION_EXPORT:
                        optRegexPattern = GetOptRegexPattern(OPTION_EXPORT);
                        break;
                    case OPTION_IMPORT:
                        optRegexPattern = GetOptRegexPattern(OPTION_IMPORT);
                        break;
                    case OPTION_LOCK:
                        optRegexPattern = GetOptRegexPattern(OPTION_LOCK);
                        break;
                    case OPTION_REBOOT:
                        optRegexPattern = GetOptRegexPattern(OPTION_REBOOT);
                        break;
                    case OPTION_REPORT:
                        optRegexPattern = GetOptRegexPattern(OPTION_REPORT);
                        break;
                    case OPTION_SILENT:
                        optRegexPattern = GetOptRegexPattern(OPTION_SILENT);
                        break;
                    case OPTION_TELEMETRYCONSENT:
                        optRegexPattern = GetOptRegexPattern(OPTION_TELEMETRYCONSENT);
                        break;
                    case OPTION_UPDATE_TYPE:
                        optRegexPattern = GetOptRegexPattern(OPTION_UPDATE_TYPE);
                        break;
                    case OPTION_UPDATE_SEVERITY:
                        optRegexPattern = GetOptRegexPattern(OPTION_UPDATE_SEVERITY);
                        break;
                    case OPTION_UPDATE_DEVICE_CATEGORY:
                        optRegexPattern = GetOptRegexPattern(OPTION_UPDATE_DEVICE_CATEGORY);
                        break;
                    case OPTION_CUSTOMPROXY:
                        optRegexPattern = GetOptRegexPattern(OPTION_CUSTOMPROXY);
                        break;
                    case OPTION_PROXYHOST:
                        optRegexPattern = GetOptRegexPattern(OPTION_PROXYHOST);
                        break;
                    case OPTION_PROXYPORT:
                        optRegexPattern = GetOptRegexPattern(OPTION_PROXYPORT);
                        break;
                    case OPTION_PROXYUSERNAME:
                        optRegexPattern = GetOptRegexPattern(OPTION_PROXYUSERNAME);
                        break;
                    case OPTION_PROXYPASSWORD:
                        optRegexPattern = GetOptRegexPattern(OPTION_PROXYPASSWORD);
                        break;
                    case OPTION_DOWNLOADLOC:
                        optRegexPattern = GetOptRegexPattern(OPTION_DOWNLOADLOC);
                        break;
                    case OPTION_OUTPUTLOG:
                        optRegexPattern = GetOptRegexPattern(OPTION_OUTPUTLOG);
                        break;
                    case OPTION_SCHEDULE_ACTION:
                        optRegexPattern = GetOptRegexPattern(OPTION_SCHEDULE_ACTION);
                        break;
                    case OPTION_SCHEDULE_WEEKLY:
                        optRegexPattern = GetOptRegexPattern(OPTION_SCHEDULE_WEEKLY);
                        break;
                    case OPTION_SCHEDULE_MONTHLY:
                        optRegexPattern = GetOptRegexPattern(OPTION_SCHEDULE_MONTHLY);
                        break;
                    case OPTION_SCHEDULE_AUTO:
                        optRegexPattern = GetOptRegexPattern(OPTION_SCHEDULE_AUTO);
                        break;
                    case OPTION_SCHEDULE_MANUAL:
                        optRegexPattern = GetOptRegexPattern(OPTION_SCHEDULE_MANUAL);
                        break;
                    case OPTION_SCHEDULED_REBOOT:
                        optRegexPattern = GetOptRegexPattern(OPTION_SCHEDULED_REBOOT);
                        break;
                    case OPTION_ENCRYPTEDPASSWORD:
                        optRegexPattern = GetOptRegexPattern(OPTION_ENCRYPTEDPASSWORD);
                        break;
                    case OPTION_ENCRYPTIONKEY:
                        optRegexPattern = GetOptRegexPattern(OPTION_ENCRYPTIONKEY);
                        break;
                    case OPTION_ENCRYPTEDPASSWORDFILE:
                        optRegexPattern = GetOptRegexPattern(OPTION_ENCRYPTEDPASSWORDFILE);
                        break;
                    case OPTION_OUTPUTPATH:
                        optRegexPattern = GetOptRegexPattern(OPTION_OUTPUTPATH);
                        break;
                    case OPTION_PASSWORD:
                        optRegexPattern = GetOptRegexPattern(OPTION_PASSWORD);
                        break;
                    case OPTION_PROXYAUTHENTICATION:
                        optRegexPattern = GetOptRegexPattern(OPTION_PROXYAUTHENTICATION);
                        break;
                    case OPTION_RESTOREDEFAULTS:
                        optRegexPattern = GetOptRegexPattern(OPTION_RESTOREDEFAULTS);
                        break;
                    case OPTION_AUTOSUSPENDBITLOCKER:
                        optRegexPattern = GetOptRegexPattern(OPTION_AUTOSUSPENDBITLOCKER);
                        break;
                    default:
                        CliLog.LogInfo(String.Format("Invalid option provided: '{0}'.", opt), null, true, true);
                        return false;
                }

                if (!IsValidMatch(opt, optRegexPattern))
                {
                    CliLog.LogInfo(String.Format(CultureInfo.CurrentUICulture, "Invalid option provided: '{0}'.", opt), true);
                    return false;
                }

                // Supported-option checking can also end the process with
                // ParseInvalidOptionCombinationError, for exclusive schedule or settings options.
                if (!IsSupportedOption(command, opt))
                {
                    CliLog.LogInfo(String.Format(CultureInfo.CurrentUICulture, "Unsupported option '{0}' is provided for the command '{1}'.", opt, command.Command), true);
                    return false;
                }

                //Validate option values
                String optionValue = command.CommandOption[opt];

                // When detailedErrorMessage is null, as the update filter checks always leave it,
                // the generic message is logged instead.
                if (!IsValidOptionValue(opt, optionValue, out message))
                {
                    if (message != null)
                    {
                        CliLog.LogDebug($"The value provided for option '{opt}' is not valid.");
                        CliLog.LogInfo(message, true);
                        Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                    }
                    else
                    {
                        CliLog.LogInfo(String.Format(CultureInfo.CurrentUICulture, "The value provided for option '{0}' is not valid.", opt), true);
                        Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                    }

                    // This return ends validation if Program.Exit comes back to the caller.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Some Options do not require values, this determines if the option
        /// is one that needs to have a value specified.
        /// </summary>
        /// <param name="option">Option to be tested</param>
        /// <returns>If the option requires a value that is specified then true else false</returns>
        private static bool IsValueRequired(string option)
        {
            if (Arguments.OPTION_SILENT.Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (Arguments.OPTION_SCHEDULE_MANUAL.Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (Arguments.OPTION_SCHEDULE_AUTO.Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (Arguments.OPTION_RESTOREDEFAULTS.Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Evaluate each option value we know about to determine if it is valid
        /// Unkown values should never make it this far as the option parsing logic won't allow it
        /// The one exception is import settings.  Since import settings files relay on an abstract
        /// schema the parsing doesn't actualy know what settings are valid for which systems.
        /// Format validation is the most we can do on settings files.
        /// </summary>
        /// <param name="option">The option to examine.</param>
        /// <param name="value">Value to examine for option validity</param>
        /// <param name="detailedErrorMessage">If an exception has been thrown by validation it will be placed here.</param>
        /// <returns>Returns true if valid</returns>
        private static bool IsValidOptionValue(string option, string value, out string detailedErrorMessage)
        {
            detailedErrorMessage = null;
            // The leading '-' is dropped and the name lowercased, so the option names below
            // compare as lowercase names without the dash.
            String optionData = option.Substring(1).ToLowerInvariant();

            // Only a missing value (null) is rejected here. An empty value such as "-proxyhost="
            // passes on to the option-specific checks.
            if (value == null && IsValueRequired(optionData))
            {
                detailedErrorMessage = $"The option '{option}' is missing a value.";
                return false;
            }

            //Create configuration object for inputs
            UpdateConfigureSettings config = new UpdateConfigureSettings();
            CliLog log = new CliLog();

            string normalizedFilePath = null;
            switch (optionData)
            {
                case Arguments.OPTION_ADR:
                case Arguments.OPTION_REBOOT:
                case Arguments.OPTION_TELEMETRYCONSENT:
                case Arguments.OPTION_LOCK:
                case Arguments.OPTION_AUTOSUSPENDBITLOCKER:
                    {
                        if ((!ValidateEnableDisable(option, value, out detailedErrorMessage)))
                        {
                            return false;
                        }

                        break;
                    }

                case Arguments.OPTION_CUSTOMPROXY:
                    {
                        if ((!ValidateEnableDisable(option, value, out detailedErrorMessage)))
                        {
                            return false;
                        }

                        // Only "enable" turns on proxy validation. "-customproxy=disable" alone
                        // does not check the host or port.
                        if(Arguments.ENABLE.Equals(value, StringComparison.CurrentCultureIgnoreCase))
                        {
                            _customProxyValidationNeeded = true;
                        }
                        
                        break;
                    }

                case Arguments.OPTION_PROXYAUTHENTICATION:
                    {
                        if ((!ValidateEnableDisable(option, value, out detailedErrorMessage)))
                        {
                            return false;
                        }

                        // Either value of proxyauthentication turns on proxy validation, unlike
                        // customproxy.
                        _customProxyValidationNeeded = true;

                        break;
                    }

                case Arguments.OPTION_PROXYPORT:
                    {
                        if (!ValidateNotWhitespace(option, value, out detailedErrorMessage))
                        {
                            return false;
                        }

                        // An empty port ("-proxyport=") passes without setting a port or
                        // requesting proxy validation.
                        if (!string.IsNullOrEmpty(value))
                        {
                            int port;
                            if (!int.TryParse(value, out port))
                            {
                                detailedErrorMessage = $"An integer value was expected for option '{option}'";
                                return false;
                            }

                            if ((!ProxyUriUtility.IsPortNumberInRange(port)))
                            {
                                // The interpolated constants make the message read "0 to 65535".
                                detailedErrorMessage = $"The value for option '{option}' should be in the range of {0} to {65535}";
                                return false;
                            }

                            _proxyPortOption = port;
                            _customProxyValidationNeeded = true;
                        }

                        break;
                    }

                case Arguments.OPTION_PROXYHOST:
                    {
                        if (!ValidateNotWhitespace(option, value, out detailedErrorMessage))
                        {
                            return false;
                        }

                        // An empty host is stored as given. ValidateCustomProxy treats it as
                        // absent and falls back to the configured server.
                        _proxyHostOption = value;
                        _customProxyValidationNeeded = true;

                        break;
                    }

                case Arguments.OPTION_BIOSPSWD:
                    {
                        if (!ValidateNotWhitespace(option, value, out detailedErrorMessage))
                        {
                            return false;
                        }

                        break;
                    }

                case Arguments.OPTION_PROXYPASSWORD:
                case Arguments.OPTION_PROXYUSERNAME:
                    {
                        if (!ValidateNotWhitespace(option, value, out detailedErrorMessage))
                        {
                            return false;
                        }

                        _customProxyValidationNeeded = true;

                        break;
                    }

                case Arguments.OPTION_SCHEDULE_ACTION:
                case Arguments.OPTION_SCHEDULE_WEEKLY:
                case Arguments.OPTION_SCHEDULE_MONTHLY:
                case Arguments.OPTION_SCHEDULED_REBOOT:
                case Arguments.OPTION_ENCRYPTEDPASSWORD:
                    {
                        if (!ValidateNonEmpty(option, value, out detailedErrorMessage))
                        {
                            return false;
                        }

                        break;
                    }

                case Arguments.OPTION_ENCRYPTIONKEY:
                    {
                        // empty string is OK since we can internally generate one
                        if(!BlobHelper.ValidateKey(value, out detailedErrorMessage))
                        {
                            return false;
                        }

                        break;
                    }

                case Arguments.OPTION_CATLOC:
                    {
                        // The value is non-null here because cataloglocation requires a value.
                        // Several paths are separated by ';', for example "C:\a.xml;C:\b.xml"
                        // becomes two entries.
                        string[] outputPaths = null;
                        FilePathUtility.PathValidationResult pathValidationResult =
                            config.VerifySourceLocationPaths(value.Split(';'), out outputPaths);

                        if (pathValidationResult != FilePathUtility.PathValidationResult.Success)
                        {
                            detailedErrorMessage = FilePathUtility.GetDetailedErrorMessageForOption(pathValidationResult, option);
                            return false;
                        }
                        break;
                    }

                case Arguments.OPTION_DVRLIBLOC:
                    {
                        FilePathUtility.PathValidationResult pathValidationResult =
                            FilePathUtility.ValidateFilePath(value, out normalizedFilePath, ensureExists: true, requiredExtension: ".cab");
                        if (pathValidationResult != FilePathUtility.PathValidationResult.Success)
                        {
                            detailedErrorMessage = FilePathUtility.GetDetailedErrorMessageForOption(pathValidationResult, option);
                            return false;
                        }
                        break;
                    }

                case Arguments.OPTION_IMPORT:
                    {
                        FilePathUtility.PathValidationResult pathValidationResult =
                            FilePathUtility.ValidateFilePath(value, out normalizedFilePath, ensureExists: true, requiredExtension: ".xml");
                        if (pathValidationResult != FilePathUtility.PathValidationResult.Success)
                        {
                            detailedErrorMessage = FilePathUtility.GetDetailedErrorMessageForOption(pathValidationResult, option);
                            return false;
                        }

                        break;
                    }

                case Arguments.OPTION_OUTPUTLOG:
                    {
                        FilePathUtility.PathValidationResult pathValidationResult =
                            FilePathUtility.ValidateFilePath(value, out normalizedFilePath, ensureExists: false, requiredExtension: ".log");
                        if (pathValidationResult != FilePathUtility.PathValidationResult.Success)
                        {
                            detailedErrorMessage = FilePathUtility.GetDetailedErrorMessageForOption(pathValidationResult, option);
                            return false;
                        }

                        break;
                    }

                // Directory options from here
                case Arguments.OPTION_EXPORT:
                // These options are directories that must already exist. Exceptions raised while
                // checking them are reported through LogException.
                case Arguments.OPTION_OUTPUTPATH:
                case Arguments.OPTION_REPORT:
                case Arguments.OPTION_DOWNLOADLOC:
                    {
                        FilePathUtility.PathValidationResult pathValidationResult =
                            FilePathUtility.ValidateDirectoryPath(value, ref normalizedFilePath, ensureExists: true, exceptionReporter: exc => LogException(exc));

                        if (pathValidationResult != FilePathUtility.PathValidationResult.Success)
                        {
                            detailedErrorMessage = FilePathUtility.GetDetailedErrorMessageForOption(pathValidationResult, option);
                            return false;
                        }

                        break;
                    }

                case Arguments.OPTION_ENCRYPTEDPASSWORDFILE:
                    {
                        FilePathUtility.PathValidationResult pathValidationResult =
                            FilePathUtility.ValidateFilePath(value, out normalizedFilePath, ensureExists: true, requiredExtension: ".txt");
                        if (pathValidationResult != FilePathUtility.PathValidationResult.Success)
                        {
                            detailedErrorMessage = FilePathUtility.GetDetailedErrorMessageForOption(pathValidationResult, option);
                            return false;
                        }
                        break;
                    }

                // The filter results are returned directly, with no detailed message, so the
                // caller logs the generic invalid-value message.
                case Arguments.OPTION_UPDATE_TYPE:
                    return config.VerifyUpdateFilterOptions(Arguments.OPTION_UPDATE_TYPE, value);

                case Arguments.OPTION_UPDATE_SEVERITY:
                    return config.VerifyUpdateFilterOptions(Arguments.OPTION_UPDATE_SEVERITY, value);

                case Arguments.OPTION_UPDATE_DEVICE_CATEGORY:
                    return config.VerifyUpdateFilterOptions(Arguments.OPTION_UPDATE_DEVICE_CATEGORY, value);

                case Arguments.OPTION_PASSWORD:
                    {
                        if (!ValidateNonEmpty(option, value, out detailedErrorMessage))
                        {
                            return false;
                        }
                        // The value is non-null here because ValidateNonEmpty has passed. A
                        // password of 65 characters or more is rejected.
                        if (value.Length > Arguments.MAX_PLAIN_PASSWORD_LENGTH)
                        {
                            detailedErrorMessage = $"The value provided for option '{option}' is longer than {Arguments.MAX_PLAIN_PASSWORD_LENGTH} characters";
                            return false;
                        }
                        break;
                    }

                case Arguments.OPTION_SCHEDULE_AUTO:
                case Arguments.OPTION_SCHEDULE_MANUAL:
                case Arguments.OPTION_SILENT:
                case Arguments.OPTION_RESTOREDEFAULTS:
                    {
                        //Unary options
                        if (value != null)
                        {
                            detailedErrorMessage = $"The option '{option}' does not require a value.";
                            return false;
                        }
                        break;
                    }

                default:
                    if (value == null)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        private static void LogException(Exception exc)
        {
            string exceptionMessage = exc.Message;
            if (string.IsNullOrWhiteSpace(exceptionMessage))
            {
                return;
            }

            CliLog.LogDebug(exc.Message, exc);

            // Only the text before the last line break goes to the info log. "A\r\nB" logs "A",
            // and the full message and exception go to the debug log.
            int lastLineBreakIndex = exceptionMessage.LastIndexOf(Environment.NewLine);
            if (lastLineBreakIndex >= 0)
            {
                exceptionMessage = exceptionMessage.Substring(0, lastLineBreakIndex);
            }

            CliLog.LogInfo(exceptionMessage);
        }

        /// <summary>
        /// Validate enable disable option
        /// </summary>
        /// <param name="option">Option to check for value</param>
        /// <param name="value">Value to verify</param>
        /// <param name="detailedErrorMessage">A detailed message an error has occurred that in invalid for the option.</param>
        /// <returns>True if valid</returns>
        private static bool ValidateEnableDisable(string option, string value, out string detailedErrorMessage)
        {
            detailedErrorMessage = null;
            // A null value fails both comparisons, so a missing value is rejected with the
            // enable/disable message.
            if (!String.Equals(value, Arguments.ENABLE, StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(value, Arguments.DISABLE, StringComparison.InvariantCultureIgnoreCase))
            {
                detailedErrorMessage = $"A value of '{Arguments.ENABLE}' or '{Arguments.DISABLE}' was expected for option '{option}'.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate that the string that is NonEmpty
        /// </summary>
        /// <param name="option">The option the value is associated with.</param>
        /// <param name="value">Value to verify</param>
        /// <param name="detailedErrorMessage">A detailed message an error has occurred that in invalid for the option.</param>
        /// <returns>True if valid</returns>
        private static bool ValidateNonEmpty(string option, string value, out string detailedErrorMessage)
        {
            detailedErrorMessage = null;
            // This rejects null, empty and whitespace-only values.
            if (string.IsNullOrWhiteSpace(value))
            {
                detailedErrorMessage = $"The value provided for option '{option}' may not be empty.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate that the string that is not whitespace
        /// </summary>
        /// <param name="option">The option the value is associated with.</param>
        /// <param name="value">Value to verify</param>
        /// <param name="detailedErrorMessage">A detailed message an error has occurred that in invalid for the option.</param>
        /// <returns>True if valid</returns>
        private static bool ValidateNotWhitespace(string option, string value, out string detailedErrorMessage)
        {
            detailedErrorMessage = null;
            // Null and empty values pass. Only a non-empty value made entirely of whitespace, such
            // as "  ", is rejected.
            if (!string.IsNullOrEmpty(value) && string.IsNullOrWhiteSpace(value))
            {
                detailedErrorMessage = $"The value provided for option '{option}' may not be white space.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate the particular option wit h respect to command
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="opt">Option associated with command</param>
        /// <returns>Returns true if option is valid</returns>
        private static bool IsSupportedOption(CommandInfo command, string opt)
        {
            //Confirm that the command is valid before accessing it
            if (SupportedCommandAndOptions.ContainsKey(command.Command.Substring(1).ToLowerInvariant()))
            {
                //Get list of valid options associated with the command
                List<string> allowedOptions = SupportedCommandAndOptions[command.Command.Substring(1).ToLowerInvariant()];

                //Check if options exist in list of supported options
                if (allowedOptions.Contains(opt.Substring(1).ToLowerInvariant(), StringComparer.InvariantCultureIgnoreCase))
                {
                    // Only these options trigger the combination check. Any one of them present is
                    // enough to check all of the command's options.
                    switch (opt.Substring(1).ToLowerInvariant())
                    {
                        case Arguments.OPTION_SCHEDULE_WEEKLY:
                        case Arguments.OPTION_SCHEDULE_MONTHLY:
                        case Arguments.OPTION_SCHEDULE_AUTO:
                        case Arguments.OPTION_SCHEDULE_MANUAL:
                        case Arguments.OPTION_EXPORT:
                        case Arguments.OPTION_IMPORT:
                        case Arguments.OPTION_LOCK:
                            if (ContainsUnacceptableConfigureOptions(command, allowedOptions, opt.Substring(1).ToLowerInvariant()))
                            {
                                CliLog.LogInfo("Invalid combination of switches provided.");
                                Program.Exit(ReturnCodes.ParseInvalidOptionCombinationError);
                            }
                            break;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Does the command and options contain any options that are exclusive to another option
        /// on the system command list
        /// </summary>
        /// <param name="command">The commandInfo</param>
        /// <param name="supportedCommandoptions">Supported options for the command</param>>
        /// <param name="opt">The option to check if the model is valid</param>
        /// <returns>If there are mutually exclusive options specified then true</returns>
        private static bool ContainsUnacceptableConfigureOptions(CommandInfo command, List<string> supportedCommandoptions, string opt)
        {
            // Extract input options minus the leading '-' (dash) to a normalized name of just the option
            // in standard system definition order
            List<string> inputOptions = command.CommandOption.Keys.Select(i => i.Replace(OPTION_IDENTIFIER, String.Empty)).ToList();

            // If the input options contain a mutually exclusive setting option
            if (inputOptions.Any(inputOpt => MutuallyExclusiveSettingsOptions.Contains<string>(inputOpt, StringComparer.OrdinalIgnoreCase)))
            {
                // If we find that there is more than one mutually exclusive settings option then error
                if (MutuallyExclusiveSettingsOptions.Count(exclusiveOpt => inputOptions.Any(inputOpt => exclusiveOpt.ToLowerInvariant() == inputOpt.ToLowerInvariant())) > 1)
                {
                    return true;
                }

                // If the set of input options common between supported settings only options and
                // supported shared command options contains the option we are looking for then error.
                List<string> settingsOnlyOptions = inputOptions.Except(Arguments.SharedCommandOptions, StringComparer.OrdinalIgnoreCase).ToList();

                return (settingsOnlyOptions.Count > 1) && (settingsOnlyOptions.Contains(opt, StringComparer.OrdinalIgnoreCase));
            }

            // Else is not a setting only option we are looking at

            // If the input options contain a mutually exclusive schedule option
            if (inputOptions.Any(inputOpt => MutuallyExclusiveScheduleOptions.Contains<string>(inputOpt, StringComparer.OrdinalIgnoreCase)) &&
                (MutuallyExclusiveScheduleOptions.Count(exclusiveOpt => inputOptions.Any(inputOpt => exclusiveOpt.ToLowerInvariant() == inputOpt.ToLowerInvariant())) > 1))
            {
                return true; // error
            }

            return false; // no error
        }

        /// <summary>
        /// Validate a matching pattern for particular argument
        /// </summary>
        /// <param name="argText">Command/Option</param>
        /// <param name="regexOption">Regex pattern</param>
        /// <returns></returns>
        public static bool IsValidMatch(String argText, String regexOption)
        {
            // The pattern is compiled and matched ignoring case, so the name comparison does not
            // depend on how it was typed.
            return Regex.IsMatch(argText, regexOption, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        }

        /// <summary>
        /// Validates if custom proxy is enabled correctly or not.
        /// </summary>
        private static bool ValidateCustomProxy()
        {
            // These labels tell the user whether a failing host or port was typed in this run or
            // read from the stored configuration.
            string hostAlias = "specified value";
            string portAlias = "specified value";
            
            // get current config values
            CustomProxyConfiguration config = new CustomProxyConfiguration();
            bool isValidationForConfigOptions = false; // If one of the options had values set in this run instead of using config.

            // A host not given in this run is taken from the stored proxy configuration, and the
            // static field is overwritten with it.
            if (string.IsNullOrEmpty(_proxyHostOption))
            {
                _proxyHostOption = config.Server;
                hostAlias = "configured value";
            }
            else
            {
                isValidationForConfigOptions = true;
            }

            // We need host as its required. If its not specified, we don't need to do anymore validation.
            if (string.IsNullOrEmpty(_proxyHostOption))
            {
                return true;
            }

            if (!_proxyPortOption.HasValue)
            {
                _proxyPortOption = config.Port;
                // A stored port of -1 is treated as not configured, so the message keeps calling
                // it the specified value.
                if (_proxyPortOption.HasValue && (_proxyPortOption != -1))
                {
                    portAlias = "configured value";
                }
            }
            else
            {
                isValidationForConfigOptions = true;
            }

            // use the validated user configuration
            Uri proxyUri = null;
            ProxyUriUtility.ReturnCodes returnCode =
                ProxyUriUtility.MakeProxyUri(_proxyHostOption, _proxyPortOption, exc => CliLog.LogDebug(exc.Message, exc), out proxyUri);

            if (returnCode != ProxyUriUtility.ReturnCodes.Success)
            {
                CliLog.LogDebug($"The custom proxy settings are not valid. Result = {returnCode}");

                string message = null;
                switch (returnCode)
                {
                    case ProxyUriUtility.ReturnCodes.InvalidUriFormat:
                        message = $"The {hostAlias} ({_proxyHostOption}) for option '-{OPTION_PROXYHOST}' is badly formatted.";
                        break;

                    case ProxyUriUtility.ReturnCodes.InvalidUriScheme:
                        message = $"The {hostAlias} ({_proxyHostOption}) for option '-{OPTION_PROXYHOST}' has an invalid scheme.";
                        break;

                    case ProxyUriUtility.ReturnCodes.PortNumberWithPath:
                        message = $"The {portAlias} ({_proxyPortOption}) for option '-{OPTION_PROXYPORT}' conflicts with the {hostAlias} ({_proxyHostOption}) for option '-{OPTION_PROXYHOST}'.";
                        break;

                    case ProxyUriUtility.ReturnCodes.InvalidPortNumber:
                        message = $"The {portAlias} ({_proxyPortOption}) for option '-{OPTION_PROXYPORT}' is out of range.";
                        break;

                    // Success cannot reach this switch because of the enclosing check. It is
                    // listed so that it does not fall to the default message.
                    case ProxyUriUtility.ReturnCodes.Success: // shouldn't happen here
                        break;

                    default:
                        message = "The configured custom proxy options are invalid.";
                        break;
                }

                if(message != null)
                {
                    // The extra line is logged only when both host and port came from the stored
                    // configuration.
                    if (!isValidationForConfigOptions)
                    {
                        CliLog.LogInfo("Unable configure custom proxy settings.");
                    }
                    CliLog.LogInfo(message, true);
                }

                // Any proxy URI failure ends the process, even when no specific message was
                // chosen.
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }

            return true;
        }

        /// <summary>
        /// Checks if help is asked for in commandline arguments.
        /// </summary>
        /// <param name="arguments">
        /// Command line arguments.
        /// </param>
        /// <returns>
        /// True - If help is asked for in one of the command line arguments.
        /// False - Otherwise.
        /// </returns>
        private static bool IsHelpSpecified(string[] arguments)
        {  
            // Run through synonyms on the outside for performance (short list)
            // Cross correlate key cmd as loop inside cmd to parse args in entironty first (short list).
            // The assumption is that any arg (regardless of position matching "/help" or "-help" should be considered
            // "help specified".

            foreach (string synonym in HELP_SYNONYMS)
            {
                foreach (string arg in arguments)
                {
                    // Once an argument without a leading '/' or '-' is reached, the rest of the
                    // arguments are not checked for that synonym. With "/scan value /help", help
                    // is not found. Indexing arg[0] needs non-empty strings, and the
                    // empty-argument check in ParseCommands runs before this method.
                    if(arg[0] != '/' && arg[0] != '-')
                    {
                        break; // for performance, no more checks needed if we are not a command or argument.
                    }

                    if (arg.Substring(1).Equals(synonym, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Non-exposed Members

        public Arguments()
        {
        }

        /// <summary>
        /// Parses and evaluates the commands and options provided by the user
        /// </summary>
        /// <param name="args">Arguments provided by the user in console</param>
        /// <returns>List of commands along with options and option values</returns>
        public static List<CommandInfo> ParseAndEvaluateCommands(string[] args)
        {
            //Parse commands provided by the user
            ParseCommands(args);

            //Evaluate the commands
            ValidateArgs();

            // The static list is returned directly, and the next parse replaces it.
            return _commandsList;
        }
    }
}
