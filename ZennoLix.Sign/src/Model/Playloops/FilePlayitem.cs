/*
 * Defines the playlist items for media files and streams. Every property is serialized to XML
 * through XmlElement attributes. Setters raise OnPropertyChanged only when the new value differs
 * from the stored one. FilePlayitem holds a path that is either a disk path or an absolute URI:
 * IsLocalFile decides which, and LocalFilePath turns it into a disk path, using the ResourcePool
 * URL cache for remote items. The image, video, audio and PowerPoint items build on that path,
 * while the live video input and IPTV items carry no file. Video and audio read their length from
 * Windows shell metadata on first access and keep it.
 */
using ZennoLix.Sign.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using TransitionType = ZennoLix.Panda.Task.TransitionType;

namespace ZennoLix.Sign.Model.Playloops
{
    /// <summary>
    /// 載具 (一般延播列表)
    /// </summary>
    public abstract class FilePlayitem : Playitem
    {
        /// <summary>
        /// Raw path as stored in XML. It may be a plain disk path or an absolute URI such as a file
        /// or http address.
        /// </summary>
        private string m_FilePath = string.Empty;

        /// <summary>
        /// 此播放內容 是否來自 本地磁区
        /// </summary>
        public bool IsLocalFile
        {
            get
            {
                Uri fileUri;
                if (Uri.TryCreate(this.FilePath, UriKind.Absolute, out fileUri))
                    return fileUri.IsFile;
                return true;
            }
        }

        /// <summary>
        /// 取得 播放來源 本地端路徑
        /// </summary>
        public string LocalFilePath
        {
            get
            {
                if (!this.IsLocalFile)
                {
                    // A remote path resolves to the copy ResourcePool keeps for that URL. When the
                    // pool returns null the result is an empty string rather than null, so callers
                    // should test for emptiness.
                    UrlCacheFileInfo cache = ResourcePool.GetInstance().GetCloudServerUrlCacheFile(new Uri(this.FilePath));
                    if (cache != null)
                    {
                        return cache.LocalFilePath;
                    }
                    return string.Empty;
                }

                Uri uri = new Uri(this.FilePath);
                return uri.LocalPath;
            }
        }


        /// <summary>
        /// 預先處理, 查詢 URI 資源
        /// </summary>
        public override void Preprocess()
        {
            // Runs the same ResourcePool lookup that LocalFilePath uses for remote items and
            // discards the result, so the lookup happens before anything asks for the path; local
            // items need no step here.
            if (!this.IsLocalFile)
            {
                ResourcePool.GetInstance().GetCloudServerUrlCacheFile(new Uri(this.FilePath));
            }
        }


        /// <summary>
        /// 檔案路徑
        /// </summary>
        [XmlElement("filepath", typeof(string), IsNullable = false)]
        public string FilePath
        {
            get { return this.m_FilePath; }
            set 
            { 
                // Assigning the current value again raises no change notification; every setter in
                // this file follows the same pattern.
                if (this.m_FilePath != value)
                {
                    this.m_FilePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        /// <summary>
        /// Stays DateTime.MinValue until a modification time is assigned or loaded from XML.
        /// </summary>
        private DateTime _filetime = DateTime.MinValue;
        [XmlElement("filemodifytime", typeof(DateTime))]
        public DateTime FileModifyTime
        {
            get { return this._filetime; }
            set
            {
                if (_filetime != value)
                {
                    _filetime = value;
                    OnPropertyChanged("FileModifyTime");
                }
            }
        }

        /// <summary>
        /// Empty until a hash string is assigned or loaded; nothing in this class computes it.
        /// </summary>
        private String _md5 = String.Empty;
        [XmlElement("fileMD5", typeof(String))]
        public String FileMD5
        {
            get { return this._md5; }
            set
            {
                if (_md5 != value)
                {
                    _md5 = value;
                    OnPropertyChanged("fileMD5");
                }
            }
        }
    }

    /// <summary>
    /// 影像 (一般延播列表)
    /// </summary>
    public class ImagePlayitem : FilePlayitem, IFillOption, IDuration
    {

        /// <summary>
        /// 預設 播放時間(秒)
        /// </summary>
        private const int c_DefaultDuration = 7;
        /// <summary>
        /// 指示 播放無限時間(screen saver)之值
        /// </summary>
        private const int c_NullDuration = -1;
        /// <summary>
        /// Width starts at this -1 value until one is assigned.
        /// </summary>
        private const int c_NullWidth = -1;
        private const TransitionType c_DefaultTransitionType = TransitionType.None;
        private const FillOption c_DefaultFillOption = FillOption.Crop;

        private bool m_isDefault = false;
        private FillOption m_FillOption = FillOption.Crop;
        /// <summary>
        /// A new image plays for 7 seconds unless a duration is assigned.
        /// </summary>
        private int m_Duration = ImagePlayitem.c_DefaultDuration;
        private TransitionType m_TransitionType = ImagePlayitem.c_DefaultTransitionType;
        private int m_Width = c_NullWidth;
        /// <summary>
        /// Position kept with the image and serialized as "lefttop"; it starts at (0,0).
        /// </summary>
        private System.Drawing.Point m_ptLeftTop = new System.Drawing.Point(0,0);


        /// <summary>
        /// 試用的影像格式
        /// </summary>
        public static string[] SupportFileExtension { get { return c_SupportFileExtension; } }

        /// <summary>
        /// Lowercase extensions without a dot. The public property hands out this same array
        /// instance, and WebImagePlayitem returns it too, so every caller shares one array.
        /// </summary>
        private static readonly string[] c_SupportFileExtension = new string[] { "jpg", "jpeg", "png" };
        /// <summary>
        /// 預設的 轉換動畫
        /// </summary>
        public static TransitionType DefaultTransitionType { get { return TransitionType.None; } }

        /// <summary>
        /// 預設的 畫面填滿模式
        /// </summary>
        public static FillOption DefaultFillOption { get { return Playloops.FillOption.Crop; } }

        /// <summary>
        /// 影像的顯示模式
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return this.m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    OnPropertyChanged("FillOption");
                }
            }
        }

