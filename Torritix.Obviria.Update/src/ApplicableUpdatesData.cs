/*
 * Data-contract result holding one list of TorritixUpdatePackageInfo entries. Only a constructor
 * or a derived type can set it, and the parameterless constructor leaves it null.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ApplicableUpdatesData")]
    public class ApplicableUpdatesData : OperationResult
    {
        [DataMember(Name = "PdkUpdates")]
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; protected set; }

        public ApplicableUpdatesData()
        {
        }

        public ApplicableUpdatesData(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            this.PdkUpdates = pdkUpdates;
        }
    }
}
