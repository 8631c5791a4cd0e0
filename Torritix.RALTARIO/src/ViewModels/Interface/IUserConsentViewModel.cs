using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Provides an interface for the User Consent View Model.
    /// </summary>
    public interface IUserConsentViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the user consent.
        /// </summary>
        bool UserConsent { get; set; }

        /// <summary>
        /// Gets a value indicating whether [user consent is enabled].
        /// </summary>
        bool IsUserConsentEnabled { get; }
    }
}
