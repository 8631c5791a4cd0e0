/*
 * Adds no behavior of its own; construction goes straight to SourceLocationSettingsViewModelBase.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SourceLocationSettingsViewModel : SourceLocationSettingsViewModelBase
    {
        public SourceLocationSettingsViewModel()
            : base()
        {
        }
    }
}
