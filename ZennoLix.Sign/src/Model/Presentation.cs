/*
 * Holds one template folder's editable content (user text, playloops, logos, group text styles,
 * theme, logo, background-music and LED settings) and moves it between memory and the folder's XML
 * and image files. Elements are registered with AddElement first; Load then adds the
 * background-music element, reads UserResource/content.xml, fills playloops and logos from that
 * document or the folder's default content.xml, and reads the settings. After Load, setters record
 * changed element ids and group names and raise Notify; these lists and the stored baseline values
 * make up IsChanged. Save, Duplicate, Clone and the memento pair turn that state into files, a new
 * folder, an in-memory copy or a snapshot. Three FrugalMemoryImage holders keep the thumbnail,
 * static-content and background screenshots and share a cache folder named after the UUID.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using ZennoLix.Weblib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CommonAPIs = ZennoLix.Weblib.CommonAPIs;

namespace ZennoLix.Sign.Model
{
    ///////////////////////////////////////////////////////////////////////////
    // Presentation
    //
	public class Presentation : Component, ICloneable
	{
        ////////////////////////////////////////////////////////////
        // memento
        class PresentationMemento : IMemento<Presentation>
        {
            /// <summary>
            /// Starts empty so SetMemento can tell a snapshot with no recorded theme, because
            /// CreateMemento skips a null CurrentTheme.
            /// </summary>
            string _theme = string.Empty;
            /// <summary>
            /// Applies this snapshot to the target, then returns a new memento of the target's
            /// state as it stands after the snapshot was applied.
            /// </summary>
            public IMemento<Presentation> Restore(Presentation target)
            {
                target.SetMemento(this);
                return target.CreateMemento();
            }
            public string Theme { 
                get { return _theme; } 
                set { _theme = value; }
            }
            public bool IsLogoEnabled { get { return _logo_enabled; } set { _logo_enabled = value; } }
            /// <summary>
            /// These dictionaries stay null unless CreateMemento found at least one entry for them,
            /// and SetMemento skips the null ones.
            /// </summary>
            public Dictionary<string, string> Text { get { return _dicText; } set { _dicText = value; } }
            public Dictionary<string, ReadonlyPlayloop> Playloop { get { return _dicPlayloop; } set { _dicPlayloop = value; } }
            public Dictionary<string, Logo> Logo { get { return _dicLogo; } set { _dicLogo = value; } }
            public Dictionary<string, TextStyle> GroupTextStyle { get { return _dicGroupTextStyle; } set { _dicGroupTextStyle = value; } }
            /// <summary>
            /// CreateMemento stores clones of the live images here, so the snapshot does not share
            /// image objects with the holders.
            /// </summary>
            public Image ScreenShot { get { return _imgScreenShot; } set { _imgScreenShot = value; } }
            public Image StaticContentScreenShot { get { return _imgStaticContent; } set { _imgStaticContent = value; } }
            public Image BackgoundImage { get { return _imgBackground; } set { _imgBackground = value; } }
            public Dictionary<string, ElementInfo> ElementData { get { return _elementData; } set { _elementData = value; } }

            Dictionary<string, string> _dicText;
            Dictionary<string, ReadonlyPlayloop> _dicPlayloop;
            Dictionary<string, Logo> _dicLogo;

            Dictionary<string, TextStyle> _dicGroupTextStyle;
            bool _logo_enabled;

            Image _imgScreenShot;
            Image _imgStaticContent;
            Image _imgBackground;

            /// <summary>
            /// Position and visibility of a Dynamic Playloop or BackgroundMusic element, put back
            /// through SetElementPosition and SetElementVisibility.
            /// </summary>
            public struct ElementInfo
            {
                public Rectangle rect;
                public ElementBaseInfo.Visibility visibility;
            }
            Dictionary<string, ElementInfo> _elementData;
        }

        /// <summary>
        /// Names the theme read from the user content.xml must match to be accepted, so Load needs
        /// it set beforehand; Clone passes the same array reference to the copy.
        /// </summary>
        private string[] _arrayThemeName;

		/// <summary>
		/// After the private constructor has set the path, id and image holders, this deletes and
		/// recreates the cache folder for this UUID so it starts empty; a null or empty path
		/// returns first and touches no folder.
		/// </summary>
		public Presentation(Uri path, Guid id, bool isemptylayout, TemplateSpecialType specialType = TemplateSpecialType.None)
            : this(path, id)
		{
            _isemptylayout = isemptylayout;
            _templateSpecialType = specialType;
            if (string.IsNullOrEmpty(FullPath))
                return;
            DirectoryIO.Delete(CachedImageRootPath.LocalPath);
            Directory.CreateDirectory(CachedImageRootPath.LocalPath);
		}

        /// <summary>
        /// A null path leaves FullPath empty and returns before the UUID and the image holders are
        /// set, which is how ScreenOff is built. Clone uses this constructor directly, so the copy
        /// keeps using the same cache folder without resetting it.
        /// </summary>
        Presentation(Uri path, Guid id)
        {
            if (path != null)
                FullPath = path.LocalPath;
            if (string.IsNullOrEmpty(FullPath))
                return;
            UUID = id;

            // Only the thumbnail holder is given a source path (ThumbnailPath); the static-content
            // and background holders get none, and each holder has a fixed name and image format
            // inside the cache folder.
            _thumbnailUpdated = new FrugalMemoryImage(CachedImageRootPath, "updated", ThumbnailPath, ImageFormat.Jpeg);
            _imgStaticContent = new FrugalMemoryImage(CachedImageRootPath, "static", null, IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT);
            _imgBackgound = new FrugalMemoryImage(CachedImageRootPath, "background", null, IMAGE_FORMAT_SCREENSHOT_BACKGROUND);
        }

        /// <summary>
        /// The null checks matter because ScreenOff never creates its holders; each holder is
        /// disposed and dropped once.
        /// </summary>
        ~Presentation()
        {
            if (_thumbnailUpdated != null)
            {
                _thumbnailUpdated.Dispose();
                _thumbnailUpdated = null;
            }
            if (_imgStaticContent != null)
            {
                _imgStaticContent.Dispose();
                _imgStaticContent = null;
            }
            if (_imgBackgound != null)
            {
                _imgBackgound.Dispose();
                _imgBackgound = null;
            }
        }

		/// <summary>
		/// Creates a copy with the same path and UUID. Content is copied only when this instance is
		/// loaded, and the copy's IsLoaded flag is set last, so none of the setters used below
		/// raise notifications or record changed ids on the copy. An unloaded source gives a copy
		/// holding only the layout flag.
		/// </summary>
		public object Clone()
		{
			Presentation obj = new Presentation(new Uri(FullPath), UUID);
            obj.IsEmptyLayout = IsEmptyLayout;
            if (IsLoaded)
            {
                // The using block disposes the image read from this instance once it has been
                // handed to the copy.
                using (Image img = Thumbnail)
                    obj.UpdateThumbnail(img);
                using (Image img = ImgStaticContent)
                    obj.ImgStaticContent = img;
                using (Image img = BackgoundImage)
                    obj.BackgoundImage = img;

                obj.LEDControlZoneID = LEDControlZoneID;
                obj.LEDBlinkEnable = LEDBlinkEnable;
                obj.LEDBlinkInterval = LEDBlinkInterval;
                obj.IsBGMEnable = IsBGMEnable;
                obj.IsLogoEnabled = IsLogoEnabled;
                obj.ThemeNames = ThemeNames;
                obj.CurrentTheme = CurrentTheme;
                obj.TemplateSpecialType = TemplateSpecialType;
                foreach (var kv in _dicGroupTextStyle)
                {
                    obj.SetTextStyle(kv.Key, kv.Value);
                }
                foreach (var kv in ElementIDs)
                {
                    ElementBaseInfo info;
                    if (GetElementBaseInfo(kv, out info))
                    {
                        obj.AddElement(kv, info);
                        Logo logo;
                        string objtext;
                        // Maps each element type to the step that copies its content; types with
                        // no entry copy only the element info added above. Playloop and
                        // BackgroundMusic copy a clone of the playloop, and Logo and Text are
                        // copied only when a value exists.
                        var action = new Dictionary<ELEMENT_TYPE, Action>() {
                            { ELEMENT_TYPE.Playloop, ()=>{ if (this.GetPlayloop(kv) != null) obj.SetPlayloop(kv, this.GetPlayloop(kv).Clone()); } },
                            { ELEMENT_TYPE.BackgroundMusic,()=>{ if (this.GetPlayloop(kv) != null) obj.SetPlayloop(kv, this.GetPlayloop(kv).Clone()); } },
                            { ELEMENT_TYPE.Logo,()=>{ logo = this.GetLogo(kv); if (logo != null) obj.SetLogo(kv, logo.Item); } },
                            { ELEMENT_TYPE.Text,()=>{ objtext = this.GetText(kv); if (objtext != null) obj.SetText(kv, objtext); } }
                        };
                        if (action.ContainsKey(info.ElementType))
                        {
                            action[info.ElementType]();
                        }
                    }
                }
            }
			obj.IsLoaded = IsLoaded;
			return obj;
		}

		/// <summary>
		/// True only when no registered element is a Text element and the logo is disabled; for
		/// example one Playloop element with the logo off gives true, while adding a Text element
		/// or turning the logo on gives false.
		/// </summary>
		public bool SupportTouch
		{
			get
			{
				bool bHasTextElement = false;
				foreach (var kv in _dicElementBaseInfo)
				{
					if (kv.Value.ElementType == ELEMENT_TYPE.Text)
					{
						bHasTextElement = true;
						break;
					}
				}
				if (bHasTextElement == false)
				{
					if (_logo_enabled == false)
						return true;
				}
				return false;
			}
		}
		
		public Guid UUID
        {
            get { return _id; }
            private set { _id = value; }
        }
        
        public string FullPath
        {
            get { return _filesPath; }
            private set { _filesPath = value; }
        }

		/// <summary>
		/// The last folder name of FullPath, for example "A1" for a FullPath ending in "\\A1";
		/// empty when no path was given.
		/// </summary>
		string ShortPath
		{
			get
			{
				if (string.Empty == FullPath)
					return string.Empty;
				DirectoryInfo di = new DirectoryInfo(FullPath);
				return di.Name;
			}
		}

        /// <summary>
        /// Built fresh on each call as temp path, then "cache_image", then the UUID, so every
        /// instance with the same UUID shares this folder.
        /// </summary>
        Uri CachedImageRootPath { get { return new Uri(Path.Combine(Manager.Settings.GetInstance().TmpPath, STR_CACHE_IMAGE, UUID.ToString())); } }

        /// <summary>
        /// Fixed id under which Load registers the background-music element.
        /// </summary>
        public string BgmID { get { return ID_BGM; } }

        public bool IsLoaded 
        {
            get { return m_Loaded; }
            private set { m_Loaded = value; }
        }

        public IEnumerable<string> ElementIDs { get { return _dicElementBaseInfo.Keys; } }

        /// <summary>
        /// Compares the current state with the baselines. Load and _load_setting set all of them;
        /// Save clears the two change lists and resets the theme, logo and BGM baselines, while the
        /// LED baselines are set only by _load_setting.
        /// </summary>
        public bool IsChanged { get
        {
            return _listContentChangedID.Count > 0 ||
                _listChangedGroup.Count > 0 ||
                _orgTheme != CurrentTheme ||
                _org_logo_enabled !=IsLogoEnabled||
                _org_bgm_enabled != IsBGMEnable ||
                _org_ledControlZoneID != LEDControlZoneID ||
                _org_ledBlinkEnable != LEDBlinkEnable ||
                _org_ledBlinkInterval != LEDBlinkInterval;
        } }

		/// <summary>
		/// Reference comparison with the shared ScreenOff instance.
		/// </summary>
		public bool IsScreenOff { get { return this == ScreenOff; } }


        public override Image Thumbnail
		{
            get
            {
                return _thumbnailUpdated == null ? null : _thumbnailUpdated.Image;
            }
		}

        /// <summary>
        /// A null value clears the image but keeps the last resolution. The notification is raised
        /// only after Load.
        /// </summary>
        public void UpdateThumbnail(Image value)
        {
            _update_frugal_memory_image(ref _thumbnailUpdated, value);

            if (value != null)
                _resolution = value.Size;

            _notify_thumbnail_changed();
        }

		public Image ImgStaticContent
		{
            get { return _imgStaticContent.Image; }
            set { _update_frugal_memory_image(ref _imgStaticContent, value); }
		}

        public Image BackgoundImage
        {
            get { return _imgBackgound.Image; }
            set { _update_frugal_memory_image(ref _imgBackgound, value); }
        }

        /// <summary>
        /// Frugal is the default mode, so by default every newly set image is followed by
        /// DecreaseMemory on its holder.
        /// </summary>
        void _update_frugal_memory_image(ref FrugalMemoryImage fmimage, Image value)
        {
            fmimage.Image = value;
            if (MemoryMode.Frugal == UsingMemoryMode)
            {
                fmimage.DecreaseMemory();
            }
        }

        /// <summary>
        /// The thumbnail, static-content and background paths are rebuilt from FullPath on every
        /// call.
        /// </summary>
        public override Uri ThumbnailPath
        {
            get { return _get_imagepath_thumbnail(FullPath); }
        }

        public Uri ImgStaticContentPath
        {
            get { return _get_imagepath_static_content(FullPath); }
        }

        public Uri ImgBackgroundPath
        {
            get { return _get_imagepath_background(FullPath); }
        }

        /// <summary>
        /// The size is cached after the first non-empty value. With no thumbnail it returns an
        /// empty Size, and the next call reads the thumbnail again.
        /// </summary>
        public Size Resolution
        {
            get
            {
                if (_resolution.IsEmpty)
                {
                    using (Image img = Thumbnail)
                        _resolution = img == null ? new Size() : Thumbnail.Size;
                }
                return _resolution;
            }
        }

		public int PixelWidth { get { return Resolution.Width; } }
		public int PixelHeight { get { return Resolution.Height; } }

        /// <summary>
        /// Like the other LED, logo and BGM setters, an equal value does nothing, and a real change
        /// raises Notify(null) only once loaded; IsChanged compares against the stored baseline.
        /// </summary>
        public string LEDControlZoneID
		{
            get { return _ledControlZoneID; }
			set
			{
                if (_ledControlZoneID != value)
				{
                    _ledControlZoneID = value;
                    if (m_Loaded)
                        Notify(null);
				}
			}
		}

		public bool LEDBlinkEnable
		{
			get { return _ledBlinkEnable; }
			set
			{
				if (_ledBlinkEnable != value)
				{
					_ledBlinkEnable = value;
					if (m_Loaded)
						Notify(null);
				}
			}
		}

		public double LEDBlinkInterval
		{
			get { return _ledBlinkInterval; }
			set
			{
				if (_ledBlinkInterval != value)
				{
					_ledBlinkInterval = value;
					if (m_Loaded)
						Notify(null);
				}
			}
		}

		public bool IsLogoEnabled
		{
			get { return _logo_enabled; }
			set
			{
				if (_logo_enabled != value)
				{
					_logo_enabled = value;
					if (m_Loaded)
						Notify(null);
				}
			}
		}

		public bool IsBGMEnable
		{
			get { return _bgm_enabled; }
			set 
			{
				if (_bgm_enabled != value)
				{
					_bgm_enabled = value;
					if (m_Loaded)
						Notify(null);
				}
			}
		}

		public bool IsEmptyLayout { get { return _isemptylayout; } private set { _isemptylayout = value; } }

		public TemplateSpecialType TemplateSpecialType
		{
			get { return _templateSpecialType; }
            set { _templateSpecialType = value; }
		}

        /// <summary>
        /// Returns false and a default info for an id that was never registered.
        /// </summary>
        public bool GetElementBaseInfo(string id, out ElementBaseInfo info) { 
            return _dicElementBaseInfo.TryGetValue(id, out info);
        }

		/// <summary>
		/// Unregistered ids give ELEMENT_TYPE.Unknown instead of failing.
		/// </summary>
		public ELEMENT_TYPE GetElementType(string id)
		{
			ElementBaseInfo info;
			if (GetElementBaseInfo(id, out info)) {
				return info.ElementType;
			}
			return ELEMENT_TYPE.Unknown;
		}

		/// <summary>
		/// Captures the content of every element, the group text styles, the theme and current
		/// images. Before Load, the memento is empty, and restoring it only resets IsLogoEnabled
		/// to false.
		/// </summary>
		public IMemento<Presentation> CreateMemento()
		{
			PresentationMemento m = new PresentationMemento();
			if (IsLoaded)
			{
                // A null theme is not stored, and SetMemento treats an empty theme as
                // "leave as is".
                if (CurrentTheme != null)
                    m.Theme = CurrentTheme;

                m.IsLogoEnabled = IsLogoEnabled;

				// New dictionaries each time, so the snapshot does not share collections with the
				// live state.
				Dictionary<string, string> dicText = new Dictionary<string, string>();
				Dictionary<string, TextStyle> dicTextStyle = new Dictionary<string, TextStyle>();
                Dictionary<string, ReadonlyPlayloop> dicPlayloop = new Dictionary<string, ReadonlyPlayloop>();
                Dictionary<string, Logo> dicLogo = new Dictionary<string, Logo>();
                Dictionary<string, PresentationMemento.ElementInfo> dicElementInfo = new Dictionary<string, PresentationMemento.ElementInfo>();

				foreach (var id in _dicElementBaseInfo.Keys)
				{
					ElementBaseInfo info;
					if (_dicElementBaseInfo.TryGetValue(id, out info))
					{
                        string str;

                        // Element types without an entry, such as Unknown, add nothing to the
                        // snapshot. Text is stored only when user text exists, position data only
                        // for Dynamic playloop and background-music elements, and a logo as a
                        // clone.
                        var action = new Dictionary<ELEMENT_TYPE, Action>() {
                            { ELEMENT_TYPE.Text,()=>{ 
                                if (_dicUserText.TryGetValue(id, out str)) dicText[id] = str; }},
                            { ELEMENT_TYPE.Playloop,()=>{
                                // Stores a read-only wrapper of a copy, so later edits of the live
                                // playloop do not reach the snapshot. SetMemento clones it again.
                                // An element with no playloop is left out.
                                var playloop = GetPlayloop(id);
                                if (playloop != null)
                                    dicPlayloop[id] = new ReadonlyPlayloop(playloop.Clone());
                                if (info.PositionType == ElementBaseInfo.POSITION_TYPE.Dynamic)
                                {
                                    dicElementInfo[id] = new PresentationMemento.ElementInfo() { rect = info.Rect, visibility = info.Display };
                                } } },
                            { ELEMENT_TYPE.BackgroundMusic,()=>{
                                var playloop = GetPlayloop(id);
                                if (playloop != null)
                                    dicPlayloop[id] = new ReadonlyPlayloop(playloop.Clone());
                                if (info.PositionType == ElementBaseInfo.POSITION_TYPE.Dynamic)
                                {
                                    dicElementInfo[id] = new PresentationMemento.ElementInfo() { rect = info.Rect, visibility = info.Display };
                                }
                            } },
                            {ELEMENT_TYPE.Logo,()=>{ Logo lg = GetLogo(id); if (lg != null) dicLogo[id] = lg.Clone(); }}
                        };
                        if (action.ContainsKey(info.ElementType))
                        {
                            action[info.ElementType]();
                        }
					}
				}

				// Group styles are copied key by key into a separate dictionary; a group removed
				// in between is skipped through TryGetValue.
				foreach (var groupname in _dicGroupTextStyle.Keys)
				{
					TextStyle tstyleResult;
					if (_dicGroupTextStyle.TryGetValue(groupname, out tstyleResult))
					{
						dicTextStyle[groupname] = tstyleResult;
					}
				}

				// Empty collections are left null in the memento, so SetMemento skips them.
				if (dicText.Count > 0)
                    m.Text = dicText;
                if (dicPlayloop.Count > 0)
                    m.Playloop = dicPlayloop;
                if (dicLogo.Count > 0)
                    m.Logo = dicLogo;
				if (dicTextStyle.Count > 0)
                    m.GroupTextStyle = dicTextStyle;
                if (dicElementInfo.Count > 0)
                    m.ElementData = dicElementInfo;

                // Each image is read, cloned into the memento and then disposed by the using
                // block; a missing image leaves the memento field null.
                using (Image img = Thumbnail)
                    if (img != null)
                        m.ScreenShot = (Image)img.Clone();
                using (Image img = ImgStaticContent)
                    if (img != null)
                        m.StaticContentScreenShot = (Image)img.Clone();
                using (Image img = BackgoundImage)
                    if (img != null)
                        m.BackgoundImage = (Image)img.Clone();
			}
			return m;
		}

		/// <summary>
		/// Mementos of any other type are ignored. Restoring goes through the public setters, so
		/// once loaded each change raises its notification and is recorded for Save. The snapshot
		/// only adds or overwrites values; ids not in it keep their current content.
		/// </summary>
		public void SetMemento(IMemento<Presentation> memento)
		{
            if (memento is PresentationMemento)
            {
                PresentationMemento m = memento as PresentationMemento;

                // Theme stays empty when the memento recorded no theme.
                if (m.Theme != string.Empty)
                    CurrentTheme = m.Theme;
                IsLogoEnabled = m.IsLogoEnabled;
                if (m.Text != null)
                    foreach (var kv in m.Text)
                        SetText(kv.Key, kv.Value);
                if (m.Playloop != null)
                    foreach (var kv in m.Playloop)
                        SetPlayloop(kv.Key, kv.Value.Clone());
                // SetLogo only fills ids that already have a logo slot, so logos for ids with no
                // slot are dropped here.
                if (m.Logo != null)
                    foreach (var kv in m.Logo)
                        SetLogo(kv.Key, kv.Value.Clone().Item);
                if (m.GroupTextStyle != null)
                    foreach (var kv in m.GroupTextStyle)
                        SetTextStyle(kv.Key, kv.Value);
                // Rectangle.Empty positions are ignored by SetElementPosition, so such an entry
                // only restores visibility.
                if (m.ElementData != null)
                    foreach (var kv in m.ElementData)
                    {
                        SetElementPosition(kv.Key, kv.Value.rect);
                        SetElementVisibility(kv.Key, kv.Value.visibility);
                    }
				// A null image in the snapshot leaves the current image as it is.
				if (m.ScreenShot != null) UpdateThumbnail(m.ScreenShot);
                if (m.StaticContentScreenShot != null) ImgStaticContent = m.StaticContentScreenShot;
                if (m.BackgoundImage != null) BackgoundImage = m.BackgoundImage;
            }
		}

        /// <summary>
        /// Normal keeps the three screenshots loaded in memory; Frugal calls DecreaseMemory after
        /// each change.
        /// </summary>
        public enum MemoryMode
        {
            Normal = 0,
            Frugal
        }
        MemoryMode _memMode = MemoryMode.Frugal;
        /// <summary>
        /// Setting the current mode again returns early. A change applies the new mode to all three
        /// holders at once, and later image sets keep following it through
        /// _update_frugal_memory_image.
        /// </summary>
        public MemoryMode UsingMemoryMode
        {
            get { return _memMode; }
            set
            {
                if (value == _memMode)
                    return;

                _memMode = value;
                switch (UsingMemoryMode)
                {
                    case MemoryMode.Normal:
                        _thumbnailUpdated.LoadToMemory();
                        _imgStaticContent.LoadToMemory();
                        _imgBackgound.LoadToMemory();
                        break;
                    case MemoryMode.Frugal:
                        _thumbnailUpdated.DecreaseMemory();
                        _imgStaticContent.DecreaseMemory();
                        _imgBackgound.DecreaseMemory();
                        break;
                }
            }
        }

        /// <summary>
        /// ScreenOff is left alone. Otherwise the three images are set to null through the same
        /// paths as a normal update; the cached resolution is kept.
        /// </summary>
        public override void ReleaseCache()
        {
            if (IsScreenOff)
                return;

            UpdateThumbnail(null);
            ImgStaticContent = null;
            BackgoundImage = null;
        }

        /// <summary>
        /// Stores the given instance without copying it and replaces any playloop already under the
        /// id; the change is recorded and notified only after Load.
        /// </summary>
        public void SetPlayloop(string id, Playloop playloop)
        {
            _dicPlayloop[id] = playloop;
            _notify_element_content_changed(id);
        }

        /// <summary>
        /// Returns a read-only wrapper around the live playloop, or null for an unknown id; callers
        /// that need an editable copy call Clone on it, as Clone, CreateMemento and _save_user_data
        /// do.
        /// </summary>
        public ReadonlyPlayloop GetPlayloop(string id)
        {
            Playloop playloop = null;
            if (_dicPlayloop.TryGetValue(id, out playloop))
                return new ReadonlyPlayloop(playloop);
            return null;
        }

        /// <summary>
        /// Returns false for an unknown id, a null item or an index at or past the item count;
        /// otherwise the item at that index is replaced in the live playloop and the element is
        /// marked changed.
        /// </summary>
        public bool SetPlayloopItem(string id, int index, Playitem item)
        {
            Playloop playloop = null;
            if (!_dicPlayloop.TryGetValue(id, out playloop))
                return false;
            if (item == null)
                return false;
            if (index >= playloop.Items.Count)
                return false;

            playloop.Items[index] = item;
            _notify_element_content_changed(id);
            return true;
        }

        /// <summary>
        /// The item is returned as a clone, so changes to it do not reach the playloop; it is null
        /// whenever the result is false.
        /// </summary>
        public bool GetPlayloopItem(out Playitem item, string id, int index)
        {
            item = null;
            Playloop playloop = null;
            if (!_dicPlayloop.TryGetValue(id, out playloop))
                return false;
            if (index >= playloop.Items.Count)
                return false;

            item = playloop.Items[index].Clone();

            return true;
        }

        /// <summary>
        /// Appends to the live playloop; false for an unknown id or a null item.
        /// </summary>
        public bool AddPlayloopItem(string id, Playitem item)
        {
            Playloop playloop = null;
            if (!_dicPlayloop.TryGetValue(id, out playloop))
                return false;
            if (item == null)
                return false;
            
            playloop.Items.Add(item);
            _notify_element_content_changed(id);
            return true;
        }

        /// <summary>
        /// Null when no user text was ever set for the id, which is different from an empty string.
        /// </summary>
        public string GetText(string id)
        {
            string text;
            if (_dicUserText.TryGetValue(id, out text))
                return text;
            return null;
        }

        /// <summary>
        /// Nothing happens when the stored text already equals the input; a new id or a different
        /// text is stored and then marked changed.
        /// </summary>
        public void SetText(string id, string inputText)
        {
            bool isChanged = false;
            string strResult;
            if (_dicUserText.TryGetValue(id, out strResult))
            {
                if (strResult != inputText)
                {
                    _dicUserText[id] = inputText;
                    isChanged = true;
                }
            }
            else
            {
                _dicUserText.TryAdd(id, inputText);
                isChanged = true;
            }

            if (isChanged)
                _notify_element_content_changed(id);
        }

        public bool GetTextStyle(string groupname, out  TextStyle tstyle)
        {
            return _dicGroupTextStyle.TryGetValue(groupname, out tstyle);
        }

        /// <summary>
        /// When the stored style compares equal with == the call returns without notifying;
        /// otherwise the style is added or replaced and the group is marked changed.
        /// </summary>
        public void SetTextStyle(string groupname, TextStyle tstyle)
        {
            TextStyle originalStyle;
            if (_dicGroupTextStyle.TryGetValue(groupname, out originalStyle))
            {
                if (originalStyle == tstyle)
                    return;
            }
            _dicGroupTextStyle.AddOrUpdate(groupname, tstyle,
                (string key, TextStyle oldValue) => { return oldValue = tstyle; });
            _notify_group_changed(groupname);
        }

		/// <summary>
		/// Only a style that was actually removed is marked changed, and _write_userdata_xml then
		/// removes that group's node.
		/// </summary>
		public void ClearTextStyle(string groupname)
        {
            TextStyle style;
            if (_dicGroupTextStyle.TryRemove(groupname, out style))
            {
                _notify_group_changed(groupname);
            }
        }

		/// <summary>
		/// Counts logo slots, which Load creates for every Logo element even when the XML has no
		/// usable logo.
		/// </summary>
		public bool HasLogoElement()
        {
            return _dicLogo.Count > 0;
        }

		/// <summary>
		/// Only replaces the Item of an existing slot; false for a null item or an id without a
		/// slot.
		/// </summary>
		public bool SetLogo(string id, ImagePlayitem item)
		{
			if (item == null)
				return false;

			if (!_dicLogo.ContainsKey(id))
				return false;

			_dicLogo[id].Item = item;
            _notify_element_content_changed(id);
            return true;
		}

        /// <summary>
        /// Replaces the slot with a new, empty Logo so the id stays a logo slot.
        /// </summary>
        void _clear_logo(string id)
        {
            if (_dicLogo.ContainsKey(id))
            {
                _dicLogo[id] = new Logo();
                _notify_element_content_changed(id);
            }
        }

        /// <returns>
        /// return null if invalid id.
        /// </returns>
        public Logo GetLogo(string id)
        {
            Logo logo = null;
            if (_dicLogo.TryGetValue(id, out logo))
                return logo;
            return null;
        }

        /// <summary>
        /// The first registration of an id wins; a duplicate returns false and notifies nothing.
        /// Before Load no notification is raised either.
        /// </summary>
        public bool AddElement(string id, ElementBaseInfo info)
        {
            bool result = _add_element(id, info);
            if (result)
                _notify_element_content_changed(id);
            return result;
        }

        bool _add_element(string id, ElementBaseInfo info)
        {
            return _dicElementBaseInfo.TryAdd(id, info);
        }

        /// <summary>
        /// Unknown ids and unchanged visibility do nothing.
        /// </summary>
        public void SetElementVisibility(string id, ElementBaseInfo.Visibility display)
        {
            if (!_dicElementBaseInfo.ContainsKey(id))
                return;
            if (_dicElementBaseInfo[id].Display != display)
            {
                _dicElementBaseInfo[id].Display = display;
                _notify_element_content_changed(id);
            }
        }

		/// <summary>
		/// Rectangle.Empty and an unchanged rectangle are ignored. Fix elements take the new
		/// rectangle without being marked changed, so only Dynamic positions end up in the saved
		/// XML.
		/// </summary>
		public void SetElementPosition(string id, Rectangle rect)
		{
			ElementBaseInfo info;
            if (GetElementBaseInfo(id, out info))
                if (info.Rect != rect && rect != Rectangle.Empty)
                {
                    info.Rect = rect;
                    if (ElementBaseInfo.POSITION_TYPE.Dynamic == info.PositionType)
                    {
                        _notify_element_content_changed(id);
                    }
                }
        }

        public string[] ThemeNames
        {
            get { return _arrayThemeName; }
            set { _arrayThemeName = value; }
        }

        /// <summary>
        /// The first value assigned while the baseline is empty becomes the baseline; for example
        /// setting "Blue" on a fresh instance sets both the theme and the baseline to "Blue", and
        /// IsChanged stays false.
        /// </summary>
        public string CurrentTheme
        {
            get { 
                return _strCurrentTheme; 
            } 
            set
            {
                if (_strCurrentTheme != value)
                {
                    _strCurrentTheme = value;
                    if (m_Loaded)
                        Notify(null);
                }

                if (_orgTheme == string.Empty)
                    _orgTheme = value;
            }
        }

        // public function
        //
        public bool Load()
        {
            m_Loaded = false;
            if (_dicElementBaseInfo.Count <= 0)
                return false;

            // The order matters: the background-music element must exist before element content is
            // loaded; user data sets _xmldocUserdata, which the content and setting steps read
            // before falling back to the default content.xml.
            _add_bgm_element();
            _load_user_data();
            _load_element_content();
            _load_setting();

            m_Loaded = true;

            _listContentChangedID.Clear();
            _listChangedGroup.Clear();

            return true;
        }

        /// <summary>
        /// Returns false when no element is registered. Unsaved changes are written by four
        /// parallel tasks, each to its own target; if any of them fails, WaitAll throws, the tasks
        /// are still disposed, and the exception leaves the change lists and baselines as they are.
        /// With no changes it only resets them and returns true.
        /// </summary>
        public bool Save()
        {
            if (_dicElementBaseInfo.Count <= 0)
                return false;
            if (IsChanged) 
            {
                Task[] arrayTask = new Task[]{
                    Task.Factory.StartNew(()=>{ _save_user_data(FullPath); }),
                    Task.Factory.StartNew(()=>{ _save_image_thumbnail(FullPath); }),
                    Task.Factory.StartNew(()=>{ _save_image_static_content(FullPath); }),
                    Task.Factory.StartNew(()=>{ _save_image_background(FullPath); })
                };
                try { 
                    Task.WaitAll(arrayTask);
                } finally { 
                    foreach (var t in arrayTask)
                        t.Dispose();
                }
            }

            _listContentChangedID.Clear();
            _listChangedGroup.Clear();
            _orgTheme = CurrentTheme;
            _org_logo_enabled = IsLogoEnabled;
            _org_bgm_enabled = IsBGMEnable;
            return true;
        }

        /// <summary>
        /// ScreenOff and a target equal to the current path return existing instances. Otherwise
        /// the folder is copied and unsaved changes are written into the copy, while this instance
        /// keeps them as unsaved. The result is an unloaded instance with the new id, a freshly
        /// reset cache folder and TemplateSpecialType.None; its elements must be registered and
        /// loaded again.
        /// </summary>
        public Presentation Duplicate(Uri newpath, Guid newid)
        {
            if (IsScreenOff)
                return ScreenOff;

            Uri oldpath = new Uri(FullPath);
            if (newpath.Equals(oldpath))
                return this;

            string strDestDir = newpath.LocalPath;

            DirectoryIO.Copy(oldpath.LocalPath, strDestDir, true);

            if (IsChanged)
            { 
                _save_user_data(strDestDir);
                _save_image_thumbnail(strDestDir);
				_save_image_static_content(strDestDir);
                _save_image_background(strDestDir);
            }
            return new Presentation(newpath, newid, IsEmptyLayout, TemplateSpecialType.None);
        }

        /// <summary>
        /// Finds local files that no playloop item or logo can reach and drops what refers to them.
        /// Items with an empty path are dropped without a path being reported; missing files are
        /// both dropped and returned, each Uri once.
        /// </summary>
        public IEnumerable<Uri> RemoveInvalidFile()
        {
            HashSet<Uri> fileSet = new HashSet<Uri>();
            foreach (var kv in _dicPlayloop)
            {
                Playloop playloop = kv.Value;
                List<Playitem> invalidPlayitems = new List<Playitem>();
                foreach (var item in playloop.Items)
                {
                    if (item is FilePlayitem)
                    {
                        FilePlayitem fileitem = item as FilePlayitem;
                        if (fileitem.IsLocalFile)
                        {
                            Uri fullpath = _get_fullpath(fileitem.FilePath);
                            if (null == fullpath)
                            {
                                invalidPlayitems.Add(item);
                                continue;
                            }
                            if (!File.Exists(fullpath.LocalPath))
                            {
                                invalidPlayitems.Add(item);
                                fileSet.Add(fullpath);
                                continue;
                            }
                        }
                    }
                }
                if (invalidPlayitems.Count  > 0)
                {
                    // The playloop is rebuilt from the remaining items and stored with
                    // SetPlayloop, so the element is marked changed and saved later.
                    Playloop newplayloop = new Playloop();
                    newplayloop.Items.AddRange(playloop.Items.Where(item => !invalidPlayitems.Contains(item)));
                    SetPlayloop(kv.Key, newplayloop);
                }
            }

            foreach (var kv in _dicLogo)
            {
                Logo logo = kv.Value;
                if (logo != null)
                {
                    ImagePlayitem item = logo.Item;
                    if (item.IsLocalFile)
                    {
                        Uri fullpath = _get_fullpath(item.FilePath);
                        // A logo with an empty path or a missing file is emptied; only a
                        // resolvable path is reported.
                        if (null == fullpath || !File.Exists(fullpath.LocalPath))
                        {
                            _clear_logo(kv.Key);
                            if (fullpath != null)
                                fileSet.Add(fullpath);
                        }
                    }
                }
            }

            return fileSet;
        }

        /// <summary>
        /// Refreshes the modify time and MD5 of every file item. Each item whose content changed
        /// marks its element as changed, and the result lists each changed file once.
        /// </summary>
        public IEnumerable<Uri> UpdateFileModifyTime()
        {
            List<Uri> updatedFiles = new List<Uri>();

            foreach (var kv in _dicPlayloop)
            {
                foreach (var item in kv.Value.Items)
                {
                    if (_update_fileitem_modify_time(ref updatedFiles, item as FilePlayitem))
                        _notify_element_content_changed(kv.Key);
                }
            }

            foreach (var kv in _dicLogo)
            {
                Logo logo = kv.Value;
                if (logo != null && _update_fileitem_modify_time(ref updatedFiles, logo.Item))
                    _notify_element_content_changed(kv.Key);
            }

            return updatedFiles.Distinct();
        }

        /// <summary>
        /// For a local item with an existing file, a first MD5 is stored without counting as a
        /// change, and a later differing MD5 (compared case-insensitively) counts as one. For a
        /// remote item the modify time is reset, and the MD5 of the locally cached copy is stored
        /// and compared with the MD5 the cache recorded.
        /// </summary>
        bool _update_fileitem_modify_time(ref List<Uri> updatedFiles, FilePlayitem item)
        {
            if (item == null)
                return false;
            Uri fullpath = _get_fullpath(item.FilePath);
            if (item.IsLocalFile)
            {
                if (fullpath != null && File.Exists(fullpath.LocalPath))
                {
                    string strNewMD5 = CommonAPIs.GetMD5(fullpath.LocalPath);
                    DateTime dtModifyTime = File.GetLastWriteTime(fullpath.LocalPath);
                    item.FileModifyTime = dtModifyTime;
                    if (string.IsNullOrEmpty(item.FileMD5))
                        item.FileMD5 = strNewMD5;
                    else if (!item.FileMD5.Equals(strNewMD5, StringComparison.InvariantCultureIgnoreCase))
                    {
                        item.FileMD5 = strNewMD5;
                        updatedFiles.Add(fullpath);
                        return true;
                    }
                }
            }
            else
            {
                item.FileModifyTime = DateTime.MinValue;
                UrlCacheFileInfo info = ResourcePool.GetInstance().GetCloudServerUrlCacheFile(fullpath);
                if (info != null)
                {
                    string fileMD5 = CommonAPIs.GetMD5(info.LocalFilePath);
                    item.FileMD5 = fileMD5;
                    if (!string.Equals(info.MD5, fileMD5, StringComparison.InvariantCultureIgnoreCase))
                    {
                        updatedFiles.Add(fullpath);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// TryAdd keeps the first background-music element if Load runs more than once; its Fix
        /// position and empty rectangle keep it out of position handling.
        /// </summary>
        void _add_bgm_element()
        {
            _add_element(ID_BGM, new ElementBaseInfo()
            {
                GroupName = ID_BGM,
                ZIndex = 0,
                ElementType = ELEMENT_TYPE.BackgroundMusic,
                ContentFilter = CONTENT_FILTER.None,
                PositionType = ElementBaseInfo.POSITION_TYPE.Fix,
                Rect = Rectangle.Empty
            });
        }

        /// <summary>
        /// Reads UserResource/content.xml and keeps the document in _xmldocUserdata for the later
        /// load steps and for Save. A missing file or a missing root/data node leaves it null and
        /// loads nothing from it.
        /// </summary>
        void _load_user_data()
		{
            string contentxmlPath = Path.Combine(FullPath, STR_USER_RESOURCE, STR_CONTENT_XML);
            _xmldocUserdata = null;

            if (!File.Exists(contentxmlPath))
                return;
            
            _xmldocUserdata = new XmlDocument();
            _xmldocUserdata.Load(contentxmlPath);
			XmlNode root = _xmldocUserdata.SelectSingleNode("root/data");
			if (root == null)
			{
				_xmldocUserdata = null;
				return;
			}

			// A theme is taken only when ThemeNames contains it exactly; otherwise the node is
			// removed from the in-memory document, which Save later writes back for this folder,
			// and the theme is cleared.
			XmlNode themenode = root.SelectSingleNode("theme");
            if (themenode != null)
            {
                string strTheme = themenode.InnerText;
                if (this.ThemeNames != null)
                {
                    if (Array.FindIndex(this.ThemeNames, (s => s.Equals(strTheme))) >= 0)
                    {
                        CurrentTheme = strTheme;
                        // Setting the baseline here keeps a loaded theme from counting as a
                        // change.
                        _orgTheme = strTheme;
                    }
                    else
                    {
                        root.RemoveChild(themenode);
                        CurrentTheme = string.Empty;
                    }
                }
                else
                {
                    root.RemoveChild(themenode);
                    CurrentTheme = string.Empty;
                }
            }

            foreach (XmlNode node in root.SelectNodes("node[@id]"))
            {
                // The [@id] filter in the query guarantees the attribute exists; ids of
                // unregistered elements are skipped.
                string id = node.Attributes["id"].Value;
                if (!string.IsNullOrEmpty(id))
				{
					ElementBaseInfo info;
                    if (!_dicElementBaseInfo.TryGetValue(id, out info))
						continue;

					switch (info.ElementType)
					{
						case ELEMENT_TYPE.Text:
							{
								// Every content child is applied in order, so with several of them
								// the last one decides the text.
								for (int i = 0; i < node.ChildNodes.Count; ++i)
								{
									if ("content" == node.ChildNodes[i].Name)
									{
										SetText(id, node.ChildNodes[i].InnerText);
									}
								}
							}
							break;
						default:
							break;
					}
                }
            }

			// Saved positions apply only to elements whose template position is Dynamic; entries
			// for other elements are ignored.
			foreach (XmlNode node in root.SelectNodes("elementinfo[@id]"))
			{
				string id = node.Attributes["id"].Value;
                if (!string.IsNullOrEmpty(id))
                {
                    ElementBaseInfo info;
                    if (_dicElementBaseInfo.TryGetValue(id, out info))
                    {
                        if (ElementBaseInfo.POSITION_TYPE.Dynamic == info.PositionType)
                        {
                            ElementBaseInfo destObj = GenericSerializer.Deserialize<ElementBaseInfo>(node.InnerXml);
                            if (destObj != null)
                            {
                                SetElementPosition(id, destObj.Rect);
                                SetElementVisibility(id, destObj.Display);
                            }
                        }
                    }
                }
			}

            foreach (XmlNode node in root.SelectNodes("group[@name]"))
            {
                string groupName = node.Attributes["name"].Value;
                if (!string.IsNullOrEmpty(groupName))
                {
                    TextStyle destObj = GenericSerializer.Deserialize<TextStyle>(node.InnerXml);
                    if (destObj != null)
                    {
                        SetTextStyle(groupName, destObj);
                    }
                }
            }
 		}
        /// <summary>
        /// Prefers the user document and falls back to the default content.xml. The bgm node is
        /// read only when a logo node exists, and Lightbar only when bgm exists. A parse error,
        /// such as an "enabled" value other than True or False, ends in the catch, which disables
        /// logo and BGM but keeps values read before it.
        /// </summary>
        void _load_setting()
        {
            XmlDocument contentXmlDoc = _getXmldocDefaultContent();

            XmlNode root = null;
            try
            {
                if (_xmldocUserdata != null)
                    root = _xmldocUserdata.SelectSingleNode("root/data");

                if (root == null)
                {
                    if (contentXmlDoc != null)
                        root = contentXmlDoc.SelectSingleNode("root/data");
                }
                if (root != null)
                {
                    XmlNode logonode = root.SelectSingleNode("logo[@enabled]");
                    if (logonode != null)
                    {
                        _org_logo_enabled = Convert.ToBoolean(logonode.Attributes["enabled"].Value);
                        _logo_enabled = _org_logo_enabled;

                        XmlNode bgmnode = root.SelectSingleNode("bgm[@enabled]");
                        if (bgmnode != null)
                        {
                            _org_bgm_enabled = Convert.ToBoolean(bgmnode.Attributes["enabled"].Value);
                            _bgm_enabled = _org_bgm_enabled;
                            XmlNode lightnode = root.SelectSingleNode("Lightbar");
                            if (lightnode != null)
                            {
                                if (lightnode.Attributes["zoneID"] != null)
                                    _ledControlZoneID = _org_ledControlZoneID = lightnode.Attributes["zoneID"].Value;      
                                if (lightnode.Attributes["blink"] != null)
                                    _ledBlinkEnable = _org_ledBlinkEnable = Convert.ToBoolean(lightnode.Attributes["blink"].Value);  
                                if (lightnode.Attributes["blinkInterval"] != null)
                                    _ledBlinkInterval = _org_ledBlinkInterval = Convert.ToDouble(lightnode.Attributes["blinkInterval"].Value); 
                            }
                        }
                    }
                    else
                    {
                        _logo_enabled = false;
                        _bgm_enabled = false;

                    }
                }
                else
                {
                    _logo_enabled = false;
                    _bgm_enabled = false;
                }
            }
            catch
            {
                _logo_enabled = false;
                _bgm_enabled = false;
            }
        }

        /// <summary>
        /// Null when the folder has no default content.xml or it cannot be parsed.
        /// </summary>
        XmlDocument _getXmldocDefaultContent()
        {
            string contentFilePath = Path.Combine(FullPath, STR_CONTENT_XML);
            XmlDocument contentXmlDoc = null;
            if (File.Exists(contentFilePath))
            { 
                contentXmlDoc = new XmlDocument();
                try
                {
                    contentXmlDoc.Load(contentFilePath);
                }
                catch
                {
                    contentXmlDoc = null;
                }
            }
            return contentXmlDoc;
        }

		/// <summary>
		/// Looks up the node for the id, first in the user document and then in the default
		/// content.xml, and returns the inner XML of the first match. Any exception during the
		/// lookup gives false.
		/// </summary>
		bool _tryGetXmlToserialize(string id, ref string xmlToserialize)
		{
			XmlDocument contentXmlDoc = _getXmldocDefaultContent();
			XmlNodeList nodelist = null;
			string path = "root/data/node[@id='" + id + "']";
			try
			{
				if (_xmldocUserdata != null)
				{
					nodelist = _xmldocUserdata.SelectNodes(path);
				}

				if (nodelist == null || nodelist.Count == 0)
				{
					if (contentXmlDoc != null)
					{
						nodelist = contentXmlDoc.SelectNodes(path);
					}
				}
				if (nodelist == null || nodelist.Count <= 0)
					return false;
				xmlToserialize = nodelist[0].InnerXml;
				return true;
			}catch
			{
				return false;
			}
		}

		/// <summary>
		/// Deserializes the playloop and makes each file path absolute against the template folder:
		/// a local file becomes a local path and anything else an absolute URI; every item is then
		/// preprocessed. A failed lookup or parse stores an empty playloop, so the id has an entry
		/// after Load.
		/// </summary>
		void _getPlayloopFromXml(string id)
		{
			string xml = string.Empty;
			Playloop playloop = null;
			if (_tryGetXmlToserialize(id, ref xml))
			{
				try
				{
					playloop = GenericSerializer.Deserialize<Playloop>(xml);
					if (playloop != null)
					{
						foreach (var o in playloop.Items)
						{
							if (o is FilePlayitem)
							{
								FilePlayitem pic = (FilePlayitem)o;
								Uri fullpath = _get_fullpath(pic.FilePath);
								if (fullpath != null)
									pic.FilePath = pic.IsLocalFile ? fullpath.LocalPath : fullpath.AbsoluteUri;
							}
							o.Preprocess();
						}
					}
				}
				catch 
				{
					playloop = null;
				}
			}
			if (playloop == null)
                playloop = new Playloop();

            _dicPlayloop.AddOrUpdate(id, playloop, (string key, Playloop oldValue) => { return oldValue = playloop; });
        }

        /// <summary>
        /// The loop runs once and only serves as a block to break out of. A null logo or a null
        /// item ends as an empty Logo. An item whose runtime type is not exactly ImagePlayitem is
        /// kept but its path is not resolved. Every call ends with an entry for the id.
        /// </summary>
        void _getLogoFromXml(string id)
        {
            string xml = string.Empty;
			Logo logo = null;
			while (true)
			{
				if(!_tryGetXmlToserialize(id, ref xml))
					break;
				try
				{
					logo = GenericSerializer.Deserialize<Logo>(xml);
					if (logo == null)
					{
						logo = null;
						break;
					}

					if (logo.Item == null)
					{
						logo = null;
						break;
					}
					if (!logo.Item.GetType().Equals(typeof(ImagePlayitem)))
					{
						break;
					}
					ImagePlayitem pic = logo.Item;
					Uri fullpath = _get_fullpath(pic.FilePath);
					if (fullpath != null)
						pic.FilePath = fullpath.IsFile ? fullpath.LocalPath : fullpath.AbsoluteUri;
				}
				catch
				{
					logo = null;
				}
				break;
			}
			if(logo == null)
				logo = new Logo();
			_dicLogo.AddOrUpdate(id, logo, (string key, Logo oldValue) => { return oldValue = logo; });
        }

        /// <summary>
        /// Text elements are not handled here because _load_user_data already read their content.
        /// </summary>
        void _load_element_content()
        {
            foreach (var kv in _dicElementBaseInfo)
            {
                switch (kv.Value.ElementType)
                {
                    case ELEMENT_TYPE.Playloop:
                        _getPlayloopFromXml(kv.Key);
                        break;
                    case ELEMENT_TYPE.BackgroundMusic:
                        _getPlayloopFromXml(kv.Key);
                        break;
                    case ELEMENT_TYPE.Logo:
                        _getLogoFromXml(kv.Key);
                        break;
                }
            }
        }

        /// <summary>
        /// Collects the files in UserResource/img and UserResource/backup as unused, then walks the
        /// elements, marks the files they reference as used and copies outside images into
        /// UserResource/img. Unused files and the cropped folder are then deleted. Errors in this
        /// phase are swallowed, and the XML is written in every case.
        /// </summary>
        void _save_user_data(string root)
        {
            string userResourceDir = Path.Combine(root, STR_USER_RESOURCE, STR_IMAGE); 
            string userbackupDir = Path.Combine(root, STR_USER_RESOURCE, "backup");
            string destImgDir = Path.Combine(root, STR_USER_RESOURCE, STR_IMAGE, STR_CROPPED);
            Dictionary<string, bool> dicUsedFiles = new Dictionary<string, bool>();

            if (!Directory.Exists(userResourceDir))
                Directory.CreateDirectory(userResourceDir);


            DirectoryInfo imgdir = new DirectoryInfo(userResourceDir);
            foreach (FileInfo fileinfo in imgdir.GetFiles())
            {
                dicUsedFiles[fileinfo.FullName] = false;
            }
            if (Directory.Exists(userbackupDir))
            {
                DirectoryInfo backupdir = new DirectoryInfo(userbackupDir);
                foreach (FileInfo fileinfo in backupdir.GetFiles())
                {
                    dicUsedFiles[fileinfo.FullName] = false;
                }
            }

            Dictionary<string, Playloop> dicChangedPlayloop = new Dictionary<string, Playloop>();
            Dictionary<string, Logo> dicChangedLogo = new Dictionary<string, Logo>();

            try
            {
                // copy file and update full path to relative path
                foreach (var kv in _dicElementBaseInfo)
                {
                    string id = kv.Key;
                    switch (kv.Value.ElementType)
                    {
                        case ELEMENT_TYPE.Playloop:
                            {
                                // GetPlayloop returns null for an id with no loaded playloop, and
                                // such an element is skipped.
                                Playloop playloop = GetPlayloop(id) == null ? null : GetPlayloop(id).Clone();
                                if (playloop != null)
                                {
                                    foreach (var playItem in playloop.Items)
                                    {
                                        if (playItem is ImagePlayitem)
                                        {
                                            ImagePlayitem imageitem = playItem as ImagePlayitem;
                                            // An image that cannot be copied keeps its original path.
                                            try { _copy_imagefile_to_user_resource_dir(ref dicUsedFiles, ref imageitem, root, userResourceDir); }
                                            catch (Exception) { }
                                        }
                                        else if (playItem is FilePlayitem)
                                        {
                                            FilePlayitem fileitem = playItem as FilePlayitem;
                                            // Marking works only when the stored path equals a
                                            // collected full name exactly; any other form leaves
                                            // the file unused, and it is deleted below.
                                            if (fileitem.IsLocalFile && dicUsedFiles.ContainsKey(fileitem.FilePath))
                                                dicUsedFiles[fileitem.FilePath] = true;
                                        }
                                    }
                                    if (_listContentChangedID.Contains(id))
                                        dicChangedPlayloop[id] = playloop;
                                }
                            }
                            break;
                        case ELEMENT_TYPE.Logo:
                            {
                                Logo logo = GetLogo(id) == null ? null : GetLogo(id).Clone();
                                if (logo != null)
                                {
                                    Playitem item = logo.Item;
                                    if (item is ImagePlayitem)
                                    {
                                        ImagePlayitem imageitem = item as ImagePlayitem;
                                        try { _copy_imagefile_to_user_resource_dir(ref dicUsedFiles, ref imageitem, root, userResourceDir); }
                                        catch (Exception) { }
                                    }
                                    if (_listContentChangedID.Contains(id))
                                        dicChangedLogo[id] = logo;
                                }
                            }
                            break;
                        case ELEMENT_TYPE.BackgroundMusic:
                            {
                                Playloop bgmPlayloop = GetPlayloop(id) == null ? null : GetPlayloop(id).Clone();
                                if (bgmPlayloop != null)
                                {
                                    if (_listContentChangedID.Contains(id))
                                        dicChangedPlayloop[id] = bgmPlayloop;
                                    foreach (var item in bgmPlayloop.Items)
                                    {
                                        if (item is AudioPlayitem)
                                        {
                                            AudioPlayitem fileitem = item as AudioPlayitem;
                                            if (fileitem.IsLocalFile && dicUsedFiles.ContainsKey(fileitem.FilePath))
                                                dicUsedFiles[fileitem.FilePath] = true;
                                        }
                                    }
                                }
                            }
                            break;
                    }

                }

                // Files in the backup folder are deleted here too unless something marked them.
                foreach (var kv in dicUsedFiles)
                {
                    if (!kv.Value)
                    {
                        if ((File.Exists(kv.Key)))
                            File.Delete(kv.Key);
                    }
                }

                // The cropped folder under UserResource/img is removed completely on every save.
                if (Directory.Exists(destImgDir))
                {
                    DirectoryIO.Delete(destImgDir);
                }
            }
            catch (Exception)
            {
            }

            // write content.xml file
            _write_userdata_xml(root, dicChangedPlayloop, dicChangedLogo);
        }

        /// <summary>
        /// Images whose path contains the template's resource/img folder are left in place. Any
        /// other image goes to UserResource/img under its own file name; a file already at that
        /// location is not copied again. The destination is marked used, and the item's path is
        /// pointed to it.
        /// </summary>
        void _copy_imagefile_to_user_resource_dir(ref Dictionary<string, bool> dicUsedFiles, ref ImagePlayitem imageitem, string root, string strDestImgDirPath)
        {
            string strResourceImgDir = Path.Combine(root, STR_RESOURCE, STR_IMAGE);
            Uri srcFileUri = new Uri(imageitem.LocalFilePath);
            if (!srcFileUri.LocalPath.Contains(strResourceImgDir))
            {
                string destFilePath = Path.Combine(strDestImgDirPath, Path.GetFileName(srcFileUri.LocalPath));
                if (srcFileUri.LocalPath != destFilePath)
                {
                    FileInfo fi = new FileInfo(srcFileUri.LocalPath);

                    // A same-named file with other content may be another element's image: the
                    // copy then takes a free name, "name(1).jpg" and so on.
                    for (int i = 1; File.Exists(destFilePath) && !File.ReadAllBytes(destFilePath).SequenceEqual(File.ReadAllBytes(fi.FullName)); i++)
                    {
                        destFilePath = Path.Combine(strDestImgDirPath, string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(fi.Name), i, fi.Extension));
                    }
                    // Overwriting covers the case where the loop stopped at a file with the same
                    // bytes.
                    fi.CopyTo(destFilePath, true);
                }
                dicUsedFiles[destFilePath] = true;
                imageitem.FilePath = destFilePath;
            }
        }

        /// <summary>
        /// Uses as its base the destination's user content.xml when writing into another folder,
        /// the loaded document or file for this folder, or otherwise a new skeleton; then updates
        /// the settings nodes and the nodes of changed elements and groups, and saves.
        /// </summary>
        void _write_userdata_xml(string root, Dictionary<string, Playloop> dicChangedPlayloop, Dictionary<string, Logo> dicChangedLogo)
        {
            string contentxmlPath = Path.Combine(root, STR_USER_RESOURCE, STR_CONTENT_XML);
            XmlDocument xmldoc = null;
            if (root != FullPath)
            {
                if (File.Exists(contentxmlPath))
                {
                    xmldoc = new XmlDocument();
                    xmldoc.Load(contentxmlPath);
                }
            }
            else
            {
                if (_xmldocUserdata != null)
                {
                    xmldoc = _xmldocUserdata;
                }
                else
                {
                    string oldcontentxmlPath = Path.Combine(FullPath, STR_USER_RESOURCE, STR_CONTENT_XML);
                    if (File.Exists(oldcontentxmlPath))
                    {
                        xmldoc = new XmlDocument();
                        xmldoc.Load(oldcontentxmlPath);
                    }
                }
            }

            // create new xml model if not found or build failed.
            if (xmldoc == null)
            {
                xmldoc = new XmlDocument();
                string xmlline = "<root>" +
                                    "<version>" + CONTENT_XML_VERSION + "</version>" + 
                                    "<data>" +
                                    "</data></root>"; 
                xmldoc.LoadXml(xmlline);
            }
            else
            {
                XmlNode xmlnodeVer = xmldoc.SelectSingleNode("root/version");
                xmlnodeVer.RemoveAll();
                xmlnodeVer.InnerText = CONTENT_XML_VERSION;
            }

			XmlNode xmlnodeData = xmldoc.SelectSingleNode("root/data");
            XmlNode xmlnodeTheme = xmlnodeData.SelectSingleNode("theme");
            // The theme node is written only when a theme list is set, in a CDATA section that
            // replaces any previous content.
            if (this.ThemeNames != null)
            {
                if (xmlnodeTheme == null)
                {
                    xmlnodeTheme = xmldoc.CreateElement("theme");
                    xmlnodeTheme.AppendChild(xmldoc.CreateCDataSection(CurrentTheme));
                    xmlnodeData.AppendChild(xmlnodeTheme);
                }
                else
                {
                    xmlnodeTheme.RemoveAll();
                    xmlnodeTheme.AppendChild(xmldoc.CreateCDataSection(CurrentTheme));
                }
            }

            XmlNode xmlnodeLogo = xmlnodeData.SelectSingleNode("logo");
            if (xmlnodeLogo == null)
            {
                xmlnodeLogo = xmldoc.CreateElement("logo");
                xmlnodeData.AppendChild(xmlnodeLogo);
            }
            (xmlnodeLogo as XmlElement).SetAttribute("enabled", IsLogoEnabled.ToString());

            XmlNode xmlnodeBgm = xmlnodeData.SelectSingleNode("bgm");
            if (xmlnodeBgm == null)
            {
                xmlnodeBgm = xmldoc.CreateElement("bgm");
                xmlnodeData.AppendChild(xmlnodeBgm);
            }
            // The Lightbar node is written only when a zone id is set; without one, an existing
            // node is left as it was.
            if (!string.IsNullOrEmpty(LEDControlZoneID))
            {
                XmlNode xmlnodeLightbar = xmlnodeData.SelectSingleNode("Lightbar");
                if (xmlnodeLightbar == null)
                {
                    xmlnodeLightbar = xmldoc.CreateElement("Lightbar");
                    xmlnodeData.AppendChild(xmlnodeLightbar);
                }
                (xmlnodeLightbar as XmlElement).SetAttribute("zoneID", LEDControlZoneID);
                (xmlnodeLightbar as XmlElement).SetAttribute("blink", LEDBlinkEnable.ToString());
                (xmlnodeLightbar as XmlElement).SetAttribute("blinkInterval", LEDBlinkInterval.ToString());
            }
            (xmlnodeBgm as XmlElement).SetAttribute("enabled", IsBGMEnable.ToString());

            // Only elements changed since the last Load or Save are written; all other nodes stay
            // as in the base document.
            foreach (var id in _listContentChangedID)
            {
                ElementBaseInfo info;
                if (_dicElementBaseInfo.TryGetValue(id, out info))
                {
                    bool bCreateNode = false;
                    string path = "node[@id = \"" + id + "\"]";
                    XmlElement xmlelementSubdoc = xmlnodeData.SelectSingleNode(path) as XmlElement;
                    if (xmlelementSubdoc == null)
                    {
                        xmlelementSubdoc = xmldoc.CreateElement("node");
                        xmlelementSubdoc.SetAttribute("id", id);
                        bCreateNode = true;
                    }

                    if (ElementBaseInfo.POSITION_TYPE.Dynamic == info.PositionType)
                    {
                        string path2 = "elementinfo[@id = \"" + id + "\"]";
                        XmlElement xmlelementPosition = xmlnodeData.SelectSingleNode(path2) as XmlElement;

                        // A hidden Dynamic element has both its content node and its position node
                        // removed and gets nothing written.
                        if (ElementBaseInfo.Visibility.hidden == info.Display)
                        {
                            if (!bCreateNode)
                                xmlnodeData.RemoveChild(xmlelementSubdoc);

                            if (xmlelementPosition != null)
                                xmlnodeData.RemoveChild(xmlelementPosition);

                            continue;
                        }
                        else
                        {
                            if (xmlelementPosition == null)
                            {
                                xmlelementPosition = xmldoc.CreateElement("elementinfo");
                                xmlelementPosition.SetAttribute("id", id);
                                xmlnodeData.AppendChild(xmlelementPosition);
                            }
                            _xml_serialize(xmlelementPosition, info);

                        }
                    }

                    switch (info.ElementType)
                    {
                        case ELEMENT_TYPE.Text:
                            string strResult;
                            if (_dicUserText.TryGetValue(id, out strResult))
                            {
                                // A new content child is appended even when the node already has
                                // one; Load applies content children in order, so this last one
                                // takes effect.
                                XmlNode childNode = xmldoc.CreateElement("content");
                                xmlelementSubdoc.AppendChild(childNode);
                                childNode.AppendChild(xmldoc.CreateCDataSection(strResult));
                            }
                            break;
                        case ELEMENT_TYPE.Playloop:
                        case ELEMENT_TYPE.BackgroundMusic:
                            if (dicChangedPlayloop.ContainsKey(id))
                            {
                                Playloop playloopObj = dicChangedPlayloop[id];
                                foreach (var item in playloopObj.Items)
                                {
                                    // IsSubclassOf is false for an item whose runtime type is
                                    // FilePlayitem itself, so only derived item types get their
                                    // paths rewritten.
                                    if (item.GetType().IsSubclassOf(typeof(FilePlayitem)))
                                    {
                                        FilePlayitem fileplayitem = item as FilePlayitem;
                                        _set_fileplayitem_relativepath(ref fileplayitem, root);
                                    }
                                }
                                // Serializing replaces the node's whole inner XML, so the
                                // element's previous playloop is dropped.
                                _xml_serialize(xmlelementSubdoc, playloopObj);
                            }
                            break;
                        case ELEMENT_TYPE.Logo:
                            if (dicChangedLogo.ContainsKey(id))
                            {
                                Logo logoObj = dicChangedLogo[id];
                                Playitem item = logoObj.Item;
                                if (item is ImagePlayitem)
                                {
                                    FilePlayitem fileplayitem = item as FilePlayitem;
                                    _set_fileplayitem_relativepath(ref fileplayitem, root);
                                }
                                _xml_serialize(xmlelementSubdoc, logoObj);
                            }
                            break;
                    }
                    if (bCreateNode)
                        xmlnodeData.AppendChild(xmlelementSubdoc);
                }
            }


            foreach (var groupname in _listChangedGroup)
            {
                string xpath = "group[@name = \"" + groupname + "\"]";
                XmlNode xmlGroupNode = xmlnodeData.SelectSingleNode(xpath);
                TextStyle result;
                // A group with no style any more means its style was cleared, and the node is
                // removed.
                if (!_dicGroupTextStyle.TryGetValue(groupname, out result))
                {
                    // remove if exist
                    if (xmlGroupNode != null)
                    {
                        xmlnodeData.RemoveChild(xmlGroupNode);
                    }
                    continue;
                }

                bool bCreateGroupNode = false;
                if (xmlGroupNode == null)
                {
                    xmlGroupNode = xmldoc.CreateElement("group");
                    (xmlGroupNode as XmlElement).SetAttribute("name", groupname);
                    bCreateGroupNode = true;
                }
                _xml_serialize(xmlGroupNode, result);

                if (bCreateGroupNode )
                    xmlnodeData.AppendChild(xmlGroupNode);
            }

            xmldoc.Save(contentxmlPath);
        }

        /// <summary>
        /// Replaces the folder prefix with "."; for example, with root "C:\\T\\A", the path
        /// "C:\\T\\A\\UserResource\\img\\a.jpg" becomes ".\\UserResource\\img\\a.jpg". Paths
        /// outside root stay absolute.
        /// </summary>
        void _set_fileplayitem_relativepath(ref FilePlayitem fileplayitem, string root)
        {
            if (fileplayitem.LocalFilePath.Contains(root))
                fileplayitem.FilePath = fileplayitem.LocalFilePath.Replace(root, ".");
        }

        /// <summary>
        /// Leaving out the XML declaration lets the output be assigned as InnerXml, which replaces
        /// all existing children of the node.
        /// </summary>
        void _xml_serialize<T>(XmlNode xmlelement, T obj)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.OmitXmlDeclaration = true;
            using (var w = XmlWriter.Create(sb, setting))
            {
                GenericSerializer.Serialize<T>(obj, w);
                xmlelement.InnerXml = sb.ToString(); 
            }
        }

        void _save_image_thumbnail(string root)
        {
            _thumbnailUpdated.Save(_get_imagepath_thumbnail(root).LocalPath, ImageFormat.Jpeg);
        }

        void _save_image_static_content(string root)
        {
            _imgStaticContent.Save(_get_imagepath_static_content(root).LocalPath, IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT);
        }
        
        void _save_image_background(string root)
        {
            _imgBackgound.Save(_get_imagepath_background(root).LocalPath, IMAGE_FORMAT_SCREENSHOT_BACKGROUND);
        }

        /// <summary>
        /// The trailing backslash makes the folder act as the base directory for relative paths;
        /// for example FullPath "C:\\T\\A" with "img/a.jpg" gives C:\T\A\img\a.jpg, while an
        /// absolute path is returned as it is. Null or empty input gives null.
        /// </summary>
        Uri _get_fullpath(string strFilePath)
        {
            if (!string.IsNullOrEmpty(strFilePath))
                return new Uri(new Uri(this.FullPath + "\\"), strFilePath);
            return null;
        }
        Uri _get_imagepath_thumbnail(string root)
        {
            return new Uri(Path.Combine(root, STR_THUMBNAIL));
        }

        /// <summary>
        /// Takes the first pattern of the matching GDI+ encoder without its asterisk, in lower
        /// case, for example ".jpg" for JPEG and ".png" for PNG; without a matching encoder it
        /// falls back to the format name, such as ".jpeg".
        /// </summary>
        static string _get_filename_extension(ImageFormat format)
        {
            try
            {
                return ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == format.Guid).FilenameExtension.Split(
                    new char[] { ';' },
                    StringSplitOptions.RemoveEmptyEntries
                    ).First().Trim(new char[] { '*' }).ToLower();
            }
            catch (Exception)
            {
                return "." + format.ToString().ToLower();
            }
        }
        Uri _get_imagepath_static_content(string root)
        {
            string strFileName = string.Format("{0}{1}", STR_SCREENSHOT_STATIC_CONTENT, _get_filename_extension(IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT));
            return new Uri(Path.Combine(root, strFileName));
        }
        Uri _get_imagepath_background(string root)
        {
            string strFileName = string.Format("{0}{1}", STR_SCREENSHOT_BACKGROUND, _get_filename_extension(IMAGE_FORMAT_SCREENSHOT_BACKGROUND));
            return new Uri(Path.Combine(root, strFileName));
        }
        /// <summary>
        /// Records and notifies only after Load, and stores each id once; this list is what decides
        /// which elements Save writes.
        /// </summary>
        void _notify_element_content_changed(string id)
        {
            if (m_Loaded)
            {
                if (!_listContentChangedID.Contains(id))
                    _listContentChangedID.Add(id);
                Notify(new PresentationElementChanged(id));
            }
        }
        /// <summary>
        /// Same rule for group names, which decide which group nodes Save rewrites or removes.
        /// </summary>
        void _notify_group_changed(string groupname)
        {
            if (m_Loaded)
            {
                if (!_listChangedGroup.Contains(groupname))
                    _listChangedGroup.Add(groupname);
                Notify(new PresentationGroupChanged(groupname));
            }
        }
        void _notify_thumbnail_changed()
        {
            if (m_Loaded)
            {
                Notify(new PresentationThumbnailChanged());
            }
        }

        public static readonly string TEMPLATE_LIB_KEY = "<!--SignExpress TemplateLib Here-->";
        /// <summary>
        /// Written into root/version each time the user content.xml is saved.
        /// </summary>
        public static readonly string CONTENT_XML_VERSION = "1.0.0";
        public static readonly string STR_INDEX_HTML = "index.html";
        public static readonly string STR_CONTENT_XML = "content.xml";
        public static readonly string STR_INFO_XML = "info.xml";
        public static readonly string STR_THUMBNAIL = "thumbnail.jpg";
        /// <summary>
        /// Images that belong to the template live in resource/img and are never copied; user
        /// images and the user content.xml live under UserResource.
        /// </summary>
        public static readonly string STR_RESOURCE = "resource";
        public static readonly string STR_USER_RESOURCE = "UserResource";
        public static readonly string STR_IMAGE = "img";
        public static readonly string STR_CROPPED = "cropped";
        static readonly string STR_CACHE_IMAGE = "cache_image";
        static readonly string STR_SCREENSHOT_BACKGROUND = "screenshot_background";
        static readonly string STR_SCREENSHOT_STATIC_CONTENT = "screenshot_static_content";
        static ImageFormat IMAGE_FORMAT_SCREENSHOT_BACKGROUND = ImageFormat.Jpeg;
        static ImageFormat IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT = ImageFormat.Png;

        public static readonly string STR_SCREENOFF = "ScreenOff";
        /// <summary>
        /// Built with a null path, so it has an empty FullPath, an empty UUID and no image holders;
        /// IsScreenOff compares against this instance.
        /// </summary>
        public static readonly Presentation ScreenOff = new Presentation(null, Guid.Empty);
        
        public static readonly string ID_BGM = "BackgroundMusicPlayloop";

        /// <summary>
        /// All keyed by element id, except the group styles, which are keyed by group name; Load
        /// fills the playloop and logo dictionaries, and _dicUserText only gets entries for ids
        /// that have text.
        /// </summary>
        ConcurrentDictionary<string, ElementBaseInfo> _dicElementBaseInfo = new ConcurrentDictionary<string, ElementBaseInfo>();
        ConcurrentDictionary<string, Playloop> _dicPlayloop = new ConcurrentDictionary<string, Playloop>();
        ConcurrentDictionary<string, string> _dicUserText = new ConcurrentDictionary<string, string>();
        ConcurrentDictionary<string, TextStyle> _dicGroupTextStyle = new ConcurrentDictionary<string, TextStyle>();
        ConcurrentDictionary<string, Logo> _dicLogo = new ConcurrentDictionary<string, Logo>();
        string _strCurrentTheme = string.Empty;
        /// <summary>
        /// Baseline for IsChanged, set by the first theme assignment, by Load and by Save.
        /// </summary>
        string _orgTheme = string.Empty;
        string _org_ledControlZoneID = string.Empty;
        string _ledControlZoneID = string.Empty;
        double _org_ledBlinkInterval = 0.5;
        double _ledBlinkInterval = 0.5;

		FrugalMemoryImage _thumbnailUpdated = null;
		FrugalMemoryImage _imgStaticContent = null;
        FrugalMemoryImage _imgBackgound = null;

        /// <summary>
        /// Empty until a thumbnail is set or Resolution reads one.
        /// </summary>
        Size _resolution;

        string _filesPath = string.Empty;
		Guid _id = Guid.Empty;
		bool _ledBlinkEnable = false;
        bool _logo_enabled = false;
        bool _org_ledBlinkEnable = false;
        bool _org_logo_enabled = false; 
        bool _bgm_enabled = false; 
        bool _org_bgm_enabled = false; 
        /// <summary>
        /// The user document kept from Load; saving into the own folder edits and rewrites this
        /// same object, so its changes build up across saves.
        /// </summary>
        XmlDocument _xmldocUserdata = null;

        /// <summary>
        /// Ids and group names changed since the last Load or Save, each stored once, filled only
        /// while loaded.
        /// </summary>
        List<string> _listContentChangedID = new List<string>();
        List<string> _listChangedGroup = new List<string>();

		/// <summary>
		/// False during Load and before it, which keeps setters from notifying or recording
		/// changes.
		/// </summary>
		bool m_Loaded = false;

        bool _isemptylayout = false;
        TemplateSpecialType _templateSpecialType = TemplateSpecialType.None;
	}
}
