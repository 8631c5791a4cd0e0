/*
 * Defines the kinds of notice given after updates and a data contract that pairs one of them with
 * an application. The contract round-trips through UTF-8 JSON.
 * ServiceCfg.UpdateScheduler.PendingNotification keeps that text in configuration and rebuilds the
 * object on each read.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.ServiceShell.Notifications
{
    /// <summary>
    /// What the user is told after updates were applied.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Unknown is the first member, so it is the enum's default value 0.
        /// </summary>
        Unknown,
        RebootRequired,
        RebootTimeGiven,
        RefreshRequired
    }

    /// <summary>
    /// A notification that was shown to the user for an application.
    /// </summary>
    [DataContract(Name = "PendingNotification")]
    public class PendingNotification
    {
        /// <summary>
        /// Deserialization does not call this constructor; the serializer fills the data members
        /// itself.
        /// </summary>
        public PendingNotification(ApplicationInfo applicationInfo, NotificationType notificationType)
        {
            ApplicationInfo = applicationInfo;
            NotificationType = notificationType;
        }

        /// <summary>
        /// The DataMember names fix the JSON keys, so renaming the properties leaves stored text
        /// readable; the private setters still let the serializer fill them.
        /// </summary>
        [DataMember(Name = "ApplicationInfo")]
        public ApplicationInfo ApplicationInfo { get; private set; }

        [DataMember(Name = "NotificationType")]
        public NotificationType NotificationType { get; private set; }

        public string ToJson()
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(PendingNotification)).WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Null for a null or empty text.
        /// </summary>
        public static PendingNotification FromJson(string json)
        {
            // A setting that was never stored reads as null, which maps to no notification instead
            // of a serializer exception.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (PendingNotification)new DataContractJsonSerializer(typeof(PendingNotification)).ReadObject(stream);
            }
        }
    }
}
