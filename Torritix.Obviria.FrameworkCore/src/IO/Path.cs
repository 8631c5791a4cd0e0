using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// Names the character that separates the parts of a <see cref="Path{TSep}"/>.
    /// </summary>
    public interface IPathSeparator
    {
        char Char { get; }
    }

    /// <summary>
    /// The backslash separator of registry and configuration key paths.
    /// </summary>
    public struct BackSlash : IPathSeparator
    {
        public char Char
        {
            get { return '\\'; }
        }
    }

    /// <summary>
    /// A path of parts joined by the TSep character, for example "HKLM\SOFTWARE\Key".
    /// </summary>
    public struct Path<TSep> where TSep : struct, IPathSeparator
    {
        private static readonly char _Separator = default(TSep).Char;
        private readonly string _Text;

        public Path(string text)
        {
            _Text = text ?? throw new ArgumentNullException(nameof(text));
        }

        /// <summary>
        /// The same path without trailing separators.
        /// </summary>
        public Path<TSep> TrimEnd()
        {
            return new Path<TSep>(_Text.TrimEnd(_Separator));
        }

        public override string ToString()
        {
            return _Text;
        }

        public static explicit operator string(Path<TSep> path)
        {
            return path._Text;
        }

        /// <summary>
        /// The parts of the path; empty parts (leading, doubled or trailing separators) are dropped.
        /// </summary>
        public static explicit operator string[](Path<TSep> path)
        {
            return path._Text.Split(new[] { _Separator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
