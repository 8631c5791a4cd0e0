/*
 * Copies the general download path and the catalog paths from the shared settings when
 * constructed. Assigning to these properties later does not change the settings.
 */
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.CLI.Configuration
{
    public class ConfigureSettingsModel
    {
        public ConfigureSettingsModel()
        {
            DownloadPath = Settings.General.DownloadPath;
            CatalogsPath = Settings.General.CatalogsPath;
        }

        public string DownloadPath { get; set; }

        public string[] CatalogsPath { get; set; }
    }
}
