/*
 * Data contract for a span between two DateTime values, built directly or by Last.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "TimeRange")]
    public class TimeRange
    {
        [DataMember(Name = "From")]
        public DateTime From { get; protected set; }

        [DataMember(Name = "To")]
        public DateTime To { get; protected set; }

        public TimeRange(DateTime from, DateTime to)
        {
            this.From = from;
            this.To = to;
        }

        /// <summary>
        /// The span up to now.
        /// </summary>
        public static TimeRange Last(TimeSpan span)
        {
            // Now is read once, so both ends come from the same local instant. For example,
            // Last(TimeSpan.FromHours(2)) at 10:00 gives 08:00 to 10:00.
            DateTime now = DateTime.Now;
            return new TimeRange(now - span, now);
        }
    }
}
