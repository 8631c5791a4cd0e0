/*
 * Declares the BIOS settings view model, whose behavior comes entirely from its base class.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class BIOSSettingsViewModel : BIOSSettingsViewModelBase
    {
        public BIOSSettingsViewModel()
        {
        }
    }
}
