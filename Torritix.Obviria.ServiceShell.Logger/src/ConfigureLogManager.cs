/*
 * Sets up logging with three outputs passed to LogManager.Configure in one call: a debugger output
 * limited to Debug, a size-rolled Service.log with one text line per event, and a size-rolled
 * Activity.log that writes each event as an XML element under a fixed root. The text pattern and
 * the XML layout both pass logger names and messages through SanitizeString. The XML layout reads
 * the ApplicationName, MemberName and Data properties that the LogExtension methods attach to each
 * event.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.ServiceShell.Configuration;

#pragma warning disable 1591

namespace Torritix.Obviria.ServiceShell.Logger
{
    public static class ConfigureLogManager
    {
        /// <summary>
        /// Builds one Service.log line as "[timestamp] {logger-&gt;level} message", with a
        /// year-month-day, 24-hour timestamp. A null from SanitizeString becomes empty text in
        /// string.Format. When an exception is attached, a newline and then its sanitized
        /// ToString() text follow the message. So logger A logging Started with no exception gives
        /// "[&lt;timestamp&gt;] {A-&gt;level} Started" and nothing after it.
        /// </summary>
        private static readonly Func<LoggingEvent, string> SERVICE_PATTERN
            = loggingEvent => string.Format("[{0:yyyy-MM-dd HH:mm:ss}] ", loggingEvent.Timestamp)
                              + string.Format("{{{0}->{1}}} ", SanitizeString(loggingEvent.LoggerName), loggingEvent.Level)
                              + string.Format("{0}", SanitizeString(loggingEvent.Message))
                              + string.Format("{0}", InsertNewlineIfStringNotNullOrEmpty(loggingEvent.ExceptionObject?.ToString()))
                              + string.Format("{0}", SanitizeString(loggingEvent.ExceptionObject?.ToString()));

        public static void Default()
        {
            var assembly = typeof(ConfigureLogManager).Assembly;

            LogManager.Configure(assembly,
                                 // Debug.log configuration (attached debugger)
                                 new DebugAppender
                                 {
                                     Layout = new SimpleLayout(),
                                     FilterList =
                                     {
                                         new LevelMatchFilter
                                         {
                                             // The filter keys on LogLevel.Debug, which is a
                                             // different LogLevel instance from CustomLevel.Debug.
                                             LogLevelToMatch = LogLevel.Debug
                                         }
                                     }
                                 },
                                 // Service.log configuration (concatenated logs)
                                 new RollingFileAppender
                                 {
                                     File = ServiceCfg.ApplicationData.ServiceLogPathName,

                                     MaxFileSize = (SizeUnit)1048576L,
                                     MaxFileCount = 10,

                                     LockingModel = new FileAppender.MinimalLock(),

                                     Layout = new PatternLayout(SERVICE_PATTERN)
                                     {
                                         IgnoresException = false
                                     },

                                     FilterList =
                                     {
                                         new LevelRangeFilter
                                         {
                                             LogLevelMax = LogLevel.Fatal,
                                             LogLevelMin = LogLevel.Debug
                                         }
                                     }
                                 },
                                 // Activity.log configuration (normal/diagnostic logs)
                                 new RollingFileAppender
                                 {
                                     File = ServiceCfg.ApplicationData.ActivityLogPathName,

                                     RollingStyle = RollingFileAppender.RollingMode.Size,
                                     MaxFileCount = 2,
                                     MaxFileSize = (SizeUnit)12582912L,

                                     LockingModel = new FileAppender.MinimalLock(),

                                     Encoding = Encoding.Unicode, 

                                     Layout = new XmlLayout(loggingEvent =>
                                     {
                                         // Each event becomes one LogEntry element, and a missing
                                         // ApplicationName gives an empty appname. Each key/value
                                         // pair in the Data property becomes a child element named
                                         // by its key, so keys must be valid XML names or XElement
                                         // throws. With no Data, the null content is ignored and
                                         // data stays empty.
                                         return new XElement("LogEntry",
                                                             new XElement("appname", loggingEvent.Properties["ApplicationName"] ?? string.Empty),
                                                             new XElement("level", loggingEvent.Level),
                                                             new XElement("timestamp", loggingEvent.Timestamp),
                                                             new XElement("source", BuildSource(loggingEvent)),
                                                             new XElement("message", SanitizeString(loggingEvent.Message) ?? string.Empty),
                                                             new XElement("trace", string.Empty),
                                                             new XElement("data",
                                                                          ((ILogPropertyDictionary)loggingEvent.Properties["Data"])?.Select(item => new XElement(item.Key, item.Value))));
                                     })
                                     {
                                         // All entries sit under a LogEntries root whose
                                         // attributes hold a fixed format version, application
                                         // name and application version; the file is UTF-16
                                         // (Encoding.Unicode).
                                         Root = new XElement("LogEntries",
                                                             new XAttribute("version", "1.0"),
                                                             new XAttribute("appname", "Torritix Command | Update"),
                                                             new XAttribute("appversion", "3.0"))
                                     },

                                     FilterList =
                                     {
                                         new LevelRangeFilter
                                         {
                                             // Using the level values 22000 to 28000, this span
                                             // also covers CustomLevel.Diagnostic at 25000.
                                             LogLevelMax = CustomLevel.Normal,
                                             LogLevelMin = CustomLevel.Debug
                                         }
                                     }
                                 }
                                );
        }

        /// <summary>
        /// Joins the sanitized logger name and the MemberName property with a dot. Logger Svc and
        /// member Start give Svc.Start, a member alone gives Start, and neither gives an empty
        /// string. A MemberName that is not a string is dropped by the as cast.
        /// </summary>
        private static string BuildSource(LoggingEvent loggingEvent)
        {
            var source = new StringBuilder();

            if (!string.IsNullOrEmpty(loggingEvent.LoggerName))
            {
                source.Append(SanitizeString(loggingEvent.LoggerName));
            }

            var memberName = loggingEvent.Properties["MemberName"] as string;

            if (!string.IsNullOrEmpty(memberName))
            {
                if (source.Length > 0)
                {
                    source.Append('.');
                }

                source.Append(memberName);
            }

            return source.ToString();
        }

        /// <summary>
        /// Returns null or empty input unchanged; otherwise replaces every ordinal, case-sensitive
        /// occurrence of one fixed namespace prefix with another.
        /// </summary>
        private static string SanitizeString(string logString)
        {
            if (string.IsNullOrEmpty(logString)) return logString;

            return logString.Replace("Torritix.Asimov", "Torritix.UpdateService");
        }

        /// <summary>
        /// Returns a line break only when exception text exists, so the exception starts its own
        /// line and nothing is added otherwise.
        /// </summary>
        private static string InsertNewlineIfStringNotNullOrEmpty(string logString)
        {
            if (string.IsNullOrEmpty(logString)) return string.Empty;

            return Environment.NewLine;
        }
    }
}
