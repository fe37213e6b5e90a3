// Stand-in for the signage web service (networks, their web drives and WAN players) and the web drive's file
// API (Drive-v2 shape), on 127.0.0.1. One port serves both: point weblib.SignageAddress/SignagePort and
// weblib.GoogleApiAddress/GoogleApiPort at it; the paths are the settings' defaults. It keeps what it is sent
// (networks, drives, folders and files with ids and etags, players with names, channels and prepared channels)
// and answers from it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class SignageWebService : IDisposable
    {
        public sealed class WebPlayer
        {
            public Guid Id;
            public string Name = string.Empty;
            public string Channel = string.Empty;
            public string Network;
            public string PairingCode;
            public long Heartbeat = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private sealed class Drive
        {
            public string Id, Network, Account, Type, Root, Token;
            public bool Authorized;
        }

        /// <summary>A folder (Data null) or a file on a drive.</summary>
        private sealed class Item
        {
            public string Id, Drive, Parent, Title, MimeType, Etag;
            public byte[] Data;
        }

        private const string NetUri = "/api/v1/networks";
        private const string DriveUri = "/api/v1/drives/";
        private const string ExtendNetUri = "/api/v2/networks/";
        private const string FileUri = "/drive/v2/files/";
        private const string UploadUri = "/upload/drive/v2/files";
        private const string SwapUri = "/swap/refresh-webview.html";

        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _networks = new Dictionary<string, string>();
        private readonly Dictionary<string, Drive> _drives = new Dictionary<string, Drive>();
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private readonly Dictionary<Guid, WebPlayer> _players = new Dictionary<Guid, WebPlayer>();
        /// <summary>The channel each player is to take next; kept while the player is unpaired and paired again.</summary>
        private readonly Dictionary<Guid, string> _prepared = new Dictionary<Guid, string>();
        private readonly LoopbackHttpHost _host;

        public SignageWebService(int port = 0)
        {
            _host = new LoopbackHttpHost(_answer, port);
        }

        public int Port => _host.Port;

        /// <summary>"METHOD path?query" of every request, in order.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// A player the service knows. With a pairing code it waits to be paired by that code; without one it
        /// joins the next network added.
        /// </summary>
        public void AddPlayer(Guid id, string name, string pairingCode = null)
        {
            lock (_lock) { _players[id] = new WebPlayer() { Id = id, Name = name, PairingCode = pairingCode }; }
        }

        /// <summary>The player, or null when the service does not know it.</summary>
        public WebPlayer Player(Guid id)
        {
            lock (_lock) { return _players.TryGetValue(id, out WebPlayer p) ? p : null; }
        }

        /// <summary>Text of the file at this path below a drive's root, or null.</summary>
        public string ReadFile(string path)
        {
            lock (_lock)
            {
                var file = _drives.Values.Select(d => _find(d, path)).FirstOrDefault(i => i != null && i.Data != null);
                return file == null ? null : Encoding.UTF8.GetString(file.Data);
            }
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        private void _answer(HttpListenerContext ctx)
        {
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
            Requests.Enqueue(ctx.Request.HttpMethod + " " + path + ctx.Request.Url.Query);
            bool post = ctx.Request.HttpMethod == "POST";
            lock (_lock)
            {
                if (path.StartsWith(NetUri))
                {
                    _network_call(ctx, post, path.Substring(NetUri.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                }
                else if (path.StartsWith(ExtendNetUri) && post)
                {
                    // {ExtNet}/<net>/players/<id>: the channel the player is to take next.
                    var p = _player(path.Substring(ExtendNetUri.Length).Split('/'));
                    if (p == null) { _fail(ctx, 404, "player not found"); return; }
                    var form = _form(ctx);
                    _prepared[p.Id] = form["prepare_index"];
                    _ok(ctx, new { uuid = p.Id, prepare_index = _prepared[p.Id], keep_path = form["keep_path"] != null });
                }
                else if (path.StartsWith(DriveUri))
                {
                    _drive_item_call(ctx, post, path.Substring(DriveUri.Length));
                }
                else if (path.StartsWith(FileUri) || path == UploadUri)
                {
                    _file_call(ctx, post, path);
                }
                else
                {
                    _fail(ctx, 404, "no such call");
                }
            }
        }

        /// <summary>{Net}, {Net}/&lt;net&gt;/drives[/&lt;drive&gt;[/AUTH]], {Net}/&lt;net&gt;/players[/&lt;id&gt;], {Net}/ALL/players/&lt;id&gt;/DELETE|smil.</summary>
        private void _network_call(HttpListenerContext ctx, bool post, string[] s)
        {
            if (s.Length == 0 && post)
            {
                // A network for this computer; the players waiting for one join it.
                string net = Guid.NewGuid().ToString("N");
                _networks[net] = _form(ctx)["name"];
                foreach (var waiting in _players.Values.Where(x => x.Network == null && x.PairingCode == null)) { waiting.Network = net; }
                _ok(ctx, new { uuid = net, name = _networks[net] });
                return;
            }
            if (s.Length == 4 && s[0] == "ALL" && s[1] == "players")
            {
                var p = _player(s);
                var smil = p == null ? null : _channel_file(p.Channel);
                if (p == null) { _fail(ctx, 404, "player not found"); }
                else if (s[3] == "DELETE" && post) { _players.Remove(p.Id); _ok(ctx, null); }
                else if (s[3] == "smil" && smil != null) { LoopbackHttpHost.Send(ctx, 200, smil.Data, "application/smil"); }
                else { _fail(ctx, 404, "no SMIL"); }
                return;
            }
            if (s.Length < 2 || !_networks.ContainsKey(s[0])) { _fail(ctx, 404, "network not found"); return; }
            if (s[1] == "drives")
            {
                _drive_call(ctx, post, s);
            }
            else if (s[1] == "players" && s.Length == 2 && !post)
            {
                _ok(ctx, _players.Values.Where(x => x.Network == s[0]).Select(_player_data).ToArray());
            }
            else if (s[1] == "players" && s.Length == 2)
            {
                _add_player(ctx, s[0]);
            }
            else if (s[1] == "players" && _player(s) != null)
            {
                _ok(ctx, _player_data(_player(s)));
            }
            else
            {
                _fail(ctx, 404, "player not found");
            }
        }

        private void _drive_call(HttpListenerContext ctx, bool post, string[] s)
        {
            if (s.Length == 2 && post)
            {
                // A new drive waits for its owner to open its authorization page.
                var form = _form(ctx);
                var drive = new Drive() { Id = Guid.NewGuid().ToString("N"), Network = s[0], Account = form["account"], Type = form["type"], Root = Guid.NewGuid().ToString("N"), Token = Guid.NewGuid().ToString("N") };
                _drives[drive.Id] = drive;
                _items[drive.Root] = new Item() { Id = drive.Root, Drive = drive.Id, Title = string.Empty };
                _ok(ctx, drive.Id, "drive need auth");
                return;
            }
            var drives = _drives.Values.Where(d => d.Network == s[0]).ToList();
            if (s.Length == 2)
            {
                _ok(ctx, drives.Select(_drive_data).ToArray());
                return;
            }
            var found = drives.FirstOrDefault(d => d.Id == s[2]);
            if (found == null) { _fail(ctx, 404, "drive not found"); }
            else if (s.Length == 3) { _ok(ctx, _drive_data(found)); }
            else if (s[3] == "AUTH")
            {
                // The authorization page, opened in the owner's browser.
                found.Authorized = true;
                LoopbackHttpHost.Send(ctx, 200, "<html><body>The drive " + found.Account + " is authorized.</body></html>", "text/html");
            }
            else { _fail(ctx, 404, "no such call"); }
        }

        /// <summary>Adds a player by player_uuid (with its channel_index, or to rename it) or by pairing_code.</summary>
        private void _add_player(HttpListenerContext ctx, string net)
        {
            var form = _form(ctx);
            WebPlayer p;
            string code = ctx.Request.QueryString["pairing_code"];
            if (code != null)
            {
                p = _players.Values.FirstOrDefault(x => x.PairingCode == code);
                if (p == null) { _fail(ctx, 404, "pairing code not found"); return; }
                p.PairingCode = null;
            }
            else if (Guid.TryParse(ctx.Request.QueryString["player_uuid"], out Guid id))
            {
                if (!_players.TryGetValue(id, out p)) { p = _players[id] = new WebPlayer() { Id = id }; }
            }
            else
            {
                _fail(ctx, 400, "player_uuid or pairing_code expected");
                return;
            }
            p.Network = net;
            if (!string.IsNullOrEmpty(form["name"])) { p.Name = form["name"]; }
            if (!string.IsNullOrEmpty(form["channel_index"])) { p.Channel = form["channel_index"]; }
            // The device plays its channel: a SMIL that shows the swap page moves it to its prepared channel (here at once).
            var smil = _channel_file(p.Channel);
            if (smil != null && _prepared.TryGetValue(p.Id, out string next) && Encoding.UTF8.GetString(smil.Data).Contains(SwapUri))
            {
                p.Channel = next;
                _prepared.Remove(p.Id);
            }
            _ok(ctx, _player_data(p));
        }

        /// <summary>{Drive}/&lt;drive&gt;/root/&lt;path&gt;: GET (exists?), POST ?op=PREPARE_FOLDER|DELETE|RENAME.</summary>
        private void _drive_item_call(HttpListenerContext ctx, bool post, string rest)
        {
            int slash = rest.IndexOf("/root", StringComparison.Ordinal);
            Drive drive;
            if (slash < 0 || !_drives.TryGetValue(rest.Substring(0, slash), out drive)) { _fail(ctx, 404, "drive not found"); return; }
            if (!drive.Authorized) { _fail(ctx, 403, "drive need auth"); return; }
            string path = rest.Substring(slash + "/root".Length);
            string op = post ? ctx.Request.QueryString["op"] : null;
            var item = _find(drive, path);
            if (op == "PREPARE_FOLDER")
            {
                item = _items[drive.Root];
                foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var next = _child(item.Id, name);
                    if (next == null)
                    {
                        next = new Item() { Id = Guid.NewGuid().ToString("N"), Drive = drive.Id, Parent = item.Id, Title = name };
                        _items[next.Id] = next;
                    }
                    item = next;
                }
                _ok(ctx, new { parent_id = item.Id, access_token = drive.Token });
            }
            else if (item == null || item.Id == drive.Root) { _fail(ctx, 404, "file not found"); }
            else if (op == "DELETE") { _remove(item); _ok(ctx, null); }
            else if (op == "RENAME")
            {
                string name = _form(ctx)["name"];
                if (_child(item.Parent, name) != null) { _fail(ctx, 409, "name exists"); return; }
                item.Title = name;
                _ok(ctx, null);
            }
            else if (!post) { _ok(ctx, item.Id); }
            else { _fail(ctx, 400, "no such op"); }
        }

        /// <summary>Upload (multipart/related), get, copy; each with the drive's token that PREPARE_FOLDER hands out.</summary>
        private void _file_call(HttpListenerContext ctx, bool post, string path)
        {
            var drive = _drives.Values.FirstOrDefault(d => ctx.Request.Headers["Authorization"] == "Bearer " + d.Token);
            if (drive == null) { LoopbackHttpHost.Send(ctx, 401, "{\"error\":\"invalid token\"}"); return; }
            // Any query is ignored here, so an upload is read as multipart/related whatever
            // uploadType it names, whereas the Drive v2 upload endpoint reads uploadType (media,
            // multipart or resumable) to choose how the body is taken.
            if (path == UploadUri && post)
            {
                var parts = LoopbackHttpHost.ReadMultipart(ctx);
                var meta = JObject.Parse(Encoding.UTF8.GetString(parts[0]));
                _new_file(ctx, drive, meta, (string)meta["mimeType"], parts[1]);
                return;
            }
            string[] s = path.Substring(FileUri.Length).Split('/');
            Item file;
            // A folder id gives 404 here, whereas Drive treats a folder as a file of the folder
            // MIME type and returns its metadata; a GET here always returns metadata, since the
            // alt=media query that makes Drive send the content is ignored.
            if (!_items.TryGetValue(s[0], out file) || file.Drive != drive.Id || file.Data == null) { LoopbackHttpHost.Send(ctx, 404, "{\"error\":\"file not found\"}"); }
            else if (s.Length == 1 && !post) { LoopbackHttpHost.Send(ctx, 200, JsonConvert.SerializeObject(_file_data(file))); }
            else if (s.Length == 2 && s[1] == "copy" && post) { _new_file(ctx, drive, JObject.Parse(LoopbackHttpHost.ReadBody(ctx)), file.MimeType, file.Data); }
            else { LoopbackHttpHost.Send(ctx, 404, "{\"error\":\"no such call\"}"); }
        }

        /// <summary>A file sent to a folder takes the place of the file of the same title there.</summary>
        private void _new_file(HttpListenerContext ctx, Drive drive, JObject meta, string mimeType, byte[] data)
        {
            Item folder;
            string title = (string)meta["title"];
            // With no parents in the metadata this answers 404, whereas Drive puts a file inserted
            // without parents into the user's root folder.
            if (!_items.TryGetValue((string)meta["parents"]?[0]?["id"] ?? string.Empty, out folder) || folder.Drive != drive.Id || folder.Data != null)
            {
                LoopbackHttpHost.Send(ctx, 404, "{\"error\":\"folder not found\"}");
                return;
            }
            // A file of the same title in the folder is removed, with any children, and the new
            // one takes its place, whereas Drive allows several files of one title in a folder and
            // keeps both.
            var old = _child(folder.Id, title);
            if (old != null) { _remove(old); }
            string etag;
            // The etag here is the quoted MD5 of the content, so identical content always gives
            // the same etag; in Drive the etag is an opaque version tag and the content hash comes
            // in the md5Checksum field, which this stub does not return.
            using (var md5 = MD5.Create()) { etag = "\"" + BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLowerInvariant() + "\""; }
            var file = new Item() { Id = Guid.NewGuid().ToString("N"), Drive = drive.Id, Parent = folder.Id, Title = title, MimeType = mimeType, Data = data, Etag = etag };
            _items[file.Id] = file;
            LoopbackHttpHost.Send(ctx, 200, JsonConvert.SerializeObject(_file_data(file)));
        }

        private Item _child(string parent, string title)
        {
            return _items.Values.FirstOrDefault(i => i.Parent == parent && i.Title == title);
        }

        private Item _find(Drive drive, string path)
        {
            var item = _items[drive.Root];
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                item = _child(item.Id, name);
                if (item == null) { return null; }
            }
            return item;
        }

        private void _remove(Item item)
        {
            foreach (var child in _items.Values.Where(i => i.Parent == item.Id).ToList()) { _remove(child); }
            _items.Remove(item.Id);
        }

        /// <summary>The file a channel ({Drive}/&lt;drive&gt;/root/&lt;path&gt;) names, or null.</summary>
        private Item _channel_file(string channel)
        {
            int root = channel.IndexOf("/root/", StringComparison.Ordinal);
            Drive drive;
            if (!channel.StartsWith(DriveUri) || root < 0 || !_drives.TryGetValue(channel.Substring(DriveUri.Length, root - DriveUri.Length), out drive)) { return null; }
            var file = _find(drive, channel.Substring(root + "/root/".Length));
            return file != null && file.Data != null ? file : null;
        }

        /// <summary>The player s[2] of the network s[0] (of any network when s[0] is ALL), or null.</summary>
        private WebPlayer _player(string[] s)
        {
            WebPlayer p;
            return s.Length > 2 && Guid.TryParse(s[2], out Guid id) && _players.TryGetValue(id, out p) && (s[0] == "ALL" || p.Network == s[0]) ? p : null;
        }

        private static object _player_data(WebPlayer p)
        {
            return new { uuid = p.Id, lanid = string.Empty, name = p.Name, channel_index = p.Channel, heartbeat = p.Heartbeat.ToString() };
        }

        private static object _drive_data(Drive d)
        {
            return new { uuid = d.Id, account = d.Account, type = d.Type, authorized = d.Authorized };
        }

        private static object _file_data(Item f)
        {
            return new
            {
                kind = "drive#file", id = f.Id, etag = f.Etag, title = f.Title, originalFilename = f.Title, mimeType = f.MimeType,
                fileSize = f.Data.Length.ToString(), parents = new[] { new { kind = "drive#parentReference", id = f.Parent } },
            };
        }

        private static System.Collections.Specialized.NameValueCollection _form(HttpListenerContext ctx)
        {
            return HttpUtility.ParseQueryString(LoopbackHttpHost.ReadBody(ctx));
        }

        private static void _ok(HttpListenerContext ctx, object data, string message = "")
        {
            LoopbackHttpHost.Send(ctx, 200, JsonConvert.SerializeObject(new { response = "API_OK", message, data }));
        }

        private static void _fail(HttpListenerContext ctx, int status, string message)
        {
            LoopbackHttpHost.Send(ctx, status, JsonConvert.SerializeObject(new { response = "API_FAIL", message }));
        }
    }
}
