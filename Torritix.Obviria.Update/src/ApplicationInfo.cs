/*
 * Describes a calling application by name and version, with an optional telemetry consent flag and
 * notification URI, as a serializable data contract. Equality and hashing look only at Name and
 * Version. Two instances that differ only in consent or URI therefore compare equal and hash
 * alike.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    using Torritix.Obviria.FrameworkCore;

    [Serializable]
    [DataContract(Name = "ApplicationInfo")]
    public class ApplicationInfo
    {
        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        [DataMember(Name = "Version")]
        public string Version { get; protected set; }

        [DataMember(Name = "TelemetryConsent")]
        public bool? TelemetryConsent { get; protected set; }

        [DataMember(Name = "NotificationUri")]
        public Uri NotificationUri { get; protected set; }

        /// <summary>
        /// When omitted, consent defaults to null, meaning not stated, and the URI defaults to
        /// null.
        /// </summary>
        public ApplicationInfo(string name, string version, bool? telemetryConsent = default(bool?), Uri notificationUri = null)
        {
            this.Name = name;
            this.Version = version;
            this.TelemetryConsent = telemetryConsent;
            this.NotificationUri = notificationUri;
        }

        public override int GetHashCode()
        {
            return ObjectEx.CombineHashCode(
                this.Name,
                this.Version);
        }

        /// <summary>
        /// Returns true at once for the same reference. Otherwise obj must be an ApplicationInfo
        /// with equal Name and Version; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!ReferenceEquals(this, obj))
            {
                ApplicationInfo rhs = obj as ApplicationInfo;

                return rhs != null
                    && rhs.Name == this.Name
                    && rhs.Version == this.Version;
            }

            return true;
        }

        /// <summary>
        /// Goes through object.Equals, so two null operands compare equal and a single null
        /// compares unequal, without ever calling Equals on null.
        /// </summary>
        public static bool operator ==(ApplicationInfo left, ApplicationInfo right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ApplicationInfo left, ApplicationInfo right)
        {
            return !object.Equals(left, right);
        }
    }
}
