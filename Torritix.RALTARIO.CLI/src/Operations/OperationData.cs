/*
 * Turns command-line options from a CommandInfo into the values that update operations need:
 * catalog and driver library URIs, reboot and BitLocker flags, a report path, BIOS password data
 * and a filter expression over software components. Each getter finds its option by dropping the
 * key's first character and comparing the rest without regard to case, so "-Reboot" and "/reboot"
 * both match "reboot". Bad input is mostly logged and passed to Program.Exit with its own return
 * code. GetBIOSPasswordInfo calls GetBlobFromFile for the file form of the password.
 * GetFilterCriteria calls GetFilterExpressionCliOptions once per filter option, joining options
 * with And and the values within one option with Or.
 */
namespace Torritix.RALTARIO.CLI.Operations
{
    using Torritix.App.Core.UpdateFilters;
    using Torritix.App.Core.Utilities;
    using Torritix.Obviria.Configuration;
    using Torritix.Obviria.FrameworkCore;
    using Torritix.Obviria.UpdateClient;
    using Torritix.Obviria.UserSettings.Configuration;
    using Torritix.RALTARIO.CLI.Log;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Linq.Expressions;
    using Torritix.Obviria.Update;
    using System.IO;
    using ExpressionOperator = Torritix.Obviria.FrameworkCore.ObjectExtension.ExpressionOperator;

    /// <summary>
    /// Operation Data
    /// </summary>
    public class OperationData
    {
        /// <summary>
        /// Get Catalog URI
        /// </summary>
        /// <param name="cmd">Command Info</param>
        /// <returns>Value</returns>
        public static Uri GetCatalogLocationValue(CommandInfo cmd)
        {
            // Stays null when there are no options or no cataloglocation option, so a null return
            // means no catalog was given.
            Uri catalogLocation = null;
            if (cmd.CommandOption != null)
            {
                // FirstOrDefault over key/value pairs yields a default pair when nothing matches,
                // and its Value is null. That null is how an absent option is detected below.
                var optionvalue = cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).ToLower() == "cataloglocation".ToLower()).Value;

                if (optionvalue != null)
                {
                    String validFile = null;
                    // VerifySourcePath returns the path to use through validFile, and the Uri is
                    // built from that value rather than from the raw option text.
                    FilePathUtility.PathValidationResult result = UpdateConfigureSettings.VerifySourcePath(optionvalue, out validFile);
                    if (result != FilePathUtility.PathValidationResult.Success)
                    {
                        CliLog.LogInfo(string.Format("Invalid catalog path provided: '{0}'.", optionvalue), true, true);
                        Program.Exit(ReturnCodes.ParseInvalidCatalogError);
                    }
                    ////validates the location by creating instance of Uri class.
                    try
                    {
                        // The Uri constructor throws for a string it cannot parse, and the catch
                        // maps that to the same return code as a failed path check.
                        catalogLocation = new Uri(validFile);
                    }
                    catch (Exception ex)
                    {
                        CliLog.LogDebug(string.Format("Invalid path found '{0}'.", optionvalue), ex);
                        CliLog.LogInfo(string.Format("Invalid catalog path provided: '{0}'.", optionvalue), true, true);
                        Program.Exit(ReturnCodes.ParseInvalidCatalogError);
                    }
                }
            }

