// Stand-in for a signage player device on the LAN: it answers SSDP M-SEARCH on a UDP port of 127.0.0.1 and
// serves its UPnP description and the Adapi 2.0 HTTP interface (README, "Player protocols") on another.
// It keeps the files, settings and start content it is sent and answers from them. Several can run at once,
// each with its own id, model, name and ports. FailNext, Delay and Requests exist for the tests only.
// By hand: SignagePlayer.exe <port> <password> [model] [name] [ssdp-port] (0 = a free port).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class SignagePlayer : IDisposable
    {
        public sealed class StoredFile
        {
            public byte[] Data = new byte[0];
            public long Size;
            public string Modified;
            public long LastOffset;
        }

        /// <summary>The first four bytes of every player id: the family of XMP-8550 and XMP-7300 in the
        /// program's player profiles (ZennoLix.Sign/Defaults/ProductConfiguration.xml).</summary>
        public static readonly Guid Family = new Guid("5e1f0000-0000-0000-0000-000000000000");

        public readonly Guid Id;
        public readonly string Model;
        public string FirmwareVersion = "1.0.0";
        public string StartUri = string.Empty;
        public readonly ConcurrentDictionary<string, StoredFile> Files = new ConcurrentDictionary<string, StoredFile>();
        public readonly ConcurrentDictionary<string, string> Settings = new ConcurrentDictionary<string, string>();
        /// <summary>Tests: path → how many of its next requests answer 500.</summary>
        public readonly ConcurrentDictionary<string, int> FailNext = new ConcurrentDictionary<string, int>();
        /// <summary>Tests: path → milliseconds to wait before answering.</summary>
        public readonly ConcurrentDictionary<string, int> Delay = new ConcurrentDictionary<string, int>();
        /// <summary>Tests: "METHOD path" of every request.</summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        private readonly Dictionary<string, string> _factory;
        private readonly LoopbackHttpHost _http;
        private readonly UdpClient _ssdp;
        private string _playing = string.Empty;
        private DateTime _boot = DateTime.UtcNow;

        public SignagePlayer(int port = 0, string password = "", string model = "XMP-8550", string name = "Lobby", int ssdpPort = 0)
        {
            var bytes = Guid.NewGuid().ToByteArray();
            Array.Copy(Family.ToByteArray(), bytes, 4);
            Id = new Guid(bytes);
            Model = model;
            Settings["info.playerName"] = name;
            Settings["security.users.admin.password"] = password;
            Settings["app.settings.com.zennolix.icareservice.enabled"] = "false";
            _factory = new Dictionary<string, string>(Settings);
            _http = new LoopbackHttpHost(_answer, port);
            _ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ssdpPort));
            new Thread(_answer_ssdp) { IsBackground = true }.Start();
        }

        public int Port => _http.Port;

        public int SsdpPort => ((IPEndPoint)_ssdp.Client.LocalEndPoint).Port;

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("SignagePlayer <port> <password> [model] [name] [ssdp-port]");
                return;
            }
            var player = new SignagePlayer(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : "XMP-8550",
                args.Length > 3 ? args[3] : "Lobby", args.Length > 4 ? int.Parse(args[4]) : 0);
            Console.WriteLine("player " + player.Id + " (" + player.Model + ") on http://127.0.0.1:" + player.Port
                + "/, SSDP on 127.0.0.1:" + player.SsdpPort + "; Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _http.Dispose();
            _ssdp.Close();
        }

        private string Serial => Id.ToString("N").Substring(20).ToUpperInvariant();

        private string ModelNumber => Model.Substring(Model.IndexOf('-') + 1);

        /// <summary>Answers an M-SEARCH for root devices with where its description is.</summary>
        private void _answer_ssdp()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                string request;
                try { request = Encoding.ASCII.GetString(_ssdp.Receive(ref from)); }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) { continue; }
                catch (Exception) { return; }
                var st = Regex.Match(request, @"^ST:\s*(\S+)", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;
                if (!request.StartsWith("M-SEARCH ", StringComparison.Ordinal) || st != "upnp:rootdevice")
                    continue;
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\n"
                    + "LOCATION: " + _http.BaseUri + "upnphost/desc.xml\r\nSERVER: Linux/1.0 UPnP/1.0 SignagePlayer/1.0\r\n"
                    + "ST: upnp:rootdevice\r\nUSN: uuid:" + Id + "::upnp:rootdevice\r\n\r\n");
                try { _ssdp.Send(reply, reply.Length, from); }
                catch (Exception) { }
            }
        }

        private void _answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Requests.Enqueue(ctx.Request.HttpMethod + " " + path);
            if (Delay.TryGetValue(path, out int wait)) Thread.Sleep(wait);
            int status = 200;
            string body = "{}";
            string type = "application/json";
            if (FailNext.TryGetValue(path, out int n) && n > 0)
            {
                FailNext[path] = n - 1;
                status = 500;
            }
            else if (path == "/upnphost/desc.xml")
            {
                type = "text/xml";
                body = "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\">" +
                    "<specVersion><major>1</major><minor>0</minor></specVersion><URLBase>" + _http.BaseUri + "</URLBase>" +
                    "<device><deviceType>urn:schemas-upnp-org:device:MediaRenderer:1</deviceType>" +
                    "<friendlyName>" + Model + " (" + System.Security.SecurityElement.Escape(Settings["info.playerName"]) + ")</friendlyName>" +
                    "<manufacturer>Stand-in</manufacturer><modelDescription>Signage player</modelDescription><modelName>" + Model +
                    "</modelName><modelNumber>" + ModelNumber + "</modelNumber><serialNumber>" + Serial + "</serialNumber>" +
                    "<UDN>uuid:" + Id + "</UDN><presentationURL>" + _http.BaseUri + "</presentationURL></device></root>";
            }
            else if (path == "/api/v2/oauth2/token")
            {
                var form = LoopbackHttpHost.ReadBody(ctx).Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
                if (form["password"] == Settings["security.users.admin.password"])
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
                body = _api(ctx, path, ref status, ref type);
            }
            LoopbackHttpHost.Send(ctx, status, body, type);
        }

        private string _api(HttpListenerContext ctx, string path, ref int status, ref string type)
        {
            var q = ctx.Request.QueryString;
            bool post = ctx.Request.HttpMethod == "POST";
            switch (path)
            {
                case "/api/v2/oauth2/revoke":
                    _tokens.TryRemove((string)JObject.Parse(LoopbackHttpHost.ReadBody(ctx))["token"], out _);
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
                        file.Data = file.Data.Take((int)offset).Concat(LoopbackHttpHost.ReadMultipart(ctx)[0]).ToArray();
                        file.Size = long.Parse(q["size"]);
                        file.Modified = q["modified"];
                        file.LastOffset = offset;
                        return "{}";
                    }
                case "/api/v2/files/delete":
                    foreach (var p in JObject.Parse(LoopbackHttpHost.ReadBody(ctx))["paths"]) Files.TryRemove((string)p, out _);
                    return "{}";
                case "/api/v2/settings":
                    if (post)
                    {
                        foreach (var kv in JObject.Parse(LoopbackHttpHost.ReadBody(ctx))) Settings[kv.Key] = (string)kv.Value;
                        return "{}";
                    }
                    return JsonConvert.SerializeObject(Settings);
                case "/api/v2/app/start":
                    if (post) _playing = StartUri = (string)JObject.Parse(LoopbackHttpHost.ReadBody(ctx))["uri"];
                    return JsonConvert.SerializeObject(new { uri = StartUri });
                case "/api/v2/app/exec":
                    // A script that refers to a firmware package the player holds installs it.
                    _playing = (string)JObject.Parse(LoopbackHttpHost.ReadBody(ctx))["uri"];
                    var update = Regex.Match(_text(_playing) ?? string.Empty, "<ref src=\"([^\"]+)\" type=\"application/x-firmware-update\"");
                    if (update.Success && _install("/" + update.Groups[1].Value.TrimStart('/'))) _reboot();
                    return "{}";
                case "/api/v2/app/mode":
                    if ((string)JObject.Parse(LoopbackHttpHost.ReadBody(ctx))["mode"] != "wan")
                    {
                        status = 400;
                        return "{}";
                    }
                    _playing = StartUri = Settings.TryGetValue("content.serverUrl", out string url) ? url : string.Empty;
                    return "{}";
                case "/api/v2/app/smil":
                    string smil = _text(_playing);
                    status = smil == null ? 404 : 200;
                    type = "text/plain";
                    return smil ?? string.Empty;
                case "/api/v2/system/info":
                    return JsonConvert.SerializeObject(new
                    {
                        factoryInfo = new { serialNumber = Serial, factoryDefaults = Settings.Where(kv => _factory.TryGetValue(kv.Key, out string v) && v == kv.Value).Select(kv => kv.Key) },
                        firmwareInfo = new { firmwareVersion = FirmwareVersion },
                        modelInfo = new { pcb = "PCB-" + ModelNumber, pcbRevision = "B" },
                        bootTime = _boot.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                    });
                case "/api/v2/care":
                    return JsonConvert.SerializeObject(new { isEnabled = Settings["app.settings.com.zennolix.icareservice.enabled"] == "true", virtualDeviceId = "" });
                case "/api/v2/system/screenshot":
                    return JsonConvert.SerializeObject(new { image = Convert.ToBase64String(_screen()) });
                case "/api/v2/system/upgrade":
                    if (!_install((string)JObject.Parse(LoopbackHttpHost.ReadBody(ctx))["path"]))
                    {
                        status = 404;
                        return "{}";
                    }
                    _reboot();
                    return "{}";
                case "/api/v2/system/reboot":
                    _reboot();
                    return "{}";
                default:
                    status = 404;
                    return "{}";
            }
        }

        /// <summary>The text of a stored file addressed as http://localhost/&lt;path&gt;; null for anything else.</summary>
        private string _text(string uri)
        {
            const string local = "http://localhost/";
            if (uri == null || !uri.StartsWith(local, StringComparison.Ordinal)
                || !Files.TryGetValue("/" + uri.Substring(local.Length), out StoredFile file))
            {
                return null;
            }
            return Encoding.UTF8.GetString(file.Data);
        }

        /// <summary>Takes the firmware version from the firmwareVersion line of the package's
        /// meta/compatibility_list (a zip, as the program reads packages); false for anything else.</summary>
        private bool _install(string path)
        {
            if (path == null || !Files.TryGetValue(path, out StoredFile package))
                return false;
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(package.Data)))
                using (var reader = new StreamReader(zip.GetEntry("meta/compatibility_list").Open()))
                {
                    string version = reader.ReadToEnd().Split('\n').Select(l => l.Trim().Split('='))
                        .FirstOrDefault(kv => kv.Length == 2 && string.Equals(kv[0], "firmwareVersion", StringComparison.OrdinalIgnoreCase))?[1];
                    if (string.IsNullOrEmpty(version))
                        return false;
                    FirmwareVersion = version;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A restart: a new boot time (a later second) and the start content playing.</summary>
        private void _reboot()
        {
            _boot = _boot.AddSeconds(Math.Max(1, Math.Ceiling((DateTime.UtcNow - _boot).TotalSeconds)));
            _playing = StartUri;
        }

        /// <summary>The player draws nothing of its content: its screen is a black frame.</summary>
        private static byte[] _screen()
        {
            using (var frame = new Bitmap(320, 180))
            using (var g = Graphics.FromImage(frame))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.Black);
                frame.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
