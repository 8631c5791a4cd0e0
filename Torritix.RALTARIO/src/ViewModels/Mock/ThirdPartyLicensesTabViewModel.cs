/*
 * Declares the third-party licenses tab view model, with nothing beyond its base class.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ThirdPartyLicensesTabViewModel : ThirdPartyLicensesTabViewModelBase
    {
        public ThirdPartyLicensesTabViewModel()
        {

        }
    }
}
