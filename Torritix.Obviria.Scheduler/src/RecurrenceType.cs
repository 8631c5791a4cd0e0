/*
 * Kinds of recurrence, numbered from OneTimeOnly at 0, each next one adding 1.
 */
namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Recurrence type
    /// </summary>
    public enum RecurrenceType : int
    {
        OneTimeOnly = 0,
        EveryNumberOfDays,
        Weekly,
        Monthly
    }
}
