namespace Torritix.Obviria.Update.Operations.Domain
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Torritix.Obviria.Execution;
    using Torritix.Obviria.Interop;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.ServiceShell.Configuration;
    using Torritix.Obviria.ServiceShell.Proxy;
    using Torritix.Obviria.Transfer;

    /// <summary>
    ///     Library for remote file functionality.
    /// </summary>
    internal class RemoteFile
    {
        #region Private Constants #################################################

        private const int HTTP_PORT = 80;

        private const int HTTPS_PORT = 443;

        private const int SMB_PORT = 445;

        private const int FTP_PORT = 21;

        private const string HTTPS = "HTTPS";

        private const string FILE = "FILE";

        #endregion Private Constants #################################################

        #region Private Static Fields #################################################

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RemoteFile));

        #endregion Private Static Fields #################################################

        #region Private Static Properties #################################################

        /// <summary>
        ///     Gets the expand executable path.
        /// </summary>
        private static string ExpandExePath => Path.Combine(Environment.SystemDirectory, "expand.exe");

        #endregion Private Static Properties #################################################

        #region Protected Static Properties #################################################

        /// <summary>
        ///     Gets or sets the foreground download retry delay.
        /// </summary>
        protected static uint ForegroundDownloadRetryDelay = 10;

        /// <summary>
        ///     Gets or sets the background download retry delay.
        /// </summary>
        protected static uint BackgroundDownloadRetryDelay = 600;

        #endregion Protected Static Properties #################################################

        #region Protected Static Fields #################################################

        /// <summary>
        /// This value and LongJobTimeout are assigned to NoProgressTimeout; 3600 matches the 60
        /// minutes documented for the long option.
        /// </summary>
        protected const uint ShortJobTimeout = 30;

        protected const uint LongJobTimeout = 3600;
        /// <summary>
        /// The interval is in milliseconds, so progress is polled every 5 seconds.
        /// </summary>
        protected static readonly int FileExtractionProgressReportInterval = 5000;

        #endregion Protected Static Fields #################################################

        #region Public Methods and Operators #################################################

        /// <summary>
        ///     Download a remote file.
        /// </summary>
        /// <param name="appName">
        ///     Application name that will perform download.
        /// </param>
        /// <param name="remote">
        ///     File to download.
        /// </param>
        /// <param name="local">
        ///     Local copy of remote file.
        /// </param>
        /// <param name="proxyInfo">
        ///     The proxy Info.
        /// </param>
        /// <param name="cancellationToken">
        ///     The cancellation token.        
        /// </param>
        /// <param name="useLongTimeOut">
        ///     Use long time out - 60 minutes.
        /// </param>
        /// <returns>
        ///     True if copy succeeds, otherwise false.
        /// </returns>
        public static bool Download(string appName, Uri remote, string local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = default(CancellationToken?), bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null)
        {
            // determine the proxy to use - user specified, proxy.pac or use system settings
            proxyInfo = ProxySelector.AutoSelectProxy(remote, proxyInfo);

            // only test the proxy if specified - otherwise we are using whatever the system is using
            if ((proxyInfo?.Address != null)&&(!ServiceCfg.DisableProxyCheck))
            {
                // This throws RemoteDownloadException when the proxy cannot be reached, so
                // Download fails before any transfer operation is created.
                TestProxy(proxyInfo);
            }

            // get the operation
            var operation =
                FileTransferManagerFactory.GetTransferManager(appName).CreateOperationAsync(remote, local, null).Result;

            // use the proxy if specified (can be null)
            if (proxyInfo?.Address!=null)
            {
                operation.Proxy = new WebProxy(proxyInfo.Address);

                var credential = proxyInfo.Credential;
                if (credential != null)
                {
                    operation.Proxy.Credentials = new NetworkCredential(
                        credential.UserName,
                        credential.Password,
                        credential.Domain);
                }
            }
            else // no proxy specified - test remote host
            {
                // A host check is only possible when there is a host name. Local or relative file
                // paths have an empty host, so they skip the check.
                if (remote.Host != null && !string.IsNullOrEmpty(remote.Host))
                {
                    if (!ServiceCfg.DisableHostCheck)
                    {
                        TestRemoteHost(remote);
                    }
                }
            }
     
            // Downloads always use the foreground delay. The background delay is not applied in
            // this method.
            operation.MinimumRetryDelay = ForegroundDownloadRetryDelay;
            // The no-progress timeout is 3600 when the long option is set and 30 otherwise. Both
            // values are passed directly to the transfer operation.
            operation.NoProgressTimeout = useLongTimeOut ? LongJobTimeout : ShortJobTimeout;

            _Logger.Debug(
                $"Downloading [{remote}] to [{local}]. NoProgressTimeout [{operation.NoProgressTimeout}] MinimumRetryDelay [{operation.MinimumRetryDelay}]");

            // start the transfer
            operation.Start();
            // The loop polls once per second until the operation reaches a final state.
            // Cancellation and the interrupt callback are therefore checked at most once per
            // second.
            while (operation.TransferStatus != TransferOperationStatus.Completed
                   && operation.TransferStatus != TransferOperationStatus.Failed &&
                   operation.TransferStatus != TransferOperationStatus.Canceled)
            {
                if (cancellationToken != null)
                {
                    if (cancellationToken.Value.IsCancellationRequested)
                    {
                        // After Cancel the loop exits immediately without waiting for the Canceled
                        // status, so the method returns false unless the transfer had already
                        // completed.
                        operation.Cancel();
                        break;
                    }
                }

                if (interruptFunction != null)
                {
                    // The callback runs on this polling thread on every pass, so a slow callback
                    // delays the cancellation checks.
                    interruptFunction(operation);
                }

                Thread.Sleep(1000);
            }

            // The exception is only logged. The result of the call is decided by the final status
            // alone.
            if (operation.Exception != null)
            {
                _Logger.Error($"{operation.Exception.Message}");
            }

            // test for final state - log appropriately
            if (operation.TransferStatus == TransferOperationStatus.Completed)
            {
                _Logger.Info("Download complete.");
                return true;
            }

            _Logger.Info("Download incomplete.");
            return false;
        }

        private static void TestProxy(ProxyInfo proxyInfo)
        {
            try
            {
                using (var tcp = new TcpClient(proxyInfo.Address.Host, proxyInfo.Address.Port))
                {
                    _Logger.Info($"The proxy specified [{proxyInfo.Address.ToString()}] is valid");
                }
            }
            catch (SocketException socketException)
            {
                // A SocketException means the host or port could not be reached. Other exceptions,
                // such as a null address or an invalid port, are reported as an invalid proxy.
                throw new RemoteDownloadException(
                    $"Unable to reach the proxy specified [{proxyInfo.Address.ToString()}]",
                    socketException);
            }
            catch (Exception exception)
            {
                throw new RemoteDownloadException(
                    $"The proxy specified [{proxyInfo.Address.ToString()}] is invalid",
                    exception);
            }
        }

        /// <summary>
        ///     Tests the accessibilty of a remote address
        /// </summary>
        /// <param name = "remoteUri">The remote Uri to test</param>
        public static void TestRemoteHost(Uri remoteUri)
        {
            var port = remoteUri.Port;
            // File URIs and URIs without a known port fall back to the standard port for their
            // protocol. For example, a UNC path is checked on 445. Any protocol not listed returns
            // without any reachability check.
            if (port <= 0 || remoteUri.IsFile)
            {
                switch (ProtocolMapper.GetProtocolType(remoteUri))
                {
                    case ProtocolMapper.ProtocolType.HTTP:
                        port = HTTP_PORT;
                        break;
                    case ProtocolMapper.ProtocolType.HTTPS:
                        port = HTTPS_PORT;
                        break;
                    case ProtocolMapper.ProtocolType.SMB:
                        port = SMB_PORT;
                        break;
                    case ProtocolMapper.ProtocolType.FTP:
                        port = FTP_PORT;
                        break;
                    default:
                        return;
                }
            }

            try
            {
                // Opening and immediately closing a TCP connection only proves the port accepts
                // connections. It does not prove the file exists or that the protocol works.
                using (
                    var tcp = new TcpClient(remoteUri.Host, port))
                {
                    _Logger.Debug($"The remote URI [{remoteUri.ToString()}] specified is valid");
                }
            }
            catch (SocketException socketException)
            {
                // Both failure kinds are wrapped in RemoteDownloadException, so Download lets it
                // escape instead of returning false.
                throw new RemoteDownloadException(
                    $"Communication with the remote host {remoteUri.Host}:{port} failed, maybe there is no network",
                    socketException);
            }
            catch (Exception exception)
            {
                throw new RemoteDownloadException(
                    $"The remote URI specified [{remoteUri.ToString()}] is invalid - {exception.Message}",
                    exception);
            }
        }

        /// <summary>
        ///     Extracts all files and folder from a cab file to the specified directory.
        /// </summary>
        /// <param name="sourceCabFilePath">
        ///     Full-path to the source .cab file.
        /// </param>
        /// <param name="targetDirectory">
        ///     Full-path to the target directory.
        /// </param>
        /// <returns>
        /// True if the operation succeeds, otherwise false.
        /// </returns>
        public static bool ExtractAllFilesFromCab(string sourceCabFilePath, string targetDirectory,
            Action<float> progress = null)
        {
            _Logger.Debug($"Extracting [{sourceCabFilePath}] to [{targetDirectory}]");

            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            bool isFileTransferComplete = false;

            // If progress reporting function is provided, add tracking for guage
            if (progress != null)
            {
                try
                {
                    //Get the number of folder to be expanded as indicated in expand.exe output
                    int expandAllCount = -1;
                    // The "-d" run only lists the cab contents so the expected file count is known
                    // before the real extraction starts.
                    string arguments = $"-d \"{sourceCabFilePath}\"";

                    var executionOperation = Expand.CreateExecution(ExpandExePath, arguments, true, true);
                    if (executionOperation.StartAsync().Result == ExecutionStatus.Completed)
                    {
                        expandAllCount = GetExpandedFileCount(executionOperation.StandardExecutionOutput,
                            sourceCabFilePath);
                        _Logger.Debug($"All Count {expandAllCount}");
                    }

                    // Progress is polled only when the file count is known. If the listing run
                    // fails or produces no output, extraction runs without any progress reports.
                    if (expandAllCount != -1)
                    {
                        Task.Run(async () =>
                        {
                            // The flag is written by the calling thread after extraction ends, and
                            // this loop stops at its next check, up to one report interval later.
                            // The flag is not volatile, so the loop relies on the delay's await to
                            // see the update.
                            while (!isFileTransferComplete)
                            {
                                try
                                {
                                    int currentCount = Directory
                                        .GetFiles(targetDirectory, "*", SearchOption.AllDirectories)
                                        .Length;
                                    // The first poll can run before expand.exe creates anything,
                                    // so early reports are 0. The ratio can exceed 1 if the target
                                    // directory already held files, e.g. 12 files present plus 40
                                    // expected gives 52/40 = 1.3.
                                    progress?.Invoke((float) currentCount/(float) expandAllCount);
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Warn("Unhandled exception while reporting progress", ex);
                                }
                                await Task.Delay(FileExtractionProgressReportInterval).ConfigureAwait(false);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex.ToString(), ex);
                }
            }

            try
            {
                // "-r" renames files to their original names and "-f:*" extracts every file. The
                // paths are quoted so that spaces in them are kept.
                string arguments = $@"-r -f:* ""{sourceCabFilePath}"" ""{targetDirectory}""";
                var executionResult =
                    Expand.CreateExecution(ExpandExePath, arguments, true, true).StartAsync().Result;
                // The flag is set before returning on both the success and failure paths, so the
                // progress loop always stops.
                isFileTransferComplete = true;
                return (executionResult == ExecutionStatus.Completed);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                isFileTransferComplete = true;
                return false;
            }
        }

        /// <summary>
        ///     Extracts a specific file from a cab file to the specified target file system path.
        /// </summary>
        /// <param name="sourceCabFilePath">
        ///     Full-path to the source .cab file.
        /// </param>
        /// <param name="targetFilePath">
        ///     Full-path to the target file.
        /// </param>
        /// <returns>
        /// True if the operation succeeds, otherwise false.
        /// </returns>
        public static bool ExtractSingleFileFromCab(string sourceCabFilePath, string targetFilePath)
        {
            _Logger.Debug($"Extracting [{sourceCabFilePath}] to [{targetFilePath}]");

            string targetFileParentPath = Path.GetDirectoryName(targetFilePath);
            if (!Directory.Exists(targetFileParentPath))
                Directory.CreateDirectory(targetFileParentPath);

            try
            {
                var targetFileName = Path.GetFileName(targetFilePath);
                var arguments =
                    $@"-r -f:""{targetFileName}"" ""{sourceCabFilePath}"" ""{targetFileParentPath}""";

                var executionOp = Expand.CreateExecution(ExpandExePath, arguments, true, true, null, true);

                // Taken before extraction starts, so the last-write time set below is the moment
                // extraction began, not when it finished.
                var setLastTime = DateTime.Now;

                // Extract the new version and set the target file last-write time to the extraction time
                if ((executionOp.Start() != ExecutionStatus.Completed)
                    || (!File.Exists(targetFilePath)))
                {
                    _Logger.Debug("Extraction failed.");
                    return false;
                }

                var extractionTime = DateTime.Now - setLastTime;
                _Logger.Debug($"Extraction duration: {extractionTime.ToString()}");

                File.SetLastWriteTime(targetFilePath, setLastTime);

                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
                return false;
            }
        }

        /// <summary>
        ///     Get the default protocol for file transfers. 
        ///     Note: If the protocol in the catalog is for example C:\\ORTES\\FC\\PayloadVersion1\\Payload-v1.19.0.zip, 
        ///     this method still uses the FILE protocol.      
        /// </summary>
        /// <param name="location">
        ///     The input for the location.
        /// </param>
        /// <returns>
        /// Default protocol string (HTTPS or FILE).
        /// </returns>
        public static string GetDefaultProtocol(string location = null)
        {
            string result = HTTPS;
            // A null or empty location stays HTTPS. Any non-empty value that the shell does not
            // classify as a URL, such as a drive path, becomes FILE.
            if (!string.IsNullOrEmpty(location) && !Shell.PathIsURL(location))
            {
                result = FILE;
            }
            _Logger.Info($"Using default protocol: {result}");
            return result;
        }

        #endregion Public Methods and Operators #################################################

        #region Private Static Properties #################################################

        private static int GetExpandedFileCount(string standardExecutionOutput, string cabFile)
        {
            int count = -1;

            if (string.IsNullOrEmpty(standardExecutionOutput))
            {
                return count;
            }

            string[] arrStdOutput = standardExecutionOutput.Split(new[] { "\r\n" },
                StringSplitOptions.RemoveEmptyEntries);

            //Check for any line that indicates the number of folders that could have been expanded
            if (standardExecutionOutput.Contains("files total."))
            {
                // The count is the first space-separated token of the first line containing "files
                // total.". For a line such as "40 files total." it is 40. If parsing fails, count
                // is set to 0 and the line-counting fallback below is used.
                if (int.TryParse(arrStdOutput.First(o => o.Contains("files total.")).Split(' ')[0], out count))
                {
                    return count;
                }
            }

            //Otherwise count the number of folders that were present and processed with file name: In short guage will fluctuate often
            string lineHeader = cabFile + ": ";
            // Counts lines that begin with the cab path followed by ": ", ignoring case. The
            // result is never negative, so count is only -1 when the output is empty. A result of
            // 0 still disables nothing and leads to a division by zero in the progress ratio,
            // giving infinity or NaN.
            int extractedFileNames =
                arrStdOutput.Count(o => o.StartsWith(lineHeader, StringComparison.InvariantCultureIgnoreCase));
            if (extractedFileNames >= 0)
            {
                count = extractedFileNames;
            }

            return count;
        }

        /// <summary>
        ///     Check if path is valid URI and supports FTP, HTTP or HTTPS protocols.
        /// </summary>
        /// <param name="path">
        ///     The input for check.
        /// </param>
        /// <returns>
        /// Returns a boolean indication of valid URI with support for FTP, HTTP or HTTPS protocols.
        /// </returns>
        public static bool IsValidUri(string path)
        {
            _Logger.Info("Checking URI validity.");
            bool isUri;
            Uri uri;
            isUri = Uri.TryCreate(path, UriKind.Absolute, out uri);
            // When parsing fails, uri is null and the scheme is null, so both flags are false.
            string urlScheme = uri?.Scheme;
            // Only ftp, http and https are accepted, which rejects file URIs even though they are
            // absolute.
            bool schemeOk = (urlScheme == Uri.UriSchemeFtp || urlScheme == Uri.UriSchemeHttp ||
                             urlScheme == Uri.UriSchemeHttps);
            bool isValid = isUri && schemeOk;
            _Logger.Info($"{path} is URI: {isUri} and is schema " + $"supported: {schemeOk}.");
            return isValid;
        }

        #endregion Private Static Properties #################################################
    }
}
