using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A named logger. Events go to the appenders that LogManager.Configure set up in this domain.
    /// </summary>
    public interface ILog
    {
        string Name { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }

    /// <summary>
    /// Logs a prebuilt event, e.g. one with a custom level and properties.
    /// </summary>
    public interface ILogCustom
    {
        void Custom(LoggingEvent loggingEvent);
    }
}
