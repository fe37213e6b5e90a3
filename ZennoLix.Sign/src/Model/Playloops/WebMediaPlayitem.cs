/*
 * Models playlist items whose media lives at a web address, split into images and videos by the
 * URL's file extension. Create picks the subclass through GetWebMediaType. The base constructor
 * strips the user name and password out of the URL so they are stored apart, with the password
 * encrypted in XML, and MediaURL puts them back. WebVideoPlayitem learns its length by probing
 * MediaURL with NReco's FFProbe on a background task, started early by Preprocess or on demand by
 * Duration. It remembers each successful result in a static cache shared by all instances.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Utility;
using NReco.VideoInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.Playloops
{
    public abstract class WebMediaPlayitem : Playitem
    {
        /// <summary>
        /// 媒體磁區 類型
        /// </summary>
        public enum WebMediaType
        {
            /// <summary>
            /// 未定義 類型
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// 定義影像類型
            /// </summary>
            Image = 1,
            /// <summary>
            /// 定義影片類型
            /// </summary>
            Video = 2,
        }

        /// <summary>
        /// 判斷 網址的 媒體磁區 類型
        /// </summary>
        public static WebMediaType GetWebMediaType(Uri url)
        {
            if (url != null)
            {
                string ext = Path.GetExtension(url.AbsoluteUri);
                if (string.IsNullOrEmpty(ext) == false)
                {
                    if (ext.First().Equals('.'))
                        ext = ext.Substring(1);
                    if (WebImagePlayitem.SupportFileExtension.Contains(ext))
                        return WebMediaType.Image;
                    if (WebVideoPlayitem.SupportFileExtension.Contains(ext))
                        return WebMediaType.Video;
                }
            }

            return WebMediaType.Unknown;
        }

        /// <summary>
        /// 取得 支援 媒體類型 之檔案支援副檔名
        /// </summary>
        public static IEnumerable<string> GetWebMediaFileExtension(IEnumerable<WebMediaType> mtypes)
        {
            List<string> list = new List<string>();
            // Unknown adds nothing, and a type listed twice adds its extensions twice. The result
            // is a read-only wrapper over the list.
            foreach (WebMediaType m in mtypes)
            {
                switch (m)
                {
                    case WebMediaType.Image: list.AddRange(WebImagePlayitem.SupportFileExtension); break;
                    case WebMediaType.Video: list.AddRange(WebVideoPlayitem.SupportFileExtension); break;
                }
            }
            return list.AsReadOnly();
        }


        /// <summary>
        /// 以指定url以及指定使用者帳號密碼,建立 Web媒體檔案 磁區資料
        /// </summary>
        public static WebMediaPlayitem Create(Uri url, string username, string pswd)
        {
            switch (GetWebMediaType(url))
            {
                case WebMediaType.Image:
                    // The object initializer runs after the constructor, so the username and pswd
                    // arguments replace any credentials parsed from the URL, even when they are
                    // null.
                    return new WebImagePlayitem(url) { Username = username, Password = pswd };
                case WebMediaType.Video:
                    {
                        // Only video items are preprocessed here, which starts the background
                        // duration probe; an unknown extension makes Create return null.
                        WebMediaPlayitem pi = new WebVideoPlayitem(url) { Username = username, Password = pswd };
                        pi.Preprocess();
                        return pi;
                    }
                default: return null;
            }
        }

        protected WebMediaPlayitem(Uri url)
        {
            if (url != null)
            {
                UriBuilder bld = new UriBuilder(url);
                this.Username = bld.UserName;
                this.Password = bld.Password;
                bld.UserName = string.Empty;
                bld.Password = string.Empty;
                this.MediaHostPath = bld.Uri;
            }
        }

        private Uri _mediaPath = null;
        private string _username = null;
        private string _password = null;

        /// <summary>
        /// Not serialized itself: XML carries it through MediaPathString as "url". The setter is
        /// private, so only the constructor and that string setter change it.
        /// </summary>
        [XmlIgnore]
        public Uri MediaHostPath
        {
            get { return _mediaPath; }
            private set { _mediaPath = value; }
        }

        [XmlElement(ElementName = "url", Type = typeof(string))]
        public string MediaPathString
        {
            get 
            {
                return (this.MediaHostPath != null ? this.MediaHostPath.AbsoluteUri : string.Empty);
            }
            set
            {
                // An empty string clears the path; other text must be an absolute URI, or new Uri
                // throws.
                this.MediaHostPath = (!string.IsNullOrEmpty(value) ? new Uri(value) : null);
            }
        }

        [XmlElement(ElementName = "Username", Type = typeof(string), IsNullable = true)]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        [XmlIgnore]
        public string Password
        {
            get { return this._password; }
            set { this._password = value; }
        }

        [XmlElement(ElementName = "Password", Type = typeof(string), IsNullable = true)]
        public string EncryptPassword
        {
            // The password reaches XML only in the form Cipher.DESEncryptToBase64 produces and is
            // decoded with DESDecryptFromBase64 on load. An empty or null password is written as
            // an empty string, and an empty element loads as an empty string.
            get { return string.IsNullOrEmpty(_password) ? string.Empty : Cipher.DESEncryptToBase64(_password); }
            set { Password = (!string.IsNullOrEmpty(value) ? Cipher.DESDecryptFromBase64(value) : string.Empty); }
        }

        public Uri MediaURL
        {
            get
            {
                if (this.MediaHostPath != null)
                {
                    // Rebuilds the address with the stored credentials put back. The duration
                    // probe opens this URL rather than MediaHostPath, and the duration cache uses
                    // it as its key. MediaURL is null when no host path is set.
                    UriBuilder bld = new UriBuilder(this.MediaHostPath);
                    bld.UserName = this.Username;
                    bld.Password = this.Password;
                    return bld.Uri;
                }
                return null;
            }
        }
    }

    public class WebImagePlayitem : WebMediaPlayitem, IFillOption, IDuration
    {
        /// <summary>
        /// Same extensions as local images, and the same array instance.
        /// </summary>
        public static string[] SupportFileExtension { get { return ImagePlayitem.SupportFileExtension; } }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; passing null sets nothing, so
        /// the XML fills the properties afterwards.
        /// </summary>
        public WebImagePlayitem() : this(null) { }

        private static readonly FillOption FillOptionDefault = FillOption.Fit;
        /// <summary>
        /// Web images default to 7 seconds and Fit, while local images default to Crop.
        /// </summary>
        private static readonly int DurationDefault = 7;
        private static readonly int DurationNull = -1;

        private FillOption _fillOption = FillOptionDefault;
        private int _duration = DurationDefault;

        internal WebImagePlayitem(Uri url) : base(url) { }

        [XmlElement(ElementName = "fillOption", Type = typeof(FillOption))]
        public FillOption FillOption
        {
            get { return _fillOption; }
            set
            {
                if (_fillOption != value)
                {
                    _fillOption = value;
                    OnPropertyChanged("FillOption");
                }
            }
        }

        [XmlElement(ElementName = "duration", Type = typeof(int))]
        public int Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    // Any negative value is stored as -1; zero and positive seconds are kept.
                    _duration = (value < 0 ? DurationNull : value);
                    OnPropertyChanged("Duration");
                }
            }
        }
    }

    public class WebVideoPlayitem : WebMediaPlayitem, IFillOption
    {
        public static string[] SupportFileExtension
        {
            get
            {
                // Copy of the local video list plus the "m3u" and "m3u8" playlist formats, each
                // added only if missing. A new array is returned on each call, so changing it does
                // not affect VideoPlayitem's list.
                List<string> lst = new List<string>(VideoPlayitem.SupportFileExtension);
                if (lst.Contains("m3u") == false)
                    lst.Add("m3u");
                if (lst.Contains("m3u8") == false)
                    lst.Add("m3u8");
                return lst.ToArray();
            }
        }

        public WebVideoPlayitem() : this(null) { }

        private static readonly FillOption FillOptionDefault = FillOption.Fit;
        private FillOption _fillOption = FillOptionDefault;
        /// <summary>
        /// Background probe task. It is null before any probe starts and after a finished task has
        /// been disposed.
        /// </summary>
        private Task _taskPreprocess;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Static and shared by every instance. It maps a full MediaURL to its length in whole
        /// seconds, so a URL probed successfully once is not probed again.
        /// </summary>
        private static Dictionary<Uri, int> s_dirDurationCache = new Dictionary<Uri, int>();
        internal WebVideoPlayitem(Uri url) : base(url) { }

        [XmlElement(ElementName = "fillOption", Type = typeof(FillOption))]
        public FillOption FillOption
        {
            get { return _fillOption; }
            set
            {
                if (_fillOption != value)
                {
                    _fillOption = value;
                    OnPropertyChanged("FillOption");
                }
            }
        }

       
        /// <summary>
        /// Null until a probe succeeds. Duration is XmlIgnore, so an item loaded from XML starts
        /// with an unknown length.
        /// </summary>
        private int? _duration;
        [XmlIgnore]
        public int Duration
        {
            get 
            {
               if (_duration == null)
                {
                    try
                    {
                        // The first read blocks: it starts a probe or waits for the running one.
                        // If the probe fails, its exception is swallowed inside the task and
                        // _duration stays null, so this read returns 0 and the next read probes
                        // again.
                        _init_video_duration(true);
                    }
                    catch
                    {
                        return 0;
                    }
                }
               else
               {
                   // Once the length is known, a finished task is disposed and the token reset, so
                   // the item no longer holds the task.
                   if (_taskPreprocess != null && _taskPreprocess.IsCompleted)
                   {
                       _taskPreprocess.Dispose();
                       _taskPreprocess = null;
                       _cancellationToken = CancellationToken.None;
                   }
               }
               return _duration.GetValueOrDefault();
            }
            private set { _duration = value; }
        }
        public override void Preprocess()
        {
            try
            {
                // Starts the probe without waiting; any exception while starting it is ignored,
                // and a later Duration read tries again.
                _init_video_duration(false);
            }
            catch { }
        }
        private void _init_video_duration(Boolean sync)
        {
            if (!_duration.HasValue)
            {
                // A running task is never duplicated: a synchronous caller waits for it, and an
                // asynchronous one returns at once. A finished task that left the length unknown
                // is disposed, and a fresh probe is started.
                if (_taskPreprocess != null)
                {
                    if (_taskPreprocess.IsCompleted == false)
                    {
                        if (sync)
                            _taskPreprocess.Wait();
                        return;
                    }
                    else
                    {
                        _cancellationToken.ThrowIfCancellationRequested();
                        Thread.Sleep(100);
                        _taskPreprocess.Dispose();
                    }
                }
                _cancellationToken = new CancellationToken();
                _taskPreprocess = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int duration;
                            if (!s_dirDurationCache.TryGetValue(this.MediaURL, out duration))
                            {
                                // The probed length is rounded up to whole seconds, so 12.3
                                // seconds becomes 13, unlike the truncation used for local files.
                                duration = Convert.ToInt32(Math.Ceiling(_ffProbe.GetMediaInfo(this.MediaURL.AbsoluteUri).Duration.TotalSeconds));
                                s_dirDurationCache[this.MediaURL] = duration;
                            }
                            // Stores the length through the private setter from the task's thread.
                            this.Duration = duration;
                        }
                        catch (Exception) { }
                    }, _cancellationToken);
                if (sync)
                    _taskPreprocess.Wait();
            }
        }
       /// <summary>
       /// One FFProbe instance serves the probes of every WebVideoPlayitem.
       /// </summary>
       private static FFProbe _ffProbe = new NReco.VideoInfo.FFProbe();
    }
}
