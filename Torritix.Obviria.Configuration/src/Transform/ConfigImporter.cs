using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    ///<summary>Abstract base class for config importers that import config data from a stream according to specified format.</summary>
    public abstract class ConfigImporter
    {
        ///<summary>Provides access to the stream passed to the constructor.</summary>
        public Stream Stream { get; }

        internal ConfigImporter(Stream inStream)
        {
            Stream=inStream;
        }

        ~ConfigImporter()
        {
            Dispose(false);
        }

        ///<summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        ///<filterpriority>2</filterpriority>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ///<summary>When overridden in derived classes, performs the dispose operation.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream.Dispose();
            }
        }

        /// <summary>
        /// Returns null at end of input. ImportTree relies on this to stop.
        /// </summary>
        internal abstract ImportItem Read();
    }

    ///<summary>The exception that is thrown when a configuration format or structure is invalid.</summary>
    public sealed class InvalidFormatException : ConfigurationException
    {
        ///<summary>Initializes a new instance of the InvalidFormatException class.</summary>
        public InvalidFormatException()
        {
        }

        ///<summary>Initializes a new instance of the InvalidFormatException class with a specified error message.</summary>
        ///<param name="message">The message that describes the error.</param>
        public InvalidFormatException(string message) : base(message)
        {
        }

        ///<summary>Initializes a new instance of the InvalidFormatException class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        ///<param name="message">The error message that explains the reason for the exception.</param>
        ///<param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public InvalidFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal abstract class ImportItem
    {
        public abstract bool IsValid { get; }
    }

    internal sealed class PropertyItem : ImportItem
    {
        private readonly string _Name;
        private bool _IsValueSet;
        private object _Value;

        public string Name => _Name;

        /// <summary>
        /// Collected list values are returned as an object array, so ConfigProperty treats them as
        /// array input.
        /// </summary>
        public object Value => _Value is System.Collections.Generic.List<object> list ? list.ToArray() : _Value;

        /// <summary>
        /// A property counts as valid only once a value was set or added. An empty ValueList never
        /// sets one.
        /// </summary>
        public override bool IsValid => _IsValueSet;

        public PropertyItem(string name)
        {
            _Name = name;
        }

        public void SetValue(object value)
        {
            _Value=value;
            _IsValueSet=true;
        }

        public void AddValue(object value)
        {
            // The first AddValue replaces any scalar set earlier with a new list.
            if(!(_Value is System.Collections.Generic.List<object> list))
            {
                _Value = list = new System.Collections.Generic.List<object>();
            }
            list.Add(value);
            _IsValueSet = true;
        }
    }


    internal sealed class ScopeItem : ImportItem
    {
        public string Name { get; }
        public ScopeOccurence Occurence { get; }

        /// <summary>
        /// Scope items carry no value, so they are always valid.
        /// </summary>
        public override bool IsValid { get; } = true;

        public ScopeItem(string name, ScopeOccurence eOccurence)
        {
            Name = name;
            Occurence = eOccurence;
        }
    }
}
