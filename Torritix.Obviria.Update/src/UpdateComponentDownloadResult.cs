/*
 * Pairs a DownloadResultCode with the package info of the component it refers to. The only
 * constructor takes both, so code that builds one must supply a code and a component.
 */
namespace Torritix.Obviria.Update
{
    using System.Runtime.Serialization;

    [DataContract(Name = "UpdateComponentDownloadResult")]
    public class UpdateComponentDownloadResult
    {
        [DataMember(Name = "Code")]
        public DownloadResultCode Code { get; protected set; }

        [DataMember(Name = "UpdateComponent")]
        public TorritixUpdatePackageInfo UpdateComponent { get; protected set; }

        public UpdateComponentDownloadResult(DownloadResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            this.Code = code;
            this.UpdateComponent = updateComponent;
        }
    }
}
