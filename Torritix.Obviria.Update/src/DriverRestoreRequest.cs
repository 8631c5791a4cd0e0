/*
 * Request to restore drivers. It adds a reboot consent flag and a dictionary of extended
 * parameters to the application info and invocation name held by OperationRequest.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "DriverRestoreRequest")]
    public class DriverRestoreRequest : OperationRequest
    {
        /// <summary>
        /// The field is private but still a data member, so the dictionary is serialized even
        /// though no public member exposes it. The constructor keeps the caller's reference.
        /// </summary>
        [DataMember(Name = "ExtendedParameters")]
        private Dictionary<string, object> _ExtendedParameters;

        [DataMember(Name = "RebootConsent")]
        public bool RebootConsent { get; protected set; }

        public DriverRestoreRequest()
        {
        }

        public DriverRestoreRequest(ApplicationInfo applicationInfo, string invocationName, bool rebootConsent, Dictionary<string, object> extendedParameters) :
            base(applicationInfo, invocationName)
        {
            this.RebootConsent = rebootConsent;
            _ExtendedParameters = extendedParameters;
        }
    }
}
