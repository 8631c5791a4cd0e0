/*
 * Sealed concrete view model that only inherits its base class's behavior.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class DownloadLocationSettingsViewModel : DownloadLocationSettingsViewModelBase
    {
    }
}
