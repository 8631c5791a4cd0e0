namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Information about the proxy IP address as well as the credentials used to connect the proxy.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ProxyInfo")]
    public class ProxyInfo
    {
        /// <summary>
        /// Username/password info for this proxy.
        /// </summary>
        [DataMember(Name = "Credential")]
        public ProxyCredential Credential { get; set; }

        /// <summary>
        /// IP address for this proxy..
        /// </summary>
        [DataMember(Name = "Address")]
        public Uri Address { get; set; }
    }
}
