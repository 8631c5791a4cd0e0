using System.Net;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// What PlatinumProvider hands to the telemetry client.
    /// </summary>
    public class PlatinumConfiguration
    {
        public string ApiKey { get; set; }

        public string SecretKey { get; set; }

        public string WebSvcEndPoint { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int Timeout { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Null when the service is reached without a proxy.
        /// </summary>
        public WebProxy UserProxy { get; set; }
    }
}
