using System;
using System.IO;
using System.Xml.Linq;

namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// Turns an event into text. When IgnoresException is true, the appender writes the
    /// exception text after the entry itself.
    /// </summary>
    public abstract class LogLayout
    {
        public bool IgnoresException { get; set; } = true;

        internal virtual string Header => null;

        internal abstract string Format(LoggingEvent loggingEvent);

        internal log4net.Layout.ILayout CreateLayout()
        {
            return new Log4NetLayout(this);
        }

        private sealed class Log4NetLayout : log4net.Layout.LayoutSkeleton
        {
            private readonly LogLayout _Layout;

            public Log4NetLayout(LogLayout layout)
            {
                _Layout = layout;
                IgnoresException = layout.IgnoresException;
                Header = layout.Header;
            }

            public override void ActivateOptions()
            {
            }

            public override void Format(TextWriter writer, log4net.Core.LoggingEvent loggingEvent)
            {
                writer.Write(_Layout.Format((LoggingEvent)loggingEvent.MessageObject));
            }
        }
    }

    /// <summary>
    /// "LEVEL - message", one line per event.
    /// </summary>
    public class SimpleLayout : LogLayout
    {
        internal override string Format(LoggingEvent loggingEvent)
        {
            return loggingEvent.Level + " - " + loggingEvent.Message + Environment.NewLine;
        }
    }

    /// <summary>
    /// The text of the given function, followed by a line break.
    /// </summary>
    public class PatternLayout : LogLayout
    {
        private readonly Func<LoggingEvent, string> _Pattern;

        public PatternLayout(Func<LoggingEvent, string> pattern)
        {
            _Pattern = pattern;
        }

        internal override string Format(LoggingEvent loggingEvent)
        {
            return _Pattern(loggingEvent) + Environment.NewLine;
        }
    }

    /// <summary>
    /// One element per event, one per line. A new file starts with the start tag of Root, and
    /// the elements follow inside it; the end tag is never written, so the file is well-formed
    /// XML up to the missing end tag of Root.
    /// </summary>
    public class XmlLayout : LogLayout
    {
        private readonly Func<LoggingEvent, XElement> _Element;

        public XmlLayout(Func<LoggingEvent, XElement> element)
        {
            _Element = element;
            IgnoresException = false;
        }

        public XElement Root { get; set; }

        internal override string Header
        {
            get
            {
                if (Root == null) return null;

                // "<Root a=\"1\"></Root>" without its end tag.
                var text = new XElement(Root.Name, Root.Attributes(), string.Empty).ToString();

                return text.Substring(0, text.LastIndexOf("</", StringComparison.Ordinal)) + Environment.NewLine;
            }
        }

        internal override string Format(LoggingEvent loggingEvent)
        {
            return _Element(loggingEvent).ToString(SaveOptions.DisableFormatting) + Environment.NewLine;
        }
    }
}
