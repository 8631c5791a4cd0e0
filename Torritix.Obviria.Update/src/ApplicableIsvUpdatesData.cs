/*
 * Carries a list of IsvDevice entries as an OperationResult data contract. The parameterless
 * constructor leaves the list null, and the other constructor stores the caller's list reference
 * as given.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ApplicableIsvUpdatesData")]
    public class ApplicableIsvUpdatesData : OperationResult
    {
        [DataMember(Name = "InventoriedDevices")]
        public List<IsvDevice> InventoriedDevices { get; protected set; }

        public ApplicableIsvUpdatesData()
        {
        }

        public ApplicableIsvUpdatesData(List<IsvDevice> reportDevices)
        {
            InventoriedDevices = reportDevices;
        }
    }
}
