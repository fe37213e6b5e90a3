/*
 * Drives a player over its HTTP JSON interface under /api/v2/ on the given host and port. Login
 * posts a password grant to oauth2/token and keeps the returned token in m_Token. The _get and
 * _post helpers refuse to run without that token and send it as a bearer header, while Upload puts
 * it in the query. Failed requests come back as false, null or an empty result. GetSystemInfo
 * records the player's boot time, which Upgrade reads beforehand and IsDeviceRebootCompleted
 * compares across two adapter instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZennoLix.Device;
using ZennoLix.Net;

namespace ZennoLix.Adapi20.Console
{
    /// <summary>
    /// Driver for players that speak the JSON interface under /api/v2/ (see the README section
    /// "Player protocols").
    /// Login takes an OAuth2 password-grant token; every later call carries it as a bearer token,
    /// or as the access_token query parameter on uploads, so Login must succeed first.
    /// </summary>
    public sealed class Adapter : IDeviceDriver
    {
        /// <summary>
        /// A null or empty host gives null rather than an adapter; the port is taken as given.
        /// </summary>
        public static Adapter Create(string host, int port)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }
            return new Adapter(host, port);
        }

        private Adapter(string host, int port)
        {
            m_Host = host;
            m_Port = port;
        }

        #region IDeviceDriver

        public ReturnCode Login(string password, out int lockoutDuration)
        {
            lockoutDuration = 0;
            // The old token is cleared before the request, so a failed login leaves the adapter
            // unable to make authenticated calls.
            m_Token = string.Empty;
            string body = "grant_type=password&username=" + c_User + "&password=" + Uri.EscapeDataString(password ?? string.Empty);
            string response = string.Empty;
            HttpStatusCode status;
            try
            {
                // Errors of a token request come back as a status with their body instead of
                // an exception, so a wrong password can be told from an unreachable player.
                status = Http.Post(_uri("oauth2/token"), body, c_TimeoutRequest, 0, ref response);
            }
            catch (HttpException)
            {
                return ReturnCode.ConnectionFail;
            }

            // Status 200 with an access_token gives Ok, and 200 without one gives BadRequest. 401
            // gives Unauthorized and 423 gives Lockout. Any other status is BadRequest.
            switch (status)
            {
                case HttpStatusCode.OK:
                    m_Token = _read_string(response, "access_token");
                    return string.IsNullOrEmpty(m_Token) ? ReturnCode.BadRequest : ReturnCode.Ok;
                case HttpStatusCode.Unauthorized:
                    return ReturnCode.Unauthorized;
                case c_StatusLocked:
                    // lockoutDuration stays 0 when the field is missing or not an integer, because
                    // TryParse writes 0 on failure.
                    int.TryParse(_read_string(response, "lockout"), NumberStyles.Integer, CultureInfo.InvariantCulture, out lockoutDuration);
                    return ReturnCode.Lockout;
                default:
                    return ReturnCode.BadRequest;
            }
        }

        public bool Logout()
        {
            // Without a token there is nothing to revoke, so the logout counts as done.
            if (string.IsNullOrEmpty(m_Token))
            {
                return true;
            }
            string response;
            bool res = _post("oauth2/revoke", JsonConvert.SerializeObject(new { token = m_Token }), out response);
            // The token is dropped even if revocation failed, so later calls are refused locally
            // either way.
            m_Token = string.Empty;
            return res;
        }

        public DeviceFile[] FindFile(DeviceFile target, bool recursive)
        {
            string response;
            // The player lists the target's directory and the filtering happens here. A null
            // target, no token, a failed request or an unparsable body gives null, while no match
            // gives an empty array.
            if (target == null
                || !_get("files", "path=" + Uri.EscapeDataString(target.Directory) + "&recursive=" + (recursive ? "true" : "false"), out response))
            {
                return null;
            }

            JArray entries;
            try
            {
                entries = JArray.Parse(response);
            }
            catch (JsonException)
            {
                return null;
            }

            var result = new List<DeviceFile>();
            foreach (var entry in entries.OfType<JObject>())
            {
                // The path is split at its last slash: "/media/a.mp4" gives "/media" and "a.mp4",
                // and "/a.mp4" gives "/" and "a.mp4". An empty path or one ending in a slash has
                // no name and is skipped.
                string path = (string)entry["path"] ?? string.Empty;
                int slash = path.LastIndexOf('/');
                string dir = slash > 0 ? path.Substring(0, slash) : "/";
                string name = path.Substring(slash + 1);
                if (name.Length == 0)
                {
                    continue;
                }
                FileType type = string.Equals((string)entry["type"], "directory", StringComparison.OrdinalIgnoreCase) ? FileType.Directory : FileType.File;
                // A missing size counts as 0, and a missing transferredSize counts as fully
                // transferred, equal to the size.
                long size = (long?)entry["size"] ?? 0;
                long transferred = (long?)entry["transferredSize"] ?? size;
                DateTime modified;
                // Times are read as UTC; a missing or unreadable time becomes DateTime.MinValue.
                if (!DateTime.TryParse((string)entry["modified"], CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out modified))
                {
                    modified = DateTime.MinValue;
                }
                var file = new DeviceFile(dir, name, type, size, transferred, modified);

                // A non-recursive search takes only the target directory itself; a recursive one
                // also takes everything below it.
                bool inDir = file.Directory == target.Directory
                    || (recursive && (target.Directory == "/" || file.Directory.StartsWith(target.Directory + "/", StringComparison.Ordinal)));
                // For target "/media", "/media/sub" passes a recursive search through the prefix
                // "/media/", while "/mediaold" fails because the slash is part of the prefix.
                if (!inDir)
                    continue;
                // The remaining filters apply only what the target sets: an empty name or a zero
                // size matches anything, but the file type must always agree.
                if (target.Name.Length > 0 && target.Name != file.Name)
                    continue;
                if (target.FileType != file.FileType)
                    continue;
                if (target.Size != 0 && target.Size != file.Size)
                    continue;
                result.Add(file);
            }
            return result.ToArray();
        }

        public bool Upload(string source, ref DeviceFile target, CheckAbortDelegate isAbort)
        {
            var file = new FileInfo(source);
            // Nothing is sent without a token or when the local file does not exist.
            if (string.IsNullOrEmpty(m_Token) || !file.Exists)
            {
                return false;
            }

            // A target that the player already holds in part, for the same file size, is resumed
            // from what it has; any other target is sent from the start.
            long offset = 0;
            // With a 1000-byte file and a target of size 1000 with 400 transferred, sending
            // resumes at offset 400. A target of size 900, or with 0 or 1000 transferred, is sent
            // from 0.
            if (target.Size == file.Length && target.TransferedSize > 0 && target.TransferedSize < file.Length)
            {
                offset = target.TransferedSize;
            }
            DateTime modified = file.LastWriteTimeUtc;
            // The query carries the full size, the offset, the local UTC write time to the second,
            // and the token, since this call sends no bearer header.
            string query = "path=" + Uri.EscapeDataString(target.FullName)
                + "&size=" + file.Length.ToString(CultureInfo.InvariantCulture)
                + "&offset=" + offset.ToString(CultureInfo.InvariantCulture)
                + "&modified=" + Uri.EscapeDataString(modified.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))
                + "&access_token=" + Uri.EscapeDataString(m_Token);
            if (!Http.UploadByMultipart(file, _uri("files/upload", query), target.Name, offset, c_TimeoutUpload, isAbort))
            {
                return false;
            }
            // On success the caller's target becomes a complete file entry whose size and
            // transferred size both equal the local length.
            target = new DeviceFile(target.Directory, target.Name, FileType.File, file.Length, file.Length, modified);
            return true;
        }

        public bool DeleteFiles(DeviceFile[] files)
        {
            string response;
            // All full paths go in one request, and only the status is checked.
            return _post("files/delete", JsonConvert.SerializeObject(new { paths = files.Select(f => f.FullName).ToArray() }), out response);
        }

        public bool Reboot()
        {
            string response;
            return _post("system/reboot", "{}", out response);
        }

        public Uri UpnpDescriptionUri()
        {
            try
            {
                // The address uses the host and port but not the API root; a host that cannot form
                // a URI gives null.
                return new Uri("http://" + m_Host + ":" + m_Port.ToString(CultureInfo.InvariantCulture) + "/upnphost/desc.xml");
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Names and values alternate: name, value, name, value. Empty when the settings cannot
        /// be read.
        /// </summary>
        public string[] GetSettings()
        {
            var list = new List<string>();
            string response;
            if (_get("settings", null, out response))
            {
                try
                {
                    foreach (var kv in JObject.Parse(response))
                    {
                        list.Add(kv.Key);
                        // A JSON null becomes an empty string so names and values stay paired;
                        // other values use the token's text, so a string comes back without
                        // quotes.
                        list.Add(kv.Value.Type == JTokenType.Null ? string.Empty : kv.Value.ToString());
                    }
                }
                catch (JsonException)
                {
                    // A body that is not a JSON object gives an empty array, the same as a failed
                    // request.
                    list.Clear();
                }
            }
            return list.ToArray();
        }

        #endregion

        #region Adapi 2.0 jobs

        public bool GetAppStart(out JsonAppModeSetting setting)
        {
            // Returns false with setting null when the request fails or the body cannot be
            // deserialized.
            return _get_json("app/start", out setting);
        }

        /// <summary>
        /// The player starts the content of its web channel instead of its local content.
        /// </summary>
        public bool SetWanMode()
        {
            string response;
            return _post("app/mode", JsonConvert.SerializeObject(new { mode = "wan" }), out response);
        }

        /// <summary>
        /// The player starts the given content address from now on and at every boot.
        /// </summary>
        public bool SetCloudMode(string appStart)
        {
            string response;
            return _post("app/start", JsonConvert.SerializeObject(new JsonAppModeSetting() { uri = appStart }), out response);
        }

        public bool ChangeConfig(Dictionary<string, string> config)
        {
            string response;
            return _post("settings", JsonConvert.SerializeObject(config), out response);
        }

        public bool GetSystemInfo(out PlayerSystemInfo info)
        {
            if (!_get_json("system/info", out info))
            {
                return false;
            }
            // The boot time is kept on this instance so that IsDeviceRebootCompleted, called on a
            // later instance, can compare against it.
            m_BootTime = info.BootTime;
            return true;
        }

        public bool GetZennoLixCareInfo(out ZennoLixCareInfo info)
        {
            return _get_json("care", out info);
        }

        /// <summary>
        /// Installs a package already uploaded to the player, which then reboots. The boot time
        /// is read first so that IsDeviceRebootCompleted can tell the reboot happened.
        /// </summary>
        public bool Upgrade(DeviceFile package)
        {
            PlayerSystemInfo info;
            // The boot time is stored before the reboot is triggered; if it cannot be read, the
            // upgrade is not requested.
            if (!GetSystemInfo(out info))
            {
                return false;
            }
            string response;
            return _post("system/upgrade", JsonConvert.SerializeObject(new { path = package.FullName }), out response);
        }

        /// <summary>
        /// True once this session sees a boot time other than the one the given session read
        /// before its upgrade.
        /// </summary>
        public bool IsDeviceRebootCompleted(Adapter before)
        {
            PlayerSystemInfo info;
            if (before == null || string.IsNullOrEmpty(before.m_BootTime) || !GetSystemInfo(out info))
            {
                return false;
            }
            // An empty boot time is never taken as a reboot. Only string inequality is checked, so
            // any change in the reported value counts.
            return !string.IsNullOrEmpty(info.BootTime) && info.BootTime != before.m_BootTime;
        }

        /// <summary>
        /// Makes the file the player's start content and plays it.
        /// </summary>
        public bool Play(DeviceFile smil)
        {
            string response;
            // The file is passed as a localhost address built from its relative path.
            return _post("app/start", JsonConvert.SerializeObject(new JsonAppModeSetting() { uri = _local_uri(smil) }), out response);
        }

        /// <summary>
        /// Plays the file once; the start content stays as it is.
        /// </summary>
        public bool PlayCustom(DeviceFile smil)
        {
            string response;
            return _post("app/exec", JsonConvert.SerializeObject(new JsonAppModeSetting() { uri = _local_uri(smil) }), out response);
        }

        public bool ExportConfiguration(string filepath, TraceListener logger)
        {
            // The three text exports save the endpoint's raw response body as text, and failures
            // go to logger when one is given.
            return _export_text("settings", filepath, logger);
        }

        public bool ExportActiveSmil(string filepath, TraceListener logger)
        {
            return _export_text("app/smil", filepath, logger);
        }

        public bool ExportDeviceInfo(string filepath, TraceListener logger)
        {
            return _export_text("system/info", filepath, logger);
        }

        public bool ExportDeviceScreenshot(string filepath, TraceListener logger)
        {
            string response;
            if (!_get("system/screenshot", null, out response))
            {
                _trace(logger, "system/screenshot", "request failed");
                return false;
            }
            try
            {
                // The screenshot comes as base64 in the image field; bad base64 or a write error
                // is logged and returns false.
                File.WriteAllBytes(filepath, Convert.FromBase64String(_read_string(response, "image")));
            }
            catch (Exception e)
            {
                _trace(logger, "system/screenshot", e.Message);
                return false;
            }
            return true;
        }

        #endregion

        #region private

        private Uri _uri(string path, string query = null)
        {
            // The result is http, host, colon, port, then /api/v2/ and the path; "?" and the query
            // are added only when the query is non-empty.
            return new Uri("http://" + m_Host + ":" + m_Port.ToString(CultureInfo.InvariantCulture) + c_ApiRoot + path
                + (string.IsNullOrEmpty(query) ? string.Empty : "?" + query));
        }

        private static string _local_uri(DeviceFile file)
        {
            return "http://localhost/" + file.RelativePath;
        }

        private Dictionary<string, string> _headers()
        {
            return new Dictionary<string, string>() { { "Authorization", "Bearer " + m_Token } };
        }

        /// <summary>
        /// Both request helpers refuse to run without a token, return true only for status 200, and
        /// turn an HttpException into false; response stays empty unless the call fills it.
        /// </summary>
        private bool _get(string path, string query, out string response)
        {
            response = string.Empty;
            if (string.IsNullOrEmpty(m_Token))
            {
                return false;
            }
            try
            {
                return Http.Get(_uri(path, query), string.Empty, _headers(), c_TimeoutRequest, 0, ref response) == HttpStatusCode.OK;
            }
            catch (HttpException)
            {
                return false;
            }
        }

        private bool _post(string path, string json, out string response)
        {
            response = string.Empty;
            if (string.IsNullOrEmpty(m_Token))
            {
                return false;
            }
            try
            {
                return Http.Post(_uri(path), json, _headers(), c_TimeoutRequest, 0, ref response) == HttpStatusCode.OK;
            }
            catch (HttpException)
            {
                return false;
            }
        }

        private bool _get_json<T>(string path, out T value) where T : class
        {
            value = null;
            string response;
            if (!_get(path, null, out response))
            {
                return false;
            }
            try
            {
                value = JsonConvert.DeserializeObject<T>(response);
            }
            catch (JsonException)
            {
                return false;
            }
            // A body that deserializes to null, such as the JSON literal null, also counts as
            // failure.
            return value != null;
        }

        private bool _export_text(string path, string filepath, TraceListener logger)
        {
            string response;
            if (!_get(path, null, out response))
            {
                _trace(logger, path, "request failed");
                return false;
            }
            try
            {
                File.WriteAllText(filepath, response);
            }
            catch (Exception e)
            {
                _trace(logger, path, e.Message);
                return false;
            }
            return true;
        }

        private static void _trace(TraceListener logger, string path, string message)
        {
            if (logger != null)
            {
                // Each line holds the local time to hundredths of a second, [FAIL], the endpoint
                // path and the message, separated by tabs.
                logger.WriteLine(string.Format("{0} [FAIL]\tAdapi20 {1}\t{2}", DateTime.Now.ToString("HH:mm:ss.ff"), path, message));
            }
        }

        private static string _read_string(string json, string name)
        {
            try
            {
                // Returns the named top-level field as text, or an empty string when the body is
                // not a JSON object or lacks the field.
                var token = JObject.Parse(json)[name];
                return token == null ? string.Empty : token.ToString();
            }
            catch (JsonException)
            {
                return string.Empty;
            }
        }

        #endregion

        #region class data member
        private const string c_ApiRoot = "/api/v2/";
        private const string c_User = "admin";
        /// <summary>
        /// Login maps this status to Lockout and reads the lockout field of the body.
        /// </summary>
        private const HttpStatusCode c_StatusLocked = (HttpStatusCode)423;
        private const int c_TimeoutRequest = 10 * 1000;
        private const int c_TimeoutUpload = 60 * 1000;

        private readonly string m_Host;
        private readonly int m_Port;
        /// <summary>
        /// Empty means not logged in: Login sets it, while Logout and a failed Login clear it.
        /// </summary>
        private string m_Token = string.Empty;
        /// <summary>
        /// Set by each successful GetSystemInfo call and empty until then; IsDeviceRebootCompleted
        /// reads it from the earlier instance.
        /// </summary>
        private string m_BootTime = string.Empty;
        #endregion
    }
}
