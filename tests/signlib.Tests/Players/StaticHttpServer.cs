/*
 * Wraps LoopbackHttpHost in a test server whose handler logs every request path in Requests and
 * then looks the path up in Bodies, which tests may change while the server runs.
 */
using System;
using System.Collections.Concurrent;
using StandIns;

namespace signlib.Tests.Players
{
    /// <summary>
    /// Serves fixed bodies by path on the loopback host (404 for anything else) and records the
    /// paths asked for.
    /// </summary>
    internal sealed class StaticHttpServer : IDisposable
    {
        private readonly LoopbackHttpHost _host;
        public readonly ConcurrentDictionary<string, byte[]> Bodies = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        public StaticHttpServer()
        {
            _host = new LoopbackHttpHost(ctx =>
            {
                // The path is queued before the lookup, so requests that get a 404 are recorded
                // too.
                Requests.Enqueue(ctx.Request.Url.AbsolutePath);
                byte[] body;
                // Keys are matched against AbsolutePath only, so they start with a slash and any
                // query string is ignored.
                if (Bodies.TryGetValue(ctx.Request.Url.AbsolutePath, out body))
                {
                    LoopbackHttpHost.Send(ctx, 200, body, "application/octet-stream");
                }
                else
                {
                    LoopbackHttpHost.Send(ctx, 404, string.Empty);
                }
            });
        }

        public string BaseUri => _host.BaseUri;

        public void Dispose()
        {
            _host.Dispose();
        }
    }
}
