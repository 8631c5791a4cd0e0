using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Reads the catalog models from their XML files.
    /// </summary>
    public static class XmlSerialized
    {
        /// <summary>
        /// Deserializes the file; DTDs and external entities are refused.
        /// </summary>
        public static T LoadFromFile<T>(this string path)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var stream = File.OpenRead(path))
            using (var reader = XmlReader.Create(stream, settings))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
