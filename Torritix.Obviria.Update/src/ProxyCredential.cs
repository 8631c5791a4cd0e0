namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Credential information for the proxy IP address.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ProxyCredential")]
    public class ProxyCredential
    {
        /// <summary>
        /// Domain in which the username/password info is applicable.
        /// </summary>
        [DataMember(Name = "Domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Username for the proxy IP address.
        /// </summary>
        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        /// <summary>
        /// Password for the proxy IP address.
        /// </summary>
        [DataMember(Name = "Password")]
        public string Password { get; set; }
    }
}
