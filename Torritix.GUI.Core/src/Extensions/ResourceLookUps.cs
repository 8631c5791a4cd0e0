/*
 * Builds the application's localized strings and styles by merging XAML resource dictionaries into
 * a given ResourceDictionary. SetupLocalization first loads the Default strings and then the
 * strings of the current UI language, so keys in the language file take precedence over the
 * defaults in later lookups. LoadResources picks the resource assembly from the application's
 * string form and the folder from the manufacturer reported by ComputerSystem. It then adds each
 * dictionary by pack URI.
 */
using Torritix.Obviria.Logger;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Torritix.GUI.Core.Instrumentation;
using Constants = Torritix.GUI.Core.Constants;
using Manufacturer = Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer;

namespace Torritix.GUI.Core.Extensions
{
    public static class ResourceLookUps
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ResourceLookUps));
        /// <summary>
        /// Set by SetupLocalization to the language used for the second load; it keeps its last
        /// value if setup fails before that point.
        /// </summary>
        public static string LanguageName { get; set; }

        /// <summary>
        /// Returns null when the key is missing or the resource is not a T, whereas LoadResource
        /// throws in both cases.
        /// </summary>
        public static T TryLoadResource<T>(string resourceId, Application application) where T : class => application.TryFindResource(resourceId) as T;
        public static T LoadResource<T>(string resourceId, Application application) => (T)application.FindResource(resourceId);

        public static void SetupLocalization(ResourceDictionary resourceDictionary, Application application, bool isServiceWarnings)
        {
            try
            {
                // Both loads share one try, so a failure while loading Default also skips the
                // language load and leaves LanguageName unchanged.
                LoadResources("Default", resourceDictionary, application, isServiceWarnings);
                LanguageName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // Portuguese and Chinese use the full culture name instead; for example, zh-TW
                // stays zh-TW, which LoadResources lowercases to the file name zh-tw.xaml. Every
                // other culture uses two letters, such as de for de-DE.
                if (LanguageName.Contains("pt") || LanguageName.Contains("zh"))
                {
                    LanguageName = Thread.CurrentThread.CurrentUICulture.ToString();
                }
                LoadResources(LanguageName, resourceDictionary, application, isServiceWarnings);
            }
            catch (Exception ex)
            {
                _Logger.Error("SetupLocalization Error", ex);
            }
        }

        /// <summary>
        /// Attempts to load the application's associated resources only.
        /// </summary>
        /// <param name="languageName">Language name.</param>
        /// <param name="resourceDictionary">Resource dictionary to load.</param>
        /// <param name="application">Application that needs resources loaded.</param>
        /// <param name="isServiceWarnings"></param>
        public static void LoadResources(string languageName, ResourceDictionary resourceDictionary, Application application, bool isServiceWarnings)
        {
            // Load project specific string defaults (Common strings are handled at the parent level.)
            var type = application.ToString().ToLower();
            var appEdition = string.Empty;

            // Any other application string throws here, before any dictionary is added.
            // SetupLocalization catches and logs it, so nothing is merged.
            switch (type)
            {
                case "torritix.raltario.app":
                    appEdition = Constants.ApplicationEdition.TorritixCommandUpdate.ToString();
                    break;
                case "torritix.du.app":
                    appEdition = Constants.ApplicationEdition.TorritixUpdate.ToString();
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unexpected application type name '{0}'", type));
            }

            string sourcePath;
            // Service warning files are chosen by edition and language only, which skips the
            // manufacturer query and the styles dictionary.
            if (isServiceWarnings)
            {
                // Get service warning resource files based on edition(dcu/du)
                sourcePath = string.Format("/{0};component/Resources/Strings/ServiceWarnings/{1}.xaml", appEdition,
                    languageName.ToLower());
            }
            else
            {
                var manufacturer = ComputerSystem.GetManufacturer();
                string manufacturerPath;
                // Unknown and Cyberel both map to the Torritix folder. Any other manufacturer
                // value throws, which ends the whole LoadResources call.
                switch (manufacturer)
                {
                    // Fallback on Torritix. We want to tell these clients 
                    // "Something is wrong, contact Support directly"
                    case Manufacturer.Unknown:
                        manufacturerPath = "Torritix";
                        break;

                    case Manufacturer.Cyberel:
                        manufacturerPath = "Torritix";
                        break;

                    case Manufacturer.Torritix:
                        // On Torritix hardware the TorritixUpdate edition uses the Cyberel
                        // resource folder, and every other path uses Torritix.
                        switch (appEdition)
                        {
                            case "TorritixCommandUpdate":
                                manufacturerPath = "Torritix";
                                break;
                            case "TorritixUpdate":
                                manufacturerPath = "Cyberel";
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("applicationEdition");
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("manufacturer");
                }

                // Get string resource files based on language
                sourcePath = string.Format("/{0};component/Resources/Strings/{1}/{2}.xaml", appEdition,
                    manufacturerPath,
                    languageName.ToLower());

                // Get Styles resource files
                var sourceStylesPath = string.Format("/{0};component/Resources/Styles/{1}.xaml", appEdition,
                    manufacturerPath);
                try
                {
                    var sourceStyles = new Uri(sourceStylesPath, UriKind.Relative);
                    // The styles dictionary is merged before the strings dictionary of the same
                    // call. A missing styles file is only logged, so the strings still load.
                    resourceDictionary.MergedDictionaries.Add(new ResourceDictionary
                    {
                        Source = sourceStyles,
                    });
                }
                catch (IOException e)
                {
                    _Logger.Debug(string.Format("Load resource for '{0}' failed", sourceStylesPath), e);
                }
            }

            try
            {
                var source = new Uri(sourcePath, UriKind.Relative);
                // For example, with edition TorritixCommandUpdate, manufacturer Unknown and
                // language de, the source is
                // /TorritixCommandUpdate;component/Resources/Strings/Torritix/de.xaml. That is a
                // pack URI into the assembly named by the edition.
                resourceDictionary.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = source,
                });
            }
            catch (IOException e)
            {
                // Only an IOException, which WPF raises for a missing pack resource, is logged and
                // ignored; other errors propagate to the caller.
                _Logger.Debug(string.Format("Load resource for '{0}' failed", sourcePath), e);
            }
        }
    }
}
