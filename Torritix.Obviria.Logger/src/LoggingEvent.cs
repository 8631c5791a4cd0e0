using System;

namespace Torritix.Obviria.Logger
{
    public class LoggingEvent
    {
        private readonly object _Message;

        public LoggingEvent(LogLevel level, object message, Exception exception, string loggerName, LogPropertyDictionary properties)
        {
            Timestamp = DateTime.Now;
            Level = level;
            _Message = message;
            ExceptionObject = exception;
            LoggerName = loggerName;
            Properties = properties ?? new LogPropertyDictionary();
        }

        public DateTime Timestamp { get; }

        public LogLevel Level { get; }

        /// <summary>
        /// The message object as text; null when there is none.
        /// </summary>
        public string Message => _Message?.ToString();

        public Exception ExceptionObject { get; }

        public string LoggerName { get; }

        /// <summary>
        /// Never null; its indexer gives null for an absent key.
        /// </summary>
        public LogPropertyDictionary Properties { get; }
    }
}
