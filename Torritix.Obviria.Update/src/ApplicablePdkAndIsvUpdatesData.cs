/*
 * Data-contract result that pairs a list of TorritixUpdatePackageInfo entries with a list of
 * IsvDevice entries. Each list is serialized under its own member name and stays publicly settable
 * after construction.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ApplicablePdkAndIsvUpdatesData")]
    public class ApplicablePdkAndIsvUpdatesData : OperationResult
    {
        [DataMember(Name = "PdkUpdates")]
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; }

        [DataMember(Name = "IsvUpdates")]
        public List<IsvDevice> IsvUpdates { get; set; }

        public ApplicablePdkAndIsvUpdatesData()
        {
        }

        /// <summary>
        /// Stores both list references unchanged, so either may be null. The parameterless
        /// constructor leaves both lists null.
        /// </summary>
        public ApplicablePdkAndIsvUpdatesData(List<TorritixUpdatePackageInfo> pdkUpdates, List<IsvDevice> isvUpdates)
        {
            this.PdkUpdates = pdkUpdates;
            this.IsvUpdates = isvUpdates;
        }
    }
}
