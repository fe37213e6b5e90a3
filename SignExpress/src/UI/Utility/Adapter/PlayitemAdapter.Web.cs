/*
 * Wraps web-hosted image and video playlist items for the UI, putting change notification and
 * fill-mode handling on top of the model objects they hold. WrapWebMediaPlayitem reaches its model
 * by casting Item and exposes credentials, a name taken from the host path, and thumbnails looked
 * up by the media URL. The image and video wrappers add fill handling through a FillOptionHelper
 * that each instance owns, limited to Crop and Fit. Setters write to the model only when the value
 * differs, then raise notifications. UpdateSetting runs down the class chain: the web media base
 * copies credentials, then each subclass copies its own fields if the source is its own type.
 */
using System;
using System.IO;
using ZennoLix.Sign.Manager;
using System.Windows;
using System.Windows.Media;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model.Playloops;
using System.Windows.Media.Imaging;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// A web image item whose fill choice is limited to Crop and Fit. The
    /// helper is disposed together with the item.
    /// </summary>
    internal class WrapWebImagePlayitem : WrapWebMediaPlayitem, IDuration, IFillMode
    {
        #region Item Type
        public static string GetTypeName()
        {
            // The header text is lowered with the current culture's rules, so the type name
            // follows the active language.
            return ManagerService.LangManager.Text("Header.WebImage", true).ToLower();
        }
        #endregion // Item Type

        #region Private Member
        /// <summary>
        /// Built with only Crop and Fit, so FillModeOptions and both string conversions cover just
        /// those two choices; Dispose below releases it.
        /// </summary>
        private FillOptionHelper _fillHelper = new FillOptionHelper(new System.Collections.Generic.List<FillOption>() { FillOption.Crop, FillOption.Fit });
        #endregion // Private Member

        #region Constructor
        internal WrapWebImagePlayitem(WebImagePlayitem item, string zoneID)
            : base(item, zoneID)
        {
            
        }
        #endregion // Constructor

        #region Private Property
        private WebImagePlayitem ImageItem
        {
            get
            {
                // Uses `as`, so an Item of another type yields null here, and every member below
                // that dereferences ImageItem relies on the constructor having passed a
                // WebImagePlayitem.
                return this.Item as WebImagePlayitem;
            }
        }
        #endregion // Private Property

        #region Inherit
        /// <summary>
        /// The helper is released before base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._fillHelper.Dispose();
            base.Dispose(disposing);
        }
        #endregion // Inherit

        #region Public Property
        /// <summary>
        /// 取得或設定 Duration
        /// </summary>
        public int Duration
        {
            get
            {
                return this.ImageItem.Duration;
            }
            set
            {
                // An equal value raises nothing, so assigning the current duration again is
                // silent.
                if (this.ImageItem.Duration != value)
                {
                    this.ImageItem.Duration = value;
                    // The model-level change is raised before the binding notification.
                    this.OnItemDataChanged("Duration", false);
                    this.OnPropertyChanged("Duration");
                }
            }
        }
        public override bool CanEditFillOption { get { return true; } }
        /// <summary>
        /// Read-only here; the fill choice is changed only through the FillMode string setter
        /// below.
        /// </summary>
        public override ZennoLix.Sign.Model.Playloops.FillOption FillOption 
        { 
            get
            {
                return this.ImageItem.FillOption;
            }
        }
        public System.Collections.Generic.IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;
        /// <summary>
        /// 取得或設定 填滿方式
        /// </summary>
        public string FillMode
        {
            get
            {
                // Converts the model's current option to display text through the helper, so the
                // text can differ by language while the stored option stays the same.
                return this._fillHelper.GetFillOptionString(this.FillOption);
            }
            // An unrecognised string leaves the item unchanged, but PropertyChanged is still
            // raised so a bound control re-reads the current value.
            set
            {
                // Crop is only an initial value: an out argument is always assigned by the call,
                // and fillType is used only when TryGetFillOption returns true.
                FillOption fillType = FillOption.Crop;
                if (this._fillHelper.TryGetFillOption(value, out fillType))
                {
                    // Example: the item is at Fit and value is the Crop text, so the model becomes
                    // Crop, OnItemDataChanged("FillMode", true) runs, then PropertyChanged; if the
                    // item is already at Crop, only PropertyChanged runs.
                    if (this.ImageItem.FillOption != fillType)
                    {
                        this.ImageItem.FillOption = fillType;
                        this.OnItemDataChanged("FillMode", true);
                    }
                }

                this.OnPropertyChanged("FillMode");
            }
        }
        /// <summary>
        /// Web images report a transparent preview background rather than a colour of their own.
        /// </summary>
        public override System.Windows.Media.Color PreviewBackgroundColor { get { return Colors.Transparent; } }
        public override bool CanOpenedByWindowsProgram { 
            get { 
                return true; 
            }
        }
        #endregion // Public Property

        #region Implement WrapLocalMediaPlayitem
        public override void OpenByWindowsProgram()
        {
            // Opens the media URL, not MediaHostPath, and passes null as the second argument.
            CommonAPIs.OpenByWindowsProgram(this.ImageItem.MediaURL, null);
        }
        #endregion // Implement WrapLocalMediaPlayitem

        /// <summary>
        /// The fill-mode text is re-read when the culture changes.
        /// </summary>
        public override void CultureChange()
        {
            this.OnPropertyChanged("FillMode");
            base.CultureChange();
        }

        /// <summary>
        /// Keeps the same zone. The result wraps whatever Item.Clone() returns, cast to
        /// WebImagePlayitem.
        /// </summary>
        public override WrapPlayitem Clone()
        {
            return new WrapWebImagePlayitem(this.Item.Clone() as WebImagePlayitem, this._zoneID);
        }

        /// <summary>
        /// The base update copies the credentials first. A source of any other type stops after
        /// that step.
        /// </summary>
        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // check
            base.UpdateSetting(itemNewSetting);
            var wrapImageItem = itemNewSetting as WrapWebImagePlayitem;
            if (wrapImageItem == null)
            {
                return;
            }
            
            // update current item
            this.Duration = wrapImageItem.Duration;
            // The guard avoids the setter's unconditional PropertyChanged when nothing differs.
            if (this.FillMode != wrapImageItem.FillMode)
            {
                // Goes through the setter, so the source's display text is parsed back by this
                // item's own helper; both helpers list the same two options.
                this.FillMode = wrapImageItem.FillMode;
            }
        }
    }

    #region Base Web Media Element
    /// <summary>
    /// Base wrapper for web media. A change to Username or Password also raises PreviewThumbnail so
    /// bound previews reload.
    /// </summary>
    internal abstract class WrapWebMediaPlayitem : WrapPlayitem
    {
        #region Constructor
        /// <summary>
        /// Protected, so only subclasses construct it, each passing its own typed model to the
        /// base.
        /// </summary>
        protected WrapWebMediaPlayitem(Playitem item, string zoneID)
            : base(item, zoneID)
        {
            
        }
        #endregion // Constructor

        #region Public Property
        public string Username
        {
            get
            {
                return this.WebMediaItem.Username;
            }
            set
            {
                // The same value raises nothing; a real change also raises PreviewThumbnail.
                if (this.WebMediaItem.Username != value)
                {
                    this.WebMediaItem.Username = value;
                    this.OnPropertyChanged("Username");
                    this.OnPropertyChanged("PreviewThumbnail");
                }
            }
        }
        public string Password
        {
            get
            {
                return this.WebMediaItem.Password;
            }
            set
            {
                if (this.WebMediaItem.Password != value)
                {
                    this.WebMediaItem.Password = value;
                    this.OnPropertyChanged("Password");
                    this.OnPropertyChanged("PreviewThumbnail");
                }
            }
        }
        #endregion // Public Property

        #region Private Property
        private WebMediaPlayitem WebMediaItem
        {
            get
            {
                return this.Item as WebMediaPlayitem;
            }
        }
        #endregion // Private Property

        #region Implement WrapPlayitem
        public override string Name
        {
            get 
            {
                // Takes the file part of the host Uri's local path, for example a path ending in
                // "/media/clip.jpg" gives "clip.jpg"; a path ending in a slash gives an empty
                // name.
                return Path.GetFileName(WebMediaItem.MediaHostPath.LocalPath);
            }
        }
        public override System.Windows.Media.Imaging.BitmapImage Thumbnail
        {
            get
            {
                // The thumbnail Uri is looked up by MediaURL and then loaded as a BitmapImage, so
                // the image follows MediaURL rather than MediaHostPath.
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetMediaUrlThumbnail(this.WebMediaItem.MediaURL), 0);
            }
        }
        public string MediaHostPath
        {
            get
            {
                // Returns the whole Uri as text, unlike Name, which keeps only the file part.
                return this.WebMediaItem.MediaHostPath.ToString();
            }
        }
        public override Uri PreviewThumbnail
        {
            get
            {
                // Queries the pool returned by ResourcePool.GetInstance() with the same MediaURL
                // that Thumbnail uses, but returns the Uri itself without loading an image.
                return ZennoLix.Sign.Manager.ResourcePool.GetInstance().GetMediaUrlThumbnail(this.WebMediaItem.MediaURL);
            }
        }
        #endregion // Implement WrapPlayitem

        /// <summary>
        /// Copies only the credentials, and only when the source is a web media wrapper.
        /// </summary>
        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // check
            base.UpdateSetting(itemNewSetting);
            // A source that is not a web media wrapper keeps only what the base update copied.
            var wrapMediaItem = itemNewSetting as WrapWebMediaPlayitem;
            if (wrapMediaItem == null)
            {
                return;
            }

            // update current item
            this.Username = wrapMediaItem.Username;
            // Username is set before Password, and each setter raises PreviewThumbnail on a
            // change, so changing both raises it twice.
            this.Password = wrapMediaItem.Password;
        }
    }
    #endregion // Base Web Media Element

    #region Web Video Playitem
    /// <summary>
    /// A web video item with the same two fill choices as web images and no Duration.
    /// </summary>
    internal class WrapWebVideoPlayitem : WrapWebMediaPlayitem, IFillMode
    {
        #region Item Type
        public static string GetTypeName()
        {
            return ManagerService.LangManager.Text("Header.WebVideo", true).ToLower();
        }
        #endregion // Item Type

        #region Private Member
        /// <summary>
        /// Same two choices as the image wrapper, in a separate helper owned by this instance.
        /// </summary>
        private FillOptionHelper _fillHelper = new FillOptionHelper(new System.Collections.Generic.List<FillOption>() { FillOption.Crop, FillOption.Fit });
        #endregion // Private Member

        #region Constructor
        internal WrapWebVideoPlayitem(WebVideoPlayitem item, string zoneID)
            : base(item, zoneID)
        {
            
        }
        #endregion // Constructor

        #region Private Property
        private WebVideoPlayitem VideoItem
        {
            get
            {
                // A non-matching Item gives null through `as`; the constructor accepts only a
                // WebVideoPlayitem.
                return this.Item as WebVideoPlayitem;
            }
        }
        #endregion // Private Property

        #region Inherit
        protected override void Dispose(bool disposing)
        {
            // Releases the fill helper first, then lets the base clean up.
            this._fillHelper.Dispose();
            base.Dispose(disposing);
        }
        #endregion // Inherit

        #region Public Property
        public override bool CanEditFillOption { get { return true; } }
        public override ZennoLix.Sign.Model.Playloops.FillOption FillOption { 
            get
            {
                // Read from the video model; changes go through the FillMode setter.
                return this.VideoItem.FillOption;
            }
        }
        public System.Collections.Generic.IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;
        /// <summary>
        /// 取得或設定 填滿方式
        /// </summary>
        public string FillMode
        {
            get
            {
                return this._fillHelper.GetFillOptionString(this.FillOption);
            }
            set
            {
                FillOption fillType = FillOption.Crop;
                // Same flow as the image setter: the model and OnItemDataChanged change only for a
                // recognised, different option, while PropertyChanged("FillMode") is raised in
                // every case.
                if (this._fillHelper.TryGetFillOption(value, out fillType))
                {
                    if (this.VideoItem.FillOption != fillType)
                    {
                        this.VideoItem.FillOption = fillType;
                        this.OnItemDataChanged("FillMode", true);
                    }
                }

                this.OnPropertyChanged("FillMode");
            }
        }
        public override bool CanOpenedByWindowsProgram { 
            get { 
                return true; 
            }
        }
        #endregion // Public Property

        #region Implement WrapLocalMediaPlayitem
        public override void OpenByWindowsProgram()
        {
            // Opens the video's MediaURL with a null second argument, as the image wrapper does.
            CommonAPIs.OpenByWindowsProgram(this.VideoItem.MediaURL, null);
        }
        #endregion // Implement WrapLocalMediaPlayitem

        public override void CultureChange()
        {
            // FillMode is raised before the base handles the culture change, so bound controls
            // re-read the localized text.
            this.OnPropertyChanged("FillMode");
            base.CultureChange();
        }

        public override WrapPlayitem Clone()
        {
            // The copy keeps this item's zone; its model is whatever Item.Clone() returns, cast
            // with `as`.
            return new WrapWebVideoPlayitem(this.Item.Clone() as WebVideoPlayitem, this._zoneID);
        }
        /// <summary>
        /// FillMode is assigned unconditionally, so PropertyChanged("FillMode") fires on every
        /// update.
        /// </summary>
        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // check
            base.UpdateSetting(itemNewSetting);
            // Any other source, including a web image wrapper, stops here with only the
            // credentials copied.
            var wrapVideoItem = itemNewSetting as WrapWebVideoPlayitem;
            if (wrapVideoItem == null)
            {
                return;
            }

            // update current item
            this.FillMode = wrapVideoItem.FillMode;
        }
    }
    #endregion // Web Video Playitem
}
