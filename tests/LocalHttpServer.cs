/*
 * A small HTTP server for tests: one background task serves requests one at a time, reads each
 * body as UTF-8 and writes back the handler's status and body. Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Evvonex.Base.Utils.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port; each request's body goes to the handler,
    /// which answers a status code and a body.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();

        public LocalHttpServer(Func<HttpListenerRequest, string, Tuple<int, string>> handler)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            Task.Run(() =>
            {
                while (m_listener.IsListening)
                {
                    var context = m_listener.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    var answer = handler(context.Request, body);
                    var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                    context.Response.StatusCode = answer.Item1;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it to the client.
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read and then released before
            // the caller binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
