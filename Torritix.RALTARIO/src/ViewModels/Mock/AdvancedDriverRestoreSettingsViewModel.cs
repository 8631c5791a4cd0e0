/*
 * Declares an empty constructor; all advanced driver restore behavior comes from the base class.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class AdvancedDriverRestoreSettingsViewModel : AdvancedDriverRestoreSettingsViewModelBase
    {
        public AdvancedDriverRestoreSettingsViewModel()
        {
        }
    }
}
