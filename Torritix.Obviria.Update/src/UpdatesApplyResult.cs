/*
 * Result of an apply operation: a list of per-package apply results, plus the isRebootRequired
 * flag that the constructor hands to the ApplyOperationResult base.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "UpdatesApplyResult")]
    public class UpdatesApplyResult : ApplyOperationResult
    {
        [DataMember(Name = "UpdateComponentApplyResultList")]
        public List<UpdateComponentApplyResult> UpdateComponentApplyResultList { get; protected set; }

        /// <summary>
        /// The list is stored as given.
        /// </summary>
        public UpdatesApplyResult(List<UpdateComponentApplyResult> updateComponentApplyResultList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            this.UpdateComponentApplyResultList = updateComponentApplyResultList;
        }
    }
}
