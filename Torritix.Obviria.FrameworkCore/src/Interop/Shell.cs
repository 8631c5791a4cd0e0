using System.IO;
using System.Text.RegularExpressions;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// Classifies path strings as the shell does (shlwapi's PathIsURL, PathIsNetworkPath and
    /// PathIsDirectory).
    /// </summary>
    public static class Shell
    {
        private static readonly Regex _UrlScheme = new Regex("^[A-Za-z][A-Za-z0-9+.-]+:", RegexOptions.CultureInvariant);

        /// <summary>
        /// True when the path starts with a URL scheme of two letters or more ("C:" is a drive).
        /// </summary>
        public static bool PathIsURL(string path)
        {
            return !string.IsNullOrEmpty(path) && _UrlScheme.IsMatch(path);
        }

        /// <summary>
        /// True for a UNC path (\\server\share or //server/share).
        /// </summary>
        public static bool PathIsNetworkPath(string path)
        {
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\") || path.StartsWith("//"));
        }

        public static bool PathIsDirectory(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }
    }
}
