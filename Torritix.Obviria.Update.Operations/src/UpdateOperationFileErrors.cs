/*
 * Failure kinds for an update operation's file, marked as flags, with NoError as zero.
 */
namespace Torritix.Obviria.Update.Operations
{
    using System;
    [Flags]
    internal enum UpdateOperationFileErrors
    {
        NoError = 0,
        DownloadError = 1,
        FileSizeError = 2,
        HashError = 3,
        SignatureError = 4
    }
}
