namespace Torritix.Obviria.Update
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Outcome of downloading one package. Ok and NoError are one outcome.
    /// </summary>
    [DataContract(Name = "DownloadResultCode")]
    public enum DownloadResultCode
    {
        [EnumMember]
        NoError = 0,
        Ok = NoError,

        [EnumMember]
        Error = 1,

        [EnumMember]
        HashError = 2,

        [EnumMember]
        SignatureError = 3,

        [EnumMember]
        DownloadTimeout = 4
    }
}
