using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace signlib.Tests.Players
{
    /// <summary>
    /// Serves fixed bodies by path on a loopback HttpListener (404 for anything else) and records
    /// the paths asked for.
    /// </summary>
    internal sealed class StaticHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly int Port;
        public readonly ConcurrentDictionary<string, byte[]> Bodies = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        public StaticHttpServer()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            _listener.Prefixes.Add(BaseUri);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var ctx = _listener.GetContext();
                        Requests.Enqueue(ctx.Request.Url.AbsolutePath);
                        if (Bodies.TryGetValue(ctx.Request.Url.AbsolutePath, out byte[] body))
                        {
                            ctx.Response.ContentLength64 = body.Length;
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            ctx.Response.StatusCode = 404;
                        }
                        ctx.Response.Close();
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        public string BaseUri => "http://127.0.0.1:" + Port + "/";

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
