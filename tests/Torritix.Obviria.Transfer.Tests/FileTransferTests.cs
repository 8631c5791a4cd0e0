/*
 * Downloads through the Transfer library from a one-request HttpListener on loopback. Download
 * sends the shared 200 000-byte buffer for /file.bin and a 404 for any other path, then starts the
 * operation and polls its status. The tests check that a full download matches the buffer, and
 * that a missing file fails with an exception and leaves no local file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torritix.Obviria.Transfer;
using Xunit;

public class FileTransferTests
{
    private static readonly byte[] _Content = new byte[200000];

    private static IFileTransferOperation Download(string name, string localPath)
    {
        // Binding to port 0 makes the OS pick a free port, which is released and then used for the
        // HttpListener prefix.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        using (var server = new HttpListener())
        {
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            server.BeginGetContext(result =>
            {
                var context = server.EndGetContext(result);
                if (context.Request.Url.AbsolutePath == "/file.bin")
                {
                    context.Response.ContentLength64 = _Content.Length;
                    context.Response.OutputStream.Write(_Content, 0, _Content.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }, null);

            var operation = FileTransferManagerFactory.GetTransferManager("Tests").CreateOperationAsync(new Uri($"http://127.0.0.1:{port}/{name}"), localPath, null).Result;
            operation.Start();
            // Polls every 100 ms, for up to ten seconds, while the status is Transferring; the
            // operation is returned in whatever state it then has, and the listener is disposed on
            // leaving the using block.
            for (int i = 0; i < 100 && operation.TransferStatus == TransferOperationStatus.Transferring; i++)
            {
                Thread.Sleep(100);
            }
            return operation;
        }
    }

    [Fact]
    public void DownloadOverHttpCompletesWithAllBytes()
    {
        // A fixed seed fills the shared buffer before the download; the missing-file test never
        // reads it.
        new Random(1).NextBytes(_Content);
        var localPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

        var operation = Download("file.bin", localPath);

        Assert.Equal(TransferOperationStatus.Completed, operation.TransferStatus);
        Assert.Equal(_Content.Length, operation.BytesTransferred);
        Assert.Equal(_Content.Length, operation.TotalBytesToTransfer);
        Assert.Equal(_Content, File.ReadAllBytes(localPath));
        File.Delete(localPath);
    }

    [Fact]
    public void MissingRemoteFileFailsWithoutLocalFile()
    {
        var localPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

        var operation = Download("missing.bin", localPath);

        Assert.Equal(TransferOperationStatus.Failed, operation.TransferStatus);
        Assert.NotNull(operation.Exception);
        Assert.False(File.Exists(localPath));
    }
}
