/*
 * Fills the sidebar's system and update fields. At construction it runs four management service
 * queries for model, serial and BIOS, operating system and enclosure data, classifies the machine,
 * loads the last update check and last install times, and builds a URL-escaped feedback link from
 * those values. Each query helper catches its own errors and returns null, so GetSystemDetails
 * copies only what arrived and logs what did not. SetFeedbackLinkValues reads ModelName,
 * ServiceTag, Bios and OsInfo, and it overwrites Bios and OsInfo with their escaped forms. Refresh
 * later reloads only the two dates.
 */
using Torritix.Obviria.WindowsManagement;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;
using System;
using System.Text.RegularExpressions;
using System.Reflection;
using Torritix.App.Core.Configuration;
using Torritix.GUI.Core;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SideBarViewModel : SideBarViewModelBase
    {
        /// <summary>
        /// Case-insensitive pattern that GetSystemType tests against the model name; a match
        /// classifies the machine as Tablet whatever the chassis type is.
        /// </summary>
        private const string REGEX_TABLET = "(venue.*pro.*)";

        /// <summary>
        /// GetSystemDetails must come before SetFeedbackLinkValues: swapping them would build the
        /// link from unset values, each of which EncodeLinkValue turns into "NULL".
        /// </summary>
        public SideBarViewModel() : base()
        {
            GetSystemDetails();
            RefreshLastCheckDate();
            RefreshLastUpdateDate();
            SetFeedbackLinkValues();
        }

        /// <summary>
        /// Reloads only the two dates; model, serial, BIOS, OS text and the feedback link keep the
        /// values set in the constructor.
        /// </summary>
        public override void Refresh()
        {
            RefreshLastCheckDate();
            RefreshLastUpdateDate();
        }

        /// <summary>
        /// Each property is set only when its query returned an object, so a failed query leaves
        /// that property at whatever the base class holds. SystemType is computed only when a model
        /// name was found.
        /// </summary>
        private void GetSystemDetails()
        {
            _logger.Info("Get System Details");

            // Starts at the enum's zero value and stays there when no enclosure reports a chassis
            // code defined in SystemChassisType; GetSystemType then maps it like any other value.
            GUI.Core.Constants.SystemChassisType systemChassisType = 0;

            ComputerSystemModel computerSystemModelDetails = GetComputerSystemModelDetails();
            if (computerSystemModelDetails != null)
            {
                _logger.Info("ComputerSystemModel is not null");
                ModelName = computerSystemModelDetails.Model;
                _logger.Info("Model Name: " + ModelName);
            }
            else
            {
                _logger.Info("ComputerSystemModel is null");
            }

            Win32_BIOSModel win32BIOSModeldetails = GetWin32BIOSModelDetails();
            if (win32BIOSModeldetails != null)
            {
                _logger.Info("Win32BIOSModel is not null");
                ServiceTag = win32BIOSModeldetails.SerialNumber;
                Bios = win32BIOSModeldetails.SMBIOSBIOSVersion;
                _logger.Info("Serial Number: " + ServiceTag + " BIOS Version: " + Bios);
            }
            else
            {
                _logger.Info("Win32BIOSModel is null");
            }

            Win32_OperatingSystemModel win32OperatingSystemModelDetails = GetWin32OperatingSystemModelDetails();
            if (win32OperatingSystemModelDetails != null)
            {
                _logger.Info("Win32OperatingSystemModel is not null");
                // Joins caption, architecture and version with single spaces, so the parts "A",
                // "64-bit" and "1.2" give "A 64-bit 1.2". SetFeedbackLinkValues later escapes this
                // string.
                OsInfo = String.Format("{0} {1} {2}", win32OperatingSystemModelDetails.Caption, win32OperatingSystemModelDetails.OSArchitecture, win32OperatingSystemModelDetails.Version);
                _logger.Info("Operating System Info: " + OsInfo);
            }
            else
            {
                _logger.Info("Win32OperatingSystemModel is null");
            }

            Win32_SystemEnclosureModel[] win32SystemEnclosureModelDetails = GetWin32SystemEnclosureModelDetails();
            if (win32SystemEnclosureModelDetails != null)
            {
                _logger.Info("Win32SystemEnclosureModel is not null");

                // Visits every chassis value of every enclosure, and each defined value overwrites
                // the one before, so the last defined value in array order wins. Undefined codes
                // are skipped, so the cast never yields an unnamed enum value.
                foreach (Win32_SystemEnclosureModel win32SystemEnclosureModel in win32SystemEnclosureModelDetails)
                {
                    foreach (Win32_SystemEnclosureModel.ChassisTypesValues chassisTypesValues in win32SystemEnclosureModel.ChassisTypes)
                    {
                        if (Enum.IsDefined(typeof(GUI.Core.Constants.SystemChassisType), (int)chassisTypesValues))
                        {
                            systemChassisType = (GUI.Core.Constants.SystemChassisType)chassisTypesValues;
                        }
                    }
                }
                _logger.Info("System Chassis Type: " + systemChassisType);
            }
            else
            {
                _logger.Info("Win32SystemEnclosureModel is null");
            }

            // A failure during classification is logged and leaves SystemType unchanged instead of
            // breaking construction.
            try
            {
                if (!string.IsNullOrEmpty(ModelName))
                {
                    _logger.Info("Model Name: " + ModelName + "System Chassis Type: " + systemChassisType);
                    SystemType = GetSystemType(ModelName, systemChassisType);
                    _logger.Info("System Type: " + SystemType.ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while getting SystemType.", ex);
            }
        }

        /// <summary>
        /// Tests the name pattern first and then maps the chassis type. For example, Tower with a
        /// non-matching name gives Desktop and Convertible gives Notebook; All_in_One,
        /// IoT_Gateway_Device and every unlisted value give Other.
        /// </summary>
        private GUI.Core.Constants.SystemType GetSystemType(string modelName, GUI.Core.Constants.SystemChassisType systemChassisType)
        {
            GUI.Core.Constants.SystemType systemtype = GUI.Core.Constants.SystemType.Other;
            var regexResult = Regex.IsMatch(modelName, REGEX_TABLET, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            if (regexResult)
            {
                systemtype = GUI.Core.Constants.SystemType.Tablet;
                return systemtype;
            }

            switch (systemChassisType)
            {
                case GUI.Core.Constants.SystemChassisType.All_in_One:
                case GUI.Core.Constants.SystemChassisType.IoT_Gateway_Device:
                    systemtype = GUI.Core.Constants.SystemType.Other;
                    break;
                case GUI.Core.Constants.SystemChassisType.Notebook:
                case GUI.Core.Constants.SystemChassisType.Sealed_case_PC:
                case GUI.Core.Constants.SystemChassisType.Convertible:
                    systemtype = GUI.Core.Constants.SystemType.Notebook;
                    break;
                case GUI.Core.Constants.SystemChassisType.Docking_Station:
                    systemtype = GUI.Core.Constants.SystemType.Dock;
                    break;
                case GUI.Core.Constants.SystemChassisType.Mini_tower:
                case GUI.Core.Constants.SystemChassisType.Tower:
                    systemtype = GUI.Core.Constants.SystemType.Desktop;
                    break;
                default:
                    systemtype = GUI.Core.Constants.SystemType.Other;
                    break;
            }

            return systemtype;
        }

        /// <summary>
        /// Asks the update client for its last check time. If creating the handler or the call
        /// throws, LastCheckForUpdates becomes DateTime.MaxValue, which keeps a failure distinct
        /// from a real time.
        /// </summary>
        private void RefreshLastCheckDate()
        {
            try
            {
                var handler = new InstanceHandler(App.ApplicationInfo);

                handler.ExecuteClient(delegate (UpdateClient T)
                {
                    LastCheckForUpdates = T.GetLastCheck();
                }, 3);
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                LastCheckForUpdates = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Uses the Timestamp of the last item in the list that UpdateHistoryViewModel returns. An
        /// empty history gives DateTime.MinValue and any exception gives DateTime.MaxValue, so the
        /// two sentinels tell "nothing installed" apart from "lookup failed".
        /// </summary>
        private void RefreshLastUpdateDate()
        {
            try
            {
                var entries = App.Current.ViewModelLocator.UpdateHistoryViewModel.GetHistory();

                if (entries.Count == 0)
                {
                    LastInstallUpdates = DateTime.MinValue;
                }
                else
                {
                    var entry = entries[entries.Count - 1];
                    LastInstallUpdates = entry.Timestamp;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                LastInstallUpdates = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Passes each value through EncodeLinkValue before it goes into the DCUCfg.FeedbackURL
        /// format string, so missing values appear as "NULL" and spaces or symbols are
        /// percent-encoded.
        /// </summary>
        private void SetFeedbackLinkValues()
        {
            try
            {
                string appVersion = string.Empty;
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                appVersion = string.Format("{0}.{1}.{2}", version.Major.ToString(), version.Minor.ToString(), version.Build.ToString());
                AppLanguageId = ResourceLookUps.LoadResource<int>("localFeedbackLanguageId", App.Current);
                Version = EncodeLinkValue(appVersion);
                ModelValue = EncodeLinkValue(ModelName);
                Svctag = EncodeLinkValue(ServiceTag);
                // Bios and OsInfo are reassigned here, so after construction they hold escaped
                // text instead of the raw values read in GetSystemDetails.
                Bios = EncodeLinkValue(Bios);
                OsInfo = EncodeLinkValue(OsInfo);
                OsLanguageSetting = EncodeLinkValue(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
                FeedbackLinkUrl = string.Format(DCUCfg.FeedbackURL, AppLanguageId, Version, ModelValue, Svctag, Bios, OsInfo, OsLanguageSetting);
            }
            catch (Exception ex)
            {
                // Attaches each value gathered so far to the exception before logging it, so the
                // log shows how far the link building got. Fields not reached yet still carry
                // their earlier values.
                ex.Data.Add("LanguageId", AppLanguageId.ToString());
                ex.Data.Add("AppVersion", Version);
                ex.Data.Add("Model", ModelValue);
                ex.Data.Add("ServiceTag", Svctag);
                ex.Data.Add("BiosVersion", Bios);
                ex.Data.Add("OsInfo", OsInfo);
                ex.Data.Add("OsLanguage", OsLanguageSetting);
                _logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// Blank or whitespace-only input becomes the literal "NULL". Anything else is trimmed and
        /// percent-encoded, so " A 01 " becomes "A%2001".
        /// </summary>
        private string EncodeLinkValue(string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim()))
            {
                return "NULL";
            }

            return System.Uri.EscapeDataString(value.Trim());
        }

        /// <summary>
        /// The delegate writes into the captured local, which is returned once ExecuteCommand
        /// completes. Any exception yields null, which GetSystemDetails logs as a missing model.
        /// </summary>
        private ComputerSystemModel GetComputerSystemModelDetails()
        {
            _logger.Info("Entering GetComputerSystemModelDetails method");
            ComputerSystemModel computerSystemModelDetails = null;

            try
            {
                ServiceHandler<IComputerSystem> handler = new ServiceHandler<IComputerSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
                handler.ExecuteCommand(delegate (IComputerSystem T)
                {
                    computerSystemModelDetails = T.Get();
                }, 3);

                return computerSystemModelDetails;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetComputerSystemModelDetails method.", ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same capture-and-return pattern against the BIOS service; a null result leaves
        /// ServiceTag and Bios unset.
        /// </summary>
        private Win32_BIOSModel GetWin32BIOSModelDetails()
        {
            _logger.Info("Entering GetWin32BIOSModelDetails method");
            Win32_BIOSModel win32BIOSModelDetails = null;

            try
            {
                ServiceHandler<IWin32_BIOS> handler = new ServiceHandler<IWin32_BIOS>(ServiceFactoryPool.Get("WindowsManagement.Principal"));

                handler.ExecuteCommand(delegate (IWin32_BIOS T)
                {
                    win32BIOSModelDetails = T.Get();
                }, 3);

                return win32BIOSModelDetails;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetWin32BIOSModelDetails method.", ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same pattern against the operating system service; a null result leaves OsInfo
        /// unset until SetFeedbackLinkValues encodes it as "NULL".
        /// </summary>
        private Win32_OperatingSystemModel GetWin32OperatingSystemModelDetails()
        {
            _logger.Info("Entering GetWin32OperatingSystemModelDetails method");
            Win32_OperatingSystemModel win32OperatingSystemModel = null;

            try
            {
                ServiceHandler<IWin32_OperatingSystem> handler = new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));

                handler.ExecuteCommand(delegate (IWin32_OperatingSystem T)
                {
                    win32OperatingSystemModel = T.Get();
                }, 3);

                return win32OperatingSystemModel;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetWin32OperatingSystemModelDetails method.", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the whole array, so several enclosures can be reported; GetSystemDetails scans
        /// all of them for chassis codes.
        /// </summary>
        private Win32_SystemEnclosureModel[] GetWin32SystemEnclosureModelDetails()
        {
            _logger.Info("Entering GetWin32SystemEnclosureModelDetails method");

            Win32_SystemEnclosureModel[] win32SystemEnclosureModelDetails = null;

            try
            {
                ServiceHandler<IWin32_SystemEnclosure> handler = new ServiceHandler<IWin32_SystemEnclosure>(ServiceFactoryPool.Get("WindowsManagement.Principal"));

                handler.ExecuteCommand(delegate (IWin32_SystemEnclosure T)
                {
                    win32SystemEnclosureModelDetails = T.Get();
                }, 3);

                return win32SystemEnclosureModelDetails;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred in GetWin32SystemEnclosureModelDetails method.", ex);
                return null;
            }
        }
    }
}
