/*
 * Sealed concrete BIOS settings view model with no members of its own.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class BIOSSettingsViewModel : BIOSSettingsViewModelBase
    {
    }
}
