// Shared by the host stand-ins in stubs/ (players, signage web service, device-care service) and the tests'
// loopback servers: an HttpListener on 127.0.0.1 that answers every request on a thread of its own through the
// handler it is given. Linked into each project that needs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    internal sealed class LoopbackHttpHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (a free port when 0).</summary>
        public LoopbackHttpHost(Action<HttpListenerContext> answer, int port = 0)
        {
            Port = 0 == port ? FreePort() : port;
            _listener.Prefixes.Add(BaseUri);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    // A thread per request, so a slow answer never holds up the next request.
                    new Thread(() =>
                    {
                        try { answer(ctx); }
                        catch (Exception e) { Send(ctx, 500, e.Message, "text/plain"); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public string BaseUri => "http://127.0.0.1:" + Port + "/";

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string ReadBody(HttpListenerContext ctx)
        {
            return new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        }

        /// <summary>The bodies of the parts of a multipart request, in order (part headers left out).</summary>
        public static List<byte[]> ReadMultipart(HttpListenerContext ctx)
        {
            string boundary = "--" + ctx.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            var ms = new MemoryStream();
            ctx.Request.InputStream.CopyTo(ms);
            byte[] all = ms.ToArray();
            string latin = Encoding.GetEncoding(28591).GetString(all);
            var parts = new List<byte[]>();
            int at = latin.IndexOf(boundary, StringComparison.Ordinal);
            while (at >= 0)
            {
                int next = latin.IndexOf("\r\n" + boundary, at + boundary.Length, StringComparison.Ordinal);
                int start = latin.IndexOf("\r\n\r\n", at, StringComparison.Ordinal);
                if (next < 0 || start < 0 || start > next) break;
                start += 4;
                var part = new byte[next - start];
                Array.Copy(all, start, part, 0, part.Length);
                parts.Add(part);
                at = next + 2;
            }
            return parts;
        }

        public static void Send(HttpListenerContext ctx, int status, string body, string contentType = "application/json")
        {
            Send(ctx, status, Encoding.UTF8.GetBytes(body ?? string.Empty), contentType);
        }

        public static void Send(HttpListenerContext ctx, int status, byte[] body, string contentType)
        {
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
