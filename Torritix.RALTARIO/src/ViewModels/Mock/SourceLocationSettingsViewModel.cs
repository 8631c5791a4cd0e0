/*
 * Starts the source location view model with the catalog paths from Settings.General, cast to a
 * string array.
 */
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class SourceLocationSettingsViewModel : SourceLocationSettingsViewModelBase
    {
        public SourceLocationSettingsViewModel()
        {
            CatalogsPath = (string[])Settings.General.CatalogsPath;
        }
    }
}
