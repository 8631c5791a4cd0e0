/*
 * A sealed view-model that adds nothing to UserConsentViewModelBase. Its empty constructor only
 * runs the base constructor.
 */
namespace Torritix.RALTARIO.ViewModels.Concrete
{
    // Using Directives
    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;
    using Torritix.RALTARIO.ViewModels.Interface;

    /// <summary>
    /// UserConsentViewModel class
    /// </summary>
    public sealed class UserConsentViewModel : UserConsentViewModelBase
    {
        public UserConsentViewModel()
        {
        }
    }
}
