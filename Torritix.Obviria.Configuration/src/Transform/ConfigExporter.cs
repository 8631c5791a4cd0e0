using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    ///<summary>Abstract base class for config exporters that export config data to a stream according to specified format.</summary>
    public abstract class ConfigExporter : IDisposable
    {
        ///<summary>Provides access to the stream passed to the constructor.</summary>
        public Stream Stream { get; }

        internal ConfigExporter(Stream outStream)
        {
            Stream=outStream;
        }

        ~ConfigExporter()
        {
            // From the finalizer only the managed branch is skipped, so the stream is not touched
            // there.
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
                // The exporter owns the stream and disposes it.
                Stream.Dispose();
            }
        }

        /// <summary>
        /// Call order is Start, then nested EnterScope/Add/ExitScope, then Finish. Every EnterScope
        /// is matched by an ExitScope.
        /// </summary>
        internal abstract void Start();
        internal abstract void EnterScope(string scopeName);
        internal abstract void Add(string propertyName, Type propertyType, object propertyValue);
        internal abstract void ExitScope(string scopeName);
        internal abstract void Finish();
    }
}
