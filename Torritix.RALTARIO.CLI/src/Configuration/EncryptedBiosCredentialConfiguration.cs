/*
 * Holds a BIOS password and encryption key, copied from the general user settings when constructed
 * and replaceable afterwards through public setters.
 */
using System;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.CLI.Configuration
{
    public class EncryptedBiosCredentialConfiguration
    {
        public EncryptedBiosCredentialConfiguration()
        {
            BIOSPassword = Settings.General.BIOSPassword;
            BIOSEncryptionKey = Settings.General.BIOSEncryptionKey;
        }

        public String BIOSPassword { get; set; }
        public String BIOSEncryptionKey { get; set; }
    }
}
