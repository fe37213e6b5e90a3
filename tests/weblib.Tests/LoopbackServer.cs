using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace weblib.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers every request with the reply the test gives for
    /// it, after an optional delay, and keeps the last request's path and query.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(Func<HttpListenerRequest, Tuple<int, string>> reply, TimeSpan delay = default(TimeSpan))
        {
            Port = FreePort();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var ctx = _listener.GetContext();
                        LastPathAndQuery = ctx.Request.Url.PathAndQuery;
                        var answer = reply(ctx.Request);
                        if (delay > TimeSpan.Zero) { Thread.Sleep(delay); }
                        var data = Encoding.UTF8.GetBytes(answer.Item2);
                        ctx.Response.StatusCode = answer.Item1;
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }
        public string LastPathAndQuery { get; private set; }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