        /// <summary>
        /// 取得或設定 影像播放時間
        /// </summary>
        [XmlElement("duration", typeof(int))]
        public int Duration
        {
            get { return this.m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    // The comparison uses the raw value, but any negative value is stored as
                    // c_NullDuration. Setting -30 stores -1, while 0 and positive seconds are kept
                    // as given.
                    m_Duration = (value < 0 ? ImagePlayitem.c_NullDuration : value);
                    OnPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// 取得或設定 是否為預設影像 (將用於所有播放幀之間的空白,同時具備最高優先序)
        /// </summary>
        [XmlElement("default", typeof(bool))]
        public bool IsDefault
        {
            get { return this.m_isDefault; }
            set
            {
                if (m_isDefault != value)
                {
                    m_isDefault = value;
                    OnPropertyChanged("IsDefault");
                }
            }
        }

        /// <summary>
        /// 轉換動畫
        /// </summary>
        [XmlElement("transitionType", typeof(TransitionType))]
        public TransitionType TransitionType
        {
            get { return this.m_TransitionType; }
            set
            {
                if (m_TransitionType != value)
                {
                    m_TransitionType = value;
                    OnPropertyChanged("TransitionType");
                }
            }
        }

        /// <summary>
        /// Serialized as "width"; it holds -1 from c_NullWidth until set.
        /// </summary>
        [XmlElement("width", typeof(int))]
        public int Width
        {
            get { return this.m_Width; }
            set
            {
                if (m_Width != value)
                {
                    m_Width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        [XmlElement("lefttop", typeof(System.Drawing.Point))]
        public System.Drawing.Point LeftTop
        {
            get { return this.m_ptLeftTop; }
            set
            {
                if (m_ptLeftTop != value)
                {
                    m_ptLeftTop = value;
                    OnPropertyChanged("LeftTop");
                }
            }
        }
    }

    /// <summary>
    /// 定義 影片(一般延播列表)
    /// </summary>
    public class VideoPlayitem : FilePlayitem, IFillOption
    {
        /// <summary>
        /// Local videos default to Fit, while images default to Crop.
        /// </summary>
        private const FillOption c_DefaultFillOption = FillOption.Fit;
        private FillOption m_FillOption = c_DefaultFillOption;

       
        /// <summary>
        /// Null means the length has not been read yet. After the first read of Duration it holds
        /// the result, 0 on failure, and the file is not read again.
        /// </summary>
        private int? m_duration = null;

        /// <summary>
        /// 試用的影片格式
        /// </summary>
        public static string[] SupportFileExtension { get { return c_SupportFileExtension; } }

        private static readonly string[] c_SupportFileExtension = new string[] { "mpg", "mpeg", "avi", "wmv", "divx", "mov", "mp4", "xvid" };

        /// <summary>
        /// 預設的 畫面填滿方式
        /// </summary>
        public static FillOption DefaultFillOption { get { return Playloops.FillOption.Fit; } }

        /// <summary>
        /// 影片的顯示模式
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return this.m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    OnPropertyChanged("FillOption");
                }
            }
        }

        /// <summary>
        /// 影片播放時數
        /// </summary>
        public int Duration
        {
            get 
            {
                // Duration has only a getter, so XmlSerializer does not write it. The length is
                // read lazily from the Windows shell metadata of LocalFilePath the first time it
                // is requested.
                if (this.m_duration == null)
                {
					try {
						using( Microsoft.WindowsAPICodePack.Shell.ShellFile shellFile = Microsoft.WindowsAPICodePack.Shell.ShellFile.FromFilePath(this.LocalFilePath) )
						{
							if( null != shellFile.Properties.System.Media.Duration )
							{
								// The shell reports media duration in 100-nanosecond units, so
								// dividing by 10,000,000 gives seconds, and the int cast
								// truncates. For example, 1,234,567,890 units give 123.456789
								// seconds and store 123.
								double duration = Convert.ToDouble( shellFile.Properties.System.Media.Duration.Value ) / 10000000L;
								m_duration = (int)duration;
							}
							else
							{
								m_duration = 0; // default value
							}
						}
					}
					catch (Exception) {
						// Any exception while opening the file or reading its properties leaves 0
						// as the cached length.
						m_duration = 0; // default value
					}
                }
                return this.m_duration.Value; 
            }
        }

    }


    /// <summary>
    /// A playlist item that declares no path or source of its own, only a play time and a fill
    /// mode. Its play time defaults to 300 seconds, against 7 for images.
    /// </summary>
    public class VideoinPlayitem : Playitem, IFillOption, IDuration
    {
        /// <summary>
        /// 預設 播放時間(秒)
        /// </summary>
        private const int c_DefaultDuration = 300;
        /// <summary>
        /// 指示 播放無限時間(screen saver)之值
        /// </summary>
        private const int c_NullDuration = -1;

        private const FillOption c_DefaultFillOption = FillOption.Fit;
        private FillOption m_FillOption = c_DefaultFillOption;

        /// <summary>
        /// 預設的 畫面填滿方式
        /// </summary>
        public static FillOption DefaultFillOption { get { return Playloops.FillOption.Fit; } }

        /// <summary>
        /// 取得或設定 影像播放時間
        /// </summary>
        [XmlElement("duration", typeof(int))]
        public int Duration
        {
            get { return this.m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    // Same handling as images: any negative value is stored as -1.
                    m_Duration = (value < 0 ? VideoinPlayitem.c_NullDuration : value);
                    OnPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// Declared after the property but initialized before any constructor body runs, so a new
        /// instance reports 300.
        /// </summary>
        private int m_Duration = VideoinPlayitem.c_DefaultDuration;

        /// <summary>
        /// 影片的顯示模式
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return this.m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    OnPropertyChanged("FillOption");
                }
            }
        }
     }

