/*
 * Starts the download location view model with the download path saved in Settings.General.
 */
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public class DownloadLocationSettingsViewModel : DownloadLocationSettingsViewModelBase
    {
        public DownloadLocationSettingsViewModel()
        {
            DownloadPath = Settings.General.DownloadPath;
        }
    }
}
