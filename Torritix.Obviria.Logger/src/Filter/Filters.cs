namespace Torritix.Obviria.Logger.Filter
{
    /// <summary>
    /// An appender writes an event when one of its filters accepts the level.
    /// </summary>
    public abstract class LogFilter
    {
        internal abstract log4net.Filter.IFilter CreateFilter();
    }

    /// <summary>
    /// Accepts exactly one level.
    /// </summary>
    public class LevelMatchFilter : LogFilter
    {
        public LogLevel LogLevelToMatch { get; set; }

        internal override log4net.Filter.IFilter CreateFilter()
        {
            return new log4net.Filter.LevelMatchFilter { LevelToMatch = LogLevelToMatch.Level, AcceptOnMatch = true };
        }
    }

    /// <summary>
    /// Accepts the levels from LogLevelMin to LogLevelMax, both included.
    /// </summary>
    public class LevelRangeFilter : LogFilter
    {
        public LogLevel LogLevelMin { get; set; }

        public LogLevel LogLevelMax { get; set; }

        internal override log4net.Filter.IFilter CreateFilter()
        {
            return new log4net.Filter.LevelRangeFilter { LevelMin = LogLevelMin?.Level, LevelMax = LogLevelMax?.Level, AcceptOnMatch = true };
        }
    }
}
