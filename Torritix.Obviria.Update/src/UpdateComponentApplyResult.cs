/*
 * Pairs one update package with the ApplyResultCode its apply produced; UpdatesApplyResult carries
 * these in a list.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "UpdateComponentApplyResult")]
    public class UpdateComponentApplyResult
    {
        [DataMember(Name = "Code")]
        public ApplyResultCode Code { get; protected set; }

        [DataMember(Name = "UpdateComponent")]
        public TorritixUpdatePackageInfo UpdateComponent { get; protected set; }

        /// <summary>
        /// Stores the package as given, so it keeps TorritixUpdatePackageInfo's equality and can be
        /// matched against the requested packages.
        /// </summary>
        public UpdateComponentApplyResult(ApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            this.Code = code;
            this.UpdateComponent = updateComponent;
        }
    }
}