            return catalogLocation;
        }

        /// <summary>
        /// Get the Driver Cab URI.  This is required when executing a tertiary operation command
        /// </summary>
        /// <param name="cmd">Command Info</param>
        /// <returns>Value</returns>
        public static Uri GetDriverLibraryLocationValue(CommandInfo cmd)
        {
            Uri driverLibraryPath = null;

            // First try to get the driver cabinet file path from the invocation options
            if (cmd.CommandOption != null)
            {
                // Unlike the other getters, this lookup uses a current-culture, case-insensitive
                // Equals instead of lowering both strings.
                var driverLibraryOption = cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).Equals("driverlibrarylocation", StringComparison.CurrentCultureIgnoreCase));

                // The whole pair is compared with default(KeyValuePair) to tell whether the option
                // was found at all, before its value is read.
                if (!driverLibraryOption.Equals(default(KeyValuePair<string, string>)))
                {
                    string optionValue = driverLibraryOption.Value;
                    String validFile = null;

                    // The user entered multiple values separated by ';'.
                    if (optionValue.Split(';').Count() > 1)
                    {
                        // For example, "a.cab;b.cab" splits into two parts and is rejected with
                        // its own return code before any path validation runs.
                        CliLog.LogInfo(string.Format("Multiple system CAB paths provided: '{0}'.", optionValue), true, true);
                        Program.Exit(ReturnCodes.DriverInstallMultipleCatalogPathError);
                    }

                    // Perform path validation
                    FilePathUtility.PathValidationResult result = FilePathUtility.ValidateFilePath(optionValue, out validFile, true, ".cab");

                    // Check validation result
                    if (result != FilePathUtility.PathValidationResult.Success)
                    {
                        // ValidateFilePath was given ".cab" as the required extension. The message
                        // shown to the user is built from the specific validation result and the
                        // option name.
                        CliLog.LogDebug(string.Format("Invalid system driverCab path provided: '{0}'.", optionValue));
                        CliLog.LogInfo(FilePathUtility.GetDetailedErrorMessageForOption(result, "driverlibrarylocation"), false, true);
                        Program.Exit(ReturnCodes.DriverInstallDriverCabPathValidationError);
                    }
                    // validates the location by creating instance of Uri class.
                    else
                    {
                        try
                        {
                            // validFile is the path that ValidateFilePath returned, not the raw
                            // option text.
                            driverLibraryPath = new Uri(validFile);
                        }
                        catch (Exception ex)
                        {
                            CliLog.LogDebug(string.Format("An error has occurred applying the driver cabinet file '{0}'.", optionValue), ex);
                            CliLog.LogInfo(string.Format("Invalid system CAB path provided: '{0}'.", optionValue), true, true);
                            Program.Exit(ReturnCodes.DriverInstallDriverCabPathValidationError);
                        }
                    }
                }
            }

            // If the driver cab path wasn't specified by the user, check the UserSettings to see if it is set.
            if (driverLibraryPath == null)
            {
                // Only reached when the options gave no usable path, so a valid command-line value
                // always takes precedence over the stored CabPath setting.
                ConfigValue<string> currentConfig = Settings.AdvancedDriverRestore.CabPath;
                if (!string.IsNullOrEmpty(currentConfig))
                {
                    // This Uri construction has no try/catch, so a stored value that cannot be
                    // parsed throws out of this method to the caller.
                    driverLibraryPath = new Uri(currentConfig);
                }
            }

            return driverLibraryPath;
        }

        /// <summary>
        /// Get Reboot Consent Value
        /// </summary>
        /// <param name="cmd">Command Info</param>
        /// <returns>Value</returns>
        public static bool GetRebootConsentValue(CommandInfo cmd)
        {
            if (cmd.CommandOption != null)
            {
                // The reboot option has no stored-setting fallback. Absence, or any value that
                // IsValidMatch does not accept as "enable", returns false.
                var optionvalue = cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).ToLower() == "reboot".ToLower()).Value;

                if (optionvalue != null)
                {
                    if (Arguments.IsValidMatch(optionvalue, "enable"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get Report Storage Path
        /// </summary>
        /// <param name="cmd">Command Info</param>
        /// <returns>Value</returns>
        public static string GetReportPathValue(CommandInfo cmd)
        {
            if (cmd.CommandOption != null)
            {
                // Any and then FirstOrDefault run the same invariant-culture test, so the value
                // returned belongs to the first matching key. It is returned as given, without
                // path validation.
                if (cmd.CommandOption.Any(x => x.Key.Substring(1).Equals("report", StringComparison.InvariantCultureIgnoreCase)))
                {
                    return cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).Equals("report", StringComparison.InvariantCultureIgnoreCase)).Value;
                }
            }

            // An empty string, not null, means no report path was requested.
            return string.Empty;
        }

        /// <summary>
        /// Get Auto Suspend BitLocker Value
        /// </summary>
        /// <param name="cmd">Command Info</param>
        /// <returns>Value</returns>
        public static bool GetAutoSuspendBitLockerValue(CommandInfo cmd)
        {
            if (cmd.CommandOption != null)
            {
                // When the option is present, its value alone decides the result: "enable" gives
                // true and anything else gives false, even if the setting is on.
                var optionvalue = cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).ToLower() == "autosuspendbitlocker".ToLower()).Value;

                if (optionvalue != null)
                {
                    return Arguments.IsValidMatch(optionvalue, "enable");
                }
            }

            // Without the option, the stored General.SuspendBitLocker setting is used.
            return Settings.General.SuspendBitLocker;
        }

        /// <summary>
        /// Get BIOS Password
        /// </summary>
        /// <param name="cmd">Command Info</param>
        /// <param name="biosPasswordBlob">Blob</param>
        /// <param name="encryptionKey">Key</param>
        public static void GetBIOSPasswordInfo(CommandInfo cmd, out string biosPasswordBlob, out string encryptionKey)
        {
            // Both outputs start empty, so every return path leaves them assigned. A pair of empty
            // strings means no BIOS password was supplied.
            biosPasswordBlob = string.Empty;
            encryptionKey = string.Empty;

            if (cmd.CommandOption != null)
            {
                biosPasswordBlob = string.Empty;
                encryptionKey = string.Empty;
                // Three presence flags drive the checks below. Only the presence of each key is
                // recorded here, not its value.
                bool isEncryptionKey = cmd.CommandOption.Any(item => item.Key.Substring(1).ToLower().Equals("encryptionkey".ToLower()));
                bool isEncryptedPassword = cmd.CommandOption.Any(item => item.Key.Substring(1).ToLower().Equals("encryptedpassword".ToLower()));
                bool isEncryptedPasswordFile = cmd.CommandOption.Any(item => item.Key.Substring(1).ToLower().Equals("encryptedpasswordfile".ToLower()));

                // None of the three options is present, so the method returns with empty outputs
                // and does no validation.
                if (isEncryptedPasswordFile == false && isEncryptedPassword == false && isEncryptionKey == false)
                {
                    return;
                }

                // A valid set needs the key plus at least one password source. The
                // non-short-circuit | gives the same result as || for plain bools. Any other mix,
                // such as a key alone or a password without a key, goes to the else branch.
                if (isEncryptionKey && (isEncryptedPassword | isEncryptedPasswordFile))
                {
                    // Supplying both an inline password and a password file is rejected as
                    // ambiguous.
                    if (isEncryptedPassword && isEncryptedPasswordFile)
                    {
                        CliLog.LogInfo("Please provide: -encryptedPassword or -encryptedPasswordFile.", true, true);
                        Program.Exit(ReturnCodes.ParseInvalidOptionsError);
                    }

                    encryptionKey = cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).ToLower() == "encryptionkey".ToLower()).Value;
                    string message;
                    // ValidateKey explains its rejection through message, and that text is shown
                    // to the user as is.
                    if (BlobHelper.ValidateKey(encryptionKey, out message) == false)
                    {
                        CliLog.LogInfo(message, true, true);
                        Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                    }

                    if (isEncryptedPassword)
                    {
                        biosPasswordBlob = cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).ToLower() == "encryptedpassword".ToLower()).Value;
                    }

                    if (isEncryptedPasswordFile)
                    {
                        // The file's path is checked and read by GetBlobFromFile, which requires a
                        // .txt file and rejects an empty one.
                        biosPasswordBlob = GetBlobFromFile(cmd.CommandOption.FirstOrDefault(x => x.Key.Substring(1).ToLower() == "encryptedpasswordfile".ToLower()).Value);
                    }

                    try
                    {
                        // The blob is decoded here only as a check. The decoded text is discarded,
                        // and the caller receives the still-encoded blob together with the key. A
                        // null or empty decode result counts as undecodable.
                        if (string.IsNullOrEmpty(BlobHelper.ConvertBlob(biosPasswordBlob, encryptionKey)))
                        {
                            CliLog.LogInfo("The encrypted password provided cannot be decoded.", true, true);
                            Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                        }
                    }
                    catch (DataMisMatchException exception)
                    {
                        // Each known decoding failure type maps to its own return code, so scripts
                        // can tell a data mismatch from expiry or a cryptographic error.
                        CliLog.LogInfo(exception.Message, true, true);
                        Program.Exit(ReturnCodes.EncryptionDataMisMatchError);
                    }
                    catch (DataExpiredException exception)
                    {
                        CliLog.LogInfo(exception.Message, true, true);
                        Program.Exit(ReturnCodes.EncryptionDateExpiredError);
                    }
                    catch (CryptographicException exception)
                    {
                        CliLog.LogInfo(exception.Message, true, true);
                        Program.Exit(ReturnCodes.EncryptionCryptographicException);
                    }
                    catch (Exception)
                    {
                        // Any other exception is rethrown unchanged, with its original stack, to
                        // the caller.
                        throw;
                    }
                }
                else
                {
                    // Reached when at least one of the three options is present but the set is
                    // incomplete, for example -encryptionKey without any password source.
                    CliLog.LogInfo("Invalid option provided.", true, true);
                    Program.Exit(ReturnCodes.ParseRequiredOptionsNotProvidedError);
                }
            }
        }

        /// <summary>
        /// Get Blob Value
        /// </summary>
        /// <param name="passwordFile">Password File</param>
        /// <returns>Value</returns>
        private static string GetBlobFromFile(string passwordFile)
        {
            ////Checks the validation of the path provided
            string path = null;
            // The password file must have a .txt extension. The validated path returned in path is
            // the one that is read.
            FilePathUtility.PathValidationResult result = FilePathUtility.ValidateFilePath(passwordFile, out path, true, ".txt");
            if (result == FilePathUtility.PathValidationResult.Success)
            {
                // The whole file is read as UTF-8 text with no trimming, so a trailing newline
                // becomes part of the blob.
                string blob = File.ReadAllText(path, System.Text.Encoding.UTF8);

                // Only a null or empty result is rejected here, so a file holding only whitespace
                // passes this check.
                if (!string.IsNullOrEmpty(blob))
                {
                    return blob;
                }

                CliLog.LogInfo(string.Format("{0}: '{1}'.", "Empty file provided", passwordFile), true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
            else
            {
                CliLog.LogDebug(string.Format("{0}: '{1}'.", "Invalid file provided", passwordFile));
                // The user sees a detailed message built from the validation result and the option
                // name. The raw file name goes only to the debug log.
                CliLog.LogInfo(FilePathUtility.GetDetailedErrorMessageForOption(result, "encryptedpasswordfile"), false, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }

            // Reached only after one of the Program.Exit calls above; it yields an empty blob.
            return string.Empty;
        }

        /// <summary>
        /// Gets the filter criterion specified by end-user from the CLI.
        /// </summary>
        /// <param name="cmd">The command provided by the user.</param>
        /// <returns>Filter predicates.</returns>
        public static Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria(CommandInfo cmd)
        {
            // A null filter marks that nothing has been built yet. Each branch below checks for it
            // before choosing between starting a filter and combining with one.
            Expression<Predicate<SoftwareComponentFilter>> filter = null;
            var commandLineOptions = cmd.CommandOption;
            try
            {
                ////Process the filters passed by the user on command line.
                if (commandLineOptions != null)
                {
                    // Keys are processed in the collection's enumeration order. This matters
                    // because the non-filter branch adds the stored default only when no filter
                    // exists yet.
                    foreach (string option in commandLineOptions.Keys)
                    {
                        string value = commandLineOptions[option];
                        // The key is lowered with invariant rules, and the comparisons below also
                        // ignore case.
                        string optionwithoutprefix = option.Substring(1).ToLowerInvariant();
                        if (optionwithoutprefix.Equals("updateseverity", StringComparison.InvariantCultureIgnoreCase) ||
                            optionwithoutprefix.Equals("updatetype", StringComparison.InvariantCultureIgnoreCase) ||
                            optionwithoutprefix.Equals("updatedevicecategory", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Example: -updateType=bios,driver -updateSeverity=critical gives
                            // (Bios Or Driver) And Critical. Values are split on commas without
                            // trimming, so "bios, driver" leaves " driver", which matches nothing.
                            // If the first filter option matches no values, filter stays null and
                            // the next filter option starts afresh.
                            filter = filter == null ? GetFilterExpressionCliOptions(optionwithoutprefix, value.Split(',')) : ExpressionOperator.And(filter, GetFilterExpressionCliOptions(optionwithoutprefix, value.Split(',')));
                        }
                        else
                        {
                            // Any option other than the three filter options starts from the
                            // stored default filter when no filter was built yet; a filter option
                            // seen after it is And-ed onto the default, one seen before it is kept.
                            filter = filter ?? UpdateFilters.GetFilterExpression();
                        }
                    }
                }
                else
                {
                    // With no options at all, the stored default filter from UpdateFilters is used
                    // as it is.
                    filter = UpdateFilters.GetFilterExpression();
                }

                ////exit if no filter criteria were applied
                if (filter == null)
                {
                    // filter is still null here when only filter options were given and none of
                    // their values matched, or when the stored default itself is null.
                    CliLog.LogInfo("At least one update filter must be specified before running this operation.", true, true);
                    Program.Exit(ReturnCodes.NoFiltersAppliedError);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged for debugging and then rethrown with its original stack,
                // so callers still see the exception.
                CliLog.LogDebug("Unable to process input filters provided", ex);
                throw;
            }

            return filter;
        }

        /// <summary>
        /// Gets the filter criteria for the given option in cli with the respective value in cli options.
        /// </summary>
        /// <param name="option">The option specified by end user.</param>
        /// <param name="values">The values for the option separated by comma ',' e.g -updateSeverity=critical,optional.</param>
        /// <returns>The constructed predictor.</returns>
        private static Expression<Predicate<SoftwareComponentFilter>> GetFilterExpressionCliOptions(string option, string[] values)
        {
            // Returns null when values is null or when no value is recognised. Unknown values are
            // skipped silently.
            Expression<Predicate<SoftwareComponentFilter>> filter = null;

            if (values != null)
            {
                // Each recognised value is joined to the filter with Or, so a component passes if
                // it matches any one listed value.
                foreach (string val in values)
                {
                    // Values are matched against the enum names, ignoring case, and the checks are
                    // not tied to the option. For example, -updateSeverity=bios still adds the
                    // Bios component-type filter.
                    if (val.Equals(UpdateConfigureSettings.Severity.Critical.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.CriticalCriticality : ExpressionOperator.Or(filter, Filters.CriticalCriticality);
                    }
                    else if (val.Equals(UpdateConfigureSettings.Severity.Optional.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.OptionalCriticality : ExpressionOperator.Or(filter, Filters.OptionalCriticality);
                    }
                    else if (val.Equals(UpdateConfigureSettings.Severity.Recommended.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.RecommendedCriticality : ExpressionOperator.Or(filter, Filters.RecommendedCriticality);
                    }
                    else if (val.Equals(UpdateConfigureSettings.UpdateTypes.Application.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.AppComponentType : ExpressionOperator.Or(filter, Filters.AppComponentType);
                    }
                    else if (val.Equals(UpdateConfigureSettings.UpdateTypes.Bios.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.BiosComponentType : ExpressionOperator.Or(filter, Filters.BiosComponentType);
                    }
                    else if (val.Equals(UpdateConfigureSettings.UpdateTypes.Driver.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.DriverComponentType : ExpressionOperator.Or(filter, Filters.DriverComponentType);
                    }
                    else if (val.Equals(UpdateConfigureSettings.UpdateTypes.Firmware.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.FirmwareComponentType : ExpressionOperator.Or(filter, Filters.FirmwareComponentType);
                    }
                    else if (val.Equals(UpdateConfigureSettings.UpdateTypes.Others.ToString(), StringComparison.InvariantCultureIgnoreCase) && "updatetype".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.OtherComponentTypes : ExpressionOperator.Or(filter, Filters.OtherComponentTypes);
                    }
                    else if (val.Equals(UpdateConfigureSettings.UpdateTypes.Utility.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.UtilityComponentType : ExpressionOperator.Or(filter, Filters.UtilityComponentType);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Audio.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.AudioCategory : ExpressionOperator.Or(filter, Filters.AudioCategory);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Chipset.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.ChipSetCategory : ExpressionOperator.Or(filter, Filters.ChipSetCategory);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Input.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.InputCategory : ExpressionOperator.Or(filter, Filters.InputCategory);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Network.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.NetworkCategory : ExpressionOperator.Or(filter, Filters.NetworkCategory);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Storage.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.StorageCategory : ExpressionOperator.Or(filter, Filters.StorageCategory);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Others.ToString(), StringComparison.InvariantCultureIgnoreCase) && "updatedevicecategory".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Reached for "others" only under updatedevicecategory, because the
                        // update-type Others branch above requires the updatetype option.
                        filter = filter == null ? Filters.OtherCategories : ExpressionOperator.Or(filter, Filters.OtherCategories);
                    }
                    else if (val.Equals(UpdateConfigureSettings.DeviceCategory.Video.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filter = filter == null ? Filters.VideoCategory : ExpressionOperator.Or(filter, Filters.VideoCategory);
                    }
                }
            }

            // Returns the Or-combination of all recognised values, or null when none matched.
            // GetFilterCriteria then joins this result with its other options using And.
            return filter;
        }
    }
}
