namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the results of the service's operations. Every derived type that is returned typed
    /// as this base is listed as a KnownType (ApplyOperationResult lists its own).
    /// </summary>
    [Serializable]
    [KnownType(typeof(ApplicableUpdatesData))]
    [KnownType(typeof(ApplicableIsvUpdatesData))]
    [KnownType(typeof(ApplicablePdkAndIsvUpdatesData))]
    [KnownType(typeof(ApplyOperationResult))]
    [KnownType(typeof(InventoryData))]
    [KnownType(typeof(IsTorritixCatalogSupportedResult))]
    [KnownType(typeof(PendingInstallUpdatesData))]
    [KnownType(typeof(UpdatesDownloadResult))]
    [DataContract(Name = "OperationResult")]
    public class OperationResult
    {
    }
}
