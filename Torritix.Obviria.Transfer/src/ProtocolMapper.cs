using System;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Maps a remote Uri to the protocol used to reach it.
    /// </summary>
    public static class ProtocolMapper
    {
        public enum ProtocolType
        {
            Unknown,
            HTTP,
            HTTPS,
            SMB,
            FTP
        }

        /// <summary>
        /// A file Uri naming a host (UNC path) is SMB; a local file Uri is Unknown.
        /// </summary>
        public static ProtocolType GetProtocolType(Uri uri)
        {
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                return ProtocolType.HTTP;
            }
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                return ProtocolType.HTTPS;
            }
            if (uri.Scheme == Uri.UriSchemeFtp)
            {
                return ProtocolType.FTP;
            }
            if (uri.IsFile && uri.IsUnc)
            {
                return ProtocolType.SMB;
            }
            return ProtocolType.Unknown;
        }
    }
}