    /// <summary>
    /// 定義 網路影音(IPTV) 通道資料
    /// </summary>
    public class IPTVPlayitem : Playitem, IDuration, IFillOption
    {
        /// <summary>
        /// 預設 播放時間(秒)
        /// </summary>
        private const int c_DefaultDuration = 300;
        /// <summary>
        /// 指示 播放無限時間(screen saver)之值
        /// </summary>
        private const int c_NullDuration = -1;
        /// <summary>
        /// Name starts as an empty string rather than null.
        /// </summary>
        private String _name = "";
        private int m_Duration = IPTVPlayitem.c_DefaultDuration;
        private const FillOption c_DefaultFillOption = FillOption.Fit;
        private FillOption _fillOption = c_DefaultFillOption;
        /// <summary>
        /// Null when no source is set; it reaches XML only through SourceString.
        /// </summary>
        private Uri m_Source = null;

        public static string[] SupportFileExtension { get { return c_SupportFileExtension; } }

        private static readonly string[] c_SupportFileExtension = new string[] { "mpg", "avi", "mp4"};

        public static FillOption DefaultFillOption { get { return Playloops.FillOption.Fit; } }

        [XmlElement("name", typeof(string))]
        public String Name
        {
            get { return this._name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        ///<summary>
        ///影片播放時間
        ///</summary>
        [XmlElement("duration", typeof(int))]
        public int Duration
        {
            get { return this.m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    m_Duration = (value < 0 ? IPTVPlayitem.c_NullDuration : value);
                    OnPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// IPTV 來源 顯示模式
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return this._fillOption; }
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
        /// IPTV 來源
        /// </summary>
        [XmlIgnore]
        public Uri Source
        {
            get { return this.m_Source; }
            set
            {
                if (m_Source != value)
                {
                    m_Source = value;
                    OnPropertyChanged("Source");
                }
            }
        }

        [XmlElement("source", typeof(string))]
        public string SourceString
        {
            // Source itself is XmlIgnore. This string form goes to XML as "source", and a null
            // Source is written as an empty string.
            get { return (this.Source != null ? this.Source.AbsoluteUri : string.Empty); }
            // A null or empty string clears Source. Any other value must be an absolute URI, since
            // new Uri throws UriFormatException for relative text and that exception propagates
            // out of the setter.
            set { this.Source = (!string.IsNullOrEmpty(value) ? new Uri(value) : null); }
        }
    }


    /// <summary>
    /// 播音廣播 (一般延播列表)
    /// * 注意事項：只能 由磁區播放音訊檔;不支援內帶音訊的影片
    /// </summary>
    public class AudioPlayitem : FilePlayitem
    {
        /// <summary>
        /// Null until Title is first read.
        /// </summary>
        private string m_title;

        /// <summary>
        /// 試用的音訊格式
        /// </summary>
        public static string[] SupportFileExtension { get { return c_SupportFileExtension; } }

        private static readonly string[] c_SupportFileExtension = new string[] { "mp3" };

        /// <summary>
        /// 設定或取得該音訊媒體的名稱
        /// </summary>
        public string Title
        {
			get 
            { 
				// Reads the title from the shell metadata once and caches it. An exception caches
				// an empty string, but if the shell returns a null title the field stays null and
				// the next read asks the shell again.
				if( null == m_title ) {
					try {
						using( Microsoft.WindowsAPICodePack.Shell.ShellFile shellFile = Microsoft.WindowsAPICodePack.Shell.ShellFile.FromFilePath(this.LocalFilePath) )
						{
							m_title = shellFile.Properties.System.Title.Value;
						}
					}
					catch {
						m_title = string.Empty;
					}
				}
				return m_title;
			}
        }

        private int? m_duration = null;

        /// <summary>
        /// 音訊媒體的播放時數
        /// </summary>
        public int Duration
        {
            get
            {
                if (m_duration == null)
                {
					try {
						using( Microsoft.WindowsAPICodePack.Shell.ShellFile shellFile = Microsoft.WindowsAPICodePack.Shell.ShellFile.FromFilePath(this.LocalFilePath) )
						{
							m_duration = (int)(Convert.ToDouble(shellFile.Properties.System.Media.Duration.Value) / 10000000);
						}
					}
					catch {
						m_duration = 0;
					}
                }
                return m_duration.Value;
            }
        }
    }


    /// <summary>
    /// 定義 PowerPoint 延播列表
    /// </summary>
    public class PowerPointPlayitem : FilePlayitem, IFillOption, IDuration
    {
        /// <summary>
        /// 預設的 顯示模式
        /// </summary>
        private const FillOption c_DefaultFillOption = FillOption.Fit;
        /// <summary>
        /// 預設 播放時間(秒)
        /// </summary>
        private const int c_DefaultDuration = 7;
        /// <summary>
        /// 指示 播放無限時間(screen saver)之值
        /// </summary>
        private const int c_NullDuration = -1;
        /// <summary>
        /// Extension strings without a dot. FileExtension always returns both, while
        /// SupportFileExtension returns only those the installed PowerPoint can handle.
        /// </summary>
        private const String c_PowerPointExtension = "ppt";
        private const String c_PowerPointExtension2007 = "pptx";
        private FillOption m_FillOption = FillOption.Fit;
        /// <summary>
        /// A new slide item plays for 7 seconds unless a duration is assigned.
        /// </summary>
        private int m_Duration = PowerPointPlayitem.c_DefaultDuration;

        /// <summary>
        /// 支援的 媒體檔案 副檔名
        /// </summary>
        public static string[] SupportFileExtension
        {
            get
            {
                // A new list is built on each read, from what PowerPointTranslateHelper reports.
                List<String> list = new List<string>();
                try
                {

                    // The result is nothing when PowerPoint is not installed, "ppt" alone when it
                    // is, and "pptx" as well when the helper reports support for it. Any exception
                    // from the helper is swallowed and yields an empty array.
                    if (Translator.Item.PowerPointTranslateHelper.IsPowerpointInstalled)
                    {
                        list.Add(c_PowerPointExtension);
                        if (Translator.Item.PowerPointTranslateHelper.IsSupportExtensionPPTX)
                            list.Add(c_PowerPointExtension2007);
                    }
                }
                catch (Exception) {  }
                return  list.ToArray();
            }
        }

        /// <summary>
        /// 真正可支援轉換的副檔名
        /// </summary>
        public static string[] FileExtension
        {
            get 
            {
                // Both extensions, whatever is installed; a new array is returned on each call.
                List<String> list = new List<string>() { c_PowerPointExtension, c_PowerPointExtension2007};
                return list.ToArray();
            }
        }

        /// <summary>
        /// 預設的 畫面填滿方式
        /// </summary>
        public static FillOption DefaultFillOption { get { return Playloops.FillOption.Fit; } }

        /// <summary>
        /// 顯示模式
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    OnPropertyChanged("FillOption");
                }
            }
        }

        /// <summary>
        /// 取得或設定 影像播放時間
        /// </summary>
        [XmlElement("duration", typeof(int))]
        public int Duration
        {
            get { return m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    // Any negative value is stored as -1; zero and positive seconds are kept.
                    m_Duration = (value < 0 ? c_NullDuration : value);
                    OnPropertyChanged("Duration");
                }
            }
        }
    }
}
