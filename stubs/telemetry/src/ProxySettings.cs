// Stands in for the proprietary telemetry client (Torritix.Pla.P1.MessageClient.dll): see README.md.
using System;
using System.Net;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// The proxy the client would reach the telemetry service through.
    /// </summary>
    public class ProxySettings
    {
        public Uri ProxyUri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public IWebProxy Proxy { get; set; }
    }
}
