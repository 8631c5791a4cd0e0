/*
 * Apply result for ISV updates: a list of per-component results alongside the inherited reboot
 * flag. The full constructor hands that flag to ApplyOperationResult as given rather than deriving
 * it from the codes in the list.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ISVUpdatesApplyResult")]
    public class ISVUpdatesApplyResult : ApplyOperationResult
    {
        [DataMember(Name = "UpdateComponentApplyResultList")]
        public List<ISVUpdateComponentApplyResult> UpdateComponentApplyResultList { get; protected set; }

        public ISVUpdatesApplyResult() : base()
        {
        }

        public ISVUpdatesApplyResult(List<ISVUpdateComponentApplyResult> updateComponentApplyResultList, bool isRebootRequired) :
            base(isRebootRequired)
        {
            this.UpdateComponentApplyResultList = updateComponentApplyResultList;
        }
    }
}
