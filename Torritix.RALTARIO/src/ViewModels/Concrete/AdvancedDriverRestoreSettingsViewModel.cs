/*
 * Sealed concrete view model; it adds no members to its base.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class AdvancedDriverRestoreSettingsViewModel : AdvancedDriverRestoreSettingsViewModelBase
    {
    }
}
