/*
 * The consent flag starts from the stored setting and changes only in memory here, with change
 * notification. Its enabled state is recomputed from Common.IsControlEnabled on every read.
 */
using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The user consent tab (Settings.General.UserConsent, saved by property name).
    /// </summary>
    public class UserConsentViewModelBase : ViewModel, IUserConsentViewModel
    {
        private bool _userConsent = Settings.General.UserConsent;

        public bool UserConsent
        {
            get { return _userConsent; }
            set { SetProperty(ref _userConsent, value); }
        }

        public bool IsUserConsentEnabled
        {
            // No change is raised, so a binding sees the value it read when it was set up.
            get { return Common.IsControlEnabled(); }
        }
    }
}
