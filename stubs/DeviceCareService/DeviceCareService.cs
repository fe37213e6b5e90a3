// A plain stand-in for the device-care sign-in and licence service (API v23July2019) on 127.0.0.1: one
// account (name and password given at its start), single sign-on, the account, its security data (the IAM
// credentials CSV given at its start, verbatim), application tokens, the account's virtual devices (create,
// pairing code, register by code, list, heartbeat, current settings, tasks) and their screenshots. The
// players behind the devices are played by the stand-in: a player takes its pairing code and each task at
// once, and each counts as its heartbeat. Its licence answers always refuse: no licence, for every device
// and owner.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class DeviceCareService : IDisposable
    {
        private const string AppPath = "/api/application/v1/", AccountPath = "/api/account/v1/", DevicePath = "/api/device/v1/",
            LicensePath = "/api/license/v1/", S3Path = "/api/s3/v1/";
        private const string AccountID = "1", UserID = "1", CredentialSecurityID = "iamCredential";
        private static readonly TimeSpan PairingCodeLifetime = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Names under which a device's current settings report each setting it keeps.
        /// </summary>
        private static readonly Dictionary<string, string> StatusNames = new Dictionary<string, string>()
        {
            { "info.playerName", "PlayerName" }, { "time.timeZone", "TimeZone" },
            { "hardware.videoOut.0.format", "VideoFormat" }, { "hardware.videoOut.0.rotation", "VideoRotation" },
            { "schedule.reboot.enabled", "RebootEnable" }, { "schedule.reboot.time", "RebootTime" },
            { "net.wifi.SSID", "WifiSSID" }, { "net.wifi.authentication", "WifiAuthentication" },
        };

        static DeviceCareService()
        {
            foreach (var nic in new[] { "Ethernet", "Wifi" })
            {
                foreach (var name in new[] { "dhcp.enabled:DHCPEnable", "dns1:DNS1", "dns2:DNS2", "enabled:Enable", "gateway:Gateway", "ip:IP", "netmask:Netmask" })
                {
                    var pair = name.Split(':');
                    StatusNames["net." + nic.ToLowerInvariant() + "." + pair[0]] = nic + pair[1];
                }
            }
        }

        private enum TokenKind { Application, Account, User }

        private sealed class Device
        {
            public string ID, Name, PairedID;
            public long Heartbeat;
            public readonly SortedDictionary<string, string> Settings = new SortedDictionary<string, string>(StringComparer.Ordinal);
            public readonly List<string> Tasks = new List<string>();
            public byte[] Screenshot;
        }

        private sealed class PairingCode
        {
            public string UniqueID, DeviceName;
            public DateTimeOffset Issued;
        }

        private readonly object _lock = new object();
        private readonly string _account, _password, _credential;
        private string _applicationID = string.Empty;
        private readonly Dictionary<string, TokenKind> _tokens = new Dictionary<string, TokenKind>();
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        private readonly Dictionary<string, PairingCode> _codes = new Dictionary<string, PairingCode>();
        private readonly Random _random = new Random();
        private readonly LoopbackHttpHost _host;

        /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (a free port when 0).</summary>
        public DeviceCareService(int port, string account, string password, string credentialCsv)
        {
            _account = account;
            _password = password;
            _credential = credentialCsv;
            _host = new LoopbackHttpHost(_answer, port);
        }

        public string BaseUri => _host.BaseUri;

        /// <summary>
        /// The actions of the tasks the device has taken, in order.
        /// </summary>
        public IList<string> Tasks(string virtualDeviceID)
        {
            lock (_lock)
            {
                Device device;
                return _devices.TryGetValue(virtualDeviceID, out device) ? device.Tasks.ToList() : new List<string>();
            }
        }

        /// <summary>A device made on the service's own pages, with no player paired to it yet.</summary>
        public string AddDevice(string name)
        {
            lock (_lock)
            {
                var device = new Device() { ID = Guid.NewGuid().ToString("N"), Name = name };
                _devices[device.ID] = device;
                return device.ID;
            }
        }

        /// <summary>The player enters a code of the device on the service's pages, and is paired to it.</summary>
        public void Pair(string virtualDeviceID, Guid player)
        {
            lock (_lock) { _pair(_devices[virtualDeviceID], player.ToString(), null, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()); }
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: DeviceCareService.exe <port> <account name> <password> <IAM credentials CSV file>");
                Environment.Exit(2);
            }
            using (var service = new DeviceCareService(int.Parse(args[0]), args[1], args[2], File.ReadAllText(args[3])))
            {
                Console.WriteLine("Device-care service stand-in on " + service.BaseUri);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void _answer(HttpListenerContext ctx)
        {
            string body = LoopbackHttpHost.ReadBody(ctx);
            string path = ctx.Request.Url.AbsolutePath;
            var query = ctx.Request.QueryString;
            bool post = ctx.Request.HttpMethod == "POST";
            lock (_lock)
            {
                if (post && path == "/sso")
                {
                    _sign_on(ctx, HttpUtility.ParseQueryString(body), query["messageType"]);
                }
                else if (post && path == AppPath + "token")
                {
                    string applicationID = (string)JObject.Parse(body)["applicationId"];
                    _reply(ctx, new JObject { ["applicationId"] = applicationID, ["applicationToken"] = _issue(TokenKind.Application) });
                }
                else if (path == AccountPath + "accounts/" + AccountID)
                {
                    if (!_auth(ctx, TokenKind.Application)) { return; }
                    _reply(ctx, new JObject
                    {
                        ["applicationID"] = _applicationID, ["accountID"] = AccountID, ["userID"] = UserID,
                        ["accountName"] = _account, ["accountEmail"] = _account, ["isAccountEnabled"] = true,
                    });
                }
                else if (path == AccountPath + "security")
                {
                    if (!_auth(ctx, TokenKind.Account)) { return; }
                    if (query["securityID"] != CredentialSecurityID) { _reply(ctx, null, 404, "no such security data"); return; }
                    string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(_credential))).Replace("-", "").ToLowerInvariant();
                    _reply(ctx, new JObject
                    {
                        ["accountID"] = int.Parse(AccountID), ["securityID"] = CredentialSecurityID, ["securityData"] = _credential, ["securityDataMD5"] = md5,
                    });
                }
                else if (path.StartsWith(LicensePath + "licenses/"))
                {
                    // Assignee and owner alike: no licence.
                    if (_auth(ctx, TokenKind.Application)) { _reply(ctx, new JArray()); }
                }
                else if (path.StartsWith(S3Path + "virtualDevices/")) { _screenshot(ctx, path.Substring(S3Path.Length).Split('/')); }
                else if (path.StartsWith(DevicePath)) { _device_call(ctx, post, path.Substring(DevicePath.Length).Split('/'), query, body); }
                else { _reply(ctx, null, 404, "not found"); }
            }
        }

        /// <summary>
        /// The page the sign-on form posts to: it hands the tokens to its parent page as a message.
        /// </summary>
        private void _sign_on(HttpListenerContext ctx, System.Collections.Specialized.NameValueCollection form, string messageType)
        {
            bool ok = form["accountName"] == _account && form["password"] == _password;
            if (ok) { _applicationID = form["applicationID"]; }
            var message = new JObject
            {
                ["messageType"] = messageType, ["status"] = ok ? 200 : 401, ["statusCode"] = ok ? 0 : 401,
                ["message"] = ok ? "OK" : "Account or password are incorrect",
                ["data"] = !ok ? null : new JObject
                {
                    ["applicationId"] = form["applicationID"], ["applicationToken"] = _issue(TokenKind.Application),
                    ["accountToken"] = _issue(TokenKind.Account), ["accountID"] = AccountID,
                    ["userToken"] = _issue(TokenKind.User), ["userID"] = UserID,
                },
            };
            string json = JsonConvert.SerializeObject(message, new JsonSerializerSettings() { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
            LoopbackHttpHost.Send(ctx, ok ? 200 : 401, "<html><body><script>parent.postMessage('" + json + "', '*');</script></body></html>", "text/html");
        }

        private void _device_call(HttpListenerContext ctx, bool post, string[] part, System.Collections.Specialized.NameValueCollection query, string body)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Device device;
            if (part[0] == "pairingCode")
            {
                if (_auth(ctx, TokenKind.Application)) { _pairing_code(ctx, query["uniqueId"], query["deviceName"]); }
            }
            else if (part[0] != "virtualDevices") { _reply(ctx, null, 404, "not found"); }
            else if (part.Length == 1)
            {
                if (!_auth(ctx, TokenKind.Account)) { return; }
                if (post)
                {
                    device = new Device() { ID = Guid.NewGuid().ToString("N"), Name = (string)JObject.Parse(body)["virtualDeviceName"] };
                    _devices[device.ID] = device;
                    _reply(ctx, new JObject { ["virtualDeviceID"] = device.ID, ["virtualDeviceName"] = device.Name });
                    return;
                }
                var keys = (query["detail"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                _reply(ctx, new JArray(_devices.Values.Select(d => new JObject
                {
                    ["virtualDeviceID"] = d.ID, ["virtualDeviceName"] = d.Name, ["virtualDevicePairedID"] = d.PairedID,
                    ["isVirtualDevicePaired"] = d.PairedID != null,
                    ["virtualDeviceData"] = new JObject { ["virtualDeviceID"] = d.ID, ["virtualDeviceName"] = d.Name },
                    ["detail"] = d.PairedID == null ? null : new JObject
                    {
                        ["heartbeatTime"] = d.Heartbeat,
                        ["status"] = _nest(d.Settings.Where(s => keys.Any(k => s.Key == k || s.Key.StartsWith(k + ".")))),
                    },
                })));
            }
            else if (!_devices.TryGetValue(part[1], out device)) { _reply(ctx, null, 404, "no such virtual device"); }
            else if (post && part.Length == 3 && part[2] == "pairingCode")
            {
                if (_auth(ctx, TokenKind.Account)) { _register(ctx, device, (string)JObject.Parse(body)["pairingCode"], now); }
            }
            else if (post && part.Length == 3 && part[2] == "tasks")
            {
                if (_auth(ctx, TokenKind.Application)) { _task(ctx, device, JObject.Parse(body), now); }
            }
            else if (!post && part.Length == 4 && (part[3] == "heartbeat" || part[3] == "currentSettings"))
            {
                if (!_auth(ctx, TokenKind.Application)) { return; }
                if (device.PairedID != part[2]) { _reply(ctx, null, 404, "not paired"); }
                else if (part[3] == "heartbeat")
                {
                    ctx.Response.Headers["iCare-Server-File-Milliseconds"] = device.Heartbeat.ToString();
                    _reply(ctx, null);
                }
                else
                {
                    // Current settings come without the envelope: all settings by name, and the
                    // status under the names its readers use.
                    var status = new JObject();
                    foreach (var setting in device.Settings.Where(s => StatusNames.ContainsKey(s.Key)))
                    {
                        status[StatusNames[setting.Key]] = setting.Value;
                    }
                    var settings = new JObject { ["settings"] = JObject.FromObject(device.Settings), ["status"] = status };
                    LoopbackHttpHost.Send(ctx, 200, settings.ToString(Formatting.None));
                }
            }
            else { _reply(ctx, null, 404, "not found"); }
        }

        /// <summary>
        /// A code for the player the program asks one for; it holds for ten minutes or until a device takes it.
        /// </summary>
        private void _pairing_code(HttpListenerContext ctx, string uniqueID, string deviceName)
        {
            if (string.IsNullOrEmpty(uniqueID)) { _reply(ctx, null, 400, "uniqueId is missing"); return; }
            string code;
            do { code = _random.Next(100000, 1000000).ToString(); } while (_codes.ContainsKey(code));
            var issued = DateTimeOffset.UtcNow;
            _codes[code] = new PairingCode() { UniqueID = uniqueID, DeviceName = deviceName, Issued = issued };
            _reply(ctx, new JObject
            {
                ["pairingCode"] = code, ["issueDateTime"] = issued.ToUnixTimeSeconds(),
                ["expireDateTime"] = (issued + PairingCodeLifetime).ToUnixTimeSeconds(),
                ["virtualDeviceID"] = null, ["virtualDevicePairedID"] = null,
                ["pairingData"] = new JObject
                {
                    ["uniqueId"] = uniqueID, ["deviceName"] = deviceName, ["isPairFinished"] = false, ["virtualDeviceID"] = null,
                },
            });
        }

        /// <summary>
        /// The code is taken by the player it was issued for, which is then paired to the device.
        /// </summary>
        private void _register(HttpListenerContext ctx, Device device, string code, long now)
        {
            PairingCode pairing;
            if (code == null || !_codes.TryGetValue(code, out pairing) || DateTimeOffset.UtcNow - pairing.Issued > PairingCodeLifetime)
            {
                _reply(ctx, null, 404, "no such pairing code");
                return;
            }
            _codes.Remove(code);
            _pair(device, pairing.UniqueID, pairing.DeviceName, now);
            _reply(ctx, new JObject { ["virtualDeviceID"] = device.ID, ["virtualDevicePairedID"] = device.PairedID, ["isPairFinished"] = true });
        }

        private static void _pair(Device device, string player, string playerName, long now)
        {
            device.PairedID = Guid.NewGuid().ToString("N");
            device.Settings["info.playerId"] = player;
            device.Settings["info.playerName"] = playerName ?? device.Name;
            device.Heartbeat = now;
        }

        /// <summary>
        /// The paired player carries the task out at once: settings changes are kept, a screenshot is taken.
        /// </summary>
        private void _task(HttpListenerContext ctx, Device device, JObject task, long now)
        {
            string action = (string)task["actionID"];
            if (device.PairedID == null) { _reply(ctx, null, 409, "no player is paired to the device"); return; }
            switch (action)
            {
                case "config.basic":
                case "config.network":
                    foreach (var setting in (task["modified"] as JArray) ?? new JArray())
                    {
                        device.Settings[(string)setting["name"]] = (string)setting["value"];
                    }
                    break;
                case "screenshot":
                    using (var image = new Bitmap(320, 180))
                    using (var jpeg = new MemoryStream())
                    {
                        image.Save(jpeg, ImageFormat.Jpeg);
                        device.Screenshot = jpeg.ToArray();
                    }
                    break;
                case "reboot":
                case "config.currentSettings.refresh":
                case "systemApp.switch":
                    break;
                default:
                    _reply(ctx, null, 400, "unknown action " + action);
                    return;
            }
            device.Tasks.Add(action);
            device.Heartbeat = now;
            _reply(ctx, new JObject { ["taskID"] = device.ID + "-" + device.Tasks.Count });
        }

        private void _screenshot(HttpListenerContext ctx, string[] part)
        {
            Device device;
            if (part.Length == 4 && part[3] == "screenshot" && _devices.TryGetValue(part[1], out device) && device.PairedID == part[2] && device.Screenshot != null)
            {
                LoopbackHttpHost.Send(ctx, 200, device.Screenshot, "image/jpeg");
            }
            else
            {
                LoopbackHttpHost.Send(ctx, 404, "no screenshot", "text/plain");
            }
        }

        /// <summary>
        /// Settings under dotted names as nested objects; a number in a name is an index into an array.
        /// </summary>
        private static JObject _nest(IEnumerable<KeyValuePair<string, string>> settings)
        {
            var root = new JObject();
            foreach (var setting in settings)
            {
                JToken node = root;
                var names = setting.Key.Split('.');
                for (int i = 0; i < names.Length; i++)
                {
                    bool last = i == names.Length - 1;
                    JToken child = last ? new JValue(setting.Value) : names[i + 1].All(char.IsDigit) ? (JToken)new JArray() : new JObject();
                    if (node is JArray array)
                    {
                        int index = int.Parse(names[i]);
                        while (array.Count <= index) { array.Add(child.DeepClone()); }
                        if (last) { array[index] = child; }
                        node = array[index];
                    }
                    else
                    {
                        var obj = (JObject)node;
                        if (last || obj[names[i]] == null) { obj[names[i]] = child; }
                        node = obj[names[i]];
                    }
                }
            }
            return root;
        }

        private string _issue(TokenKind kind)
        {
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = kind;
            return token;
        }

        /// <summary>
        /// True for a bearer token of the kind given; otherwise answers 401.
        /// </summary>
        private bool _auth(HttpListenerContext ctx, TokenKind kind)
        {
            string header = ctx.Request.Headers["Authorization"] ?? string.Empty;
            TokenKind held;
            if (header.StartsWith("Bearer ") && _tokens.TryGetValue(header.Substring(7), out held) && held == kind)
            {
                return true;
            }
            _reply(ctx, null, 401, "invalid token");
            return false;
        }

        private static void _reply(HttpListenerContext ctx, JToken data, int error = 0, string message = "")
        {
            ctx.Response.Headers["iCare-Server-Timestamp-Milliseconds"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            var envelope = new JObject { ["error"] = error, ["errorMessage"] = message, ["data"] = data };
            LoopbackHttpHost.Send(ctx, error == 0 ? 200 : error, envelope.ToString(Formatting.None));
        }
    }
}
