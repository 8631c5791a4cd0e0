/*
 * Result listing the update packages still pending installation, alongside an ApplicationInfo.
 * Both are set only through the constructor or a derived type, and the parameterless constructor
 * leaves them null.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "PendingInstallUpdatesData")]
    public class PendingInstallUpdatesData : OperationResult
    {
        [DataMember(Name = "ApplicationInfo")]
        public ApplicationInfo ApplicationInfo { get; protected set; }

        [DataMember(Name = "PendingInstallUpdates")]
        public List<TorritixUpdatePackageInfo> PendingInstallUpdates { get; protected set; }

        public PendingInstallUpdatesData()
        {
        }

        public PendingInstallUpdatesData(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> pendingInstallUpdates)
        {
            this.ApplicationInfo = applicationInfo;
            this.PendingInstallUpdates = pendingInstallUpdates;
        }
    }
}
