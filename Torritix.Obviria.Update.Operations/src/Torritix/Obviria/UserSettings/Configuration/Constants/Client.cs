using System;

namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// The kinds of client applications the service serves.
    /// </summary>
    public static class Client
    {
        private static readonly string[] _ConsumerClientNames = { "Torritix Update", "Cyberel Update" };

        /// <summary>
        /// True for the consumer applications (Torritix Update, Cyberel Update), whatever their
        /// version suffix.
        /// </summary>
        public static bool IsConsumerClient(string applicationName)
        {
            return applicationName != null && Array.Exists(_ConsumerClientNames, name => applicationName.StartsWith(name, StringComparison.Ordinal));
        }
    }
}
