/*
 * Pairs the ApplyResultCode from applying one ISV update component with the package info it refers
 * to. The only constructor takes both, so code that builds one must supply both.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ISVUpdateComponentApplyResult")]
    public class ISVUpdateComponentApplyResult
    {
        [DataMember(Name = "Code")]
        public ApplyResultCode Code { get; protected set; }

        [DataMember(Name = "UpdateComponent")]
        public TorritixUpdatePackageInfo UpdateComponent { get; protected set; }

        public ISVUpdateComponentApplyResult(ApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            this.Code = code;
            this.UpdateComponent = updateComponent;
        }
    }
}
