/*
 * Sealed concrete settings view model that adds nothing to its base.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SettingsViewModel : SettingsViewModelBase
    {
    }
}
