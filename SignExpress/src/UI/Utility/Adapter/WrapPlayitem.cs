using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// View-model base over one playitem of a zone's playloop. Subclasses expose the editable
    /// settings of their kind of item; each write goes into Item and raises ItemDataChanged, which
    /// the owning WrapPlayloop hands on to TemplateManager. The static members create playitems
    /// from files and the matching wrapper for a playitem.
    /// </summary>
    public abstract class WrapPlayitem : INotifyPropertyChanged, IDisposable
    {
        protected readonly string _zoneID;
        private readonly Playitem _item;
        private bool _isSelected = false;
        private bool _disposed = false;

        protected WrapPlayitem(Playitem item, string zoneID)
        {
            _item = item;
            _zoneID = zoneID;
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        public event ItemDataChangedEventHandler ItemDataChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <param name="reloadEditor">whether the change needs the element preview rebuilt</param>
        protected void OnItemDataChanged(string name, bool reloadEditor = true)
        {
            var handler = ItemDataChanged;
            if (handler != null)
            {
                handler(this, new ItemDataChangedEventArgs(name, reloadEditor));
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The wrapped model item.
        /// </summary>
        public Playitem Item
        {
            get { return _item; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// The file name of a file item; other items override this.
        /// </summary>
        public virtual string Name
        {
            get
            {
                var fileItem = _item as FilePlayitem;
                if (fileItem == null || string.IsNullOrEmpty(fileItem.FilePath))
                {
                    return string.Empty;
                }
                Uri uri;
                if (Uri.TryCreate(fileItem.FilePath, UriKind.Absolute, out uri))
                {
                    return Path.GetFileName(uri.LocalPath);
                }
                return Path.GetFileName(fileItem.FilePath);
            }
        }

        /// <summary>
        /// The localized kind of the item, e.g. "image".
        /// </summary>
        public string TypeName
        {
            get { return GetTypeName(this.GetType()); }
        }

        public abstract BitmapImage Thumbnail { get; }

        /// <summary>
        /// The picture the element shows while this item is previewed. A file item previews its
        /// local copy; null when there is none.
        /// </summary>
        public virtual Uri PreviewThumbnail
        {
            get
            {
                var fileItem = _item as FilePlayitem;
                if (fileItem == null || string.IsNullOrEmpty(fileItem.LocalFilePath))
                {
                    return null;
                }
                return new Uri(fileItem.LocalFilePath);
            }
        }

        /// <summary>
        /// A file item is valid while its local file exists.
        /// </summary>
        public virtual bool IsSettingValid
        {
            get
            {
                var fileItem = _item as FilePlayitem;
                if (fileItem == null)
                {
                    return _item != null;
                }
                string local = fileItem.LocalFilePath;
                return !string.IsNullOrEmpty(local) && File.Exists(local);
            }
        }

        public virtual bool CanEditFillOption
        {
            get { return false; }
        }

        public virtual FillOption FillOption
        {
            get
            {
                var fillItem = _item as IFillOption;
                return fillItem != null ? fillItem.FillOption : default(FillOption);
            }
        }

        /// <summary>
        /// Items without a background of their own preview on black.
        /// </summary>
        public virtual Color PreviewBackgroundColor
        {
            get { return Colors.Black; }
        }

        /// <summary>
        /// A file item with a local copy can be opened by the program Windows associates with it.
        /// </summary>
        public virtual bool CanOpenedByWindowsProgram
        {
            get
            {
                var fileItem = _item as FilePlayitem;
                return fileItem != null && !string.IsNullOrEmpty(fileItem.LocalFilePath) && File.Exists(fileItem.LocalFilePath);
            }
        }

        public virtual void OpenByWindowsProgram()
        {
            var fileItem = _item as FilePlayitem;
            if (fileItem != null && !string.IsNullOrEmpty(fileItem.LocalFilePath))
            {
                CommonAPIs.OpenByWindowsProgram(new Uri(fileItem.LocalFilePath));
            }
        }

        public virtual bool ShowLEDColorOption
        {
            get { return true; }
        }

        /// <summary>
        /// The lightbar colour played with this item, kept in the item as text (e.g. #FFFF0000).
        /// </summary>
        public Brush LEDColor
        {
            get
            {
                try
                {
                    return new BrushConverter().ConvertFromString(_item.LEDColorText) as SolidColorBrush;
                }
                catch (Exception)
                {
                    return Brushes.Red;
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                string text = new BrushConverter().ConvertToString(value);
                if (_item.LEDColorText != text)
                {
                    _item.LEDColorText = text;
                    OnItemDataChanged("LEDColor", false);
                }
                OnPropertyChanged("LEDColor");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Makes bound texts re-read after a language switch.
        /// </summary>
        public virtual void CultureChange()
        {
            OnPropertyChanged("Name");
            OnPropertyChanged("TypeName");
        }

        /// <summary>
        /// A wrapper over a copy of the item, for editing without touching this one.
        /// </summary>
        public abstract WrapPlayitem Clone();

        /// <summary>
        /// Copies the settings every item has (the lightbar colour) from another wrapper.
        /// </summary>
        public virtual void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            if (itemNewSetting == null || itemNewSetting.Item == null)
            {
                return;
            }
            if (_item.LEDColorText != itemNewSetting.Item.LEDColorText)
            {
                _item.LEDColorText = itemNewSetting.Item.LEDColorText;
                OnItemDataChanged("LEDColor", false);
                OnPropertyChanged("LEDColor");
            }
        }
        #endregion

        #region Static
        /// <summary>
        /// The localized kind name of a playitem type or wrapper type; empty for a kind with no
        /// name.
        /// </summary>
        public static string GetTypeName(Type type)
        {
            if (type == null)
            {
                return string.Empty;
            }
            if (type == typeof(ImagePlayitem) || type == typeof(WrapImagePlayitem))
                return WrapImagePlayitem.GetTypeName();
            if (type == typeof(VideoPlayitem) || type == typeof(VideoinPlayitem) || type == typeof(WrapVideoPlayitem))
                return WrapVideoPlayitem.GetTypeName();
            if (type == typeof(AudioPlayitem) || type == typeof(WrapAudioPlayitem))
                return WrapAudioPlayitem.GetTypeName();
            if (type == typeof(PowerPointPlayitem) || type == typeof(WrapPowerPointPlayitem))
                return WrapPowerPointPlayitem.GetTypeName();
            if (type == typeof(TickerPlayitem) || type == typeof(WrapTickerPlayitem))
                return WrapTickerPlayitem.GetTypeName();
            if (type == typeof(WidgetPlayitem) || type == typeof(WrapWidgetPlayitem))
                return WrapWidgetPlayitem.GetTypeName();
            if (type == typeof(IPTVPlayitem) || type == typeof(WrapIPTVPlayitem))
                return WrapIPTVPlayitem.GetTypeName();
            if (type == typeof(WebImagePlayitem) || type == typeof(WrapWebImagePlayitem))
                return WrapWebImagePlayitem.GetTypeName();
            if (type == typeof(WebVideoPlayitem) || type == typeof(WrapWebVideoPlayitem))
                return WrapWebVideoPlayitem.GetTypeName();
            if (type == typeof(WebMediaPlayitem) || type == typeof(WrapWebMediaPlayitem))
                return ManagerService.LangManager.Text("Header.WebMedia", true).ToLower();
            return string.Empty;
        }

        /// <summary>
        /// The wrapper matching the item's kind; null for a null item or a kind with no wrapper.
        /// </summary>
        public static WrapPlayitem GenerateWrapPlayitem(Playitem item, string zoneID)
        {
            if (item is ImagePlayitem) return new WrapImagePlayitem((ImagePlayitem)item, zoneID);
            if (item is VideoPlayitem || item is VideoinPlayitem) return new WrapVideoPlayitem(item, zoneID);
            if (item is AudioPlayitem) return new WrapAudioPlayitem((AudioPlayitem)item, zoneID);
            if (item is PowerPointPlayitem) return new WrapPowerPointPlayitem((PowerPointPlayitem)item, zoneID);
            if (item is TickerPlayitem) return new WrapTickerPlayitem((TickerPlayitem)item, zoneID);
            if (item is WidgetPlayitem) return new WrapWidgetPlayitem((WidgetPlayitem)item, zoneID);
            if (item is IPTVPlayitem) return new WrapIPTVPlayitem((IPTVPlayitem)item, zoneID);
            if (item is WebImagePlayitem) return new WrapWebImagePlayitem((WebImagePlayitem)item, zoneID);
            if (item is WebVideoPlayitem) return new WrapWebVideoPlayitem((WebVideoPlayitem)item, zoneID);
            return null;
        }

        /// <summary>
        /// One playitem per file whose extension one of the restrict types takes, in file order.
        /// Files no type takes are skipped.
        /// </summary>
        public static IList<Playitem> GeneratePlayitemByFiles(string zoneID, IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            var result = new List<Playitem>();
            if (files == null || restrictTypes == null)
            {
                return result;
            }
            foreach (var file in files)
            {
                var item = GeneratePlayitemByFile(zoneID, restrictTypes, file);
                if (item != null)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The first restrict type, in the order given, whose extensions include the file's
        /// decides the kind of playitem. Null when none does or the file is missing.
        /// </summary>
        public static Playitem GeneratePlayitemByFile(string zoneID, IEnumerable<Type> restrictTypes, string file)
        {
            if (string.IsNullOrEmpty(file) || restrictTypes == null)
            {
                return null;
            }
            Uri uri;
            if (!Uri.TryCreate(file, UriKind.Absolute, out uri))
            {
                uri = new Uri(Path.GetFullPath(file));
            }
            if (uri.IsFile && !File.Exists(uri.LocalPath))
            {
                return null;
            }
            string ext = Path.GetExtension(uri.LocalPath).TrimStart('.').ToLower();

            foreach (var type in restrictTypes)
            {
                string[] extensions = _file_extensions(type);
                if (extensions == null || !extensions.Any(e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                var item = (FilePlayitem)Activator.CreateInstance(type);
                item.FilePath = uri.AbsoluteUri;
                if (uri.IsFile)
                {
                    item.FileModifyTime = File.GetLastWriteTime(uri.LocalPath);
                }
                ScaleCroppedImage(item, zoneID);
                return item;
            }
            return null;
        }

        /// <summary>
        /// A cropped image starts out covering the whole zone.
        /// </summary>
        protected static void ScaleCroppedImage(Playitem item, string zoneID)
        {
            var image = item as ImagePlayitem;
            if (image != null && image.FillOption == FillOption.Crop && !string.IsNullOrEmpty(zoneID))
            {
                ManagerService.TemplateManager.GetImageScaleSetting(zoneID, FitOption.Stretch, ref image);
            }
        }

        /// <summary>
        /// The pattern part of an open-file filter, e.g. "*.jpg;*.png".
        /// </summary>
        public static string GetOpenFileFilter(IEnumerable<string> extensions)
        {
            if (extensions == null)
            {
                return string.Empty;
            }
            return string.Join(";", extensions
                .Where(e => !string.IsNullOrEmpty(e))
                .Select(e => "*." + e.TrimStart('.').ToLower())
                .Distinct());
        }

        /// <summary>
        /// Extensions of the playitem kinds made from a file; null for the others.
        /// </summary>
        private static string[] _file_extensions(Type type)
        {
            if (type == typeof(ImagePlayitem)) return ImagePlayitem.SupportFileExtension;
            if (type == typeof(VideoPlayitem)) return VideoPlayitem.SupportFileExtension;
            if (type == typeof(AudioPlayitem)) return AudioPlayitem.SupportFileExtension;
            if (type == typeof(PowerPointPlayitem)) return PowerPointPlayitem.SupportFileExtension;
            if (type == typeof(TickerPlayitem)) return TickerPlayitem.SupportFileExtension;
            if (type == typeof(WidgetPlayitem)) return WidgetPlayitem.SupportFileExtension;
            return null;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
