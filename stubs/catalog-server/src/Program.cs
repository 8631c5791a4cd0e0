// Stands in for the vendor's download server: serves the files of one folder (the stub catalog,
// bin/catalog, by default) over HTTP on 127.0.0.1, under the folder's name (bin/catalog/x is
// http://127.0.0.1:8480/catalog/x), until it is stopped (Ctrl+C or SIGTERM).
// Usage: CatalogServer.exe [port (8480)] [folder (../catalog beside this program)]
using System;
using System.IO;
using System.Net;

namespace Torritix.Stubs.CatalogServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8480;
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "catalog"));
            string prefix = $"/{Path.GetFileName(folder)}/";
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}{prefix}");
            listener.Start();
            Console.WriteLine($"Serving {folder} on http://127.0.0.1:{port}{prefix}");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Substring(prefix.Length).TrimStart('/')));
                bool found = path.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(path);
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {(found ? 200 : 404)}");
                context.Response.StatusCode = found ? 200 : 404;
                if (found)
                {
                    context.Response.ContentLength64 = new FileInfo(path).Length;
                    using (FileStream file = File.OpenRead(path))
                    {
                        file.CopyTo(context.Response.OutputStream);
                    }
                }
                context.Response.Close();
            }
        }
    }
}
