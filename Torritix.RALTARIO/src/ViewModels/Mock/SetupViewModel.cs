/*
 * Declares the setup view model; its base class supplies all of its behavior.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class SetupViewModel : SetupViewModelBase
    {
        public SetupViewModel()
        {
        }
    }
}
