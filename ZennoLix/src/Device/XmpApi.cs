using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using ZennoLix.Device.Adapi10;
using ZennoLix.Net;

namespace ZennoLix.Device
{
    public sealed class XmpApi : IDeviceDriver, IDisposable 
    {
        /// <summary>
        /// Passes false, so the proxies are disposed only through Dispose and never from the
        /// finalizer.
        /// </summary>
        ~XmpApi()
        {
            _dispose(false);
        }

        public void Dispose()
        {
            _dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the session, media control and content manager proxies only when called from
        /// Dispose; m_Disposed is set on every call, so any later call does nothing.
        /// </summary>
        private void _dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    m_oSession.Dispose();
                    m_oMediaControl.Dispose();
                    m_oContentMgr.Dispose();
                }
            }

            m_Disposed = true;
        }

        public string Password
        {
            set
            {
                var credCache = new CredentialCache();
                credCache.Add(new Uri("http://" + m_Host + ":" + m_Port), "Basic",
                    new NetworkCredential("admin", value));
                m_oSession.Credentials = credCache;
            }
        }

        public static string LocalContentBaseUri => c_sContentUriBase;

        public static XmpApi Create(string host, int port)
        {
            var obj = new XmpApi
            {
                m_Host = host, 
                m_Port = port
            };
            var uri = new Uri("http://" + obj.m_Host + ":" + obj.m_Port);
            obj.m_oSession.Url = new Uri(uri, new Uri(obj.m_oSession.Url).PathAndQuery).ToString();
            obj.m_oMediaControl.Url = new Uri(uri, new Uri(obj.m_oMediaControl.Url).PathAndQuery).ToString();
            obj.m_oContentMgr.Url = new Uri(uri, new Uri(obj.m_oContentMgr.Url).PathAndQuery).ToString();
            obj.m_oDeviceControl.Url = new Uri(uri, new Uri(obj.m_oDeviceControl.Url).PathAndQuery).ToString();
            return obj;
        }

        #region class data member
        /// <summary>
        /// Timeouts in milliseconds; the constructor assigns these to the session, content manager
        /// and media control proxies.
        /// </summary>
        private const int c_iConnectionTimeOut = 8000;      //millisecond
        private const int c_iGetFileInfoTimeOut = 10000;    //millisecond
        private const int c_iMediaControlTimeOut = 20000;   //millisecond
        private const int c_iDevControlTimeOut = 5000;    //millisecond
        /// <summary>
        /// Device paths are resolved against this base, and the file listing drops any resource
        /// whose URI does not start with it.
        /// </summary>
        private const string c_sContentUriBase = @"file:///user-data/";

        private bool m_Disposed;
        private string m_Host = string.Empty;
        private int m_Port = 80;
        private Session m_oSession;
        private MediaControl m_oMediaControl;
        private ContentManager m_oContentMgr;
        private DeviceControl m_oDeviceControl;
        /// <summary>
        /// One container shared by all four proxies, and passed on to the PUT upload in Upload.
        /// </summary>
        private CookieContainer m_oCookieContainer;
        /// <summary>
        /// Sent unchanged to every FindObject call in _action_filelist.
        /// </summary>
        private List<ObjectFilter> m_oFilter;
        #endregion

        /// <summary>
        /// Creates the four proxies, calls IsCustomSoapHttpClientProtocol on each, sets three
        /// timeouts and gives all four the same cookie container. It then fills m_oFilter with one
        /// entry per listed filter type, each with an empty value, in a fixed order.
        /// </summary>
        private XmpApi()
        {
            m_oSession = new Session();
            m_oMediaControl = new MediaControl();
            m_oContentMgr = new ContentManager();
            m_oDeviceControl = new DeviceControl();
            m_oCookieContainer = new CookieContainer();

            m_oSession.IsCustomSoapHttpClientProtocol();
            m_oMediaControl.IsCustomSoapHttpClientProtocol();
            m_oContentMgr.IsCustomSoapHttpClientProtocol();
            m_oDeviceControl.IsCustomSoapHttpClientProtocol();

            m_oSession.Timeout = c_iConnectionTimeOut;
            m_oContentMgr.Timeout = c_iGetFileInfoTimeOut;
            m_oMediaControl.Timeout = c_iMediaControlTimeOut;

            m_oSession.CookieContainer = m_oCookieContainer;
            m_oMediaControl.CookieContainer = m_oCookieContainer;
            m_oContentMgr.CookieContainer = m_oCookieContainer;
            m_oDeviceControl.CookieContainer = m_oCookieContainer;

            m_oFilter = new List<ObjectFilter>();
            m_oFilter.Clear();
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.ID,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.URI,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.PROTOCOL,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.HOST,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.TYPE,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.STATE,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.IS,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.AFTER,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.BEFORE,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.ID,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.NOT,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.AND,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.OR,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
            {
                var objectFilter = new ObjectFilter
                {
                    type = FindFilterType.CONTINUE,
                    value = string.Empty
                };
                m_oFilter.Add(objectFilter);
            }
        }

        /// <summary>
        /// Opens the session with whatever credentials Password installed. A WebException with
        /// ProtocolError status, which covers an HTTP error response such as a rejected login, maps
        /// to Unauthorized; any other WebException, a SOAP fault or an argument error maps to
        /// BadRequest.
        /// </summary>
        public ReturnCode Login()
        {
            try
            {
                m_oSession.Login();
                return ReturnCode.Ok;
            }
            catch (WebException ex)
            {
                return ex.Status == WebExceptionStatus.ProtocolError
                    ? ReturnCode.Unauthorized
                    : ReturnCode.BadRequest;
            }
            catch (SoapException)
            {
                return ReturnCode.BadRequest;
            }
            catch (ArgumentException)
            {
                return ReturnCode.BadRequest;
            }
        }

        /// <summary>
        /// Sets the password and then logs in; lockoutTimeout is always 0.
        /// </summary>
        ReturnCode IDeviceDriver.Login(string password, out int lockoutTimeout)
        {
            lockoutTimeout = 0;
            Password = password;
            return Login();
        }

        bool IDeviceDriver.Logout()
        {
            try
            {
                m_oSession.Logout();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (SoapException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        bool IDeviceDriver.DeleteFiles(DeviceFile[] files)
        {
            var result = true;
            foreach (var file in files)
            {
                if (file.FileType != FileType.File)
                    continue;

                try
                {
                    m_oContentMgr.RemoveResource(_device_file_to_xmp_url(file).OriginalString);
                }
                catch (WebException)
                {
                    result = false;
                }
                catch (SoapException)
                {
                    result = false;
                }
                catch (ArgumentException)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the xmpdesc.xml address from host and port; null if the Uri constructor throws.
        /// </summary>
        Uri IDeviceDriver.UpnpDescriptionUri()
        {
            try
            {
                return new Uri("http://" + m_Host + ":" + m_Port.ToString(CultureInfo.InvariantCulture) + "/xmpdesc.xml");
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool Play(DeviceFile smil)
        {
            return Play(smil, false);
        }

        /// <summary>
        /// Plays the file on target display:0, or on background when background is true; the third
        /// argument is always empty.
        /// </summary>
        public bool Play(DeviceFile smil, bool background)
        {
            try
            {
                m_oMediaControl.Play(
                    background ? "background" : "display:0",
                    _device_file_to_xmp_url(smil).OriginalString,
                    string.Empty);

                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (SoapException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops playback on the target _all; any of the three caught exceptions gives false.
        /// </summary>
        public bool Stop()
        {
            try
            {
                m_oMediaControl.Stop("_all");
                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (SoapException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }


        public bool Reboot()
        {
            try
            {
                m_oDeviceControl.Reboot();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (SoapException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes one FindObject call with the full filter list and flattens every player's content
        /// directory into DeviceFiles. Only resources under c_sContentUriBase are kept, with
        /// transferLength as the size and lastModified as the time. Any of the three caught
        /// exceptions yields null.
        /// </summary>
        private DeviceFile[] _action_filelist()
        {
            var list = new List<DeviceFile>();

            ObjectFilter[] intervals;

            DeviceReport report;
            try
            {
                report = m_oContentMgr.FindObject(m_oFilter.ToArray(), 0, out intervals);
            }
            catch (WebException)
            {
                return null;
            }
            catch (SoapException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }

            for (var i = 0; i < report.player.GetLength(0); ++i)
            {
                for (var j = 0; j < report.player[i].contentDirectory.objectInfo.GetLength(0); ++j)
                {
                    var obj = report.player[i].contentDirectory.objectInfo[j];
                    var xmpUrl = obj.resourceURI;

                    if (xmpUrl.StartsWith(c_sContentUriBase, StringComparison.Ordinal))
                    {
                        var deviceFile = _xmp_url_to_device(xmpUrl, (long)obj.transferLength, obj.lastModified);
                        if (deviceFile != null)
                            list.Add(deviceFile);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Filters the full listing by directory (exact match, or ordinal prefix when recursive),
        /// by name when given, by type, and by TransferedSize when target.Size is non-zero. Listed
        /// entries are always File, so a target of another type matches nothing. A non-MinValue
        /// target.ModifiedTime is converted to UTC and compared field by field, from year down to
        /// second, so milliseconds are ignored.
        /// </summary>
        DeviceFile[] IDeviceDriver.FindFile(DeviceFile target, bool recursive)
        {
            var resources = _action_filelist();
            if (resources == null || target == null)
                return null;
            var result = new List<DeviceFile>();
            foreach (var file in resources)
            {
                if (target.Directory.Length > 0 &&
                    (!recursive
                        ? target.Directory != file.Directory
                        : !file.Directory.StartsWith(target.Directory, StringComparison.Ordinal)))
                    continue;

                if (target.Name.Length != 0 &&
                    (target.Name.Length <= 0 || target.Name != file.Name))
                    continue;

                if (target.FileType != file.FileType)
                    continue;

                if (target.Size != 0 && (target.Size <= 0 || target.Size != file.TransferedSize))
                    continue;

                // MinValue means no time filter, so the entry is kept once the other checks pass.
                if (target.ModifiedTime == DateTime.MinValue)
                {
                    result.Add(file);
                    continue;
                }

                var valueDateTime = target.ModifiedTime;

                if (valueDateTime <= DateTime.MinValue)
                    continue;

                // Each field comparison converts target.ModifiedTime to UTC again. For example,
                // 10:15:30.250 local time at UTC+2 matches a file whose time reads 08:15:30.
                valueDateTime = valueDateTime.ToUniversalTime();
                if (valueDateTime.Year != file.ModifiedTime.Year)
                    continue;

                valueDateTime = target.ModifiedTime;

                valueDateTime = valueDateTime.ToUniversalTime();
                if (valueDateTime.Month != file.ModifiedTime.Month)
                    continue;

                valueDateTime = target.ModifiedTime;

                valueDateTime = valueDateTime.ToUniversalTime();
                if (valueDateTime.Day != file.ModifiedTime.Day)
                    continue;

                valueDateTime = target.ModifiedTime;

                valueDateTime = valueDateTime.ToUniversalTime();
                if (valueDateTime.Hour != file.ModifiedTime.Hour)
                    continue;

                valueDateTime = target.ModifiedTime;

                valueDateTime = valueDateTime.ToUniversalTime();
                if (valueDateTime.Minute != file.ModifiedTime.Minute)
                    continue;

                valueDateTime = target.ModifiedTime;

                valueDateTime = valueDateTime.ToUniversalTime();
                if (valueDateTime.Second != file.ModifiedTime.Second)
                    continue;

                result.Add(file);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Ignores the ref and passes 0 as the speed limit.
        /// </summary>
        bool IDeviceDriver.Upload(string source, ref DeviceFile target, CheckAbortDelegate isAbort)
        {
            return Upload(source, target, 0, isAbort);
        }

        public bool Upload(string source, DeviceFile target, int bytesOfSpeedLimit, CheckAbortDelegate isAbort)
        {
            var fileInfo = new FileInfo(source);
            if (!fileInfo.Exists)
                return false;

            var uploadToken = string.Empty;

            try
            {
                m_oContentMgr.CreateObject(
                    _device_file_to_xmp_url(target).OriginalString, 
                    string.Empty,
                    (ulong)fileInfo.Length,
                    fileInfo.LastWriteTimeUtc,
                    string.Empty,
                    string.Empty,
                    DigestAlgorithm.NONE,
                    0UL,
                    null,
                    out uploadToken);
            }
            catch (WebException)
            {
                return false;    
            }
            catch(SoapException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            return Http.UploadByPut(
                fileInfo,
                new Uri("http://" + m_Host + ":" + m_Port + uploadToken),
                m_oSession.CookieContainer,
                0,
                bytesOfSpeedLimit,
                isAbort);
        }

        /// <summary>
        /// Reads the userPref entries of the first player's configuration and flattens them into
        /// name, value pairs, the same layout as the LAN mode driver's GetSettings. Any of the
        /// three caught exceptions gives an empty array.
        /// </summary>
        string[] IDeviceDriver.GetSettings()
        {
            try
            {
                var list = new List<string>();
                foreach (var entry in m_oDeviceControl.GetSystemInfo().player[0].systemInfo.configuration.userPref)
                {
                    list.Add(entry.name);
                    list.Add(entry.value);
                }

                return list.ToArray();
            }
            catch (WebException)
            {
                return new string[0];
            }
            catch (SoapException)
            {
                return new string[0];
            }
            catch (ArgumentException)
            {
                return new string[0];
            }
        }

        private static Uri _device_file_to_xmp_url(DeviceFile file)
        {
            return file.ResolveBaseUri(new Uri(c_sContentUriBase));
        }

        private static DeviceFile _xmp_url_to_device(string url, long size, string modifiedTimeString)
        {
            DeviceFile deviceFile = null;
            if (url.StartsWith(c_sContentUriBase, StringComparison.Ordinal))
            {
                string directory;
                string name;

                var filename = url.Substring(c_sContentUriBase.Length);
                var lastIndex = filename.LastIndexOfAny(new[] {'/', '\\'});
                if (lastIndex > -1)
                {
                    directory = "/" + filename.Substring(0, lastIndex + 1);
                    name = filename.Substring(lastIndex + 1);
                }
                else
                {
                    // With no separator the file lies directly under the base, so the directory is
                    // /.
                    directory = "/";
                    name = filename;
                }

                // An empty time string leaves MinValue; otherwise the time is parsed with en-US
                // rules, and the size fills both size arguments.
                var time = DateTime.MinValue;
                if (modifiedTimeString.Length > 0)
                    time = DateTime.Parse(modifiedTimeString, new CultureInfo("en-US"));

                deviceFile = new DeviceFile(
                    directory,
                    name,
                    FileType.File,
                    size,
                    size,
                    time);
            }

            return deviceFile;
        }
    }
}
