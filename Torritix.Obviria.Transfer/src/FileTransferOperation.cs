/*
 * Runs one download. Start moves the status from Queued to Transferring and launches Run on a
 * long-running task, which calls Download once per attempt and decides after each failure whether
 * to retry. Status changes happen under _Sync, so a Cancel racing with the end of a download and
 * the final move either wins or loses as a whole. Cancel signals the token, which stops the copy
 * loop and the retry wait, and aborts the current request. Progress counters go through
 * Interlocked, because the caller polls them from other threads.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Downloads one file (http, https, ftp or file Uri) on a background thread into a ".part"
    /// file next to the target, and moves it into place once complete. A connection failure is
    /// retried every MinimumRetryDelay seconds until NoProgressTimeout seconds pass without
    /// progress; a server's error answer (such as 404) or a file error fails at once.
    /// </summary>
    internal class FileTransferOperation : IFileTransferOperation
    {
        private const int BufferSize = 81920;

        private readonly Uri _Remote;
        private readonly string _LocalPath;
        private readonly ICredentials _ServerCredentials;
        private readonly CancellationTokenSource _Cancellation = new CancellationTokenSource();
        private readonly object _Sync = new object();
        /// <summary>
        /// Moves only from Queued to Transferring to Completed or Failed, or to Canceled from
        /// Queued or Transferring.
        /// </summary>
        private volatile TransferOperationStatus _Status = TransferOperationStatus.Queued;
        private volatile Exception _Exception;
        /// <summary>
        /// Holds the current attempt's request, so that Cancel can abort a blocked GetResponse or
        /// Read.
        /// </summary>
        private volatile WebRequest _Request;
        private long _BytesTransferred;
        /// <summary>
        /// Stays -1 until a response arrives, and remains -1 after that when the response's
        /// ContentLength is -1 because the size is unknown.
        /// </summary>
        private long _TotalBytesToTransfer = -1;
        private DateTime _LastProgress;

        public FileTransferOperation(Uri remote, string localPath, ICredentials serverCredentials)
        {
            _Remote = remote;
            _LocalPath = Path.GetFullPath(localPath);
            _ServerCredentials = serverCredentials;
        }

        public WebProxy Proxy { get; set; }

        public uint MinimumRetryDelay { get; set; } = 10;

        public uint NoProgressTimeout { get; set; } = 30;

        public TransferOperationStatus TransferStatus => _Status;

        public Exception Exception => _Exception;

        public long BytesTransferred => Interlocked.Read(ref _BytesTransferred);

        public long TotalBytesToTransfer => Interlocked.Read(ref _TotalBytesToTransfer);

        public void Start()
        {
            lock (_Sync)
            {
                if (_Status != TransferOperationStatus.Queued)
                {
                    return;
                }
                _Status = TransferOperationStatus.Transferring;
            }
            Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        public void Cancel()
        {
            lock (_Sync)
            {
                if (_Status != TransferOperationStatus.Queued && _Status != TransferOperationStatus.Transferring)
                {
                    return;
                }
                _Status = TransferOperationStatus.Canceled;
            }
            _Cancellation.Cancel();
            _Request?.Abort();
        }

        private void Run()
        {
            var partPath = _LocalPath + ".part";
            _LastProgress = DateTime.UtcNow;
            while (true)
            {
                try
                {
                    Download(partPath);
                    lock (_Sync)
                    {
                        // Cancel came during the last read, so the part file is dropped and the
                        // target is left untouched.
                        if (_Status != TransferOperationStatus.Transferring)
                        {
                            TryDelete(partPath);
                            return;
                        }
                        // File.Move fails when the target exists, so an older file there is
                        // deleted first.
                        if (File.Exists(_LocalPath))
                        {
                            File.Delete(_LocalPath);
                        }
                        File.Move(partPath, _LocalPath);
                        // A size that was never announced is set to the bytes received, so a
                        // completed transfer reports matching totals.
                        if (TotalBytesToTransfer < 0)
                        {
                            Interlocked.Exchange(ref _TotalBytesToTransfer, BytesTransferred);
                        }
                        _Status = TransferOperationStatus.Completed;
                    }
                    return;
                }
                catch (Exception exception)
                {
                    TryDelete(partPath);
                    // Cancel has already set the status to Canceled, and the error it caused is
                    // not recorded.
                    if (_Cancellation.IsCancellationRequested)
                    {
                        return;
                    }
                    _Exception = exception;
                    var idleSeconds = (DateTime.UtcNow - _LastProgress).TotalSeconds;
                    // With the defaults of 10 and 30, a failure 15 s after the last progress gives
                    // 15 + 10 = 25 < 30, so the transfer retries; at 20 s, 30 >= 30 and it fails.
                    // Attempts that receive no bytes do not move _LastProgress, so idle time adds
                    // up across them.
                    if (!IsTransient(exception) || idleSeconds + MinimumRetryDelay >= NoProgressTimeout)
                    {
                        lock (_Sync)
                        {
                            if (_Status == TransferOperationStatus.Transferring)
                            {
                                _Status = TransferOperationStatus.Failed;
                            }
                        }
                        return;
                    }
                }
                // WaitOne returns true when Cancel signals the token during the wait.
                if (_Cancellation.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(MinimumRetryDelay)))
                {
                    return;
                }
            }
        }

        private void Download(string partPath)
        {
            var request = WebRequest.Create(_Remote);
            if (Proxy != null && !_Remote.IsFile)
            {
                request.Proxy = Proxy;
            }
            if (_ServerCredentials != null)
            {
                request.Credentials = _ServerCredentials;
            }
            _Request = request;
            // This check comes after _Request is set: a Cancel that read _Request before it was
            // set has already canceled the token, so this attempt stops here.
            _Cancellation.Token.ThrowIfCancellationRequested();
            // Like BITS, the target's folder (the catalog path's folders) is made when missing.
            Directory.CreateDirectory(Path.GetDirectoryName(partPath));

            // Each attempt restarts at zero, because File.Create truncates the part file.
            Interlocked.Exchange(ref _BytesTransferred, 0);
            using (var response = request.GetResponse())
            using (var source = response.GetResponseStream())
            using (var target = File.Create(partPath))
            {
                Interlocked.Exchange(ref _TotalBytesToTransfer, response.ContentLength);
                var buffer = new byte[BufferSize];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _Cancellation.Token.ThrowIfCancellationRequested();
                    target.Write(buffer, 0, read);
                    Interlocked.Add(ref _BytesTransferred, read);
                    _LastProgress = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Only a network failure without an answer from the server is worth a retry.
        /// </summary>
        private bool IsTransient(Exception exception)
        {
            var webException = exception as WebException;
            // Any WebException status other than ProtocolError counts as transient, so a refused
            // connection or a timeout is retried; errors on a file Uri never are.
            return !_Remote.IsFile && webException != null && webException.Status != WebExceptionStatus.ProtocolError;
        }

        private static void TryDelete(string path)
        {
            try
            {
                // Errors are ignored so that cleanup does not replace the failure being handled.
                File.Delete(path);
            }
            catch (Exception)
            {
            }
        }
    }
}
