/*
 * Adapts a log4net logger to ILog and ILogCustom. Each level method goes through Write, which
 * builds the facade's LoggingEvent, and Custom wraps that event as the message object of a log4net
 * event, so the layouts cast it back from MessageObject.
 */
using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// ILog over a log4net logger. The event itself travels as the log4net message object, so
    /// the layouts see the facade's LoggingEvent.
    /// </summary>
    internal sealed class Log : ILog, ILogCustom
    {
        private readonly log4net.Core.ILogger _Logger;

        public Log(log4net.Core.ILogger logger)
        {
            _Logger = logger;
        }

        public string Name => _Logger.Name;

        public void Debug(object message) => Write(LogLevel.Debug, message, null);
        public void Debug(object message, Exception exception) => Write(LogLevel.Debug, message, exception);
        public void Info(object message) => Write(LogLevel.Info, message, null);
        public void Info(object message, Exception exception) => Write(LogLevel.Info, message, exception);
        public void Warn(object message) => Write(LogLevel.Warn, message, null);
        public void Warn(object message, Exception exception) => Write(LogLevel.Warn, message, exception);
        public void Error(object message) => Write(LogLevel.Error, message, null);
        public void Error(object message, Exception exception) => Write(LogLevel.Error, message, exception);
        public void Fatal(object message) => Write(LogLevel.Fatal, message, null);
        public void Fatal(object message, Exception exception) => Write(LogLevel.Fatal, message, exception);

        public void Custom(LoggingEvent loggingEvent)
        {
            // typeof(Log) is passed as the caller stack boundary; the logger name, level and
            // exception come from the facade event, so a custom event may carry another logger's
            // name.
            _Logger.Log(new log4net.Core.LoggingEvent(typeof(Log), _Logger.Repository, loggingEvent.LoggerName,
                                                      loggingEvent.Level.Level, loggingEvent, loggingEvent.ExceptionObject));
        }

        private void Write(LogLevel level, object message, Exception exception)
        {
            // Checking first skips building the event when the level is disabled; Custom itself
            // does no such check.
            if (_Logger.IsEnabledFor(level.Level))
            {
                Custom(new LoggingEvent(level, message, exception, Name, null));
            }
        }
    }
}
