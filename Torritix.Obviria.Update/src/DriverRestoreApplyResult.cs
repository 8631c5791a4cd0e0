/*
 * Apply result for a driver restore. It adds a creation timestamp and a per-device
 * DriverInstallResult list to the inherited reboot flag, which the full constructor passes up to
 * ApplyOperationResult.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "DriverRestoreApplyResult")]
    public class DriverRestoreApplyResult : ApplyOperationResult
    {
        [DataMember(Name = "CreateDate")]
        public DateTime CreateDate { get; protected set; }

        [DataMember(Name = "UpdatedDriverList")]
        public List<DriverInstallResult> UpdatedDriverList { get; protected set; }

        /// <summary>
        /// Leaves CreateDate at DateTime.MinValue and the list null.
        /// </summary>
        public DriverRestoreApplyResult() : base()
        {
        }

        public DriverRestoreApplyResult(DateTime createDate, List<DriverInstallResult> updatedDriverList, bool isRebootRequired) :
            base(isRebootRequired)
        {
            this.CreateDate = createDate;
            this.UpdatedDriverList = updatedDriverList;
        }
    }
}
