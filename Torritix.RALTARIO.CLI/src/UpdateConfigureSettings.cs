/*
 * Turns command-line option values into stored update settings. Each public setter parses or
 * checks its string input, fills a configuration object and passes it with a section key to
 * ConfigureSettings.SetConfigValues; most setters that reject input log through CliLog and call
 * Program.Exit with a return code. The schedule setters also register a monthly, weekly or
 * every-N-days event with a scheduler opened from ServiceCfg's storage path. Filter options are
 * checked as comma-separated names and folded into bit flags by private helpers that map each
 * parsed enum member to its matching Values flag. Most setters build a new object per call, but
 * three models live as long as the instance, so fields set by one call are still present when a
 * later call saves the same object.
 */
using Torritix.App.Core.Configuration;
using Torritix.App.Core.Utilities;
using Torritix.RALTARIO.CLI.Configuration;
using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.CLI.Log;
using System.IO;
using System.Linq;
using System.Text;

namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// This class is used to configure the Torritix Command Update.
    /// </summary>
    public class UpdateConfigureSettings
    {
        #region Update configuration

        /// <summary>
        /// UpdateFilter constant.
        /// </summary>
        public const string UPDATEFILTER = "UpdateFilter";

        /// <summary>
        /// ProxySettings constant.
        /// </summary>
        public const string PROXYSETTINGS = "ProxySettings";

        /// <summary>
        /// ProxyPassword constant.
        /// </summary>
        public const string PROXYPASSWORD = "ProxyPassword";

        /// <summary>
        /// Schedule constant.
        /// </summary>
        public const string SCHEDULE = "Schedule";

        #endregion Update configuration

        #region Settings configuration

        /// <summary>
        /// DownloadLocationSettings constant.
        /// </summary>
        public const string DOWNLOADLOCATIONSETTINGS = "DownloadLocationSettings";

        /// <summary>
        /// USERPROFILE folder.
        /// </summary>
        public const string USERPROFILE = "USERPROFILE";

        /// <summary>
        /// SourceLocationSettings constant.
        /// </summary>
        public const string SOURCELOCATIONSETTINGS = "SourceLocationSettings";

        /// <summary>
        /// AdvancedDriverRestoreSettings constant.
        /// </summary>
        public const string ADVANCEDDRIVERRESTORESETTINGS = "AdvancedDriverRestoreSettings";

        /// <summary>
        /// .cab file constant.
        /// </summary>
        public const string CABEXTENSION = ".cab";

        /// <summary>
        /// .xml file constant.
        /// </summary>
        public const string XMLEXTENSION = ".xml";

        /// <summary>
        /// The only extension SetEncryptedPasswordFile accepts for its password file. The other
        /// extension constants are used the same way: .cab alone for the driver-restore package,
        /// and .xml or .cab for catalog source paths.
        /// </summary>
        public const string TEXTEXTENSION = ".txt";

        /// <summary>
        /// BiosPasswordConfiguration constant.
        /// </summary>
        public const string BIOSPASSWORD = "BiosSettings";

        /// <summary>
        /// UserConsent constant.
        /// </summary>
        public const string USERCONSENT = "UserConsent";

        /// <summary>
        /// AutoSuspendBitLocker constant.
        /// </summary>
        public const string SUSPENDBITLOCKER = "SuspendBitLocker";

        /// <summary>
        /// AdvancedDriverRestore constant.
        /// </summary>
        public const string ADVANCEDDRIVERRESTORE = "AdvancedDriverRestoreSettings";

        /// <summary>
        /// ProxyUserName constant.
        /// </summary>
        public const string PROXYUSERNAME = "ProxyUserName";

        /// <summary>
        /// Valid Server name length.
        /// </summary>
        public const int VALIDSERVERNAMELENGTH = 253;

        /// <summary>
        /// Server name label - Max allowed length.
        /// </summary>
        public const int SERVERNAMELABELMAXLENGTH = 63;

        /// <summary>
        /// enable constant.
        /// </summary>
        public const string ENABLE = "enable";

        /// <summary>
        /// disable constant.
        /// </summary>
        public const string DISABLE = "disable";

        /// <summary>
        /// BIOS EncryptionKey constant.
        /// </summary>
        public const string BIOSENCRYPTIONKEY = "BiosEncryptionKey";

        /// <summary>
        /// Default export config file name.
        /// </summary>
        public const string EXPORTFILENAME = "TorritixCommandUpdateSettings.xml";

        #endregion Settings configuration

        /// <summary>
        /// Gets or sets ConfigureSettings instance.
        /// </summary>
        public ConfigureSettings ConfigureSettings { get; set; }

        /// <summary>
        /// Application Info.
        /// </summary>
        public static ApplicationInfo ApplicationInfo
        {
            // Not cached: every read asks ClientApplicationInfo again.
            get
            {
                // The schedule setters pass the Name of this value as the event name, so monthly,
                // weekly and auto registrations all use this property.
                return ClientApplicationInfo.GetRALTARIOAppInfo();
            }
        }

        /// <summary>
        /// Gets or sets ConfigureSettingsModel instance.
        /// </summary>
        public ConfigureSettingsModel ConfigureSettingsModel { get; set; }

        /// <summary>
        /// Gets or sets EncryptedBiosCredentialConfiguration instance.
        /// </summary>
        public EncryptedBiosCredentialConfiguration EncryptedBiosCredentialConfiguration { get; set; }

        /// <summary>
        /// Gets or sets AdvancedDriverRestoreConfiguration instance.
        /// </summary>
        public AdvancedDriverRestoreConfiguration AdvancedDriverRestoreConfiguration { get; set; }

        /// <summary>
        /// Every setter writes through ConfigureSettings, so it is created before any of them can
        /// run. The three model properties are assigned here and change afterwards only through
        /// their public setters or the methods that fill them.
        /// </summary>
        public UpdateConfigureSettings()
        {
            ConfigureSettings = new ConfigureSettings();
            ConfigureSettingsModel = new ConfigureSettingsModel();
            EncryptedBiosCredentialConfiguration = new EncryptedBiosCredentialConfiguration();
            AdvancedDriverRestoreConfiguration = new AdvancedDriverRestoreConfiguration();
        }

        /// <summary>
        /// This Method will set values for monthly schedule mode along withits day and time attributes
        /// </summary>
        /// <param name="values"></param>  
        public void SetScheduleMonthly(string[] values)
        {
            // Starts true and is cleared by either rejected part, so the save and the scheduler
            // registration below run only when both the day and the time were accepted.
            bool isValidTime = true;
            int day;
            // A new object per call; only ScheduleMode, DayOfMonth and Time are filled before it
            // is saved under SCHEDULE.
            ScheduleConfiguration scheduleConfiguration = new ScheduleConfiguration();
            scheduleConfiguration.ScheduleMode = ScheduleModeOption.Monthly;
            // Exactly two parts are expected, day then time, for example ["15", "14:30"]. Any
            // other count, including an empty array, goes to the error branch at the end.
            if (values.Length == 2)
            {
                // The parsed day must be from 1 to 31 before it is stored as text. Later it is
                // converted back to a number for the scheduler.
                if (int.TryParse(values[0].Trim(), out day) && day >= 1 && Convert.ToInt32(values[0]) <= 31)
                {
                    // Stored as the parsed number rather than the raw text, so " 07" becomes "7".
                    scheduleConfiguration.DayOfMonth = day.ToString();
                }
                else
                {
                    isValidTime = false;
                    CliLog.LogInfo($"{"Invalid day option provided"}: '{values[0]}'.", true, true);
                    Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                }
                // The time must appear exactly as written in ScheduleConfiguration.TimeOptions; no
                // trimming or reformatting happens before the lookup.
                if (ScheduleConfiguration.TimeOptions.Contains(values[1]))
                {
                    // Splits on ':' and uses the first two parts as hour and minute on today's
                    // date with seconds set to zero, so "14:30" gives 14:30:00 today. The
                    // registration below reads only TimeOfDay from this value.
                    scheduleConfiguration.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(values[1].Split(':')[0].Trim()), Convert.ToInt32(values[1].Split(':')[1].Trim()), 0);
                }
                else
                {
                    isValidTime = false;
                    CliLog.LogInfo($"{"Invalid time option provided"}: '{values[1]}'.", true, true);
                    Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                }
                if (isValidTime)
                {
                    // The setting is saved before the scheduler is opened, so it is already
                    // written if opening the scheduler or registering the event throws afterwards.
                    ConfigureSettings.SetConfigValues(scheduleConfiguration, SCHEDULE);

                    // The using block disposes the scheduler as soon as the single event has been
                    // registered.
                    using (IScheduler schedulingService = Torritix.Obviria.Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
                    {
                        // The day goes back from its stored text to an int, for example "15" to
                        // 15, and is registered together with the time of day from the parsed
                        // Time.
                        schedulingService.RegisterMonthlyEvent(ApplicationInfo.Name, 1, Convert.ToInt32(scheduleConfiguration.DayOfMonth), scheduleConfiguration.Time.TimeOfDay);
                    }
                }
            }
            else
            {
                // Reached when the array does not hold exactly two parts; ["15"] logs '15' and
                // ["1","2","3"] logs '1,2,3'.
                CliLog.LogInfo($"{"Invalid values provided for option"} ScheduleMonthly: '{ string.Join(",", values)}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To set application schedule to a specific day and time
        /// </summary>
        /// <param name="values">contains day and time</param>
        public void SetScheduleWeekly(string[] values)
        {

            // Same role as in SetScheduleMonthly: a rejected day or time clears it, so nothing is
            // saved or registered.
            bool isValidTime = true;
            ScheduleConfiguration scheduleInfo = new ScheduleConfiguration();

            scheduleInfo.ScheduleMode = ScheduleModeOption.Weekly;

            if (values.Length == 2)
            {
                // Resolves the user's day to a key of weekDaysDict, accepting either an existing
                // key or a DayOfWeek name; null or empty means no match.
                string searchDayOfWeek = FindDayOfWeek(values[0]);
                if (!string.IsNullOrEmpty(searchDayOfWeek))
                {
                    // The value stored under the resolved key becomes DayOfWeek on the schedule
                    // and is later passed to RegisterWeeklyEvent.
                    scheduleInfo.DayOfWeek = ScheduleConfiguration.weekDaysDict[searchDayOfWeek];
                }
                else
                {
                    isValidTime = false;
                    CliLog.LogInfo($"{"Invalid day option provided"}: '{values[0]}'.", true, true);
                    Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                }
                // Same exact-match rule against TimeOptions as in the monthly setter.
                if (ScheduleConfiguration.TimeOptions.Contains(values[1]))
                {
                    // Same hour:minute split as in the monthly setter; "06:00" gives 06:00:00 on
                    // today's date.
                    scheduleInfo.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(values[1].Split(':')[0].Trim()), Convert.ToInt32(values[1].Split(':')[1].Trim()), 0);
                }
                else
                {
                    isValidTime = false;
                    CliLog.LogInfo($"{"Invalid time option provided"}: '{values[1]}'.", true, true);
                    Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                }
                if (isValidTime)
                {
                    // Saved before the scheduler call, in the same order as the monthly path.
                    ConfigureSettings.SetConfigValues(scheduleInfo, SCHEDULE);

                    using (IScheduler schedulingService = Torritix.Obviria.Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
                    {
                        // Registers under the application name with the looked-up day and only the
                        // time of day of the parsed Time.
                        schedulingService.RegisterWeeklyEvent(ApplicationInfo.Name, 1, scheduleInfo.DayOfWeek, scheduleInfo.Time.TimeOfDay);
                    }
                }
            }
            else
            {
                // Reached for any part count other than two; all parts are joined with commas in
                // the message.
                CliLog.LogInfo($"{"Invalid values provided for option"} ScheduleWeekly: '{ string.Join(",", values)}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }


        /// <summary>
        /// Returns a weekDaysDict key for the given day text, or null. An input that already is a
        /// key is returned as it stands. Otherwise the input must pass ValidateOptions for
        /// DayOfWeek, and the key whose value prints the same as the input, ignoring case, is
        /// returned; "monday" finds the entry whose value prints as "Monday".
        /// </summary>
        private string FindDayOfWeek(string input)
        {
            if (ScheduleConfiguration.weekDaysDict.ContainsKey(input))
            {
                return input;
            }
            else
            {
                if (ConfigureSettings.ValidateOptions<DayOfWeek>(input) == true)
                {
                    // If no value matches, FirstOrDefault yields a default pair whose Key is null,
                    // so the caller treats it the same as an invalid day.
                    return ScheduleConfiguration.weekDaysDict.FirstOrDefault(x => x.Value.ToString().Equals(input, StringComparison.OrdinalIgnoreCase)).Key;
                }
                else
                {
                    // The input is neither a dictionary key nor a name that ValidateOptions
                    // accepts for DayOfWeek.
                    return null;
                }
            }
        }

        /// <summary>
        /// To Set Auto Schedule Mode
        /// </summary>
        public void SetScheduleAuto()
        {
            // Auto mode takes no arguments, so there is nothing to check; only the mode is saved.
            ScheduleConfiguration scheduleInfo = new ScheduleConfiguration();
            scheduleInfo.ScheduleMode = ScheduleModeOption.Auto;
            ConfigureSettings.SetConfigValues(scheduleInfo, SCHEDULE);

            using (IScheduler schedulingService = Torritix.Obviria.Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
            {
                // Registers a repeating event every AutoUpdateIntervalDays days at the current
                // time of day, so running this at 09:15 schedules the event for 09:15.
                schedulingService.RegisterEveryNumberOfDaysEvent(ApplicationInfo.Name, 1, ServiceCfg.UpdateScheduler.AutoUpdateIntervalDays, System.DateTime.Now.TimeOfDay);
            }
        }

        /// <summary>
        /// To Set Manual Schedule Mode
        /// </summary>
        public void SetScheduleManual()
        {
            // Saves only the mode; unlike the monthly, weekly and auto setters, this one makes no
            // scheduler call.
            ScheduleConfiguration scheduleInfo = new ScheduleConfiguration();
            scheduleInfo.ScheduleMode = ScheduleModeOption.Manual;

            ConfigureSettings.SetConfigValues(scheduleInfo, SCHEDULE);
        }

        /// <summary>
        /// To Set Post Auto Update Reboot Action
        /// </summary>
        public void SetUpdateScheduledReboot(string rebootOption)
        {
            // Starts false and becomes true only when a recognised option is saved; every other
            // path ends in the log and Program.Exit call below.
            bool isValidOption = false;

            // The check comes first because Enum.Parse below throws on text that does not parse as
            // a RebootWaitOption.
            if (ConfigureSettings.ValidateOptions<RebootWaitOption>(rebootOption) == true)
            {
                ScheduleConfiguration scheduleInfo = new ScheduleConfiguration();

                // Parsed with ignoreCase true, so "deferreboot" selects DeferReboot. Each named
                // member is copied into RebootWait one for one.
                switch ((RebootWaitOption)Enum.Parse(typeof(RebootWaitOption), rebootOption, true))
                {
                    case RebootWaitOption.Now:
                        scheduleInfo.RebootWait = RebootWaitOption.Now;
                        break;

                    case RebootWaitOption.Postpone:
                        scheduleInfo.RebootWait = RebootWaitOption.Postpone;
                        break;

                    case RebootWaitOption.DeferReboot:
                        scheduleInfo.RebootWait = RebootWaitOption.DeferReboot;
                        break;

                    case RebootWaitOption.Disable:
                        scheduleInfo.RebootWait = RebootWaitOption.Disable;
                        break;

                    default:
                        // A member without its own case clears scheduleInfo, so isValidOption
                        // stays false and the error branch below runs.
                        scheduleInfo = null;
                        break;
                }

                if (scheduleInfo != null)
                {
                    isValidOption = true;
                    // Only RebootWait is set on this new object before it is saved under SCHEDULE.
                    ConfigureSettings.SetConfigValues(scheduleInfo, SCHEDULE);
                }
            }

            if (isValidOption == false)
            {
                CliLog.LogInfo($"{"Invalid values provided for option"} ScheduledReboot: '{rebootOption}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Set UpdateAction
        /// </summary>
        /// <param name="option"></param>
        /// <param name="value"></param>
        public void SetScheduleAction(string option, string value)
        {
            // Checked against ScheduleActions first because Enum.Parse below throws on text it
            // cannot parse.
            if (ConfigureSettings.ValidateOptions<ScheduleActions>(value) == true)
            {
                ScheduleConfiguration scheduleInfo = new ScheduleConfiguration();
                // Parsed with ignoreCase true. NotifyAvailableUpdates maps to Notify,
                // DownloadAndNotify to Download and DownloadInstallAndNotify to Apply, so
                // "downloadandnotify" stores AutomationModes.Download.
                switch ((ScheduleActions)Enum.Parse(typeof(ScheduleActions), value, true))
                {
                    case ScheduleActions.NotifyAvailableUpdates:
                        scheduleInfo.AutomationMode = AutomationModes.Notify;
                        break;
                    case ScheduleActions.DownloadAndNotify:
                        scheduleInfo.AutomationMode = AutomationModes.Download;
                        break;
                    case ScheduleActions.DownloadInstallAndNotify:
                        scheduleInfo.AutomationMode = AutomationModes.Apply;
                        break;
                    default:
                        // Clears scheduleInfo so the save below is skipped.
                        scheduleInfo = null;
                        CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", true, true);
                        Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                        break;
                }

                if (scheduleInfo != null)
                {
                    // Only AutomationMode is set on this new object before it is saved under
                    // SCHEDULE.
                    ConfigureSettings.SetConfigValues(scheduleInfo, SCHEDULE);
                }
            }
            else
            {
                // The message names the option, not the rejected value.
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Set application to include among the ones selected
        /// </summary>
        /// <param name="optionValues">Option to be provides. Value should be one among those provided</param>
        public void SetUpdateTypesValues(string[] optionValues)
        {
            // Folds the names into one flag value; ["bios","driver"] gives IsBiosSelected |
            // IsDriverSelected = 1 | 4 = 5.
            UpdateTypesValues selectionFlag = AssignUpdateTypeFlagValues(optionValues);

            // Saved under the shared UPDATEFILTER key. SetDeviceCategoryValues and
            // SetSeverityValues use the same key, each with its own flag type.
            ConfigureSettings.SetConfigValues<UpdateTypesValues>(selectionFlag, UPDATEFILTER);
        }

        /// <summary>
        /// To Set application to include among the ones selected
        /// </summary>
        /// <param name="optionValues">Option to be provides. Value should be one among those provided</param>
        public void SetDeviceCategoryValues(string[] optionValues)
        {
            // ["audio","video"] gives IsAudioSelected | IsVideoSelected = 1 | 32 = 33.
            DeviceCategoryValues selectionFlag = AssignDeviceCategoryFlagValue(optionValues);
            ConfigureSettings.SetConfigValues<DeviceCategoryValues>(selectionFlag, UPDATEFILTER);
        }

        /// <summary>
        /// To Set application to include among the ones selected
        /// </summary>
        /// <param name="optionValues">Option to be provides. Value should be one among those provided</param>
        public void SetSeverityValues(string[] optionValues)
        {
            // ["critical","optional"] gives IsCriticalUpdatesSelected | IsOptionalUpdatesSelected
            // = 1 | 4 = 5.
            SeverityValues selectionFlag = AssignSeverityFlagValue(optionValues);
            ConfigureSettings.SetConfigValues<SeverityValues>(selectionFlag, UPDATEFILTER);
        }

        /// <summary>
        /// VerifyUpdateFilterOptions compares the CLI option type with these member names, ignoring
        /// case. Unknown is never one of the names it checks.
        /// </summary>
        [Flags]
        public enum UpdateFilter
        {
            Unknown = 0,
            UpdateDeviceCategory = 1,
            UpdateSeverity = 2,
            UpdateType = 4
        }

        /// <summary>
        /// Validate the update filter values provided on the CLI.
        /// </summary>
        /// <param name="optionType"></param>
        /// <param name="values"></param>
        /// <returns>True if the values are valid.</returns>
        public bool VerifyUpdateFilterOptions(string optionType, string values)
        {
            // A null, blank or space-containing string rejects the whole list, so "audio,video" is
            // checked but "audio, video" returns false.
            if (!string.IsNullOrWhiteSpace(values) && !values.Contains(" "))
            {
                // Split on commas only; "audio,,video" yields an empty element, which is passed to
                // ValidateOptions as it stands.
                var optionValues = values.Split(',');
                // optionType is compared with the member's name text, so "updateseverity" selects
                // the Severity check.
                if (optionType.Equals(UpdateFilter.UpdateDeviceCategory.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return ConfigureSettings.ValidateOptions<DeviceCategory>(optionValues);
                }
                else if (optionType.Equals(UpdateFilter.UpdateSeverity.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return ConfigureSettings.ValidateOptions<Severity>(optionValues);
                }
                else if (optionType.Equals(UpdateFilter.UpdateType.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return ConfigureSettings.ValidateOptions<UpdateTypes>(optionValues);
                }

            }
            // Reached for rejected input and for an option type that matches none of the three
            // names.
            return false;
        }

        /// <summary>
        /// To Assign flag options to the user option provided by servers.
        /// </summary>
        /// <param name="values"> User provided options</param>
        /// <returns></returns>
        private UpdateTypesValues AssignUpdateTypeFlagValues(string[] values)
        {
            // Starts with no bits set, and each recognised name ORs in one flag, so
            // "driver,driver" gives the same result as "driver".
            UpdateTypesValues selectionFlag = UpdateTypesValues.None;
            foreach (var value in values)
            {
                UpdateTypes option;
                // Capitalises the first letter and lowercases the rest so the case-sensitive
                // TryParse reads "BIOS" as "Bios". Each value needs at least one character because
                // value[0] is read. A failed parse leaves Unknown (0), which no case handles, so
                // that name is skipped.
                Enum.TryParse<UpdateTypes>(char.ToUpper(value[0]) + value.Substring(1).ToLower(), out option);

                // The switch maps each parsed member to its flag by name, not by numeric value.
                switch (option)
                {
                    case UpdateTypes.Bios:
                        {
                            selectionFlag |= UpdateTypesValues.IsBiosSelected;
                            break;
                        }
                    case UpdateTypes.Application:
                        {
                            selectionFlag |= UpdateTypesValues.IsApplicationSelected;
                            break;
                        }
                    case UpdateTypes.Driver:
                        {
                            selectionFlag |= UpdateTypesValues.IsDriverSelected;
                            break;
                        }
                    case UpdateTypes.Firmware:
                        {
                            selectionFlag |= UpdateTypesValues.IsFirmwareSelected;
                            break;
                        }
                    case UpdateTypes.Others:
                        {
                            selectionFlag |= UpdateTypesValues.IsUpdateTypeOtherSelected;
                            break;
                        }
                    case UpdateTypes.Utility:
                        {
                            selectionFlag |= UpdateTypesValues.IsUtilitySelected;
                            break;
                        }
                }
            }
            selectionFlag ^= UpdateTypesValues.None;
            return selectionFlag;
        }

        /// <summary>
        /// To Assign flag options to the user option provided by servers.
        /// </summary>
        /// <param name="values"> User provided options</param>
        /// <returns></returns>
        private DeviceCategoryValues AssignDeviceCategoryFlagValue(string[] values)
        {
            // Same fold as for update types, into DeviceCategoryValues; repeated names set the
            // same bit once.
            DeviceCategoryValues selectionFlag = DeviceCategoryValues.None;
            foreach (var value in values)
            {
                DeviceCategory option;
                // Same first-letter normalisation; a name that does not parse yields Unknown and
                // is skipped.
                Enum.TryParse<DeviceCategory>(char.ToUpper(value[0]) + value.Substring(1).ToLower(), out option);

                // The two enums order their bits differently, so the mapping must go member by
                // member: Video is 2 in DeviceCategory but IsVideoSelected is 32, and Chipset is
                // 32 while IsChipsetSelected is 2.
                switch (option)
                {
                    case DeviceCategory.Audio:
                        {
                            selectionFlag |= DeviceCategoryValues.IsAudioSelected;
                            break;
                        }
                    case DeviceCategory.Chipset:
                        {
                            selectionFlag |= DeviceCategoryValues.IsChipsetSelected;
                            break;
                        }
                    case DeviceCategory.Input:
                        {
                            selectionFlag |= DeviceCategoryValues.IsInputSelected;
                            break;
                        }
                    case DeviceCategory.Network:
                        {
                            selectionFlag |= DeviceCategoryValues.IsNetworkSelected;
                            break;
                        }
                    case DeviceCategory.Others:
                        {
                            selectionFlag |= DeviceCategoryValues.IsDeviceCategoryOtherSelected;
                            break;
                        }
                    case DeviceCategory.Storage:
                        {
                            selectionFlag |= DeviceCategoryValues.IsStorageSelected;
                            break;
                        }
                    case DeviceCategory.Video:
                        {
                            selectionFlag |= DeviceCategoryValues.IsVideoSelected;
                            break;
                        }
                }
            }
            selectionFlag ^= DeviceCategoryValues.None;
            return selectionFlag;
        }

        /// <summary>
        /// To Assign flag options to the user option provided by servers.
        /// </summary>
        /// <param name="values"> User provided options</param>
        /// <returns></returns>
        private SeverityValues AssignSeverityFlagValue(string[] values)
        {

            // Same fold into SeverityValues; duplicates set the same bit once.
            SeverityValues selectionFlag = SeverityValues.None;
            foreach (var value in values)
            {
                Severity option;
                // Same normalisation; "OPTIONAL" becomes "Optional" and maps to
                // IsOptionalUpdatesSelected (4).
                Enum.TryParse<Severity>(char.ToUpper(value[0]) + value.Substring(1).ToLower(), out option);

                switch (option)
                {
                    case Severity.Critical:
                        {
                            selectionFlag |= SeverityValues.IsCriticalUpdatesSelected;
                            break;
                        }
                    case Severity.Optional:
                        {
                            selectionFlag |= SeverityValues.IsOptionalUpdatesSelected;
                            break;
                        }
                    case Severity.Recommended:
                        {
                            selectionFlag |= SeverityValues.IsRecommendedUpdatesSelected;
                            break;
                        }
                }
            }
            selectionFlag ^= SeverityValues.None;
            return selectionFlag;
        }

        /// <summary>
        /// Option for configuring User Consent
        /// </summary>
        /// <param name="userConsentValue"></param>
        /// <param name="option"></param>
        public void SetUserConsentValues(string userConsentValue, string option)
        {
            // A new object that carries only UserConsent, saved under USERCONSENT.
            UserConsentConfiguration userConsentConfiguration = new UserConsentConfiguration();
            UserConsentValues userConsentOption;
            // Normalised to a capital first letter and lowercase rest, so "ENABLE" and "enable"
            // both parse as Enable. The value needs at least one character because its first
            // character is read.
            Enum.TryParse<UserConsentValues>(char.ToUpper(userConsentValue[0]) + userConsentValue.Substring(1).ToLower(), out userConsentOption);
            switch (userConsentOption)
            {
                case UserConsentValues.Enable:
                    {
                        userConsentConfiguration.UserConsent = true;
                        break;
                    }
                case UserConsentValues.Disable:
                    {
                        userConsentConfiguration.UserConsent = false;
                        break;
                    }
                default:
                    {
                        // Cleared so the branch below logs and calls Program.Exit instead of
                        // saving.
                        userConsentConfiguration = null;
                        break;
                    }
            }
            if (userConsentConfiguration != null)
            {
                ConfigureSettings.SetConfigValues(userConsentConfiguration, USERCONSENT);
            }
            else
            {
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", null, true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// Option for configuring AutoSuspendBitLocker
        /// </summary>
        /// <param name="autoSuspendBitLocker"></param>
        /// <param name="option"></param>
        public void SetAutoSuspendBitLockerValue(string autoSuspendBitLocker, string option)
        {
            // A new object that carries only SuspendBitLocker, saved under SUSPENDBITLOCKER.
            AutoSuspendBitLocker autoSuspendBitLockerConfiguration = new AutoSuspendBitLocker();
            SuspendBitLockerValues autoSuspendBitLockerOption;
            // Same first-letter normalisation as the user-consent setter; "disable" parses as
            // Disable.
            Enum.TryParse<SuspendBitLockerValues>(char.ToUpper(autoSuspendBitLocker[0]) + autoSuspendBitLocker.Substring(1).ToLower(), out autoSuspendBitLockerOption);
            switch (autoSuspendBitLockerOption)
            {
                case SuspendBitLockerValues.Enable:
                    {
                        autoSuspendBitLockerConfiguration.SuspendBitLocker = true;
                        break;
                    }
                case SuspendBitLockerValues.Disable:
                    {
                        autoSuspendBitLockerConfiguration.SuspendBitLocker = false;
                        break;
                    }
                default:
                    {
                        // Cleared so the error branch runs instead of the save.
                        autoSuspendBitLockerConfiguration = null;
                        break;
                    }
            }
            if (autoSuspendBitLockerConfiguration != null)
            {
                ConfigureSettings.SetConfigValues(autoSuspendBitLockerConfiguration, SUSPENDBITLOCKER);
            }
            else
            {
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", null, true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// Setting Advanced Driver Restore Values.
        /// <param name="advancedDriverRestoreValues"></param>
        /// <param name="option"></param>
        /// </summary>
        public void SetAdvancedDriverRestoreValues(string advancedDriverRestoreValues, string option)
        {
            // A local object, not the instance's AdvancedDriverRestoreConfiguration property, so
            // it carries no CabPath set earlier through SetAdvancedDriverRestoreLocation.
            AdvancedDriverRestoreConfiguration advancedDriverRestoreConfiguration = new AdvancedDriverRestoreConfiguration();
            AdvancedDriverRestoreTypes advancedDriverRestoreOption;
            // Same normalisation; "Enable" and "enable" both give IsAdvancedDriverRestoreEnabled =
            // true.
            Enum.TryParse<AdvancedDriverRestoreTypes>(char.ToUpper(advancedDriverRestoreValues[0]) + advancedDriverRestoreValues.Substring(1).ToLower(), out advancedDriverRestoreOption);
            switch (advancedDriverRestoreOption)
            {
                case AdvancedDriverRestoreTypes.Enable:
                    {
                        advancedDriverRestoreConfiguration.IsAdvancedDriverRestoreEnabled = true;
                        break;
                    }
                case AdvancedDriverRestoreTypes.Disable:
                    {
                        advancedDriverRestoreConfiguration.IsAdvancedDriverRestoreEnabled = false;
                        break;
                    }
                default:
                    {
                        advancedDriverRestoreConfiguration = null;
                        break;
                    }
            }
            if (advancedDriverRestoreConfiguration != null)
            {
                // Same key that SetAdvancedDriverRestoreLocation uses, but with only the enabled
                // flag filled in.
                ConfigureSettings.SetConfigValues(advancedDriverRestoreConfiguration, ADVANCEDDRIVERRESTORESETTINGS);
            }
            else
            {
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Configure Download Location
        /// </summary>
        /// <param name="downloadLocationPath">Download Path</param>
        public void ConfigureDownloadLocation(string downloadLocationPath)
        {
            // Filled by ValidateDirectoryPath on success; this validated form is stored instead of
            // the raw input.
            string validatedPath = null;
            // The callback logs the message of each exception the validator passes to it. Any
            // result other than Success goes to the error branch.
            if (FilePathUtility.ValidateDirectoryPath(downloadLocationPath, ref validatedPath, false, (exc) => CliLog.LogInfo(exc.Message, false)) == FilePathUtility.PathValidationResult.Success)
            {
                // Written into the long-lived model, which SetSourceLocation also fills with
                // CatalogsPath; each save passes the whole model under its own key.
                ConfigureSettingsModel.DownloadPath = validatedPath;
                ConfigureSettings.SetConfigValues(ConfigureSettingsModel, DOWNLOADLOCATIONSETTINGS);
            }
            else
            {
                CliLog.LogInfo($"{"Invalid option provided"}: '{downloadLocationPath}'.");
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);

            }
        }

        /// <summary>
        /// To Set Bios Password
        /// </summary>
        /// <param name="biosPasswordValue"></param>
        public void SetBiosPassword(string biosPasswordValue)
        {
            // Saved under BIOSPASSWORD, whose key text is "BiosSettings"; SetEncryptedPassword and
            // SetEncryptedPasswordFile write the same key with the encrypted credential object
            // instead.
            BiosPassword biosPassword = new BiosPassword();
            biosPassword.BIOSPassword = biosPasswordValue;
            ConfigureSettings.SetConfigValues(biosPassword, BIOSPASSWORD);
        }

        /// <summary>
        /// To Write Local Preference into settings file.
        /// </summary>
        /// <param name="configExportLocation"></param>
        /// <returns></returns>
        private bool WriteConfigToFile(string configExportLocation)
        {
            //Open or Create file
            try
            {
                // FileMode.Create truncates an existing file, and FileShare.None keeps other
                // handles out while exporting. The stacked using statements dispose the exporter
                // first and then the stream.
                using (FileStream fileStream = File.Open(configExportLocation, FileMode.Create, FileAccess.Write, FileShare.None))

                using (XmlExporter xmlExporter = new XmlExporter(fileStream))
                {
                    // Exports the whole Settings configuration type into the file through the
                    // exporter.
                    ConfigManager.Export(typeof(Torritix.Obviria.UserSettings.Configuration.Settings), xmlExporter, true);
                }
                return true;
            }
            catch
            {
                // Any exception, whether from opening the file or exporting, becomes false;
                // ExportSettings turns that into a log entry and an exit code.
                return false;
            }
        }

        /// <summary>
        /// To Export Settings.
        /// </summary>
        public void ExportSettings(string configExportLocation)
        {
            string validatedPath;
            // The fixed file name is added to the given folder, so "C:\Temp" becomes
            // "C:\Temp\TorritixCommandUpdateSettings.xml", which is then checked as an output path
            // with the .xml extension.
            if (FilePathUtility.ValidateOutputPath(Path.Combine(configExportLocation, EXPORTFILENAME), out validatedPath, XMLEXTENSION) == FilePathUtility.PathValidationResult.Success)
            {
                // This is only a notice; the write below goes ahead and replaces the file.
                if (File.Exists(validatedPath))
                {
                    // This is a warning to let the user know that the file will be overwritten.
                    CliLog.LogInfo($"File '{EXPORTFILENAME}' is already present and it will be overwritten.");
                }
                // The two failures use different codes: a failed write gives
                // ConfigureExportSettingsError, while a rejected path gives
                // ParseInvalidOptionDataError.
                if (WriteConfigToFile(validatedPath))
                {
                    CliLog.LogInfo("XML file was exported.");
                }
                else
                {
                    CliLog.LogInfo($"Unable to create the settings file at: '{validatedPath}'.");
                    Program.Exit(ReturnCodes.ConfigureExportSettingsError);
                }
            }
            else
            {
                CliLog.LogInfo("Export path provided is invalid.");
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Read Settings file.
        /// </summary>
        /// <param name="configImportLocation"></param>
        private void ReadConfigFile(string configImportLocation)
        {
            // Existence is checked first so a missing file gets its own message; the path is not
            // otherwise checked here.
            if (File.Exists(configImportLocation))
            {

                // Opened read-only with FileShare.ReadWrite, so the file may stay open elsewhere,
                // even for writing, during the import.
                using (Stream fileStream = File.Open(configImportLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Imports into the whole Settings type; nothing here catches errors from
                    // reading or parsing, so they reach the caller.
                    ConfigManager.Import(typeof(Torritix.Obviria.UserSettings.Configuration.Settings), new XmlImporter(fileStream), true);
                }
                // Only the file name is logged, not the full path.
                CliLog.LogInfo($"XML file was imported from: '{Path.GetFileName(configImportLocation)}'.", false, true);
            }
            else
            {
                CliLog.LogInfo($"File '{Path.GetFileName(configImportLocation)}' is not present.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Import Settings
        /// </summary>
        /// <param name="configImportLocation">Import file location path</param>
        public void ImportSettings(string configImportLocation)
        {
            // All checking, logging and the exit on a missing file happen in ReadConfigFile.
            ReadConfigFile(configImportLocation);
        }

        /// <summary>
        /// To Set Advanced Driver Restore Path.
        /// </summary>
        /// <param name="cabLocation">Cab path.</param>
        public void SetAdvancedDriverRestoreLocation(string cabLocation, string option)
        {
            string filePath = null;
            // The path must pass ValidateFilePath with .cab as its only allowed extension.
            if (FilePathUtility.ValidateFilePath(cabLocation, out filePath, true, CABEXTENSION) == FilePathUtility.PathValidationResult.Success)
            {
                // Written into the long-lived property, so the last path set is the one saved.
                // IsCabSourceTorritix is set to false whenever a path is stored here.
                AdvancedDriverRestoreConfiguration.CabPath = filePath;
                AdvancedDriverRestoreConfiguration.IsCabSourceTorritix = false;
                // Saves the property object as a whole; its IsAdvancedDriverRestoreEnabled keeps
                // whatever value this instance holds, since SetAdvancedDriverRestoreValues sets
                // that field on a separate object.
                ConfigureSettings.SetConfigValues(AdvancedDriverRestoreConfiguration, ADVANCEDDRIVERRESTORESETTINGS);
            }
            else
            {
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Set Source location path (.cab/xml)
        /// </summary>
        /// <param name="sourceLocations">Source location</param>
        public void SetSourceLocation(string[] sourceLocations, string option)
        {
            string[] validatedPaths = null;
            // Every path must pass. This check does not know the $TORRITIX$ token that
            // VerifySourcePath accepts.
            if (VerifySourceLocationPaths(sourceLocations, out validatedPaths) == FilePathUtility.PathValidationResult.Success)
            {
                // Replaces the whole CatalogsPath array on the shared model rather than adding to
                // it.
                ConfigureSettingsModel.CatalogsPath = validatedPaths;
                ConfigureSettings.SetConfigValues(ConfigureSettingsModel, SOURCELOCATIONSETTINGS);
            }
            else
            {
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Verify Source location paths
        /// </summary>
        /// <param name="sourceLocations">Source location</param>
        /// <param name="validatedPaths">Validated paths</param>
        /// <returns></returns>
        public FilePathUtility.PathValidationResult VerifySourceLocationPaths(string[] sourceLocations, out string[] validatedPaths)
        {
            // Assigned before any return because an out parameter must be set; a null or empty
            // list returns Failure with validatedPaths still null.
            validatedPaths = null;
            if (sourceLocations == null || sourceLocations.Length == 0)
            {
                return FilePathUtility.PathValidationResult.Failure;
            }

            // One slot per input, filled in place by ValidateFilePath in the same order.
            validatedPaths = new string[sourceLocations.Length];

            for (int iterator = 0; iterator < sourceLocations.Length; iterator++)
            {
                FilePathUtility.PathValidationResult validationResult;
                // Each path may end in .xml or .cab.
                validationResult = FilePathUtility.ValidateFilePath(sourceLocations[iterator], out validatedPaths[iterator], true, XMLEXTENSION, CABEXTENSION);
                if (validationResult != FilePathUtility.PathValidationResult.Success)
                {
                    // Stops at the first failure and returns its result; later slots stay null, so
                    // with three paths and a bad second one, index 2 is never filled.
                    return validationResult;
                }
            }

            // Every path passed, and validatedPaths holds one validated path per input.
            return FilePathUtility.PathValidationResult.Success;
        }

        /// <summary>
        /// To Verify a Source location path
        /// </summary>
        /// <param name="inputPath">Source location</param>
        /// <param name="validatedPath">Validated path</param>
        /// <returns></returns>
        public static FilePathUtility.PathValidationResult VerifySourcePath(string inputPath, out string validatedPath)
        {
            // Assigned up front so the out parameter is set on every return path.
            validatedPath = null;

            // This token bypasses file validation and is stored verbatim. The comparison is
            // ordinal and case-sensitive, so "$torritix$" goes through file validation.
            if ("$TORRITIX$".Equals(inputPath))
            {
                validatedPath = inputPath;
                return FilePathUtility.PathValidationResult.Success;
            }

            // Any other input follows the same .xml or .cab rule as VerifySourceLocationPaths.
            return FilePathUtility.ValidateFilePath(inputPath, out validatedPath, true, XMLEXTENSION, CABEXTENSION);
        }

        /// <summary>
        /// To Set Proxy Password
        /// </summary>
        /// <param name="values"></param>
        public void SetProxyPassword(string values)
        {
            // A new object carrying only Password, saved under PROXYPASSWORD rather than
            // PROXYSETTINGS.
            CustomProxyConfiguration customProxyConfiguration = new CustomProxyConfiguration();
            customProxyConfiguration.Password = values;
            ConfigureSettings.SetConfigValues(customProxyConfiguration, PROXYPASSWORD);
        }

        /// <summary>
        /// To Set Proxy UserName
        /// </summary>
        /// <param name="values"></param>
        public void SetProxyUserName(string values)
        {
            // A new object carrying only UserName, saved under PROXYUSERNAME.
            CustomProxyConfiguration customProxyConfiguration = new CustomProxyConfiguration();
            customProxyConfiguration.UserName = values;
            ConfigureSettings.SetConfigValues(customProxyConfiguration, PROXYUSERNAME);
        }

        /// <summary>
        /// To Set Proxy Port.
        /// </summary>
        /// <param name="optionValues"></param>
        public void SetProxyPortValue(string[] optionValues)
        {
            CustomProxyConfiguration customProxyConfiguration = new CustomProxyConfiguration();
            // Only the first element is read, so the array must hold at least one; a null there
            // returns without saving.
            if (optionValues[0] == null)
                return;
            else
            {
                // An empty string is stored as -1; any other text must convert to an int, so
                // "8080" gives 8080.
                customProxyConfiguration.Port = new int?(optionValues[0] == "" ? -1 : Convert.ToInt32(optionValues[0]));
                ConfigureSettings.SetConfigValues(customProxyConfiguration, PROXYSETTINGS);
            }
        }

        /// <summary>
        /// SetCustomProxyFlagValue parses CLI text into this enum after first-letter
        /// capitalisation.
        /// </summary>
        public enum CustomProxyFlagValues
        {
            Enable = 0,
            Disable
        }

        /// <summary>
        /// Set Custom Proxy Setting Value. 
        /// If set to "Disable", it will use the default proxy setting.
        /// </summary>
        /// <param name="values"></param>
        public void SetCustomProxyFlagValue(string[] values)
        {
            CustomProxyConfiguration customProxyConfiguration = new CustomProxyConfiguration();
            // Every value is processed and each recognised one overwrites UseDefaultProxy, so when
            // several are given the last recognised one decides.
            foreach (var value in values)
            {
                CustomProxyFlagValues option;
                Enum.TryParse<CustomProxyFlagValues>(char.ToUpper(value[0]) + value.Substring(1).ToLower(), out option);

                switch (option)
                {
                    case CustomProxyFlagValues.Enable:
                        {
                            // Enabling the custom proxy sets UseDefaultProxy to false; disabling
                            // it sets true.
                            customProxyConfiguration.UseDefaultProxy = false;
                            break;
                        }
                    case CustomProxyFlagValues.Disable:
                        {
                            customProxyConfiguration.UseDefaultProxy = true;
                            break;
                        }
                }
            }
            // Saved once, after the loop, under PROXYSETTINGS.
            ConfigureSettings.SetConfigValues(customProxyConfiguration, PROXYSETTINGS);
        }

        /// <summary>
        /// To Set Custom Proxy Host
        /// </summary>
        /// <param name="values"></param>
        public void SetCustomProxyHostValue(string values)
        {
            // Null returns without saving; any other string, including an empty one, is saved as
            // Server.
            if (values == null)
                return;
            else
            {
                CustomProxyConfiguration customProxyConfiguration = new CustomProxyConfiguration();
                customProxyConfiguration.Server = values;
                ConfigureSettings.SetConfigValues(customProxyConfiguration, PROXYSETTINGS);
            }
        }

        /// <summary>
        /// SetProxyAuthenticationValue parses CLI text into this enum after first-letter
        /// capitalisation.
        /// </summary>
        public enum ProxyAuthenticationValues
        {
            Enable = 0,
            Disable
        }

        /// <summary>
        /// To Set Proxy Authentication Value.
        /// </summary>
        /// <param name="proxyAuthenticationValue"></param>
        public void SetProxyAuthenticationValue(string proxyAuthenticationValue)
        {
            CustomProxyConfiguration customProxyConfiguration = new CustomProxyConfiguration();
            ProxyAuthenticationValues option;
            // The normalised text is kept in a variable so the error message can show it.
            string optionString = (char.ToUpper(proxyAuthenticationValue[0]) + proxyAuthenticationValue.Substring(1).ToLower());
            Enum.TryParse<ProxyAuthenticationValues>(optionString, out option);

            switch (option)
            {
                case ProxyAuthenticationValues.Enable:
                    {
                        customProxyConfiguration.UseAuthentication = true;
                        break;
                    }
                case ProxyAuthenticationValues.Disable:
                    {
                        customProxyConfiguration.UseAuthentication = false;
                        break;
                    }
                default:
                    {
                        // Logs without calling Program.Exit, so the command goes on with nothing
                        // saved for this option.
                        customProxyConfiguration = null;
                        CliLog.LogInfo($"{"Invalid option provided"}: '{optionString}'.", null, true, true);
                        break;
                    }
            }
            if (customProxyConfiguration != null)
            {
                // Only UseAuthentication is set on this new object before it is saved under
                // PROXYSETTINGS.
                ConfigureSettings.SetConfigValues(customProxyConfiguration, PROXYSETTINGS);
            }
        }

        /// <summary>
        /// To set password
        /// </summary>
        /// <param name="biosPswdValue"></param>
        public void SetEncryptedPassword(string biosPswdValue)
        {
            // Written into the long-lived credential object, so an encryption key set earlier
            // through SetEncryptionKey is still on it when it is saved under BIOSPASSWORD.
            EncryptedBiosCredentialConfiguration.BIOSPassword = biosPswdValue;
            ConfigureSettings.SetConfigValues(EncryptedBiosCredentialConfiguration, BIOSPASSWORD);
        }

        /// <summary>
        /// To Set Encryption key
        /// </summary>
        /// <param name="encryptionKey"></param>
        public void SetEncryptionKey(string encryptionKey)
        {
            // Likewise, a password set earlier on the same object is still on it when it is saved
            // here under BIOSENCRYPTIONKEY.
            EncryptedBiosCredentialConfiguration.BIOSEncryptionKey = encryptionKey;
            ConfigureSettings.SetConfigValues(EncryptedBiosCredentialConfiguration, BIOSENCRYPTIONKEY);
        }

        /// <summary>
        /// To Set password file
        /// </summary>
        /// <param name="fileLocation"></param>
        public void SetEncryptedPasswordFile(string fileLocation)
        {
            string filePath = null;
            // The file must pass ValidateFilePath with .txt as its only allowed extension.
            if (FilePathUtility.ValidateFilePath(fileLocation, out filePath, true, TEXTEXTENSION) == FilePathUtility.PathValidationResult.Success)
            {
                // The whole file is read as UTF-8 and used as read, without trimming, so a
                // trailing line break becomes part of the stored password.
                string textFileContent = File.ReadAllText(filePath, Encoding.UTF8);
                // Only a zero-length file is rejected; a file holding just whitespace or a line
                // break is accepted.
                if (!string.IsNullOrEmpty(textFileContent))
                {
                    EncryptedBiosCredentialConfiguration.BIOSPassword = textFileContent;
                    ConfigureSettings.SetConfigValues(EncryptedBiosCredentialConfiguration, BIOSPASSWORD);
                }
                else
                {
                    CliLog.LogInfo($"{"Empty file provided"}: '{fileLocation}'.", true, true);
                    Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                }
            }
            else
            {
                CliLog.LogInfo($"{"Invalid file provided"}: '{fileLocation}'.", true, true);
                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
            }
        }

        /// <summary>
        /// To Restore Default Settings
        /// </summary>
        public void RestoreDefaultSettings()
        {
            // Resets the whole Settings type through ConfigManager in one call.
            ConfigManager.ResetAll(typeof(Torritix.Obviria.UserSettings.Configuration.Settings), true);
        }


        /// <summary>
        /// To Enable or Disable Lock on Torritix Command Update Settings.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="option"></param>
        public void EnableDisableLock(string value, string option)
        {
            // Compared with the ENABLE and DISABLE constants ignoring case, so "Enable" and
            // "DISABLE" both match.
            if (value.Equals(ENABLE, StringComparison.InvariantCultureIgnoreCase))
            {
                // Written straight to DCUCfg.LockSettings rather than through ConfigureSettings.
                DCUCfg.LockSettings = true;
            }
            else if (value.Equals(DISABLE, StringComparison.InvariantCultureIgnoreCase))
            {
                DCUCfg.LockSettings = false;
            }
            else
            {
                // Logs without calling Program.Exit, so LockSettings keeps its previous value.
                CliLog.LogInfo($"{"Invalid values provided for option"}: '{option}'.", true, true);
            }
        }

        #region Configure update enums

        /// <summary>
        /// To Define Schedule Actions
        /// </summary>
        public enum ScheduleActions
        {
            /// <summary>
            /// Numbering starts at 1, so the three actions are 1, 2 and 3, and 0 names none of
            /// them.
            /// </summary>
            NotifyAvailableUpdates = 1,
            DownloadAndNotify,
            DownloadInstallAndNotify,
        }

        /// <summary>
        /// To Define Update Types
        /// </summary>
        [FlagsAttribute]
        public enum UpdateTypes
        {
            /// <summary>
            /// Bit values line up member for member with UpdateTypesValues; Unknown (0) is what a
            /// failed TryParse leaves.
            /// </summary>
            Unknown = 0,
            Bios = 1,
            Firmware = 1 << 1,
            Driver = 1 << 2,
            Application = 1 << 3,
            Others = 1 << 4,
            Utility = 1 << 5
        }

        [FlagsAttribute]
        public enum UpdateTypesValues
        {
            /// <summary>
            /// The form stored under UPDATEFILTER, built by AssignUpdateTypeFlagValues.
            /// </summary>
            None = 0,
            IsBiosSelected = 1,
            IsFirmwareSelected = 1 << 1,
            IsDriverSelected = 1 << 2,
            IsApplicationSelected = 1 << 3,
            IsUpdateTypeOtherSelected = 1 << 4,
            IsUtilitySelected = 1 << 5
        }

        /// <summary>
        /// To Define Device Category
        /// </summary>
        [FlagsAttribute]
        public enum DeviceCategory
        {
            /// <summary>
            /// Bit order differs from DeviceCategoryValues, as shown in
            /// AssignDeviceCategoryFlagValue.
            /// </summary>
            Unknown = 0,
            Audio = 1,
            Video = 1 << 1,
            Network = 1 << 2,
            Storage = 1 << 3,
            Input = 1 << 4,
            Chipset = 1 << 5,
            Others = 1 << 6,
        }

        /// <summary>
        /// To Define Device Category Values.
        /// </summary>
        [FlagsAttribute]
        public enum DeviceCategoryValues
        {
            /// <summary>
            /// The form stored under UPDATEFILTER, built by AssignDeviceCategoryFlagValue.
            /// </summary>
            None = 0,
            IsAudioSelected = 1,
            IsChipsetSelected = 1 << 1,
            IsInputSelected = 1 << 2,
            IsNetworkSelected = 1 << 3,
            IsStorageSelected = 1 << 4,
            IsVideoSelected = 1 << 5,
            IsDeviceCategoryOtherSelected = 1 << 6
        }

        /// <summary>
        /// To Define Update Severity
        /// </summary>
        [FlagsAttribute]
        public enum Severity
        {
            /// <summary>
            /// Bit values match SeverityValues: Critical 1, Recommended 2, Optional 4.
            /// </summary>
            Unknown = 0,
            Critical = 1,
            Recommended = 1 << 1,
            Optional = 1 << 2
        }

        /// <summary>
        /// To Define Severity values
        /// </summary>
        [FlagsAttribute]
        public enum SeverityValues
        {
            /// <summary>
            /// The form stored under UPDATEFILTER, built by AssignSeverityFlagValue.
            /// </summary>
            None = 0,
            IsCriticalUpdatesSelected = 1,
            IsRecommendedUpdatesSelected = 1 << 1,
            IsOptionalUpdatesSelected = 1 << 2
        }

        #endregion Configure update enums

        #region Settings enums

        /// <summary>
        /// To Define User Consent Values
        /// </summary>
        public enum UserConsentValues
        {
            /// <summary>
            /// SetUserConsentValues parses normalised CLI text into this enum; Enable is 0 and
            /// Disable is 1.
            /// </summary>
            Enable = 0,
            Disable
        }

        /// <summary>
        /// To Define AutoSuspendBitLocker Values
        /// </summary>
        public enum SuspendBitLockerValues
        {
            /// <summary>
            /// SetAutoSuspendBitLockerValue parses normalised CLI text into this enum.
            /// </summary>
            Enable = 0,
            Disable
        }

        /// <summary>
        /// To Define AdvancedDriverRestore options
        /// </summary>
        public enum AdvancedDriverRestoreTypes
        {
            /// <summary>
            /// SetAdvancedDriverRestoreValues parses normalised CLI text into this enum.
            /// </summary>
            Enable = 0,
            Disable
        }

        #endregion Settings enums
    }
}
