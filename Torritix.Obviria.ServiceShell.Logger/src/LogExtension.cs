/*
 * Provides extension methods on ILog that raise Activity.log events: each public overload fixes a
 * CustomLevel and hands off to Activity. Activity gathers the application name, caller member
 * name, optional exception details and optional data into a property dictionary and sends one
 * LoggingEvent through ILogCustom.Custom. ConfigureLogManager's XML layout reads the
 * ApplicationName, MemberName and Data entries back out.
 */
using System;
using System.Runtime.CompilerServices;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Logger
{
    public static class LogExtension
    {
        /// <summary>
        /// caller is filled in by the compiler with the caller's member name and becomes part
        /// of the XML source element.
        /// </summary>
        public static void ActivityNormal(this ILog log, string applicationName, object message, LogPropertyDictionary data = null,
                                          [CallerMemberName] string caller = null)
        {
            Activity(log, applicationName, CustomLevel.Normal, message, null, caller, data);
        }

        public static void ActivityDiagnostic(this ILog log, string applicationName, object message, LogPropertyDictionary data = null,
                                              [CallerMemberName] string caller = null)
        {
            Activity(log, applicationName, CustomLevel.Diagnostic, message, null, caller, data);
        }

        [Obsolete("Use logging to Service.log instead")]
        public static void ActivityDebug(this ILog log, string applicationName, object message, LogPropertyDictionary data = null,
                                         [CallerMemberName] string caller = null)
        {
            Activity(log, applicationName, CustomLevel.Debug, message, null, caller, data);
        }

        [Obsolete("Use logging to Service.log instead")]
        public static void ActivityDebug(this ILog log, string applicationName, Exception exception, LogPropertyDictionary data = null,
                                         [CallerMemberName] string caller = null)
        {
            // This overload logs the fixed message Runtime Exception and puts the exception's
            // details into the property dictionary.
            Activity(log, applicationName, CustomLevel.Debug, "Runtime Exception", exception, caller, data);
        }

        private static void Activity(this ILog log, string applicationName, LogLevel logLevel, object message, Exception exception, string memberName,
                                     LogPropertyDictionary data)
        {
            // The cast throws InvalidCastException when the ILog passed in does not also implement
            // ILogCustom.
            var logCustom = (ILogCustom) log;

            var logPropertyDict = new LogPropertyDictionary
            {
                {"ApplicationName", applicationName}
            };

            if (exception != null)
            {
                logPropertyDict.Add("Error", exception.Message);
                // Type stores the exception's Type object itself. Stack is added only when a stack
                // trace exists, which is not the case for an exception that was created but never
                // thrown.
                logPropertyDict.Add("Type", exception.GetType());

                if (!string.IsNullOrEmpty(exception.StackTrace))
                {
                    logPropertyDict.Add("Stack", exception.StackTrace);
                }
            }

            if (memberName != null)
            {
                logPropertyDict.Add("MemberName", memberName);
            }

            if (data != null)
            {
                // The caller's dictionary is nested as a single Data entry, which the XML layout
                // expands into children of data.
                logPropertyDict.Add("Data", data);
            }

            // log.Name becomes the event's logger name, the first part of the XML source element.
            logCustom.Custom(new LoggingEvent(logLevel, message, null, log.Name, logPropertyDict));
        }
    }
}
