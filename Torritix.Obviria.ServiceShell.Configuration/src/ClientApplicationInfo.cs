using System.Reflection;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// How each program names itself to the service: in its update requests, its scheduled
    /// events and the activity log. Telemetry consent is left to Settings.General.UserConsent.
    /// </summary>
    public static class ClientApplicationInfo
    {
        public static ApplicationInfo GetRALTARIOAppInfo()
        {
            return Create("Torritix Command | Update CLI");
        }

        public static ApplicationInfo GetDCUAppInfo()
        {
            return Create("Torritix Command | Update");
        }

        public static ApplicationInfo GetAppInfo()
        {
            return Create("Torritix Client Management Service");
        }

        private static ApplicationInfo Create(string name)
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(ClientApplicationInfo).Assembly;
            return new ApplicationInfo(name, assembly.GetName().Version.ToString());
        }
    }
}
