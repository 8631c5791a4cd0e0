/*
 * Base request carrying the calling application's info and an invocation name. Its KnownType
 * entries let the updates-apply and driver-restore requests deserialize as this type.
 * ApplicationName and ApplicationVersion are read-only helpers that are not serialized and return
 * an empty string when ApplicationInfo is null.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [KnownType(typeof(UpdatesApplyRequest))]
    [KnownType(typeof(DriverRestoreRequest))]
    [DataContract(Name = "OperationRequest")]
    public class OperationRequest
    {
        [DataMember(Name = "ApplicationInfo")]
        public ApplicationInfo ApplicationInfo { get; protected set; }

        public string ApplicationName
        {
            get { return (this.ApplicationInfo != null) ? this.ApplicationInfo.Name : string.Empty; }
        }

        public string ApplicationVersion
        {
            get { return (this.ApplicationInfo != null) ? this.ApplicationInfo.Version : string.Empty; }
        }

        [DataMember(Name = "InvocationName")]
        public string InvocationName { get; protected set; }

        /// <summary>
        /// Protected, so outside code must use the public constructor and supply application info
        /// and an invocation name.
        /// </summary>
        protected OperationRequest()
        {
        }

        public OperationRequest(ApplicationInfo applicationInfo, string invocationName)
        {
            this.ApplicationInfo = applicationInfo;
            this.InvocationName = invocationName;
        }
    }
}
