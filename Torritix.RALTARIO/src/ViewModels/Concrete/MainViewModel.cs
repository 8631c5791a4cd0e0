/*
 * Sealed concrete main view model, declared with no members of its own.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class MainViewModel : MainViewModelBase
    {
    }
}
