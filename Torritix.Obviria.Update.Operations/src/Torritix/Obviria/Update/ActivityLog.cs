using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.Xml;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Extracts from the activity log (Activity.log) what one application logged, as a UTF-16
    /// &lt;LogEntries&gt; document with the log's &lt;LogEntry&gt; elements.
    /// </summary>
    internal sealed class ActivityLog
    {
        private const string INSTALL = "Install";

        /// <summary>
        /// The application's entries logged within the time range. The log has one format and one
        /// language, which every request gets.
        /// </summary>
        public Stream ActivityLogGetStream(string pathName, string applicationName, TimeRange timeRange, Language language, LogFormat logFormat, PackageType packageType)
        {
            return ToStream(ReadEntries(pathName, applicationName).Where(entry => IsInRange(entry, timeRange)));
        }

        /// <summary>
        /// The application's install entries (data Type "Install").
        /// </summary>
        public Stream UpdateHistoryGetStream(string pathName, string applicationName)
        {
            return ToStream(ReadEntries(pathName, applicationName).Where(entry => (string)entry.Element("data")?.Element("Type") == INSTALL));
        }

        /// <summary>
        /// Entries whose appname starts with the application's name (the engine logs it with its
        /// version).
        /// </summary>
        private static IEnumerable<XElement> ReadEntries(string pathName, string applicationName)
        {
            if (!File.Exists(pathName))
            {
                return Enumerable.Empty<XElement>();
            }

            return XDocument.Load(TolerantXmlTextReader.Create(pathName)).Root.Elements("LogEntry")
                .Where(entry => ((string)entry.Element("appname") ?? string.Empty).StartsWith(applicationName, StringComparison.Ordinal))
                .ToList();
        }

        private static bool IsInRange(XElement entry, TimeRange timeRange)
        {
            return DateTime.TryParse((string)entry.Element("timestamp"), out DateTime timestamp) && timestamp >= timeRange.From && timestamp <= timeRange.To;
        }

        private static Stream ToStream(IEnumerable<XElement> entries)
        {
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, Encoding.Unicode, 4096, true))
            {
                new XDocument(new XElement("LogEntries", entries)).Save(writer);
            }
            stream.Position = 0;
            return stream;
        }
    }
}
