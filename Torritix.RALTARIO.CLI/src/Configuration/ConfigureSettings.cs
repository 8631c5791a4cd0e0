/*
 * Applies command-line options to the program's persisted settings. The constructor binds Settings
 * to the remote settings registry storage. ConfigureCliSettings then drops the silent and
 * outputlog keys, checks each remaining option against its own regex pattern, and passes its value
 * to the matching UpdateConfigureSettings method. It logs each result through CliLog and ends the
 * run through Program.Exit when an option is rejected or anything throws. Reflection helpers map a
 * SettingsModels name to a nested Settings class and write either flag-enum bits or a model's
 * properties into that class's static ConfigValue properties. The ValidateOptions overloads check
 * that strings parse as members of an enum.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.CLI.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torritix.RALTARIO.CLI.Configuration
{
    /// <summary>
    /// Settings Model for the CLI
    /// </summary>
    public class ConfigureSettings
    {

        /// <summary>
        /// Settings Cli Model
        /// </summary>
        public enum SettingsModels
        {
            /// <summary>
            /// GetTypeValue matches these member names with a case-sensitive parse, so a caller of
            /// SetConfigValues must pass a name exactly as written here, such as "ProxySettings".
            /// </summary>
            Unknown,
            Schedule,
            UserConsent,
            BiosSettings,
            ProxySettings,
            UpdateFilter,
            SourceLocationSettings,
            DownloadLocationSettings,
            AdvancedDriverRestoreSettings,
            ProxyPassword,
            ProxyUserName,
            BiosEncryptionKey,
            SuspendBitLocker
        }

        /// <summary>
        /// INVALID_OPTION_PROVIDED is the prefix ConfigureCliSettings prints before the rejected
        /// command.
        /// </summary>
        public const string INVALID_OPTION_PROVIDED = "Invalid option provided";

        public const string INVALID_TIME_OPTION_PROVIDED = "Invalid time option provided";

        public const string INVALID_DAY_OPTION_PROVIDED = "Invalid day option provided";

        public const string INVALID_OPTION_VALUES = "Invalid values provided for option";

        public const string INVALID_FILE_PROVIDED = "Invalid file provided";

        public const string EMPTY_FILE_PROVIDED = "Empty file provided";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureSettings"/> class.
        /// </summary>
        public ConfigureSettings()
        {
            // Settings are bound to the remote settings registry storage, so every instance
            // configures the same store.
            ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(new[] { SettingsStorage.RemoteSettingsRegistryStorage }), true);
        }

        /// <summary>
        /// Configures the Settings of the cli
        /// </summary>
        /// <param name="commandOption">The command option.</param>
        public void ConfigureCliSettings(Dictionary<string, string> commandOption)
        {
            // Any exception from the dispatch is caught below and ends the run with FatalError
            // rather than ParseInvalidOptionsError. This includes an empty key failing
            // Substring(1), a null value being split, or a setter throwing.
            try
            {
                // A null dictionary counts as missing options and exits with
                // ParseInvalidOptionsError.
                if (commandOption != null)
                {

                    //removing silent and outputlog commands from the dictionary as it is already processed.
                    commandOption = commandOption.Where(x => x.Key.Substring(1).ToLower() != "silent".ToLower() && x.Key.Substring(1).ToLower() != "outputlog".ToLower()).ToDictionary(x => x.Key, x => x.Value);

                    // One UpdateConfigureSettings instance is shared by every option handled in
                    // this call.
                    var config = new UpdateConfigureSettings();

                    // Options are applied in dictionary order, one at a time. An invalid option
                    // exits the program, so options already applied before it stay applied.
                    foreach (var command in commandOption.Keys)
                    {
                        var optionVal = commandOption[command];
                        // The key carries a one-character prefix that is dropped here, so
                        // "-proxyhost" gives "proxyhost".
                        var option = command.Substring(1);
                        // Each option is checked against its own pattern before dispatch. The name
                        // is lowercased for the lookup, but the whole command, prefix included, is
                        // matched.
                        var regexService = Arguments.GetOptRegexPattern(option.ToLowerInvariant());
                        // When the command fails its pattern, control goes to the final else and
                        // the run exits as an invalid option.
                        if (Arguments.IsValidMatch(command, regexService))
                        {
                            // Names are compared case-insensitively, so "-ScheduleWeekly" and
                            // "-scheduleweekly" reach the same branch, and the mixed-case literals
                            // below behave the same as lowercase ones.
                            if ("advanceddriverrestore".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // This setter receives the bare option name. The userconsent,
                                // catalogLocation, driverLibraryLocation and autosuspendbitlocker
                                // setters receive the full command, prefix included.
                                config.SetAdvancedDriverRestoreValues(optionVal, option);
                                // The success line is logged only after the setter returns, so a
                                // setter that throws skips it and the catch prints the generic
                                // error instead.
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("scheduleAction".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // SetScheduleAction takes the option name first and the value
                                // second, the reverse of the other two-argument setters here.
                                config.SetScheduleAction(option, optionVal);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("scheduleMonthly".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Values that take lists are comma-separated, except
                                // catalogLocation, which is split on ';'.
                                config.SetScheduleMonthly(optionVal.Split(','));
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("scheduleweekly".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Split keeps empty entries, so "mon," reaches the setter as
                                // ["mon", ""].
                                config.SetScheduleWeekly(optionVal.Split(','));
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("scheduleauto".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // scheduleauto and schedulemanual ignore optionVal, and their
                                // messages omit it.
                                config.SetScheduleAuto();
                                CliLog.LogInfo($"'{command}' setting updated.");

                            }
                            else if ("schedulemanual".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                config.SetScheduleManual();
                                CliLog.LogInfo($"'{command}' setting updated.");
                            }
                            else if ("scheduledReboot".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The reboot value is passed as the raw string, without splitting.
                                config.SetUpdateScheduledReboot(optionVal);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("userconsent".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                config.SetUserConsentValues(optionVal, command);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("locksettings".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // EnableDisableLock receives the raw value together with the bare
                                // option name.
                                config.EnableDisableLock(optionVal, option);
                                CliLog.LogInfo($"'{command}' setting updated with values '{optionVal}'.");
                            }
                            else if ("customproxy".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The customproxy value is split on commas before it is passed on.
                                config.SetCustomProxyFlagValue(optionVal.Split(','));
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("proxyhost".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The setter receives the value exactly as given, whitespace
                                // included. Only the log message treats empty input differently.
                                config.SetCustomProxyHostValue(optionVal);
                                // An empty or whitespace value clears the setting, so the message
                                // says it was cleared rather than showing a blank value.
                                if (!string.IsNullOrWhiteSpace(optionVal))
                                {
                                    CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                                }
                                else
                                {
                                    CliLog.LogInfo($"Cleared the value for '{command}'.");
                                }
                            }
                            else if ("proxyport".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // An empty proxyport value still reaches the setter, as a
                                // one-element array holding "", because Split on "" returns [""].
                                config.SetProxyPortValue(optionVal.Split(','));
                                if (!string.IsNullOrWhiteSpace(optionVal))
                                {
                                    CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                                }
                                else
                                {
                                    CliLog.LogInfo($"Cleared the value for '{command}'.");
                                }
                            }
                            else if ("proxyusername".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The user name is passed unsplit; an empty value logs the cleared
                                // message.
                                config.SetProxyUserName(optionVal);
                                if (!string.IsNullOrWhiteSpace(optionVal))
                                {
                                    CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                                }
                                else
                                {
                                    CliLog.LogInfo($"Cleared the value for '{command}'");
                                }
                            }
                            else if ("proxypassword".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The setter gets the raw password; the branch only chooses which
                                // message is printed.
                                config.SetProxyPassword(optionVal);
                                if (!string.IsNullOrWhiteSpace(optionVal))
                                {
                                    // Password and key values are never written to the log or
                                    // console, only that they changed.
                                    CliLog.LogInfo($"'{command}' setting updated.");
                                }
                                else
                                {
                                    CliLog.LogInfo($"Cleared the value for '{command}'.");
                                }
                            }
                            else if ("biospassword".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // BIOS password handling mirrors proxypassword: the value is
                                // passed through and never echoed.
                                config.SetBiosPassword(optionVal);
                                if (!string.IsNullOrWhiteSpace(optionVal))
                                {
                                    CliLog.LogInfo($"'{command}' setting updated.");
                                }
                                else
                                {
                                    CliLog.LogInfo($"Cleared the value for '{command}'.");
                                }
                            }
                            else if ("catalogLocation".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // For example, "a;b" becomes ["a", "b"], and the full command is
                                // passed along with the list.
                                config.SetSourceLocation(optionVal.Split(';'), command);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("driverLibraryLocation".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The path is passed unsplit, with the full command.
                                config.SetAdvancedDriverRestoreLocation(optionVal, command);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("exportsettings".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The success message names the target path exactly as it was
                                // given.
                                config.ExportSettings(optionVal);
                                CliLog.LogInfo($"Successfully exported settings to '{optionVal}'.");
                            }
                            else if ("importsettings".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The import runs inside the same loop, so options later in the
                                // dictionary are applied after the imported values.
                                config.ImportSettings(optionVal);
                                CliLog.LogInfo($"Successfully imported settings from '{optionVal}'.");
                            }
                            else if ("outputlog".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                  // do nothing
                            }
                            else if ("downloadlocation".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Unlike the other messages, this one does not quote the value.
                                config.ConfigureDownloadLocation(optionVal);
                                CliLog.LogInfo($"'{command}' setting updated with value {optionVal}");
                            }
                            else if ("updatetype".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The update type, severity and device category filters each take
                                // a comma-separated list.
                                config.SetUpdateTypesValues(optionVal.Split(','));
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("updateseverity".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                config.SetSeverityValues(optionVal.Split(','));
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("updatedevicecategory".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                config.SetDeviceCategoryValues(optionVal.Split(','));
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("encryptedpassword".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Encrypted password handling follows the proxypassword pattern:
                                // the value is not echoed and an empty value logs as cleared.
                                config.SetEncryptedPassword(optionVal);
                                if (!string.IsNullOrWhiteSpace(optionVal))
                                {
                                    CliLog.LogInfo($"'{command}' setting updated.");
                                }
                                else
                                {
                                    CliLog.LogInfo($"Cleared the value for '{command}'.");
                                }
                            }
                            else if ("encryptionkey".Equals(option,StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The key is never echoed, and this branch reports "updated" even
                                // for an empty value.
                                config.SetEncryptionKey(optionVal);
                                CliLog.LogInfo($"'{command}' setting updated.");
                            }
                            else if ("encryptedpasswordfile".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The password file path, unlike the secrets, is echoed in the
                                // message.
                                config.SetEncryptedPasswordFile(optionVal);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("proxyauthentication".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The authentication value is passed unsplit.
                                config.SetProxyAuthenticationValue(optionVal);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else if ("restoredefaults".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // restoredefaults ignores optionVal.
                                config.RestoreDefaultSettings();
                                CliLog.LogInfo("Restored settings to program defaults.");
                            }
                            else if ("autosuspendbitlocker".Equals(option, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The full command is passed so the setter receives the option as
                                // typed.
                                config.SetAutoSuspendBitLockerValue(optionVal, command);
                                CliLog.LogInfo($"'{command}' setting updated with value '{optionVal}'.");
                            }
                            else
                            {
                                // A name that passes its regex pattern but has no branch above is
                                // also rejected here.
                                CliLog.LogInfo($"{ConfigureSettings.INVALID_OPTION_PROVIDED}" + $":" + $" '{command}'.", true);
                                Program.Exit(ReturnCodes.ParseInvalidOptionsError);
                            }
                        }
                        else
                        {
                            // Passing true as isErrorMessage prints this line even in silent mode.
                            CliLog.LogInfo($"{ConfigureSettings.INVALID_OPTION_PROVIDED}" + $":" + $" '{command}'.", true);
                            Program.Exit(ReturnCodes.ParseInvalidOptionsError);
                        }
                    }
                }
                else
                {
                    CliLog.LogInfo("Command line options are missing or invalid.", true);
                    Program.Exit(ReturnCodes.ParseInvalidOptionsError);
                }
            }
            catch (Exception ex)
            {
                // The exception goes only to LogDebug. The console line below is printed without
                // ex.Message because no exception is passed to LogInfo.
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo("An error occurred while executing the provided CLI command.", true);
                // FatalError separates an unexpected failure from a rejected option, which uses
                // ParseInvalidOptionsError.
                Program.Exit(ReturnCodes.FatalError);
            }
        }

        /// <summary>
        /// Sets every boolean-like ConfigValue property whose name matches a member of T
        /// (case-insensitive) to true when that flag is set in enumTypeFlagValues, and to false
        /// otherwise. Properties with no matching member are left alone.
        /// </summary>
        public void SetConfigValues<T>(Enum enumTypeFlagValues, string optionCommand) where T : struct
        {

            // The list is empty when optionCommand names no mapped SettingsModels member, and then
            // nothing is changed.
            var configProperties = GetPropertyInfo(optionCommand);
            T enumType = default(T);
            // For example, with flags Mon=1, Tue=2, Wed=4 and enumTypeFlagValues equal to 5
            // (Mon|Wed), properties named Mon and Wed become true and Tue becomes false.
            foreach (var configProperty in configProperties)
            {
                // Property names are matched against T's members ignoring case, so a property
                // named Weekly matches a member WEEKLY.
                if (Enum.TryParse<T>(configProperty.Name, true, out enumType))
                {
                    var returnType = configProperty.PropertyType;
                    if (returnType.IsGenericType
                        && returnType.GetGenericTypeDefinition() == typeof(ConfigValue<>)
                        && returnType.GenericTypeArguments.Length == 1)
                    {
                        // The cast through object is needed to turn generic T into Enum for
                        // HasFlag; T must be the same enum type as enumTypeFlagValues or HasFlag
                        // throws.
                        if (enumTypeFlagValues.HasFlag((Enum)(object)enumType))
                        {
                            // The static properties are set with a null target. FromSimple wraps
                            // true in the ConfigValue's own type argument.
                            configProperty.SetValue(null, ConfigValueConvert.FromSimple(configProperty.PropertyType.GenericTypeArguments[0], true));
                        }
                        else
                        {
                            configProperty.SetValue(null, ConfigValueConvert.FromSimple(configProperty.PropertyType.GenericTypeArguments[0], false));
                        }

                    }
                    else
                    {
                        // A matched property that is not ConfigValue<X> aborts the whole update,
                        // leaving properties already set before it changed.
                        var ex = new Exception("Property is not generic type or it may not be type of ConfigValue");
                        // The message is logged before the throw; when called from
                        // ConfigureCliSettings, the exception lands in its catch and exits with
                        // FatalError.
                        CliLog.LogDebug(ex.Message);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the public static properties of the settings type, plus those of its direct
        /// nested types, one level only. Returns an empty list when the option maps to no type.
        /// </summary>
        private List<PropertyInfo> GetPropertyInfo(string optionCommand)
        {
            // The list starts empty so that an unmapped option returns an empty list, not null.
            List<PropertyInfo> list = new List<PropertyInfo>();
            var typeValue = GetTypeValue(optionCommand);
            if (typeValue != null)
            {
                // Only public static properties are taken; instance properties of the settings
                // class are ignored.
                list = typeValue.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).ToList();
                // GetNestedTypes with no flags returns only public nested types.
                var nestedTypes = typeValue.GetNestedTypes();

                foreach (var item in nestedTypes)
                {
                    var configProperties = item.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).ToList();
                    foreach (var configProperty in configProperties)
                    {
                        // Nested properties are appended after the outer ones, so callers see the
                        // outer type's properties first.
                        list.Add(configProperty);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// For example, ConfigureSettingsModel with "DownloadLocationSettings" resolves to
        /// Settings.General, and DownloadPath and CatalogsPath are compared with the properties of
        /// the same names there.
        /// </summary>
        public void SetConfigValues(object configurationModel, string optionCommand)
        {
            var configProperties = GetPropertyInfo(optionCommand);
            CompareAndSetValues(configurationModel, configProperties);

        }

        /// <summary>
        /// Copies a model property into its setting only when the model has a property of the same
        /// name and the string forms differ. A null model value compares as "".
        /// </summary>
        private void CompareAndSetValues(object configurationModel, List<PropertyInfo> configProperties)
        {
            foreach (var configProperty in configProperties)
            {
                // GetProperty matches the exact, case-sensitive public property name on the model.
                // Settings properties with no counterpart are skipped.
                var property = configurationModel.GetType().GetProperty(configProperty.Name);
                if (property != null)
                {
                    // The model's value is read first, then the current static setting, so the two
                    // can be compared as strings.
                    var modalValue = property.GetValue(configurationModel);
                    var tempValue = configProperty.GetValue(null);
                    // String arrays are always written, because ToString on an array gives only
                    // the type name and cannot show that the contents changed. tempValue must be
                    // non-null or this throws.
                    if (!((modalValue == null ? "" : modalValue.ToString()).Equals(tempValue.ToString())) || modalValue is string[])
                    {
                        // FromSimple is given the model property's type here, not the
                        // ConfigValue's type argument as in the flag overload.
                        configProperty.SetValue(null, ConfigValueConvert.FromSimple(property.PropertyType, modalValue));
                    }
                }
            }
        }

        private Type GetTypeValue(string optionType)
        {
            // returnType stays null unless a case below assigns it.
            Type returnType = null;
            // The parse is case-sensitive and its result is ignored. A name that fails to parse
            // yields Unknown (0) and so maps to no type.
            Enum.TryParse<ConfigureSettings.SettingsModels>(optionType, out SettingsModels type);
            // Each mapped member picks the nested Settings class whose static properties
            // GetPropertyInfo will collect.
            switch (type)
            {
                // Several models share one settings class. For example, proxy user name and
                // password both live under the custom proxy settings.
                case SettingsModels.ProxySettings:
                case SettingsModels.ProxyPassword:
                case SettingsModels.ProxyUserName:
                    returnType = typeof(Settings.General.CustomProxySettings);
                    break;
                // Advanced driver restore settings have their own nested class.
                case SettingsModels.AdvancedDriverRestoreSettings:
                    returnType = typeof(Settings.AdvancedDriverRestore);
                    break;
                // These six models all resolve to Settings.General, so their properties are drawn
                // from one shared class.
                case SettingsModels.UserConsent:
                case SettingsModels.BiosSettings:
                case SettingsModels.SourceLocationSettings:
                case SettingsModels.DownloadLocationSettings:
                case SettingsModels.BiosEncryptionKey:
                case SettingsModels.SuspendBitLocker:
                    returnType = typeof(Settings.General);
                    break;
                // The update filter and schedule models each map one-to-one to a class of the same
                // name.
                case SettingsModels.UpdateFilter:
                    returnType = typeof(Settings.UpdateFilter);
                    break;
                case SettingsModels.Schedule:
                    returnType = typeof(Settings.Schedule);
                    break;
                case SettingsModels.Unknown:
                    returnType = null;
                    break;
                // A numeric string parses to the member with that value: "4" gives ProxySettings,
                // while "99" parses but matches no case and lands here.
                default:
                    returnType = null;
                    break;
            }
            // A null result makes GetPropertyInfo return an empty list.
            return returnType;
        }

        /// <summary>
        /// The method validating the enum from string options. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool ValidateOptions<T>(string[] options) where T : struct
        {
            T enumType = default(T);

            // A null array throws here. An empty array skips the loop and returns true.
            foreach (string option in options)
            {
                // Whitespace-only entries are treated like blank ones.
                if (!string.IsNullOrWhiteSpace(option))
                {
                    // Only the first letter is uppercased and the rest lowercased, so "WEEKLY"
                    // becomes "Weekly". Members with inner capitals, such as "ProxySettings",
                    // therefore fail to match. Numeric strings parse successfully.
                    if (!Enum.TryParse<T>((char.ToUpper(option[0]) + option.Substring(1).ToLower()), out enumType))
                    {
                        // The method returns at the first entry that fails, so later entries are
                        // not checked.
                        return false;
                    }
                }
                else
                {
                    // A blank entry, such as one produced by a trailing comma, makes the whole
                    // list invalid.
                    return false;
                }
            }
            // Reached only when every entry parsed, such as ["Weekly", "monthly"] for an enum with
            // Weekly and Monthly.
            return true;
        }

        /// <summary>
        /// Case-insensitive check of a single value. Numeric strings also parse successfully here.
        /// </summary>
        public bool ValidateOptions<T>(string options) where T : struct
        {
            // Unlike the array overload, inner capitals are no problem here, so "proxysettings"
            // matches ProxySettings. Null, empty or whitespace input returns false.
            T enumType = default(T);
            return Enum.TryParse<T>(options, true, out enumType);
        }
    }
}
