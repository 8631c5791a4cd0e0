/*
 * Wraps a log4net Level built from a number and a name; the five static instances use log4net's
 * standard values, and ToString gives the name that SimpleLayout prints.
 */
namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A level on log4net's numeric scale (Debug 30000 ... Fatal 110000).
    /// </summary>
    public class LogLevel
    {
        public static readonly LogLevel Debug = new LogLevel(30000, "DEBUG");
        public static readonly LogLevel Info = new LogLevel(40000, "INFO");
        public static readonly LogLevel Warn = new LogLevel(60000, "WARN");
        public static readonly LogLevel Error = new LogLevel(70000, "ERROR");
        public static readonly LogLevel Fatal = new LogLevel(110000, "FATAL");

        /// <summary>
        /// Any value is accepted; LogManager.Configure sets the root level to All, so values below
        /// Debug still pass.
        /// </summary>
        public LogLevel(int value, string name)
        {
            Level = new log4net.Core.Level(value, name);
        }

        internal log4net.Core.Level Level { get; }

        public override string ToString()
        {
            return Level.Name;
        }
    }
}
