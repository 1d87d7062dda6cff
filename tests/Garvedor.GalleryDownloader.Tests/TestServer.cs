/*
 * Test-only HTTP server that maps each request's URL path to bytes in a shared dictionary and
 * answers 404 for any other path. It runs a background loop until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Garvedor.GalleryDownloader.Tests
{
    /// <summary>
    /// Serves the given files by path on 127.0.0.1, on a free port.
    /// </summary>
    public class TestServer : IDisposable
    {
        private HttpListener listener = new HttpListener();
        /// <summary>
        /// Held by reference, so entries added after construction are also served, as a test needs
        /// when page content depends on Root.
        /// </summary>
        private Dictionary<string, byte[]> files;
        private string root;

        public string Root
        {
            get
            {
                return root;
            }
        }

        public TestServer(Dictionary<string, byte[]> files)
        {
            this.files = files;
            // Binding to port 0 lets the OS choose a free port; the socket is then stopped so
            // HttpListener can take that port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            root = string.Format("http://127.0.0.1:{0}", ((IPEndPoint)tcp.LocalEndpoint).Port);
            tcp.Stop();
            // HttpListener prefixes must end with a slash; Root has none, so callers append paths
            // that start with /.
            listener.Prefixes.Add(root + "/");
            listener.Start();
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                if (files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    context.Response.OutputStream.Write(body, 0, body.Length);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
