// Stands in for the proprietary telemetry client (Torritix.Pla.P1.MessageClient.dll): see README.md.
namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Settings of the telemetry client.
    /// </summary>
    public class MessageClientConfiguration
    {
        public string WebSvcEndPoint { get; set; }
        public string SecretKey { get; set; }
        public string ApiKey { get; set; }
        public int Timeout { get; set; }
        public ProxySettings UserProxy { get; set; }
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// An end point and a positive timeout are required.
        /// </summary>
        public bool IsValidConfiguration
        {
            get { return !string.IsNullOrWhiteSpace(WebSvcEndPoint) && Timeout > 0; }
        }
    }
}
