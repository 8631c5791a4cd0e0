/*
 * Base result for apply operations that records whether a reboot is needed. Its KnownType list
 * lets the data contract serializer accept the driver-restore, updates and ISV-updates result
 * subclasses wherever this type is declared.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [KnownType(typeof(DriverRestoreApplyResult))]
    [KnownType(typeof(UpdatesApplyResult))]
    [KnownType(typeof(ISVUpdatesApplyResult))]
    [DataContract(Name = "ApplyOperationResult")]
    public class ApplyOperationResult : OperationResult
    {
        [DataMember(Name = "IsRebootRequired")]
        public bool IsRebootRequired { get; protected set; }

        /// <summary>
        /// Leaves IsRebootRequired false.
        /// </summary>
        public ApplyOperationResult()
            : base()
        {
        }

        public ApplyOperationResult(bool isRebootRequired)
            : base()
        {
            this.IsRebootRequired = isRebootRequired;
        }
    }
}
