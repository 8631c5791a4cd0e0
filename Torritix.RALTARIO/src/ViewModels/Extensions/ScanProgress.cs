/*
 * Holds scan progress: total and completed counts plus language and timestamp strings. It is built
 * either from explicit values or by parsing an XML progress string. The parser reads the
 * attributes of the first InvColProgress element, matching their names regardless of case, and
 * logs then rethrows any exception. Input that fails the shape check leaves every field at its
 * default.
 */
using Torritix.Obviria.Logger;
using System;
using System.Xml;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ScanProgress
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ScanProgress));
        private int _completedInvComponents;
        private int _totalInvComponents;
        private string _lang;
        private string _timestamp;

        /// <summary>
        /// Parses the given string. A null string throws from StartsWith, and that exception is
        /// logged and rethrown.
        /// </summary>
        public ScanProgress(string icProgressXml)
        {
            LoadFromICProgressXML(icProgressXml);
        }

        public ScanProgress(int total, int completed, string lang, string timeStamp)
        {
            TotalInvComponents = total;
            CompletedInvComponents = completed;
            Lang = lang;
            Timestamp = timeStamp;
        }

        public string Timestamp
        {
            get { return _timestamp; }

            set { _timestamp = value; }
        }

        public string Lang
        {
            get { return _lang; }

            set { _lang = value; }
        }

        public int TotalInvComponents
        {
            get { return _totalInvComponents; }

            set { _totalInvComponents = value; }
        }

        public int CompletedInvComponents
        {
            get { return _completedInvComponents; }

            set { _completedInvComponents = value; }
        }

        private void LoadFromICProgressXML(string icprogress)
        {
            try
            {
                // Only text that starts with an XML declaration and ends with a self-closing tag
                // is parsed. For example, "<?xml ...?><InvColProgress .../>" is read, but text
                // ending in "</InvColProgress>" is ignored and the counts stay 0.
                if (icprogress.StartsWith("<?") && icprogress.EndsWith("/>"))
                {
                    // Setting XmlResolver to null stops LoadXml from resolving external entities
                    // or DTDs.
                    var xmlProgressDoc = new XmlDocument { XmlResolver = null };
                    xmlProgressDoc.LoadXml(icprogress);

                    string elementName = "InvColProgress";
                    // Only the first InvColProgress element is read. If there is none, the indexer
                    // returns null, and the resulting NullReferenceException is logged and
                    // rethrown.
                    foreach (XmlAttribute attribute in xmlProgressDoc.GetElementsByTagName(elementName)[0].Attributes)
                    {
                        // Attribute names are lowercased before matching, so "TotalInvComponents"
                        // and "totalinvcomponents" both match. Unrecognized attributes are
                        // skipped.
                        string attributeName = attribute.Name.ToString().ToLower();
                        switch (attributeName)
                        {
                            case "lang":
                                Lang = attribute.Value;
                                break;
                            case "timestamp":
                                Timestamp = attribute.Value;
                                break;
                            case "totalinvcomponents":
                                {
                                    int total;
                                    // When TryParse fails it sets total to 0, so a value such as
                                    // "abc" records 0 instead of throwing.
                                    int.TryParse(attribute.Value, out total);

                                    TotalInvComponents = total;
                                    break;
                                }

                            case "completedinvcomponents":
                                {
                                    int completed;
                                    int.TryParse(attribute.Value, out completed);

                                    CompletedInvComponents = completed;
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                // The rethrow lets the constructor's caller see the parse failure after it has
                // been logged.
                throw;
            }
        }
    }
}
