/*
 * Result carrying one flag for whether the Torritix catalog is supported. The parameterless
 * constructor leaves the flag false.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "IsTorritixCatalogSupportedResult")]
    public class IsTorritixCatalogSupportedResult : OperationResult
    {
        [DataMember(Name = "IsTorritixCatalogSupported")]
        public bool IsTorritixCatalogSupported { get; protected set; }

        public IsTorritixCatalogSupportedResult()
        {
        }

        public IsTorritixCatalogSupportedResult(bool isTorritixCatalogSupported)
        {
            IsTorritixCatalogSupported = isTorritixCatalogSupported;
        }
    }
}
