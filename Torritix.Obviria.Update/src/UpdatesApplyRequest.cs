/*
 * Records what an apply call was asked to do: the packages to install, whether a reboot is
 * allowed, and free-form extra parameters. These sit on top of the caller and invocation name kept
 * by OperationRequest.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Request of an apply operation, as GetCurrentOperationRequest returns it.
    /// </summary>
    [Serializable]
    [DataContract(Name = "UpdatesApplyRequest")]
    public class UpdatesApplyRequest : OperationRequest
    {
        [DataMember(Name = "UpdateComponents")]
        public List<TorritixUpdatePackageInfo> UpdateComponents { get; protected set; }

        [DataMember(Name = "RebootConsent")]
        public bool RebootConsent { get; protected set; }

        [DataMember(Name = "ExtendedParameters")]
        public Dictionary<string, object> ExtendedParameters { get; protected set; }

        /// <summary>
        /// Stores the caller's list and dictionary themselves, not copies, so later changes to them
        /// show in this request.
        /// </summary>
        public UpdatesApplyRequest(ApplicationInfo applicationInfo, string invocationName, List<TorritixUpdatePackageInfo> updateComponents, bool rebootConsent, Dictionary<string, object> extendedParameters)
            : base(applicationInfo, invocationName)
        {
            this.UpdateComponents = updateComponents;
            this.RebootConsent = rebootConsent;
            this.ExtendedParameters = extendedParameters;
        }
    }
}
