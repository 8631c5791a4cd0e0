using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Gives the handler for the path of a request URI.
    /// </summary>
    public interface IPathHandlerFactory
    {
        IPathHandler GetHandler(string path);
    }

    /// <summary>
    /// Handles one request URI.
    /// </summary>
    public interface IPathHandler
    {
        object Handle(Uri uri);
    }

    /// <summary>
    /// Sends a request URI (scheme://binding/path) to the factory bound to its host name.
    /// </summary>
    public class UriHandler
    {
        private readonly Dictionary<string, IPathHandlerFactory> _Bindings = new Dictionary<string, IPathHandlerFactory>(StringComparer.OrdinalIgnoreCase);

        public void AddBinding(string name, IPathHandlerFactory factory)
        {
            _Bindings[name] = factory;
        }

        /// <summary>
        /// Returns what the path's handler returns; throws when no factory is bound to the host.
        /// </summary>
        public object Handle(Uri uri)
        {
            if (!_Bindings.TryGetValue(uri.Host, out IPathHandlerFactory factory))
            {
                throw new ArgumentException(string.Format("No handler is bound to '{0}'", uri.Host), nameof(uri));
            }
            return factory.GetHandler(uri.AbsolutePath.Trim('/')).Handle(uri);
        }
    }
}
