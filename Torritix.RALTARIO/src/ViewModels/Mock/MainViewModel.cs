/*
 * Declares the main view model; the base class supplies all of its behavior.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class MainViewModel : MainViewModelBase
    {
        public MainViewModel()
        {
        }
    }
}
