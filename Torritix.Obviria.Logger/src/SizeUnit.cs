/*
 * Holds a byte count, made only by an explicit cast from long; RollingFileAppender passes it to
 * log4net as MaxFileSize.
 */
namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A size in bytes.
    /// </summary>
    public struct SizeUnit
    {
        private SizeUnit(long bytes)
        {
            Bytes = bytes;
        }

        internal long Bytes { get; }

        public static explicit operator SizeUnit(long bytes)
        {
            return new SizeUnit(bytes);
        }
    }
}
