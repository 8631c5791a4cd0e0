using System.Collections.Generic;
using System.Xml.Linq;

namespace Torritix.GUI.Core.Converters
{
    public static class XmlToDictionaryConverter
    {
        /// <summary>
        /// Convert an XElement to a dictionary object that has an key of the XElement's element name
        /// and the value of the XElement's value.
        /// </summary>
        /// <param name="xElement"></param>
        /// <returns></returns>
        public static Dictionary<string, string> XElementToDictionaryString(XElement xElement)
        {
            var dictionary = new Dictionary<string, string>();
            if (xElement != null)
            {
                // If the XElement we are passed has child elements go through it and extract key/values.
                if (xElement.HasElements)
                {
                    foreach (var nextElement in xElement.Elements())
                    {
                        if (!string.IsNullOrEmpty(nextElement.Value))
                        {
                            // Duplicate child names throw on Add, and empty-valued children are
                            // left out.
                            dictionary.Add(nextElement.Name.ToString(), nextElement.Value);
                        }
                    }
                }
                // There are no child elements in the element we were passed, use it's value
                else
                {
                    if (!string.IsNullOrEmpty(xElement.Value))
                    {
                        // A leaf element's value is stored under the fixed key "data".
                        dictionary.Add("data", xElement.Value);
                    }
                }
            }
            return dictionary;
        }
    }
}
