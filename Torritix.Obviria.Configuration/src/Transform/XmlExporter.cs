/*
 * Writes the export walk as indented XML with no declaration. Start opens a Configuration root,
 * each scope becomes a Group element carrying a Name attribute, and each property becomes a
 * Property element that holds a typed value element or a ValueList. Start and Finish, like
 * EnterScope and ExitScope, must be called in pairs as ConfigHandler does, because each end call
 * closes whatever element is open and ignores the scope name.
 */
using System;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
    ///<summary>Exports config data to an XML stream.  The XML structure resembles the structure of C# config values container classes.</summary>
    public sealed class XmlExporter : ConfigExporter
    {
        private readonly XmlWriter _Writer;

        ///<summary>Constructs new instance of the class with the specified output stream.</summary>
        ///<param name="outStream">Output stream.  The stream does not need to support setting its Position property; however, writing happens from the current position onwards.</param>
        public XmlExporter(Stream outStream) : base(outStream)
        {
            // The writer wraps the stream held by the base class. Dispose disposes the writer
            // first, so its buffered output is written, and then the base disposes the stream.
            XmlWriterSettings xmlWriterSettings=new XmlWriterSettings {OmitXmlDeclaration = true, Indent = true};
            _Writer=XmlWriter.Create(outStream, xmlWriterSettings);
        }

        ///<summary>When overridden in derived classes, performs the dispose operation.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Writer.Dispose();
            }
            base.Dispose(disposing);
        }

        internal override void Start()
        {
            _Writer.WriteStartElement("Configuration");
        }

        internal override void EnterScope(string scopeName)
        {
            _Writer.WriteStartElement("Group");
            _Writer.WriteAttributeString("Name", scopeName);
        }

        internal override void Add(string propertyName, Type propertyType, object propertyValue)
        {
            _Writer.WriteStartElement("Property");
            _Writer.WriteAttributeString("Name", propertyName);
            // A null array leaves ValueList with no content, while an empty array gets an empty
            // text value, which sets it apart from the null case in the output. Each element gets
            // its own value element through WriteValue.
            if (propertyType.IsArray)
            {
                _Writer.WriteStartElement("ValueList");
                Array propertyValueArray=(Array)propertyValue;
                if(propertyValueArray != null)
                {
                    if (propertyValueArray.Length > 0)
                    {
                        foreach(object propertyValueArrayElement in propertyValueArray)
                        {
                            WriteValue(propertyValueArrayElement);
                        }
                    }
                    else
                    {
                        _Writer.WriteValue(string.Empty);
                    }
                }
                _Writer.WriteEndElement();
            }
            else
            {
                WriteValue(propertyValue);
            }
            _Writer.WriteEndElement();
        }

        internal override void ExitScope(string scopeName)
        {
            _Writer.WriteEndElement();
        }

        internal override void Finish()
        {
            // Closes the Configuration root opened by Start. Flush pushes buffered output to the
            // stream, which stays open here.
            _Writer.WriteEndElement();
            _Writer.Flush();
        }

        /// <summary>
        /// The element name depends on the runtime type, so the types that get a special text form
        /// are marked in the output. A null value gives an empty Value element.
        /// </summary>
        private void WriteValue(object value)
        {
            switch (value)
            {
                case null:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteEndElement();
                    break;
                // The TimeSpan text comes from ConvertEx.ToText and is tagged TimeSpanValue.
                case TimeSpan timeSpan:
                    _Writer.WriteStartElement("TimeSpanValue");
                    _Writer.WriteValue(FrameworkCore.ConvertEx.ToText(timeSpan));
                    _Writer.WriteEndElement();
                    break;
                // A char is written as a one-character string.
                case char chr:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteValue(chr.ToString());
                    _Writer.WriteEndElement();
                    break;
                // Written as a 32-bit or 64-bit integer to match the process pointer size.
                case IntPtr intPtr:
                    _Writer.WriteStartElement("IntPtrValue");
                    switch (IntPtr.Size)
                    {
                        case 4:
                            _Writer.WriteValue(intPtr.ToInt32());
                            break;
                        case 8:
                            _Writer.WriteValue(intPtr.ToInt64());
                            break;
                        default:
                            throw new InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", IntPtr.Size));
                    }
                    _Writer.WriteEndElement();
                    break;
                // XmlWriter.WriteValue has a long overload but no unsigned ones. A 32-bit value
                // fits in long, but a 64-bit value can exceed long.MaxValue, so it is written as
                // its decimal string.
                case UIntPtr uIntPtr:
                    _Writer.WriteStartElement("UIntPtrValue");
                    switch (UIntPtr.Size)
                    {
                        case 4:
                            _Writer.WriteValue((long)uIntPtr.ToUInt32());
                            break;
                        case 8:
                            _Writer.WriteValue(uIntPtr.ToUInt64().ToString());
                            break;
                        default:
                            throw new InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                    }
                    _Writer.WriteEndElement();
                    break;
                // Enums are written by their ToString text, the member name when one is defined,
                // not by number.
                case Enum enumValue:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteValue(enumValue.ToString());
                    _Writer.WriteEndElement();
                    break;
                // Other values go to XmlWriter.WriteValue(object), which applies XmlWriter's own
                // conversion to text.
                default:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteValue(value);
                    _Writer.WriteEndElement();
                    break;
            }
        }
    }
}
