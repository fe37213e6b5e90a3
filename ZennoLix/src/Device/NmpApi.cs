/*
 * Talks to a device over HTTP POST requests to /action/<name> endpoints on one host and port. It
 * only serves device types whose hardware family maps to the LAN mode API. Login cuts a session id
 * out of the login response and keeps it, and _uri puts that id into every action URL except login
 * and ping, so Login must succeed before the other actions. Most public methods build a
 * form-encoded body, send it through Http.TryPost, and report success only on an OK status. Some
 * slow actions widen the shared timeout field for one request and then put the previous value
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using ZennoLix.Net;
using ZennoLix.Panda;

namespace ZennoLix.Device
{
    public class NmpApi : IDeviceDriver
    {
        /// <summary>
        /// Returns null instead of a driver unless ApiOfType, which goes through FamilyOfType,
        /// yields LanModeApi for the type, so callers must check the result.
        /// </summary>
        public static NmpApi Create(DeviceType type, string host, int port)
        {
            return DeviceTypeUtility.ApiOfType(type) != DeviceApi.LanModeApi
                ? null
                : new NmpApi(type, host, port);
        }

        /// <summary>
        /// The new password is sent twice, as new_password and new_password_r, and every value is
        /// percent-escaped; a WebException becomes false rather than propagating.
        /// </summary>
        public bool ChangePassword(string oldPassword, string newPassword)
        {
            HttpStatusCode response = HttpStatusCode.BadRequest;

            try
            {
                response = _send_getStatusCode(
                _uri("passwd"),
                    "old_password=" + Uri.EscapeDataString(oldPassword) +
                    "&new_password=" + Uri.EscapeDataString(newPassword) +
                    "&new_password_r=" + Uri.EscapeDataString(newPassword));
            }
            catch (WebException)
            {
                return false;
            }

            return (response == HttpStatusCode.OK);
        }

        /// <summary>
        /// Posts to the login action, whose URL carries no session id, with up to 3 retries;
        /// lockoutTimeout is always 0 on return. On OK the session id is stored in m_SessionId for
        /// every later action URL; an OK body without the marker gives BadRequest.
        /// </summary>
        public ReturnCode Login(string password, out int lockoutTimeout)
        {
            lockoutTimeout = 0;

            HttpStatusCode response = HttpStatusCode.BadRequest;
            var post_string = "name=admin&password=" + Uri.EscapeDataString(password) + "&_redir=";
            var response_body = string.Empty;
            response = _try_send_http_post(new Uri(_uri("login")), post_string, 3, ref response_body);
            if (response == HttpStatusCode.OK)
            {
                var match_name = "session_id";
                var token_begin_offset = response_body.IndexOf(match_name, StringComparison.Ordinal);
                // The marker must appear after the first character of the body; a body starting
                // with session_id falls through to BadRequest.
                if (token_begin_offset > 0)
                {
                    // Slices past session_id plus the equals sign, up to the next double quote.
                    // For session_id=abc", 10 + 1 characters are skipped and 3 are taken, leaving
                    // abc.
                    var token = response_body.Substring(token_begin_offset);
                    var token_end_index = token.IndexOf('\"');
                    m_SessionId = token.Substring(
                        match_name.Length + 1,
                        token_end_index - match_name.Length - 1);
                    return ReturnCode.Ok;
                }
            }
            else if (response == HttpStatusCode.Unauthorized)
            {
                return ReturnCode.Unauthorized;
            }

            return ReturnCode.BadRequest;
        }

        /// <summary>
        /// Only File entries are deleted; each path is sent as directory + "/" + name under keys
        /// file0, file1, and so on, in batches of at most 50. For 120 files, two requests of 50 and
        /// one of 20 are sent. A failing batch does not stop later ones, but any failure makes the
        /// result false.
        /// </summary>
        public bool DeleteFiles(DeviceFile[] files)
        {
            var post_string = string.Empty;
            var error_occurred = false;
            var fileCountInPostString = 0;

            // set timeout as the bigger one
            var httpwebrequest_default_timeout = files.Length * 1000;
            var temp_timeout = m_HttpWebRequestTimeout;
            if (httpwebrequest_default_timeout > temp_timeout)
                m_HttpWebRequestTimeout = httpwebrequest_default_timeout;

            foreach (var file in files)
            {
                if (file.FileType == FileType.File)
                {
                    if (fileCountInPostString > 0)
                        post_string += "&";

                    post_string += "file" +
                                   fileCountInPostString.ToString(CultureInfo.InvariantCulture) +
                                   "=" +
                                   Uri.EscapeDataString(file.Directory + "/" + file.Name);
                    fileCountInPostString++;
                }

                // Checked after every entry, directories included, so a batch goes out as soon as
                // the 50th path is added and the counter restarts at file0.
                if (fileCountInPostString == g_MaxNameValueCount)
                {
                    if (_send_getStatusCode(_uri("filedel"), post_string) != HttpStatusCode.OK)
                        error_occurred = true;

                    post_string = string.Empty;
                    fileCountInPostString = 0;
                }
            }

            // Sends the remainder; if no File entries were given nothing is sent and the result is
            // true.
            if (fileCountInPostString > 0)
            {
                if (_send_getStatusCode(_uri("filedel"), post_string) != HttpStatusCode.OK)
                    error_occurred = true;
            }

            // Restores the caller's timeout so the widened value does not carry over into later
            // requests.
            m_HttpWebRequestTimeout = temp_timeout;
            return !error_occurred;
        }

        public bool Logout()
        {
            return _send_getStatusCode(_uri("logout")) == HttpStatusCode.OK;
        }

        /// <summary>
        /// Reads the backup action with select=all and turns each key='value' line into two
        /// consecutive array entries, key then value. Lines that do not match are skipped, and a
        /// failed request yields an empty array.
        /// </summary>
        public string[] GetSettings()
        {
            var list = new List<string>();
            var responseBody = string.Empty;
            if (_try_send_http_post(new Uri(_uri("backup", "select=all")), string.Empty, 0, ref responseBody) == HttpStatusCode.OK)
            {
                // Both groups are greedy and unanchored, so a line such as a='b'c='d' splits at
                // the last =' and gives key a='b'c and value d.
                var re = new Regex(@"(.*)='(.*)'");
                var settings = responseBody.Split(new[] {'\n'});
                foreach (var t in settings)
                {
                    var match = re.Match(t);
                    if (!match.Success)
                        continue;

                    list.Add(match.Groups[1].Value);
                    list.Add(match.Groups[2].Value);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Sends the whole firmware file by multipart upload under its own file name, starting at
        /// offset 0, with the 30-second upgrade timeout.
        /// </summary>
        public bool Upgrade(string firmware, CheckAbortDelegate isAbort)
        {
            return _upload_multipart(firmware, _uri("upgrade"), Path.GetFileName(firmware), 0, g_TimeoutUpdate, isAbort);
        }

        public bool Reboot()
        {
            return _send_getStatusCode(_uri("reboot")) == HttpStatusCode.OK;
        }

        /// <summary>
        /// Joins the pairs as key=value with &amp;; only the values are percent-escaped and the
        /// keys go out as given. An empty dictionary sends no request and returns true.
        /// </summary>
        public bool ChangeSettings(Dictionary<string, string> settings)
        {
            var postString = new StringBuilder();
            foreach (var kvp in settings)
            {
                if (postString.Length > 0)
                    postString.Append('&');

                postString.Append(kvp.Key); 
                postString.Append('=');
                postString.Append(Uri.EscapeDataString(kvp.Value));
            }

            if (postString.Length == 0)
                return true;

            return _send_getStatusCode(_uri("setting"), postString.ToString()) == HttpStatusCode.OK;
        }

        /// <summary>
        /// Raises the timeout to at least 15 seconds for this one request and restores it
        /// afterwards; the NMP type uses the umount action and any other type uses umount2.
        /// </summary>
        public bool Unmount()
        {
            var default_timeout = m_HttpWebRequestTimeout;
            if (default_timeout < g_TimeoutMount)
                m_HttpWebRequestTimeout = g_TimeoutMount;

            var response = _send_getStatusCode(_uri(m_DeviceType == DeviceType.NMP ? "umount" : "umount2"));
            m_HttpWebRequestTimeout = default_timeout;
            return response == HttpStatusCode.OK;
        }

        /// <summary>
        /// For the NMP type this sends the same umount action that Unmount uses; other types get
        /// reload with force=1.
        /// </summary>
        public bool Play()
        {
            return _send_getStatusCode(m_DeviceType == DeviceType.NMP
                ? _uri("umount")
                : _uri("reload", "force=1")) == HttpStatusCode.OK;
        }

        /// <summary>
        /// Sends the current UTC time as month/day/year hour:minute:second with no zero padding, so
        /// 09:05:02 goes out as 9:5:2. The escaped tzcode and timezone values follow.
        /// </summary>
        public bool SyncTime(string timezone, string tzcode)
        {
            var postString = string.Empty;
            var now = DateTime.Now.ToUniversalTime();
            postString =
                "time=" +
                now.Month.ToString() + "/" +
                now.Day.ToString() + "/" +
                now.Year.ToString() + " " +
                now.Hour.ToString() + ":" +
                now.Minute.ToString() + ":" +
                now.Second.ToString() + "&" +
                "tzcode=" + Uri.EscapeDataString(tzcode) + "&" +
                "timezone=" + Uri.EscapeDataString(timezone);

            return _send_getStatusCode(_uri("locale"), postString) == HttpStatusCode.OK;
        }

        /// <summary>
        /// Posts the whole file from offset 0 to the upload action, with the target directory as
        /// the dir query argument and target.Name as the uploaded file name; target itself is left
        /// unchanged.
        /// </summary>
        public bool Upload(string source, ref DeviceFile target, CheckAbortDelegate isAbort)
        {
            return _upload_multipart(source, _uri("upload", "dir=" + target.Directory), target.Name, 0, g_TimeoutRequest, isAbort);
        }

        /// <summary>
        /// Looks for a partial copy on the device first; for HMP the searched name gets .tmp
        /// appended. When exactly one match exists, upload2 is called with append=1 and that copy's
        /// size as the offset, so a 4096-byte partial copy resumes at byte 4096. Otherwise the
        /// upload starts at 0 without append.
        /// </summary>
        public bool UploadResumable(string local, DeviceFile target, CheckAbortDelegate isAbort)
        {
            var target2 = new DeviceFile(target.Directory, 
                target.Name + (m_DeviceType == DeviceType.HMP ? ".tmp" : string.Empty), 
                FileType.File);
            var result = FindFile(target2, false);

            if (result.Length == 1)
                return _upload_multipart(local, _uri("upload2", "append=1&dir=" + target.Directory), target.Name, result[0].Size, g_TimeoutRequest, isAbort);

            return _upload_multipart(local, _uri("upload2", "dir=" + target.Directory), target.Name, 0L, g_TimeoutRequest, isAbort);
        }

        /// <summary>
        /// Lists target.Directory, recursively if asked, and keeps the entries that pass each
        /// active criterion: directory, name when given, FileType always, and size when non-zero.
        /// </summary>
        public DeviceFile[] FindFile(DeviceFile target, bool recursive)
        {
            var list = _action_filelist(target.Directory, recursive);
            if (list == null || target == null)
                return null;

            var result = new List<DeviceFile>();
            foreach (var file in list)
            {
                // A recursive search uses an ordinal prefix match, so target /a also matches
                // directories /ab and /a/b; a non-recursive search needs exact equality.
                if (target.Directory.Length>0 &&
                    (!recursive ? target.Directory != file.Directory : !file.Directory.StartsWith(target.Directory, StringComparison.Ordinal)))
                    continue;

                if (target.Name.Length != 0 &&
                    (target.Name.Length <= 0 || !(target.Name == file.Name)))
                    continue;

                if (target.FileType != file.FileType)
                    continue;

                // The size filter, when target.Size is non-zero, skips files whose size differs
                // from target.Size.
                if (target.Size != 0 &&
                    (target.Size <= 0 || target.Size != file.Size))
                    continue;

                result.Add(file);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the storageinfo response body unchanged, or an empty string when the status is
        /// not OK.
        /// </summary>
        public string GetStorageInfo()
        {
            var ret = string.Empty;
            if (HttpStatusCode.OK == _try_send_http_post(new Uri(_uri("storageinfo")), string.Empty, 0, ref ret))
                return ret;
            
            return string.Empty;
        }

        /// <summary>
        /// Builds the nmpdesc.xml address from host and port; if the Uri constructor throws, for
        /// example on a malformed host, the result is null.
        /// </summary>
        Uri IDeviceDriver.UpnpDescriptionUri()
        {
            try
            {
                return new Uri("http://" + m_Host + ":" + m_Port.ToString(CultureInfo.InvariantCulture) + "/nmpdesc.xml");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reachable only through Create; m_SessionId stays empty until Login succeeds.
        /// </summary>
        private NmpApi(DeviceType type, string host, int port)
        {
            m_DeviceType = type;
            m_Host = host;
            m_Port = port;
        }

        private HttpStatusCode _send_getStatusCode(string URI)
        {
            return _send_getStatusCode(URI, string.Empty);
        }

        /// <summary>
        /// Every POST in this class passes the current m_HttpWebRequestTimeout, so a temporary
        /// change to that field affects exactly the requests made while it is set.
        /// </summary>
        private HttpStatusCode _try_send_http_post(Uri url, string post_string, int retry, ref string response_body)
        {
            return Http.TryPost(url, post_string, m_HttpWebRequestTimeout, retry, ref response_body);
        }

        private string _uri(string action)
        {
            return _uri(action, string.Empty);
        }

        private string _uri(string action, string arg)
        {
            var result = "http://" + m_Host + ":" + m_Port + "/action/" + action;
            if (action != "login" && action != "ping")
            {
                result += "?session_id=" + m_SessionId;
                if (arg.Length > 0)
                    result += "&";
            }
            if (arg.Length > 0)
                result += arg;

            return result;
        }

        /// <summary>
        /// Makes a single attempt with no retries and discards the response body, keeping only the
        /// status.
        /// </summary>
        private HttpStatusCode _send_getStatusCode(string URI, string postString)
        {
            var body = string.Empty;
            return _try_send_http_post(new Uri(URI), postString, 0, ref body);
        }

        /// <summary>
        /// The offset is the byte position in the local file where sending starts; the timeout is
        /// passed straight through instead of using m_HttpWebRequestTimeout.
        /// </summary>
        private bool _upload_multipart(string file, string url, string targetname, long offset, int timeout, CheckAbortDelegate isAbort)
        {
            return Http.UploadByMultipart(new FileInfo(file), new Uri(url), targetname, offset, timeout, isAbort);
        }

        /// <summary>
        /// Walks directories breadth-first with a FIFO queue starting at dir; with recursive false
        /// only dir itself is requested. Each listing is read as pairs of lines, a name line and
        /// then an attribute line starting with D or F and a size, until the --- terminator. A
        /// directory whose request fails is skipped silently.
        /// </summary>
        private DeviceFile[] _action_filelist(string dir, bool recursive)
        {
            var queue = new List<string>();
            var list = new List<DeviceFile>();

            queue.Add(dir);
            do
            {
                var dir2 = queue[0];
                queue.RemoveAt(0);

                var body = string.Empty;
                if (_try_send_http_post(new Uri(_uri("filelist", "dir=" + dir2)), string.Empty, 0, ref body) == HttpStatusCode.OK)
                {
                    // Stops once --- is at index 0 or 1 or absent, that is, when only the
                    // terminator is left.
                    while (body.IndexOf("---", StringComparison.Ordinal) > 1)
                    {
                        // filename 
                        //                                “D” or”F” in this line
                        //                                  |
                        //                                  V
                        //removed\nF 62 Tue Nov 17 08:52:42 2015\nmedia\nF 62 Tue Nov 17 08:52:31 2015\npreinstall\nD 134 Tue Nov 17 08:52:31 2015\n---\n") == 3
                        var pos_filename_end = body.IndexOf("\n", StringComparison.Ordinal);
                        if (pos_filename_end < 0)
                            break;

                        var pos_attribute_end = body.IndexOf("\n", pos_filename_end + 1, StringComparison.Ordinal);
                        if (pos_attribute_end < 0)
                            break;

                        var file_name = body.Substring(0, pos_filename_end);
                        // Group 1 captures the type letter and group 2 the decimal size; the rest
                        // of the attribute line is ignored.
                        var match = Regex.Match(body.Substring(pos_filename_end + 1, pos_attribute_end - pos_filename_end - 1), @"(^[F|D])\ ([0-9]+).*$");
                        if (match.Success)
                        {
                            if (match.Groups[1].Value.Equals("D", StringComparison.Ordinal))
                            {
                                // Joins with a single slash: dir2 /media and name sub give
                                // /media/sub, while dir2 / gives /sub and an empty dir2 gives sub.
                                if (recursive)
                                    queue.Add(dir2.Length == 0 || dir2.EndsWith("/", StringComparison.Ordinal) ? dir2 + file_name : dir2 + "/" + file_name);
                                list.Add(new DeviceFile(dir2, file_name, FileType.Directory));
                            }
                            else if (match.Groups[1].Value.Equals("F", StringComparison.Ordinal))
                            {
                                list.Add(new DeviceFile(
                                    dir2,
                                    file_name,
                                    FileType.File,
                                    long.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture)));
                            }

                            body = body.Substring(pos_attribute_end + 1);
                        }
                        else
                        {
                            // When the attribute line does not match, only the name line is
                            // dropped, so the next pass reads the attribute line as a name.
                            body = body.Substring(pos_filename_end + 1);
                        }
                    }
                }
            } while (queue.Count > 0);

            return list.ToArray();
        }

        /// <summary>
        /// Mounts with scandisk=1 under a timeout of at least 15 seconds, restored right after the
        /// request. On NMP a Forbidden response triggers FormatStorage, and its result is returned.
        /// </summary>
        public bool Mount()
        {
            var response = HttpStatusCode.BadRequest;
            var default_timeout = m_HttpWebRequestTimeout;
            var mountString = "scandisk=1";

            if (default_timeout < g_TimeoutMount)
                m_HttpWebRequestTimeout = g_TimeoutMount;

            response = _send_getStatusCode(_uri("mount", mountString));
            m_HttpWebRequestTimeout = default_timeout;
            if (response == HttpStatusCode.OK)
                return true;

            if (m_DeviceType == DeviceType.NMP && response == HttpStatusCode.Forbidden)
                return FormatStorage();

            return false;
        }

        /// <summary>
        /// Sets the timeout to exactly g_TimeoutFormat even if the current value is larger, then
        /// restores it after the format request.
        /// </summary>
        public bool FormatStorage()
        {
            var default_timeout = m_HttpWebRequestTimeout;
            m_HttpWebRequestTimeout = g_TimeoutFormat;
            var response = _send_getStatusCode(_uri("format"));
            m_HttpWebRequestTimeout = default_timeout;
            return response == HttpStatusCode.OK;
        }

        /// <summary>
        /// Probes by sending the empty temporary file that Path.GetTempFileName creates to upload2
        /// in the root directory. The local temp file is deleted in either case, and the device
        /// copy only when the probe upload succeeded.
        /// </summary>
        public bool IsResumableUpload()
        {
            var tmp = Path.GetTempFileName();
            var target = new DeviceFile("/", Path.GetFileName(tmp), FileType.File);
            var result = _upload_multipart(
                tmp,
                _uri("upload2", "dir=" + target.Directory),
                target.Name, 0, g_TimeoutRequest, null);

            File.Delete(tmp);
            if (result)
                DeleteFiles(new[] {target});

            return result;
        }

        /// <summary>
        /// Fetches the login page by GET and reads the _elmDeviceTime table cell with en-US parsing
        /// rules; a failed request or a missing cell yields DateTime.MinValue.
        /// </summary>
        public DateTime DeviceTime()
        {
            var body = string.Empty;
            if (Http.TryGet(new Uri("http://" + m_Host + ":" + m_Port + "/login.html"), string.Empty, m_HttpWebRequestTimeout, 0, ref body) == HttpStatusCode.OK)
            {
                var re = new Regex("_elmDeviceTime\">(.*)</TD></TR>");
                var match = re.Match(body);
                if (match.Success)
                    return DateTime.Parse(match.Groups[1].Value, new CultureInfo("en-US"));
            }

            return DateTime.MinValue;
        }

        #region class data member
        /// <summary>
        /// The largest number of file names sent in one filedel request.
        /// </summary>
        private const int g_MaxNameValueCount = 50;      
        /// <summary>
        /// Timeouts in milliseconds; g_TimeoutRequest is also the starting value of
        /// m_HttpWebRequestTimeout.
        /// </summary>
        private const int g_TimeoutRequest = 5 * 1000;
        private const int g_TimeoutMount = 15 * 1000;
        private const int g_TimeoutFormat = 15 * 1000;
        private const int g_TimeoutUpdate = 30 * 1000;

        private DeviceType m_DeviceType = DeviceType.Unknown;
        private string m_Host = string.Empty;
        private int m_Port = 80;
        /// <summary>
        /// Set by Login and inserted into every action URL except login and ping.
        /// </summary>
        private string m_SessionId = string.Empty;
        /// <summary>
        /// Read by every TryPost and TryGet call in this class; DeleteFiles, Unmount, Mount and
        /// FormatStorage change it for one request and put the old value back.
        /// </summary>
        private int m_HttpWebRequestTimeout = g_TimeoutRequest;
        #endregion
    }
}
