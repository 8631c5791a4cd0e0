using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// Builds and checks the address of a proxy server from a host and an optional port.
    /// </summary>
    public static class ProxyUriUtility
    {
        /// <summary>
        /// Results of <see cref="MakeProxyUri"/>. Each meaning has two names (the GUI's and the
        /// command line's) with one value.
        /// </summary>
        public enum ReturnCodes
        {
            /// <summary>The address is valid.</summary>
            OK = 0,
            Success = OK,
            /// <summary>The host is not a valid address or host name.</summary>
            BadlyFormatted = 1,
            InvalidUriFormat = BadlyFormatted,
            /// <summary>The host names a scheme other than http or https.</summary>
            BadScheme = 2,
            InvalidUriScheme = BadScheme,
            /// <summary>A port is given while the host already has another port or a path.</summary>
            Conflict = 3,
            PortNumberWithPath = Conflict,
            /// <summary>The port is outside 0..65535.</summary>
            HostBadPortNum = 4,
            InvalidPortNumber = HostBadPortNum,
        }

        private const int MIN_PORT = 0;
        private const int MAX_PORT = 65535;

        public static bool IsPortNumberInRange(int port)
        {
            return port >= MIN_PORT && port <= MAX_PORT;
        }

        /// <summary>
        /// Makes the proxy address from host ("proxy", "proxy:8080" or "http://proxy:8080") and
        /// port (null or -1 for none). proxyUri is null unless the result is OK, except for a
        /// host name with characters DNS does not allow (such as "_"): then the address is made
        /// and BadlyFormatted is returned as a warning. Parse errors are passed to onException.
        /// </summary>
        public static ReturnCodes MakeProxyUri(string host, int? port, Action<Exception> onException, out Uri proxyUri)
        {
            proxyUri = null;
            bool hasPort = port.HasValue && port.Value != -1;
            if (hasPort && !IsPortNumberInRange(port.Value))
            {
                return ReturnCodes.HostBadPortNum;
            }

            Uri uri;
            try
            {
                string text = host.Trim();
                uri = new Uri(text.Contains("://") ? text : Uri.UriSchemeHttp + "://" + text, UriKind.Absolute);
            }
            catch (UriFormatException exception)
            {
                onException?.Invoke(exception);
                return ReturnCodes.BadlyFormatted;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return ReturnCodes.BadScheme;
            }
            if (hasPort)
            {
                if ((!uri.IsDefaultPort && uri.Port != port.Value) || uri.AbsolutePath != "/")
                {
                    return ReturnCodes.Conflict;
                }
                uri = new UriBuilder(uri) { Port = port.Value }.Uri;
            }

            proxyUri = uri;
            return Uri.CheckHostName(uri.Host) == UriHostNameType.Unknown ? ReturnCodes.BadlyFormatted : ReturnCodes.OK;
        }
    }
}
