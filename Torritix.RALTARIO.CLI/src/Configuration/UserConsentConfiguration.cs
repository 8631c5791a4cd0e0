/*
 * Holds a settable user consent flag, which starts false because the constructor assigns nothing.
 */
using System;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.CLI.Configuration
{
    internal class UserConsentConfiguration
    {
        public Boolean UserConsent { get; set; }

        private Boolean IsUserConsentEnabled { get; }

        public UserConsentConfiguration()
        {
        }
    }
}
