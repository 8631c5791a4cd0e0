/*
 * Holds the advanced driver restore settings. The constructor copies the enable flag, the cab path
 * and the cab-source flag from the shared settings. Setting these properties later does not write
 * back to those settings.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.CLI.Configuration
{
    public class AdvancedDriverRestoreConfiguration
    {
        public AdvancedDriverRestoreConfiguration()
        {
            this.CabPath = Settings.AdvancedDriverRestore.CabPath;
            this.IsAdvancedDriverRestoreEnabled = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            this.IsCabSourceTorritix = Settings.AdvancedDriverRestore.IsCabSourceTorritix;
        }

        public bool IsAdvancedDriverRestoreEnabled { get; set; }

        public string CabPath { get; set; }

        public bool IsCabSourceTorritix { get; set; }
    }
}
