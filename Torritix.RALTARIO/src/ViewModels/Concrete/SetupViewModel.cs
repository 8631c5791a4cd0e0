/*
 * Sealed concrete setup view model that relies entirely on its base class.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SetupViewModel : SetupViewModelBase
    {
    }
}
