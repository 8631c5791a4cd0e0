using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Torritix.Obviria.FrameworkCore.Xml
{
    /// <summary>
    /// Reads a log whose root element is never closed, such as the activity log: the logger writes
    /// &lt;LogEntries …&gt; and then one &lt;LogEntry&gt; per line. The end of the file inside the root ends
    /// the document; an entry that is cut off (still being written) is left out.
    /// </summary>
    public static class TolerantXmlTextReader
    {
        private static readonly XmlReaderSettings _Settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

        /// <summary>
        /// Opens the file, also while the logger keeps it open for writing.
        /// </summary>
        public static XmlReader Create(string path)
        {
            string text;
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), true))
            {
                text = reader.ReadToEnd();
            }

            return XmlReader.Create(new StringReader(Complete(text)), _Settings);
        }

        /// <summary>
        /// The text as it is when it is well-formed; otherwise cut before the unfinished child of
        /// the root (or the line where reading failed) and closed with the root's end tag.
        /// </summary>
        private static string Complete(string text)
        {
            var open = new Stack<Tuple<string, int, int>>();
            using (var reader = XmlReader.Create(new StringReader(text), _Settings))
            {
                var lineInfo = (IXmlLineInfo)reader;
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            open.Push(Tuple.Create(reader.Name, lineInfo.LineNumber, lineInfo.LinePosition));
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            open.Pop();
                        }
                    }
                    return text;
                }
                catch (XmlException exception) when (open.Count > 0)
                {
                    var elements = open.Reverse().ToArray();
                    int cut = elements.Length > 1
                        ? Offset(text, elements[1].Item2, elements[1].Item3 - 1)
                        : Offset(text, exception.LineNumber, 1);
                    int rootEnd = text.IndexOf('>', Offset(text, elements[0].Item2, elements[0].Item3)) + 1;
                    return text.Substring(0, Math.Max(cut, rootEnd)) + "</" + elements[0].Item1 + ">";
                }
            }
        }

        /// <summary>
        /// The index of a 1-based line and column; \r\n, \r and \n each end a line.
        /// </summary>
        private static int Offset(string text, int line, int column)
        {
            int index = 0;
            for (int current = 1; current < line && index < text.Length; index++)
            {
                if (text[index] == '\n' || (text[index] == '\r' && (index + 1 >= text.Length || text[index + 1] != '\n')))
                {
                    current++;
                }
            }
            return Math.Min(text.Length, index + column - 1);
        }
    }
}
