/*
 * Reads configuration XML one node at a time and turns it into a sequence of import items: a scope
 * beginning for each non-empty Group, a property item for each non-empty Property when its end tag
 * is reached, and a scope ending when a Group closes. A stack of Element records in a field
 * mirrors the open tags, so nesting carries over from one call of Read to the next, while the
 * property being built exists only inside a single call. Value tags push ValueElement records.
 * Their text is parsed according to the tag name, and at the end tag the value is handed to the
 * current property, either as its single value or as one more list entry. Read returns null once
 * the reader has no more nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
    /// <summary>
    /// Callers pull items by calling Read repeatedly, and each call resumes at the node after the
    /// one where the previous call returned.
    /// </summary>
    public sealed class XmlImporter : ConfigImporter
    {
        /// <summary>
        /// Reader used for importing data from the underlying stream
        /// </summary>
        private readonly XmlReader _Reader;

        /// <summary>
        /// Stack of elements being parsed
        /// </summary>
        private readonly Stack<Element> _ElementStack = new Stack<Element>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlImporter"/> class.
        /// </summary>
        /// <param name="inStream">The stream providing input data.</param>
        public XmlImporter(Stream inStream)
            : base(inStream)
        {
            // The reader uses default settings, so whitespace, comment and declaration nodes reach
            // Read and are skipped there rather than being filtered out by the reader.
            _Reader = XmlReader.Create(inStream);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> if explicitly disposing; otherwise <c>false</c>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The reader is disposed only on an explicit dispose, and the base class is called
            // afterwards in both cases.
            if (disposing)
            {
                _Reader.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Performs actual reading of input configuration data.
        /// </summary>
        /// <returns>
        /// The read (parsed) <see cref="ImportItem"/>.
        /// </returns>
        /// <exception cref="InvalidFormatException">
        /// Unexpected element or an element structure encountered while parsing.
        /// </exception>
        internal override ImportItem Read()
        {
            // This item is local to the call, so a Property must open and close within a single
            // Read. A value tag met with no open property runs into the null checks below.
            PropertyItem result = null;

            // Each iteration consumes one node. Returning from inside the loop leaves the reader
            // just past that node, so the next call continues from there.
            while (_Reader.Read())
            {
                Element currentElement;
                ValueElement valueElement;
                // For an end tag this is the closing tag's name, while for a text node it is empty
                // and goes unused.
                string name = _Reader.Name;

                switch (_Reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (name)
                        {
                            case "Configuration":
                                // An empty Configuration element produces no end tag node, so it
                                // is not pushed. A record pushed for it would never be popped.
                                if (!_Reader.IsEmptyElement)
                                {
                                    _ElementStack.Push(new Element(name));
                                }
                                break;
                            case "Group":
                                // Stack.Peek throws InvalidOperationException on an empty stack,
                                // so a Group outside any Configuration fails here.
                                currentElement = _ElementStack.Peek();
                                switch (currentElement.Name)
                                {
                                    case "Configuration":
                                    case "Group":
                                        // An empty Group yields nothing and is skipped. A
                                        // non-empty one returns at once with its Name attribute,
                                        // which ends this call before any of its children are
                                        // read.
                                        if (!_Reader.IsEmptyElement)
                                        {
                                            _ElementStack.Push(new Element(name));
                                            return new ScopeItem(_Reader.GetAttribute("Name"), ScopeOccurence.Beginning);
                                        }
                                        break;
                                    default:
                                        throw new InvalidFormatException(string.Format("Parent element of Group expected to be either Configuration or Group instead of {0}", currentElement.Name));
                                }
                                break;
                            case "Property":
                                currentElement = _ElementStack.Peek();
                                switch (currentElement.Name)
                                {
                                    case "Group":
                                        // An empty Property creates no item and returns nothing,
                                        // because no end tag follows it.
                                        if (!_Reader.IsEmptyElement)
                                        {
                                            _ElementStack.Push(new Element(name));
                                            result = new PropertyItem(_Reader.GetAttribute("Name"));
                                        }
                                        break;
                                    default:
                                        throw new InvalidFormatException(string.Format("Parent element of Property expected to be Group instead of {0}", currentElement.Name));
                                }
                                break;
                            case "ValueList":
                                currentElement = _ElementStack.Peek();
                                switch (currentElement.Name)
                                {
                                    case "Property":
                                        if (!_Reader.IsEmptyElement)
                                        {
                                            // The list record starts with an empty object array.
                                            // Entries are added to the property itself, not to
                                            // this record.
                                            _ElementStack.Push(new ValueElement(name, new object[0]));
                                        }
                                        else
                                        {
                                            // An empty ValueList sets the property's value to
                                            // null, not to an empty list.
                                            if (result != null)
                                            {
                                                result.SetValue(null);
                                            }
                                            else
                                            {
                                                throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                                            }
                                        }
                                        break;
                                    default:
                                        throw new InvalidFormatException(string.Format("Parent element of {0} tag expected to be Property instead of {1}", name, currentElement.Name));
                                }
                                break;
                            case "TimeSpanValue":
                                // The typed tags fix the parsed type, while plain Value tags are
                                // handled as strings.
                                HandleValueElement<TimeSpan>(name, result);
                                break;
                            case "IntPtrValue":
                                HandleValueElement<IntPtr>(name, result);
                                break;
                            case "UIntPtrValue":
                                HandleValueElement<UIntPtr>(name, result);
                                break;
                            case "Value":
                                HandleValueElement(name, result);
                                break;
                            default:
                                throw new InvalidFormatException(string.Format("Unexpected element name '{0}'", name));
                        }
                        break;
                    case XmlNodeType.Text:
                        // Text made only of whitespace arrives as Whitespace nodes and is ignored
                        // below, so only real text gets here. Text placed directly inside
                        // Property, Group or Configuration fails the ValueElement check.
                        currentElement = _ElementStack.Peek();
                        valueElement = currentElement as ValueElement;
                        if (valueElement != null)
                        {
                            // Text is parsed according to the enclosing tag. A ValueList is also a
                            // ValueElement but has no case here, so text directly inside it is
                            // rejected.
                            switch (currentElement.Name)
                            {
                                case "TimeSpanValue":
                                    valueElement.Value = TimeSpan.Parse(_Reader.Value);
                                    break;
                                case "IntPtrValue":
                                    // The parsing width follows the process pointer size. In a
                                    // 64-bit process "5000000000" parses as a long, but in a
                                    // 32-bit process int.Parse overflows and throws.
                                    switch (IntPtr.Size)
                                    {
                                        case 4:
                                            valueElement.Value = new IntPtr(int.Parse(_Reader.Value));
                                            break;
                                        case 8:
                                            valueElement.Value = new IntPtr(long.Parse(_Reader.Value));
                                            break;
                                        default:
                                            throw new InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", IntPtr.Size));
                                    }
                                    break;
                                case "UIntPtrValue":
                                    switch (UIntPtr.Size)
                                    {
                                        case 4:
                                            valueElement.Value = new UIntPtr(uint.Parse(_Reader.Value));
                                            break;
                                        case 8:
                                            valueElement.Value = new UIntPtr(ulong.Parse(_Reader.Value));
                                            break;
                                        default:
                                            throw new InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                                    }
                                    break;
                                case "Value":
                                    // Plain values keep the raw text, and no conversion happens
                                    // here.
                                    valueElement.Value = _Reader.Value;
                                    break;
                                default:
                                    throw new InvalidFormatException(string.Format("Element {0} is not expected to have value {1}", currentElement.Name, _Reader.Value));
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException(string.Format("Current element is of type '{0}' instead of expected {1}", currentElement.GetType().Name, typeof(ValueElement).Name));
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Empty elements were never pushed and produce no end tag, so each pop
                        // stays paired with its matching push.
                        Element element = _ElementStack.Pop();
                        if (element.Name != name)
                        {
                            throw new InvalidFormatException(string.Format("Start tag '{0}' does not match end tag {1}", name, element.Name));
                        }
                        switch (name)
                        {
                            // Closing the root does not return. The loop goes on until the reader
                            // ends, and then Read returns null.
                            case "Configuration":
                                break;
                            case "Group":
                                // The ending scope lets the consumer pair it with the beginning
                                // returned at the Group's start tag.
                                return new ScopeItem(element.Name, ScopeOccurence.Ending);
                            case "Property":
                                // The property is returned only if it reports itself valid after
                                // all its value tags have been applied. Otherwise the input is
                                // rejected as a format error.
                                if (result != null)
                                {
                                    if (!result.IsValid)
                                    {
                                        throw new InvalidFormatException(string.Format("{0} was not fully populated from the provided input", result.GetType().Name));
                                    }
                                    return result;
                                }
                                else
                                {
                                    throw new InvalidOperationException("Result object was not created");
                                }
                            case "ValueList":
                                valueElement = element as ValueElement;
                                if (valueElement != null)
                                {
                                    if (result != null)
                                    {
                                        // If the item still reports itself not valid when the list
                                        // closes, it receives the list record's initial empty
                                        // object array. Entries that made it valid are left
                                        // untouched.
                                        if (!result.IsValid)
                                        {
                                            result.SetValue(valueElement.Value);
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Result object was not created");
                                    }
                                }
                                else
                                {
                                    throw new InvalidOperationException(string.Format("Current element is of type '{0}' instead of expected {1}", element.GetType().Name, typeof(ValueElement).Name));
                                }
                                break;
                            case "TimeSpanValue":
                            case "IntPtrValue":
                            case "UIntPtrValue":
                            case "Value":
                                valueElement = element as ValueElement;
                                if (valueElement != null)
                                {
                                    if (result != null)
                                    {
                                        // The value record has already been popped, so Peek now
                                        // sees its parent, and the parent decides between setting
                                        // the single value and appending to the list.
                                        currentElement = _ElementStack.Peek();
                                        switch (currentElement.Name)
                                        {
                                            case "Property":
                                                result.SetValue(valueElement.Value);
                                                break;
                                            case "ValueList":
                                                result.AddValue(valueElement.Value);
                                                break;
                                            default:
                                                throw new InvalidFormatException(string.Format("Parent element of {0} tag expected to be Property or ValueList instead of {1}", name, currentElement.Name));
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Result object was not created");
                                    }
                                }
                                else
                                {
                                    throw new InvalidOperationException(string.Format("Current element is of type '{0}' instead of expected {1}", element.GetType().Name, typeof(ValueElement).Name));
                                }
                                break;
                            default:
                                throw new InvalidFormatException(string.Format("Unexpected element name '{0}'", name));
                        }
                        break;
                    case XmlNodeType.None:
                    case XmlNodeType.Attribute:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.EntityReference:
                    case XmlNodeType.Entity:
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Comment:
                    case XmlNodeType.Document:
                    case XmlNodeType.DocumentType:
                    case XmlNodeType.DocumentFragment:
                    case XmlNodeType.Notation:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.EndEntity:
                    case XmlNodeType.XmlDeclaration:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("NodeType");
                }
            }

            // Null is returned once the reader has no more nodes, even if elements are still open
            // on the stack.
            return null;
        }

        /// <summary>
        /// Handles primitive value type element.
        /// </summary>
        /// <typeparam name="T">The type of the element's value.</typeparam>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="propertyItem">The property item.</param>
        /// <exception cref="InvalidFormatException">Unexpected parent element.</exception>
        private void HandleValueElement<T>(string tagName, PropertyItem propertyItem)
        {
            // Every value tag comes through here, and its parent decides whether the value becomes
            // the property's single value or one list entry.
            Element currentElement = _ElementStack.Peek();

            switch (currentElement.Name)
            {
                case "Property":
                    // Strings start as string.Empty and other types as default(T). So
                    // <Value></Value>, which yields no text node, becomes an empty string, while
                    // an empty <Value/> below gives default(T), which is null for strings.
                    if (!_Reader.IsEmptyElement)
                    {
                        _ElementStack.Push(new ValueElement(tagName, typeof(T) == typeof(string) ? string.Empty : (object)default(T)));
                    }
                    else
                    {
                        if (propertyItem != null)
                        {
                            // An empty tag has no end tag node, so its value is applied right
                            // away. For example, <TimeSpanValue/> sets TimeSpan.Zero.
                            propertyItem.SetValue(default(T));
                        }
                        else
                        {
                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                        }
                    }
                    break;
                case "ValueList":
                    if (!_Reader.IsEmptyElement)
                    {
                        _ElementStack.Push(new ValueElement(tagName, typeof(T) == typeof(string) ? string.Empty : (object)default(T)));
                    }
                    else
                    {
                        if (propertyItem != null)
                        {
                            // An empty tag inside a list appends default(T) at once, for example
                            // null for <Value/>.
                            propertyItem.AddValue(default(T));
                        }
                        else
                        {
                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                        }
                    }
                    break;
                default:
                    throw new InvalidFormatException(string.Format("Parent element of {0} tag expected to be Property or ValueList instead of {1}", tagName, currentElement.Name));
            }
        }

        private void HandleValueElement(string tagName, PropertyItem propertyItem)
        {
            // Plain Value tags carry text, so they go through the string case.
            HandleValueElement<string>(tagName, propertyItem);
        }

        /// <summary>
        /// Records one open tag on the stack, and end tags are checked against this name.
        /// </summary>
        private class Element
        {
            public string Name
            {
                get;
            }

            public Element(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Represents an open value tag. Its Value starts from the initial value given at push time
        /// and is replaced by the parsed text, if there is any.
        /// </summary>
        private sealed class ValueElement : Element
        {
            public object Value
            {
                get;
                set;
            }

            public ValueElement(string name, object value) : base(name)
            {
                Value = value;
            }
        }
    }
}
