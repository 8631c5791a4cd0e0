/*
 * Result of a download operation, as a list of per-package download results. OperationResult names
 * this type as a KnownType, so it serializes where an OperationResult is declared.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "UpdatesDownloadResult")]
    public class UpdatesDownloadResult : OperationResult
    {
        [DataMember(Name = "UpdateComponentDownloadResultList")]
        public List<UpdateComponentDownloadResult> UpdateComponentDownloadResultList { get; protected set; }

        public UpdatesDownloadResult(List<UpdateComponentDownloadResult> updateComponentDownloadResultList)
        {
            this.UpdateComponentDownloadResultList = updateComponentDownloadResultList;
        }
    }
}
