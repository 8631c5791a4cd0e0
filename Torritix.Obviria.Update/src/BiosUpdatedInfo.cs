/*
 * Records which application and version installed a BIOS version for a release, and round-trips
 * through JSON with DataContractJsonSerializer. ToJsonString writes the four members. The string
 * constructor reads such text back by deserializing a temporary instance and copying its four
 * fields into this one.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;

    [Serializable]
    [DataContract(Name = "BiosUpdatedInfo")]
    public class BiosUpdatedInfo
    {
        [DataMember(Name = "ApplicationName")]
        public string ApplicationName { get; protected set; }

        [DataMember(Name = "ApplicationVersion")]
        public string ApplicationVersion { get; protected set; }

        [DataMember(Name = "InstalledVersion")]
        public string InstalledVersion { get; protected set; }

        [DataMember(Name = "ReleaseId")]
        public string ReleaseId { get; protected set; }

        public BiosUpdatedInfo()
        {
        }

        public BiosUpdatedInfo(string applicationName, string applicationVersion, string installedVersion, string releaseId)
        {
            this.ApplicationName = applicationName;
            this.ApplicationVersion = applicationVersion;
            this.InstalledVersion = installedVersion;
            this.ReleaseId = releaseId;
        }

        public BiosUpdatedInfo(string json)
        {
            // The text is encoded as UTF-16 before reading; the JSON reader detects the encoding
            // from the bytes, so output from ToJsonString reads back the same.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                // Malformed input makes ReadObject throw, so the constructor fails instead of
                // producing a partly filled object.
                var deserialized = (BiosUpdatedInfo)new DataContractJsonSerializer(typeof(BiosUpdatedInfo)).ReadObject(ms);
                this.ApplicationName = deserialized.ApplicationName;
                this.ApplicationVersion = deserialized.ApplicationVersion;
                this.InstalledVersion = deserialized.InstalledVersion;
                this.ReleaseId = deserialized.ReleaseId;
            }
        }

        public string ToJsonString()
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(BiosUpdatedInfo));
                serializer.WriteObject(ms, this);

                var json = ms.ToArray();
                // The serializer writes UTF-8, so the bytes are decoded as UTF-8 to recover the
                // JSON text.
                return Encoding.UTF8.GetString(json, 0, json.Length);
            }
        }
    }
}
