using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace signlib.Tests.Players
{
    /// <summary>
    /// Test double of an Adapi 2.0 player on a loopback HttpListener that keeps its files in
    /// memory and serves the protocol in the README section "Player protocols": description,
    /// sign-in, files, playback, settings, system.
    /// </summary>
    internal sealed class FakeAdapi20Player : IDisposable
    {
        internal sealed class StoredFile
        {
            public byte[] Data = new byte[0];
            public long Size;
            public string Modified;
            public long LastOffset;
        }

        public static readonly Guid Prefix = new Guid("5e1f0000-0000-0000-0000-000000000000");
        public const string Model = "XMP-8550";

        private readonly HttpListener _listener = new HttpListener();
        public readonly int Port;
        public readonly Guid Id;
        public string Password = string.Empty;
        public string StartUri = string.Empty;
        public string BootTime = "2024-01-01T00:00:00Z";
        public string FirmwareVersion = "1.0.0";
        public readonly ConcurrentDictionary<string, StoredFile> Files = new ConcurrentDictionary<string, StoredFile>();
        public readonly ConcurrentDictionary<string, string> Settings = new ConcurrentDictionary<string, string>();
        /// <summary>Path → how many of its next requests answer 500.</summary>
        public readonly ConcurrentDictionary<string, int> FailNext = new ConcurrentDictionary<string, int>();
        /// <summary>Path → milliseconds to wait before answering.</summary>
        public readonly ConcurrentDictionary<string, int> Delay = new ConcurrentDictionary<string, int>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();

        public FakeAdapi20Player()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            Array.Copy(Prefix.ToByteArray(), bytes, 4);
            Id = new Guid(bytes);
            Settings["info.playerName"] = "Lobby";
            Settings["security.users.admin.password"] = string.Empty;
            Settings["app.settings.com.zennolix.icareservice.enabled"] = "false";

            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(_serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void _serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                // A thread per request, so requests never wait for busy pool threads.
                new Thread(() => _answer(ctx)) { IsBackground = true }.Start();
            }
        }

        private void _answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Requests.Enqueue(ctx.Request.HttpMethod + " " + path);
            int status = 200;
            string body = "{}";
            try
            {
                if (Delay.TryGetValue(path, out int wait)) Thread.Sleep(wait);
                if (FailNext.TryGetValue(path, out int n) && n > 0)
                {
                    FailNext[path] = n - 1;
                    status = 500;
                }
                else if (path == "/upnphost/desc.xml")
                {
                    body = "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\">" +
                        "<specVersion><major>1</major><minor>0</minor></specVersion><URLBase>http://127.0.0.1:" + Port + "/</URLBase>" +
                        "<device><friendlyName>" + Model + " (" + Settings["info.playerName"] + ")</friendlyName><manufacturer>M</manufacturer>" +
                        "<modelDescription>Player</modelDescription><modelName>" + Model + "</modelName><modelNumber>8550</modelNumber>" +
                        "<serialNumber>SN1</serialNumber><UDN>uuid:" + Id + "</UDN></device></root>";
                }
                else if (path == "/api/v2/oauth2/token")
                {
                    string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    string pw = Uri.UnescapeDataString(form.Split('&').First(p => p.StartsWith("password=")).Substring(9));
                    if (pw == Settings["security.users.admin.password"])
                    {
                        string token = Guid.NewGuid().ToString("N");
                        _tokens[token] = true;
                        body = JsonConvert.SerializeObject(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
                    }
                    else
                    {
                        status = 401;
                        body = "{\"error\":\"invalid_grant\"}";
                    }
                }
                else if (!_tokens.ContainsKey((ctx.Request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty))
                    && !_tokens.ContainsKey(ctx.Request.QueryString["access_token"] ?? string.Empty))
                {
                    status = 401;
                }
                else
                {
                    body = _api(ctx, path, ref status);
                }
            }
            catch (Exception e)
            {
                status = 500;
                body = e.Message;
            }
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        private string _api(HttpListenerContext ctx, string path, ref int status)
        {
            var q = ctx.Request.QueryString;
            switch (path)
            {
                case "/api/v2/oauth2/revoke":
                    _tokens.TryRemove((string)JObject.Parse(_read(ctx))["token"], out _);
                    return "{}";
                case "/api/v2/files":
                    string dir = q["path"].TrimEnd('/');
                    return JsonConvert.SerializeObject(Files.Where(f => f.Key.StartsWith(dir + "/")).Select(f => new
                    {
                        path = f.Key, type = "file", size = f.Value.Size, transferredSize = f.Value.Data.LongLength, modified = f.Value.Modified
                    }));
                case "/api/v2/files/upload":
                    {
                        long offset = long.Parse(q["offset"]);
                        var file = Files.GetOrAdd(q["path"], _ => new StoredFile());
                        if (offset != 0 && offset != file.Data.LongLength)
                        {
                            status = 409;
                            return "{}";
                        }
                        byte[] part = _multipart_data(ctx);
                        file.Data = file.Data.Take((int)offset).Concat(part).ToArray();
                        file.Size = long.Parse(q["size"]);
                        file.Modified = q["modified"];
                        file.LastOffset = offset;
                        return "{}";
                    }
                case "/api/v2/files/delete":
                    foreach (var p in JObject.Parse(_read(ctx))["paths"]) Files.TryRemove((string)p, out _);
                    return "{}";
                case "/api/v2/settings":
                    if (ctx.Request.HttpMethod == "POST")
                    {
                        foreach (var kv in JObject.Parse(_read(ctx))) Settings[kv.Key] = (string)kv.Value;
                        return "{}";
                    }
                    return JsonConvert.SerializeObject(Settings);
                case "/api/v2/app/start":
                    if (ctx.Request.HttpMethod == "POST") StartUri = (string)JObject.Parse(_read(ctx))["uri"];
                    return JsonConvert.SerializeObject(new { uri = StartUri });
                case "/api/v2/system/info":
                    return JsonConvert.SerializeObject(new
                    {
                        factoryInfo = new { serialNumber = "SN1", factoryDefaults = new[] { "info.playerName" } },
                        firmwareInfo = new { firmwareVersion = FirmwareVersion },
                        modelInfo = new { pcb = "PCB-8550", pcbRevision = "B" },
                        bootTime = BootTime
                    });
                case "/api/v2/care":
                    return JsonConvert.SerializeObject(new { isEnabled = Settings["app.settings.com.zennolix.icareservice.enabled"] == "true", virtualDeviceId = "" });
                case "/api/v2/system/screenshot":
                    return JsonConvert.SerializeObject(new { image = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }) });
                case "/api/v2/system/upgrade":
                    if (!Files.ContainsKey((string)JObject.Parse(_read(ctx))["path"]))
                    {
                        status = 404;
                        return "{}";
                    }
                    FirmwareVersion = "2.0.0";
                    BootTime = DateTime.UtcNow.AddSeconds(1).ToString("yyyy-MM-ddTHH:mm:ssZ");
                    return "{}";
                default:
                    status = 404;
                    return "{}";
            }
        }

        private static string _read(HttpListenerContext ctx)
        {
            return new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        }

        /// <summary>The bytes of the single file part of a multipart body.</summary>
        private static byte[] _multipart_data(HttpListenerContext ctx)
        {
            string boundary = "--" + ctx.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            var ms = new MemoryStream();
            ctx.Request.InputStream.CopyTo(ms);
            byte[] all = ms.ToArray();
            string latin = Encoding.GetEncoding(28591).GetString(all);
            int start = latin.IndexOf("\r\n\r\n") + 4;
            int end = latin.LastIndexOf("\r\n" + boundary);
            return all.Skip(start).Take(end - start).ToArray();
        }

        /// <summary>Polls until the condition holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
