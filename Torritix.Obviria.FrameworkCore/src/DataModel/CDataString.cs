using System.Xml.Serialization;

namespace Torritix.Obviria.DataModel
{
    /// <summary>
    /// A catalog text (a Display element, plain or CDATA).
    /// </summary>
    public class CDataString
    {
        [XmlText]
        public string Value = string.Empty;

        public static explicit operator CDataString(string text)
        {
            return new CDataString { Value = text };
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
