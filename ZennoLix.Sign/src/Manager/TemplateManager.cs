/*
 * Manages one presentation template for an editor window. Open loads it through a
 * PresentationParser on a background worker. The rest of the class answers questions about its
 * elements (rectangles, types, playloops, logo, ticker, text and styles) and sends each edit two
 * ways: to the parser as a task and into the Presentation model. It keeps one preview index per
 * playloop and two cached images, static content and background, that are marked dirty on edits
 * and regenerated when the inactivity monitor fires or before export. Calls must come in order:
 * GetInstance, then Startup, then Open; queries give real answers once IsLoaded is true, and Close
 * tears everything down.
 */
using ZennoLix.Sign.Manager.Setting;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading;
using ZennoLix.Sign.Manager.Render.JSTask;
using ZennoLix.Sign.Translator.Item;
using ZennoLix.Sign.Manager.Render;
using UserInactivityMonitoring;
using ZennoLix.Sign.Utility;


namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Singleton holding all template state for the editor; the only instance comes from
    /// GetInstance.
    /// </summary>
    public class TemplateManager
    {
        #region DataSet
        /// <summary>
        /// The single loader worker. Open refuses to start while it is busy, and IsLoaded reports
        /// false during that time.
        /// </summary>
        private BackgroundWorker bgw_open = new BackgroundWorker();
        /// <summary>
        /// Set by Open. Its Support_AVIn and Support_IPTV flags decide whether HDMI-in and IPTV
        /// items are offered in GetSupportedPlayloopItemType.
        /// </summary>
        private PlaylistFuncFilter _funcFilter = PlaylistFuncFilter.NoFuncFilter;
        /// <summary>
        /// Maps a playloop element ID to the index of the item shown as its preview; -1 means no
        /// preview. ReleaseCache does not clear it, and GetCurrPreviewIndex clamps stale entries
        /// against the current playloop.
        /// </summary>
        private Dictionary<string, int> m_dicPreviewPlayitem = new Dictionary<string, int>();

        /// <summary>
        /// Within this class it is only cleared, in ReleaseCache.
        /// </summary>
        private Dictionary<Guid, IMemento<Presentation>> _dicPresentationMemento = new Dictionary<Guid, IMemento<Presentation>>();
        /// <summary>
        /// Remembered Top/Bottom choice per ticker element ID. _get_ticker_position fills it lazily
        /// from the element rectangle, _update_ticker_position overwrites it, and ReleaseCache
        /// clears it.
        /// </summary>
        private Dictionary<string, TickerPos> _dicTickerPos = new Dictionary<string, TickerPos>();
        #endregion

        #region Timer

        /// <summary>
        /// The ticker band is this fraction of the page height; on a 1920x1080 page it is 108
        /// pixels high.
        /// </summary>
        private const double TICKER_HEIGHT_RATIO = 0.1;
        /// <summary>
        /// Interval that Startup hands to the inactivity monitor; each Elapsed event regenerates
        /// whichever cache images are flagged.
        /// </summary>
        private const double INTERVAL_CHECK_TO_UPDATE_CACHE_IMAGE = 3000;

        #endregion

        #region Private Variables
        /// <summary>
        /// The open model. It is null before the first Open worker runs and after ReleaseCache, so
        /// nearly every member checks it first.
        /// </summary>
        private Presentation _presentation;
        /// <summary>
        /// Created once by Open and reused across later Opens. ReleaseCache disposes it. Edits
        /// reach the rendered template only through its DoTask.
        /// </summary>
        private PresentationParser _parser;
        /// <summary>
        /// False from Open until RunWorkerCompleted, so IsLoaded stays false for the whole load.
        /// </summary>
        private bool m_LoadCompleted;
        private const TickerPos DEFAULT_TICKER_POS = TickerPos.Bottom;
        #endregion

        /// <summary>
        /// Private so that the Lazy in GetInstance is the only way to create the instance.
        /// </summary>
        private TemplateManager() { }

        /// <summary>
        /// Call when window loaded.
        /// </summary>
        /// <param name="recent"></param>
        public void Startup(Recent recent)
        {
            // Guards against a second Startup attaching the worker handlers twice, which would run
            // DoWork twice for one Open.
            if (m_Startup)
            {
                return;
            }

            // Open depends on these handlers. Without Startup, RunWorkerAsync runs no DoWork, so
            // _presentation is never assigned and m_LoadCompleted stays false.
            bgw_open.DoWork += new DoWorkEventHandler(bgw_open_DoWork);
            bgw_open.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_open_RunWorkerCompleted);

            // _adjustPlayItem reads and writes file serial counts through m_Recent, so Startup
            // must run before any image item is added.
            m_Recent = recent;
            m_Startup = true;
            _inactivityMonitor = MonitorCreator.CreateInstance(MonitorType.IndividualThread);
            _inactivityMonitor.Interval = INTERVAL_CHECK_TO_UPDATE_CACHE_IMAGE;
            _inactivityMonitor.Elapsed += new ElapsedEventHandler(_inactivityMonitor_Elapsed);
            // Enabling the monitor starts the periodic cache-image checks.
            _inactivityMonitor.Enabled = true;
        }


        /// <summary>
        /// Call when window unload.
        /// </summary>
        public void Close()
        {
            // Close before Startup does nothing. m_Startup is reset at the end, so a later Startup
            // call attaches the handlers and the monitor again.
            if (!m_Startup)
            {
                return;
            }

            // The monitor is disabled before its handler is detached and it is disposed, so no
            // further Elapsed reaches the cache code during teardown.
            if (null != _inactivityMonitor)
            {
                _inactivityMonitor.Enabled = false;
                _inactivityMonitor.Elapsed -= new ElapsedEventHandler(_inactivityMonitor_Elapsed);
                _inactivityMonitor.Dispose();
                _inactivityMonitor = null;
            }

            // Drops the presentation, both cache images and the parser, so a later Open starts
            // with a new parser.
            ReleaseCache();

            // Detaching with new delegate instances works because delegates compare equal by
            // target and method.
            bgw_open.DoWork -= new DoWorkEventHandler(bgw_open_DoWork);
            bgw_open.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bgw_open_RunWorkerCompleted);
            m_Startup = false;
        }
        #region Internal Member Function
        /// <summary>
        /// Gives 0 until loading has finished. Each read goes through IsLoaded, which sends a task
        /// to the parser.
        /// </summary>
        public int PageWidth
        {
            get
            {
                if (!IsLoaded || !_check_presentation_valid())
                {
                    return 0;
                }
                return _presentation.PixelWidth;
            }
        }

        public int PageHeight
        {
            get
            {
                if (!IsLoaded || !_check_presentation_valid())
                {
                    return 0;
                }
                return _presentation.PixelHeight;
            }
        }

        /// <summary>
        /// Gives Unknown while no presentation is open, so callers comparing against a specific
        /// type simply get false.
        /// </summary>
        public ELEMENT_TYPE GetElementType(string strID)
        {
            if (_check_presentation_valid())
            {
                return _presentation.GetElementType(strID);
            }
            return ELEMENT_TYPE.Unknown;
        }

        /// <summary>
        /// Hit test that returns the ID of the topmost element under the cursor, or an empty
        /// string. Among hits the strictly higher ZIndex wins, so on a tie the element met first in
        /// ElementIDs is kept. Example: elements with ZIndex 2 and 5 both contain the point, and
        /// the one with 5 is returned.
        /// </summary>
        public string GetElementIDByCursor(Point ptCursor)
        {
            string strRet = string.Empty;
            // -1 together with an empty strRet marks that nothing has been hit yet.
            int intZIndex = -1;

            if (!IsLoaded || !_check_presentation_valid())
            {
                return string.Empty;
            }

            foreach (string strId in _presentation.ElementIDs)
            {
                ElementBaseInfo elemInfo;
                if (_presentation.GetElementBaseInfo(strId, out elemInfo))
                {
                    if (elemInfo.Rect.Contains(ptCursor))
                    {
                        if (ELEMENT_TYPE.Logo == elemInfo.ElementType)
                        {
                            // A logo is tested against where its image actually lands, which can
                            // differ from the element box. A disabled logo is never hit. An Empty
                            // image rectangle falls back to the element box, which has already
                            // matched.
                            Rectangle rect = GetImageRectangle(strId, GetLogo(strId).Item);
                            if (!_presentation.IsLogoEnabled || (!rect.IsEmpty && !rect.Contains(ptCursor)))
                            {
                                continue;
                            }
                        }

                        if (strRet == string.Empty)
                        {
                            strRet = strId;
                            intZIndex = elemInfo.ZIndex;
                        }
                        else if (elemInfo.ZIndex > intZIndex)
                        {
                            strRet = strId;
                            intZIndex = elemInfo.ZIndex;
                        }
                    }
                }
            }

            return strRet;
        }

        /// <summary>
        /// Rectangle.Empty means either no presentation or an unknown ID. Callers such as
        /// GetImageScaleSetting and IsTickerZoneFloating treat Empty as "not placed".
        /// </summary>
        public Rectangle GetElementRect(string strID)
        {
            ElementBaseInfo eleminfo;
            if (_check_presentation_valid() && _presentation.GetElementBaseInfo(strID, out eleminfo))
            {
                return eleminfo.Rect;
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Computes where an image item is drawn in page coordinates. Crop uses the item's own
        /// LeftTop and Width. Fit and Stretch are first converted to an equivalent Crop through
        /// GetImageScaleSetting and then computed by recursion. If the image size cannot be read,
        /// or a null is met along the way, the result is Rectangle.Empty.
        /// </summary>
        public Rectangle GetImageRectangle(string strID, ImagePlayitem item)
        {
            Rectangle rect = Rectangle.Empty;
            try
            {
                Size imageResolution;
                // Only the out size is used. An empty size skips all placement and leaves the
                // result Empty.
                CommonAPIs.GetImageResolution(new Uri(item.LocalFilePath), out imageResolution);
                if (!imageResolution.IsEmpty)
                {
                    rect = GetElementRect(strID);
                    switch (item.FillOption)
                    {
                        case FillOption.Fit:
                        case FillOption.Stretch:
                            // The work is done on a clone with FillOption Crop, so the caller's
                            // item keeps its own fill option, Width and LeftTop, while
                            // GetImageScaleSetting writes the computed values into pi.
                            ImagePlayitem pi = item.Clone() as ImagePlayitem;
                            pi.FillOption = FillOption.Crop;
                            // If scaling fails, the plain element rectangle is returned.
                            if (GetImageScaleSetting(strID, FitOption.Stretch, ref pi))
                            {
                                // The recursion ends after one level because pi is Crop.
                                rect = GetImageRectangle(strID, pi);
                            }
                            break;
                        case FillOption.Crop:
                            // The element origin is moved back by the crop offset and the height
                            // follows the image aspect. Example: element at (100,50), LeftTop
                            // (20,10), Width 400, image 1600x900 gives aspect 1.777..., height
                            // 225, result (80,40,400,225).
                            rect.X -= item.LeftTop.X;
                            rect.Y -= item.LeftTop.Y;
                            rect.Width = item.Width;

                            double aspectRatio = Convert.ToDouble(imageResolution.Width) / imageResolution.Height;
                            rect.Height = Convert.ToInt32(rect.Width / aspectRatio);
                            break;
                        default:
                            // This exception is not caught by the handler below, so it reaches the
                            // caller.
                            throw new NotImplementedException();
                    }
                }
            }
            catch (NullReferenceException)
            {
                rect = Rectangle.Empty;
            }
            return rect;
        }


        public ReadonlyPlayloop GetPlayloop(string strID)
        {
            if (_check_presentation_valid())
            {
                return _presentation.GetPlayloop(strID);
            }
            return null;
        }

        public Size GetResolution()
        {
            if (_check_presentation_valid())
            {
                return _presentation.Resolution;
            }
            return Size.Empty;
        }

        /// <summary>
        /// Lists playloop elements whose ID does not contain "ticker". It returns null, not an
        /// empty collection, when no presentation is open. The IDs are copied with ToArray before
        /// the loop.
        /// </summary>
        public ReadOnlyCollection<string> GetAllPlayloopID()
        {
            if (_check_presentation_valid())
            {
                List<string> list = new List<string>();
                foreach (string strId in _presentation.ElementIDs.ToArray())
                {
                    if (_presentation.GetElementType(strId) == ELEMENT_TYPE.Playloop && strId.IndexOf("ticker") < 0)
                    {
                        list.Add(strId);
                    }
                }
                return list.AsReadOnly();
            }
            return null;
        }

        /// <summary>
        /// Returns null unless the ID names a logo element.
        /// </summary>
        public Logo GetLogo(string strID)
        {
            if (ELEMENT_TYPE.Logo == GetElementType(strID) && _check_presentation_valid())
            {
                return _presentation.GetLogo(strID);
            }
            return null;
        }

        /// <summary>
        /// Goes through GetCurrPreviewIndex, so the call may also initialize or clamp the stored
        /// preview index.
        /// </summary>
        public Playitem GetCurrPreviewPlayItem(string strID)
        {
            if (ELEMENT_TYPE.Playloop == GetElementType(strID))
            {
                int index = GetCurrPreviewIndex(strID);
                if (index >= 0)
                {
                    ReadonlyPlayloop p = GetPlayloop(strID);
                    if (null != p && index < p.Items.Count)
                    {
                        return p.Items[index];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gives null for a negative or too-large index and for IDs that are not playloops, without
        /// touching the preview state.
        /// </summary>
        public Playitem GetPlayItem(string strID, int index)
        {
            if (index >= 0)
            {
                ReadonlyPlayloop p = GetPlayloop(strID);
                if (null != p && index < p.Items.Count)
                {
                    return p.Items[index];
                }
            }
            return null;
        }

        /// <summary>
        /// The returned index has side effects on the stored state. A playloop seen for the first
        /// time stores 0, and a stored index at or beyond the item count is clamped to the last
        /// item and written back. Example: stored 5 with 3 items gives 2. It returns -1 for
        /// background music, a missing playloop or an empty one, and a stored -1 comes back
        /// unchanged.
        /// </summary>
        public int GetCurrPreviewIndex(string strID)
        {
            if (ELEMENT_TYPE.BackgroundMusic == GetElementType(strID))
            {
                return -1;
            }

            int intRet = -1;
            ReadonlyPlayloop p = GetPlayloop(strID);
            if (null != p)
            {
                int playitemCount = p.Items.Count;
                if (playitemCount > 0)
                {
                    if (m_dicPreviewPlayitem.ContainsKey(strID))
                    {
                        intRet = m_dicPreviewPlayitem[strID];
                        if (intRet >= playitemCount)
                        {
                            intRet = playitemCount - 1;
                            m_dicPreviewPlayitem[strID] = intRet;
                        }
                    }
                    else
                    {
                        intRet = 0;
                        m_dicPreviewPlayitem[strID] = intRet;
                    }
                }
            }
            return intRet;
        }

        /// <summary>
        /// Changes which item a playloop previews and pushes that item's image to the renderer.
        /// Non-playloop elements are ignored. An out-of-range index stores -1 and clears the
        /// element's image.
        /// </summary>
        public void SetCurrPreviewIndex(string strID, int index)
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            ElementBaseInfo eleminfo;
            if (!_presentation.GetElementBaseInfo(strID, out eleminfo))
            {
                return;
            }

            switch (eleminfo.ElementType)
            {
                case ELEMENT_TYPE.Playloop:
                    // The change test must run before _setPlayItemPreviewToElement, because that
                    // call overwrites the stored index.
                    bool isChanged = (GetCurrPreviewIndex(strID) != index);
                    _setPlayItemPreviewToElement(strID, index, TemplateSpecialType.None);
                    if (isChanged && null != PlayloopPreviewIndexChangedEvent)
                    {
                        PlayloopPreviewIndexChangedEvent(strID);
                    }
                    break;
            }
        }

        /// <summary>
        /// strThemeName is null and strCurrent empty while no presentation is open.
        /// </summary>
        public void GetTheme(out string[] strThemeName, out string strCurrent)
        {
            if (_check_presentation_valid())
            {
                strThemeName = _presentation.ThemeNames;
                strCurrent = _presentation.CurrentTheme;
                return;
            }
            strThemeName = null;
            strCurrent = string.Empty;
        }

        /// <summary>
        /// Applies a theme by exact name. Unknown names and the current theme are ignored. Both
        /// cache images are flagged because a theme changes the background and the static content.
        /// </summary>
        public void SetTheme(string strThemename)
        {
            if (!_check_presentation_valid() || !_check_parser_valid())
            {
                return;
            }

            if (_presentation.CurrentTheme == strThemename)
            {
                return;
            }

            int index = Array.FindIndex<string>(_presentation.ThemeNames, delegate(string s) { return s.Equals(strThemename); });
            if (0 > index)
            {
                return;
            }

            _presentation.CurrentTheme = strThemename;
            // The renderer is updated first, so the next cache regeneration captures the new
            // theme.
            _parser.DoTask(new Task_Set_Theme(_presentation.CurrentTheme));
            _cache_image_background.Update();
            _cache_image_static_content.Update();
        }

        /// <summary>
        /// Reads the text and wrap flag from the parser, the rendered side, rather than from the
        /// model.
        /// </summary>
        public bool GetText(out string text, out bool wrapenable, string strID)
        {
            if (_check_presentation_valid() && _check_parser_valid())
            {
                Task_Get_Text gettext = new Task_Get_Text(strID);
                if (_parser.DoTask(gettext))
                {
                    text = gettext.Text;
                    wrapenable = gettext.WrapEnable;
                    return true;
                }
            }
            text = null;
            wrapenable = false;
            return false;
        }

        /// <summary>
        /// Writes to the renderer and to the model and flags only the static-content image, because
        /// text does not affect the background image.
        /// </summary>
        public void SetText(string strID, string strText)
        {
            if (_check_presentation_valid() && _check_parser_valid())
            {
                _parser.DoTask(new JSTask_Set_Text(strID, strText));
                _presentation.SetText(strID, strText);
                _cache_image_static_content.Update();
            }
        }

        /// <summary>
        /// Passes straight through to the model; it reads false and ignores writes while no
        /// presentation is open.
        /// </summary>
        public bool LEDBlinkEnable
        {
            get
            {
                return ((null != _presentation) && _presentation.LEDBlinkEnable);
            }
            set
            {
                if (null == _presentation)
                {
                    return;
                }
                if (_presentation.LEDBlinkEnable != value)
                {
                    _presentation.LEDBlinkEnable = value;
                }
            }
        }

        public double LEDBlinkInterval
        {
            get
            {
                if (null != _presentation)
                {
                    return _presentation.LEDBlinkInterval;
                }
                else
                {
                    // Value reported while no presentation is open.
                    return 0.5;
                }
            }
            set
            {
                if (null == _presentation)
                {
                    return;
                }
                if (_presentation.LEDBlinkInterval != value)
                {
                    _presentation.LEDBlinkInterval = value;
                }
            }
        }

        /// <summary>
        /// Gives an empty string while no presentation is open.
        /// </summary>
        public string LEDControlZoneID
        {
            get
            {
                if (null == _presentation)
                {
                    return String.Empty;
                }
                return _presentation.LEDControlZoneID;
            }
            set
            {
                if (null == _presentation)
                {
                    return; 
                }
                if (_presentation.LEDControlZoneID != value)
                {
                    string old = _presentation.LEDControlZoneID;
                    _presentation.LEDControlZoneID = value;

                    // LightbarControlZoneChanged is raised only when the zone moves from a
                    // non-empty ID. Example: "" to "zoneA" is silent, while "zoneA" to "zoneB"
                    // raises it with "zoneB".
                    if (!string.IsNullOrEmpty(old)) {
                        if (null != LightbarControlZoneChanged)
                        {
                            LightbarControlZoneChanged(this, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exact group-name match in ElementIDs order. Unlike GetAllPlayloopID, it returns an empty
        /// collection when no presentation is open.
        /// </summary>
        public ReadOnlyCollection<string> GetElementIDByGroup(string groupname)
        {
            List<string> list = new List<string>();
            if (_check_presentation_valid())
            {
                foreach (string strId in _presentation.ElementIDs)
                {
                    ElementBaseInfo info;
                    if (_presentation.GetElementBaseInfo(strId, out info))
                    {
                        if (info.GroupName == groupname)
                        {
                            list.Add(strId);
                        }
                    }
                }
            }
            return list.AsReadOnly();
        }

        public string GetGroupName(string id)
        {
            ElementBaseInfo eleminfo;
            if (_check_presentation_valid() && _presentation.GetElementBaseInfo(id, out eleminfo))
            {
                return eleminfo.GroupName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks in the model first, then asks the parser for the template's own style. It returns
        /// false only when both fail.
        /// </summary>
        public bool GetTextStyle(out TextStyle style, string groupname)
        {
            style = null;
            if (_check_presentation_valid() && _presentation.GetTextStyle(groupname, out style))
            {
                return true;
            }

            bool isOK = false;
            if (_check_parser_valid())
            {
                Task_Get_TextStyle task = new Task_Get_TextStyle(groupname);
                // The assignment inside the condition records the parser's result as the return
                // value.
                if (isOK = _parser.DoTask(task))
                {
                    style = task.TextStyle;
                }
            }
            return isOK;
        }

        /// <summary>
        /// Renderer first, then model, then the static-content image is flagged.
        /// </summary>
        public void SetTextStyle(string groupname, TextStyle style)
        {
            if (_check_presentation_valid() && _check_parser_valid())
            {
                _parser.DoTask(new Task_Set_TextStyle(groupname, style));
                _presentation.SetTextStyle(groupname, style);
                _cache_image_static_content.Update();
            }
        }

        /// <summary>
        /// Asks the parser only; the model is not consulted.
        /// </summary>
        public bool IsCustomizeTextStyleExist(string groupname)
        {
            if (!_check_parser_valid())
            {
                return false;
            }

            Task_Get_IsCustomizeTextStyleExist task = new Task_Get_IsCustomizeTextStyleExist(groupname);
            return (_parser.DoTask(task) && task.IsExist);
        }

        /// <summary>
        /// Removes the group's custom style from both the renderer and the model and flags static
        /// content.
        /// </summary>
        public void ClearCustomizeTextStyle(string groupname)
        {
            if (_check_parser_valid() && _check_presentation_valid())
            {
                _parser.DoTask(new Task_Clear_CustomizeTextStyle(groupname));
                _presentation.ClearTextStyle(groupname);
                _cache_image_static_content.Update();
            }
        }

        /// <summary>
        /// _adjustPlayItem may copy an image into the user resource folder and rewrite its FilePath
        /// before adding. Items it rejects are dropped silently. The event carries the index of the
        /// newly appended item.
        /// </summary>
        public void AddPlayloopItem(string strID, Playitem item)
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            if (!_adjustPlayItem(item))
            {
                return;
            }

            if (_presentation.AddPlayloopItem(strID, item))
            {
                if (null != PlayloopItemChangedEvent)
                {
                    PlayloopItemChangedEvent(strID, _presentation.GetPlayloop(strID).Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Replaces one item. If that index is the current preview, the element image is refreshed
        /// as well. Passing requireUpdate false suppresses PlayloopItemChangedEvent but not the
        /// preview refresh.
        /// </summary>
        public void SetPlayloopItem(string strID, int index, Playitem item, bool requireUpdate=true)
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            if (ELEMENT_TYPE.Playloop != GetElementType(strID))
            {
                return;
            }

            if (!_adjustPlayItem(item))
            {
                return;
            }


            if (_presentation.SetPlayloopItem(strID, index, item))
            {
                if (m_dicPreviewPlayitem.ContainsKey(strID) &&
                    (m_dicPreviewPlayitem[strID] == index))
                {
                    _setPlayItemPreviewToElement(strID, item, TemplateSpecialType.None);
                }

                if (requireUpdate && null != PlayloopItemChangedEvent)
                {
                    PlayloopItemChangedEvent(strID, index);
                }
            }
        }

        /// <summary>
        /// Stores the logo image, pushes it to the renderer, flags static content and raises
        /// LogoChangedEvent with the element ID.
        /// </summary>
        public void SetLogo(string strID, ImagePlayitem item)
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            if (ELEMENT_TYPE.Logo != GetElementType(strID))
            {
                return;
            }

            if (!_adjustPlayItem(item))
            {
                return;
            }


            if (_presentation.SetLogo(strID, item))
            {
                _setPlayItemPreviewToElement(strID, item, TemplateSpecialType.None);
                _cache_image_static_content.Update();
                if (null != LogoChangedEvent)
                {
                    LogoChangedEvent(strID);
                }
            }
        }

        /// <summary>
        /// The setter always sends the display task, even when the value does not change, so
        /// assigning the model's own value pushes that state to the renderer. The model, the cache
        /// flag and LogoChangedEvent with an empty ID change only on a real difference.
        /// </summary>
        public bool IsLogoEnabled
        {
            get
            {
                if (!_check_presentation_valid())
                {
                    return false;
                }
                return _presentation.IsLogoEnabled;
            }
            set
            {
                if (!_check_presentation_valid() || !_check_parser_valid())
                {
                    return;
                }

                // Only the first logo element in ElementIDs order is shown or hidden.
                foreach (string strId in _presentation.ElementIDs)
                {
                    if (ELEMENT_TYPE.Logo == _presentation.GetElementType(strId))
                    {
                        _parser.DoTask(new Task_Set_Display(strId, value ? Task_Set_Display.DisplayType.inline : Task_Set_Display.DisplayType.none));
                        break;
                    }
                }

                if (value != IsLogoEnabled)
                {
                    _presentation.IsLogoEnabled = value;
                    _cache_image_static_content.Update();
                    if (null != LogoChangedEvent)
                    {
                        LogoChangedEvent(string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Kept in the model only; no parser task is sent. While it is true,
        /// _is_no_other_zones_exist_media_types returns false, so video-like item types are not
        /// offered.
        /// </summary>
        public bool IsBGMEnabled
        {
            get
            {
                if (!_check_presentation_valid())
                {
                    return false;
                }
                return _presentation.IsBGMEnable;
            }
            set
            {
                if (!_check_presentation_valid())
                {
                    return;
                }
                if (value != IsBGMEnabled)
                {
                    _presentation.IsBGMEnable = value;
                    if (null != BgmEnableChangedEvent)
                    {
                        BgmEnableChangedEvent(string.Empty);
                    }
                }
            }
        }

        public string BackgroundMusicID
        {
            get
            {
                if (null == _presentation)
                {
                    return string.Empty;
                }
                return _presentation.BgmID;
            }
        }

        /// <summary>
        /// The ticker is taken to be the first element whose ContentFilter includes Text.
        /// </summary>
        public bool HasTicker
        {
            get
            {
                return !string.IsNullOrEmpty(_get_first_ticker_element_id());
            }
        }

        /// <summary>
        /// Counts as enabled only when the ticker is displayed and also has a non-empty rectangle.
        /// </summary>
        public bool IsTickerEnable
        {
            get
            {
                string id = _get_first_ticker_element_id();
                if (!_check_presentation_valid() || string.IsNullOrEmpty(id))
                {
                    return false;
                }

                ElementBaseInfo info;
                if (!_presentation.GetElementBaseInfo(id, out info))
                {
                    return false;
                }

                return (ElementBaseInfo.Visibility.display == info.Display) && (Rectangle.Empty != info.Rect);
            }
            // Shows or hides the ticker. The model's visibility follows only if the parser task
            // succeeds. A ticker enabled without a rectangle is placed at the remembered
            // TickerPosition. TickerChangedEvent is raised for every real change request.
            set
            {
                if (value != IsTickerEnable)
                {
                    string id = _get_first_ticker_element_id();
                    ElementBaseInfo info;

                    if (_parser.DoTask(new Task_Set_Display(id, value ? Task_Set_Display.DisplayType.inline : Task_Set_Display.DisplayType.none)))
                    {
                        _presentation.SetElementVisibility(id, value ? ElementBaseInfo.Visibility.display : ElementBaseInfo.Visibility.hidden);
                    }

                    // Placement happens only for a ticker that has no rectangle yet, so an
                    // existing position is kept.
                    if ((value) && _presentation.GetElementBaseInfo(id, out info) && (Rectangle.Empty == info.Rect))
                    {
                        _update_ticker_position(id, this.TickerPosition);
                    }

                    if (null != TickerChangedEvent)
                    {
                        TickerChangedEvent(id);
                    }
                }
            }
        }

        /// <summary>
        /// True when the ticker has no rectangle, or when it overlaps any other element apart from
        /// logos and background music. Example: a 1920x108 bottom band on a page whose content zone
        /// covers the full 1920x1080 overlaps it, so the result is true.
        /// </summary>
        public bool IsTickerZoneFloating
        {
            get
            {
                string id = _get_first_ticker_element_id();
                if (!_check_presentation_valid() || string.IsNullOrEmpty(id))
                {
                    return false;
                }

                Rectangle rcTicker = GetElementRect(id);
                if (rcTicker.IsEmpty)
                {
                    return true;
                }

                bool ret = false;
                foreach (string strId in _presentation.ElementIDs)
                {
                    if (strId == id)
                    {
                        continue;
                    }

                    ELEMENT_TYPE type = GetElementType(strId);
                    if (type == ELEMENT_TYPE.Logo || type == ELEMENT_TYPE.BackgroundMusic)
                    {
                        continue;
                    }

                    if (GetElementRect(strId).IntersectsWith(rcTicker))
                    {
                        ret = true;
                        break;
                    }
                }
                return ret;
            }
        }

        public enum TickerPos { Top, Bottom }
        public TickerPos TickerPosition
        {
            get
            {
                string id = _get_first_ticker_element_id();
                return _get_ticker_position(id);
            }
            set
            {
                string id = _get_first_ticker_element_id();
                // The event is raised only when _update_ticker_position actually sent a new
                // rectangle.
                if (_update_ticker_position(id, value))
                {
                    if (null != TickerChangedEvent)
                    {
                        TickerChangedEvent(id);
                    }
                }
            }
        }

        /// <summary>
        /// Scans ElementIDs in order and returns the first element that has every Text bit set in
        /// its ContentFilter, or an empty string.
        /// </summary>
        private string _get_first_ticker_element_id()
        {
            if (_check_presentation_valid())
            {
                foreach (string strId in _presentation.ElementIDs)
                {
                    ElementBaseInfo info;
                    if (_presentation.GetElementBaseInfo(strId, out info))
                    {
                        if ((info.ContentFilter & CONTENT_FILTER.Text) == CONTENT_FILTER.Text)
                        {
                            return strId;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Derives the position once per ID: Y equal to 0 means Top, anything else Bottom. A
        /// missing element or an Empty rectangle returns the default without caching, so a later
        /// placement is read fresh.
        /// </summary>
        private TickerPos _get_ticker_position(string id)
        {
            if (!_check_presentation_valid() || string.IsNullOrEmpty(id))
            {
                return DEFAULT_TICKER_POS;
            }

            if (!_dicTickerPos.ContainsKey(id))
            {
                ElementBaseInfo info;
                if (!_presentation.GetElementBaseInfo(id, out info))
                {
                    return DEFAULT_TICKER_POS;
                }

                if (Rectangle.Empty == info.Rect)
                {
                    return DEFAULT_TICKER_POS;
                }

                _dicTickerPos[id] = (info.Rect.Y == 0) ? TickerPos.Top : TickerPos.Bottom;
            }
            return _dicTickerPos[id];
        }
        /// <summary>
        /// Builds a full-width band at the top or bottom and sends it to the renderer. It returns
        /// false when the element is missing or the band equals the current rectangle. It returns
        /// true once a different band has been sent; the model's rectangle changes only if the
        /// parser task succeeds.
        /// </summary>
        private bool _update_ticker_position(string id, TickerPos pos)
        {
            if (!_check_presentation_valid() || string.IsNullOrEmpty(id))
            {
                return false;
            }

            ElementBaseInfo info;
            if (!_presentation.GetElementBaseInfo(id, out info))
            {
                return false;
            }
            // The chosen position is remembered even when the rectangle turns out unchanged below.
            _dicTickerPos[id] = pos;
            Rectangle rect = new Rectangle()
            {
                X = 0,
                Y = 0,
                Width = _presentation.PixelWidth,
                Height = Convert.ToInt32(_presentation.PixelHeight * TICKER_HEIGHT_RATIO)
            };

            // Example on 1920x1080: the height is 108, so Bottom gives Y = 1080 - 108 = 972 and
            // Top keeps Y = 0.
            if (TickerPos.Bottom == pos)
            {
                rect.Y = _presentation.PixelHeight - rect.Height;
            }
            if (rect == info.Rect)
            {
                return false;
            }

            if (_parser.DoTask(new Task_Set_ElementRectangle(id, rect)))
            {
                _presentation.SetElementPosition(id, rect);
            }
            return true;
        }

        /// <summary>
        /// Replaces a playloop or background-music loop. Each item passes through _adjustPlayItem,
        /// and rejected items are dropped. For playloops it then picks the preview: 0 (or -1 when
        /// empty), the requested previewIndex if in range, and when there are several items and
        /// more default images than that index, the index equal to the default count. Example: 4
        /// items with 2 defaults and previewIndex 0 gives 2. Other element types are ignored and
        /// raise no event.
        /// </summary>
        public void SetPlayloop(string strID, Playloop playloop, int previewIndex, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            if (!_check_presentation_valid())
            {
                return;
            }
            ELEMENT_TYPE elementType = GetElementType(strID);
            switch (elementType)
            {
                case ELEMENT_TYPE.Playloop:
                case ELEMENT_TYPE.BackgroundMusic:
                    int cntDefaultItem = 0;
                    // A new Playloop is built, so the caller's list is not changed, although
                    // _adjustPlayItem may still rewrite FilePath on the items themselves.
                    Playloop adjustedPlayloop = new Playloop();
                    foreach (Playitem item in playloop.Items)
                    {
                        if (_adjustPlayItem(item))
                        {
                            adjustedPlayloop.Items.Add(item);
                            // Default images are counted wherever they sit in the list, not only
                            // at its start.
                            if ((item is ImagePlayitem) && (item as ImagePlayitem).IsDefault)
                            {
                                cntDefaultItem++;
                            }
                        }
                    }
                    _presentation.SetPlayloop(strID, adjustedPlayloop);

                    if (ELEMENT_TYPE.Playloop == elementType)
                    {
                        // Show default content if exist
                        int val = (adjustedPlayloop.Items.Count) > 0 ? 0 : -1;
                        if (previewIndex >= 0 && previewIndex < adjustedPlayloop.Items.Count)
                        {
                            val = previewIndex;
                        }
                        if (adjustedPlayloop.Items.Count > 1 && cntDefaultItem > val)
                        {
                            val = cntDefaultItem;
                        }

                        m_dicPreviewPlayitem[strID] = val;
                        _setPlayItemPreviewToElement(strID, val, specialType);
                    }
                    if (null != PlayloopChangedEvent)
                    {
                        PlayloopChangedEvent(strID);
                    }
                    break;
            }
        }

        /// <summary>
        /// Changes visibility in the renderer only; the model is not updated.
        /// </summary>
        public void SetElementVisibility(string id, bool visible)
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            _parser.DoTask(new Task_Set_Visibility(id, visible ? Task_Set_Visibility.VisibilityType.Visible : Task_Set_Visibility.VisibilityType.Hidden));
        }

        /// <summary>
        /// Returns the item types a zone accepts. Logos take images, background music takes audio,
        /// and playloops depend on the Media and Text filter bits, the feature flags, the function
        /// filter and the resolution. Video, IPTV, web video and HDMI-in are offered only when no
        /// other zone already holds one of them and BGM is off. LegacySD zones get a smaller set,
        /// and any other special type gets an empty list for playloops.
        /// </summary>
        public List<Type> GetSupportedPlayloopItemType(string zoneID, TemplateSpecialType specialType)
        {
            List<Type> list = new List<Type>();

            ElementBaseInfo info;
            if (!_presentation.GetElementBaseInfo(zoneID, out info))
            {
                return list;
            }

            switch (info.ElementType)
            {
                case ELEMENT_TYPE.Logo:
                    list.Add(typeof(ImagePlayitem));
                    break;
                case ELEMENT_TYPE.Playloop: {
                        // These types are treated as one group, so at most one zone can hold any
                        // of them.
                        Type[] value_types = { typeof(VideoPlayitem), typeof(IPTVPlayitem), typeof(WebVideoPlayitem), typeof(VideoinPlayitem) };
                        FeatureItem supportFeature = Settings.GetInstance().SupportFeature;
                        if (specialType != TemplateSpecialType.None)
                        {
                            // Legacy SD projects
                            switch (specialType)
                            {
                                case TemplateSpecialType.LegacySD:
                                    if ((info.ContentFilter & CONTENT_FILTER.Media) == CONTENT_FILTER.Media)
                                    {
                                        list.Add(typeof(ImagePlayitem));
                                        list.Add(typeof(AudioPlayitem));
                                        if (FeatureSupportFlag.Support == supportFeature.WebImageUrl)
                                        {
                                            list.Add(typeof(WebImagePlayitem));
                                        }
                                        if (_is_no_other_zones_exist_media_types(zoneID, value_types, true))
                                        {
                                            list.Add(typeof(VideoPlayitem));
                                            if (FeatureSupportFlag.Support == supportFeature.WebVideoUrl)
                                            {
                                                list.Add(typeof(WebVideoPlayitem));
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            if ((info.ContentFilter & CONTENT_FILTER.Media) == CONTENT_FILTER.Media)
                            {
                                list.Add(typeof(ImagePlayitem));
                                if (FeatureSupportFlag.Support == supportFeature.WebImageUrl)
                                {
                                    list.Add(typeof(WebImagePlayitem));
                                }

                                if (_is_no_other_zones_exist_media_types(zoneID, value_types, true))
                                {
                                    list.Add(typeof(VideoPlayitem));
                                    if (FeatureSupportFlag.Support == supportFeature.WebVideoUrl)
                                    {
                                        list.Add(typeof(WebVideoPlayitem));
                                    }
                                }

                                if (FeatureSupportFlag.Support == supportFeature.HDMI_IN)
                                {
                                    // HDMI-in is offered only on Full HD presentations.
                                    if (ResolutionTypeConverter.GetResolutionType(_presentation.Resolution, TemplateSpecialType.None) == ResolutionType.FullHD
                                    && _is_no_other_zones_exist_media_types(zoneID, value_types, _funcFilter.Support_AVIn))
                                    {
                                        list.Add(typeof(VideoinPlayitem));
                                    }
                                }
                                if (FeatureSupportFlag.Support == supportFeature.IPTV)
                                {
                                    if (_is_no_other_zones_exist_media_types(zoneID, value_types, _funcFilter.Support_IPTV))
                                    {
                                        list.Add(typeof(IPTVPlayitem));
                                    }
                                }
                                // If the PowerPoint check throws, PowerPoint items are simply not
                                // offered.
                                try
                                {
                                    if (PowerPointTranslateHelper.IsPowerpointInstalled)
                                    {
                                        list.Add(typeof(PowerPointPlayitem));
                                    }
                                }
                                catch (Exception) { }
                            }
                            if ((info.ContentFilter & CONTENT_FILTER.Text) == CONTENT_FILTER.Text)
                            {
                                list.Add(typeof(TickerPlayitem));
                            }
                            // Widgets fit both media and text zones.
                            if (((info.ContentFilter & CONTENT_FILTER.Media) == CONTENT_FILTER.Media) ||
                                ((info.ContentFilter & CONTENT_FILTER.Text) == CONTENT_FILTER.Text))
                            {
                                list.Add(typeof(WidgetPlayitem));
                            }
                        }
                        break;
                    }
                case ELEMENT_TYPE.BackgroundMusic:
                    list.Add(typeof(AudioPlayitem));
                    break;
            }
            return list;
        }

        /// <summary>
        /// True only when enable is set, BGM is off, and either no zone holds any of the group
        /// types or some holder is zoneID itself. Example: a video sits in zone A; asking for A
        /// gives true, asking for B gives false. An empty zoneID always gives false.
        /// </summary>
        private bool _is_no_other_zones_exist_media_types(string zoneID, IEnumerable<Type> groupTypes, bool enable)
        {
            if (string.IsNullOrEmpty(zoneID))
            {
                return false;
            }

            if (!enable)
            {
                return false;
            }

            if (IsBGMEnabled)
            {
                return false;
            }

            var counter = (from t in groupTypes
                           where !string.IsNullOrEmpty(GetExistZoneID(t))
                           select new KeyValuePair<Type, string>(t, GetExistZoneID(t)))
                           .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            if (0 == counter.Count)
            {
                return true;
            }

            if (counter.ContainsValue(zoneID))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the file extensions of the supported types. Types with no file list (web, IPTV,
        /// HDMI-in) add nothing, and the same extension may appear more than once.
        /// </summary>
        public List<string> GetPlayloopSupportFileExtension(string id)
        {
            List<string> list = new List<string>();
            foreach (Type t in GetSupportedPlayloopItemType(id, _presentation.TemplateSpecialType))
            {
                string[] arrExtension = null;
                if (t == typeof(ImagePlayitem))
                {
                    arrExtension = ImagePlayitem.SupportFileExtension;
                }
                else if (t == typeof(VideoPlayitem))
                {
                    arrExtension = VideoPlayitem.SupportFileExtension;
                }
                else if (t == typeof(PowerPointPlayitem))
                {
                    arrExtension = PowerPointPlayitem.SupportFileExtension;
                }
                else if (t == typeof(WidgetPlayitem))
                {
                    arrExtension = WidgetPlayitem.SupportFileExtension;
                }
                else if (t == typeof(TickerPlayitem))
                {
                    arrExtension = TickerPlayitem.SupportFileExtension;
                }
                else if (t == typeof(AudioPlayitem))
                {
                    arrExtension = AudioPlayitem.SupportFileExtension;
                }

                if (null != arrExtension)
                {
                    foreach (string extension in arrExtension)
                    {
                        list.Add(extension);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the first playloop, in ElementIDs order, holding an item whose exact runtime
        /// type is in the set; subclasses do not match.
        /// </summary>
        public string GetExistZoneID(IEnumerable<Type> playItemTypes)
        {
            if (!IsLoaded || !_check_presentation_valid())
            {
                return string.Empty;
            }
            foreach (string strId in _presentation.ElementIDs)
            {
                if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(strId))
                {
                    foreach (Playitem item in _presentation.GetPlayloop(strId).Items)
                    {
                        if (playItemTypes.Contains(item.GetType()))
                        {
                            return strId;
                        }
                    }
                }
            }
            return string.Empty;
        }

        public string GetExistZoneID(Type playItemType)
        {
            if (!IsLoaded || !_check_presentation_valid())
            {
                return string.Empty;
            }
            foreach (string strId in _presentation.ElementIDs)
            {
                if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(strId))
                {
                    foreach (Playitem item in _presentation.GetPlayloop(strId).Items)
                    {
                        if (playItemType == item.GetType())
                        {
                            return strId;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses is tests, so subclasses count, and HDMI-in items are not treated as video here.
        /// </summary>
        public string GetElementIDHoldVideo()
        {
            if (!IsLoaded || !_check_presentation_valid())
            {
                return string.Empty;
            }
            foreach (string strId in _presentation.ElementIDs)
            {
                if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(strId))
                {
                    if (_presentation.GetPlayloop(strId).Items.Any(item => ((item is VideoPlayitem) || (item is IPTVPlayitem) || (item is WebVideoPlayitem))))
                    {
                        return strId;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills item.Width and item.LeftTop with the crop that ResourcePool computes for fitting
        /// the image into the element. It returns false, leaving the item unchanged, when the
        /// element has no rectangle, the image size cannot be read, or the pool declines.
        /// </summary>
        public bool GetImageScaleSetting(string strID, FitOption fitOption, ref ImagePlayitem item)
        {
            bool retVal = false;
            Rectangle ele_rect = GetElementRect(strID);
            if (Rectangle.Empty == ele_rect)
            {
                return retVal;
            }
            Size size;
            if (CommonAPIs.GetImageResolution(new Uri(item.LocalFilePath), out size))
            {
                Rectangle new_rect;
                if (ResourcePool.GetInstance().GetImageFillFitSetting(ele_rect, size, fitOption, out new_rect))
                {
                    item.Width = new_rect.Width;
                    item.LeftTop = new_rect.Location;
                    retVal = true;
                }
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Starts an asynchronous load. It returns false for a null presentation or while a load is
        /// running. LoadStartEvent is raised synchronously before the worker starts, and true means
        /// only that the load began; completion is reported by LoadCompletedEvent.
        /// </summary>
        public bool Open(Presentation pst, PlaylistFuncFilter funcFilter)
        {
            if (null == pst)
            {
                return false;
            }

            if (bgw_open.IsBusy)
            {
                return false;
            }

            if (null != LoadStartEvent)
            {
                LoadStartEvent();
            }

            // Reset before the worker starts so IsLoaded stays false until RunWorkerCompleted.
            m_LoadCompleted = false;
            _funcFilter = funcFilter;
            if (null == _parser)
            {
                _parser = new PresentationParser();
                // The handler is attached only when the parser is created, and ReleaseCache
                // detaches it before disposing, so it is never attached twice.
                _parser.ThumbnailUpdated += new ThumbnailUpdatedHandler(_parser_ThumbnailUpdated);
            }
            bgw_open.RunWorkerAsync(pst);
            return true;
        }

        /// <summary>
        /// Resets every preview to its first non-default item, replacing any chosen preview index,
        /// and regenerates both images into the model when it has changes.
        /// </summary>
        public void SaveCache()
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            _setPlayItemPreviewToAllElement();
            if (_presentation.IsChanged)
            {
                _update_screenshot_static_content();
                _update_background_image();
            }
        }

        /// <summary>
        /// Four checks in order: worker idle, completion flag set, parser present, and finally a
        /// parser task confirming the template script has finished.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                if (bgw_open.IsBusy)
                {
                    return false;
                }

                if (!m_LoadCompleted)
                {
                    return false;
                }


                if (!_check_parser_valid())
                {
                    return false;
                }

                Task_Get_IsLoaded task = new Task_Get_IsLoaded();   // Check if javascript is completed
                return (_parser.DoTask(task) && task.IsLoaded);
            }
        }

        private bool _check_presentation_valid()
        {
            return null != _presentation;
        }

        private bool _check_parser_valid()
        {
            return null != _parser;
        }

        #region Cache
        /// <summary>
        /// Runs on the worker. If the previous presentation has unsaved changes and is a different
        /// one, its images are written back into it first. Then the new presentation is installed
        /// with fresh caches, prepared by the parser, and has its theme, user text, group styles,
        /// previews and logo display pushed to the renderer.
        /// </summary>
        private void bgw_open_DoWork(object sender, DoWorkEventArgs e)
        {
            Presentation pst = e.Argument as Presentation;

            #region Save the uncache changed presentation's static content and background image
            // Comparing UUIDs skips the snapshot when the same presentation is opened again.
            if (_check_presentation_valid() && _presentation.IsChanged && _presentation.UUID != pst.UUID)
            {
                _update_screenshot_static_content();
                _update_background_image();
            }
            #endregion

            // Assigned before the parser checks, so even if preparation fails, the presentation
            // and caches exist and RunWorkerCompleted still marks the load complete.
            _presentation = pst;
            // Old cache images are disposed; the new ones start with no image and no update flag.
            _create_cache_image();
            if (!_check_parser_valid())
            {
                return;
            }

            if (!_parser.PreparePresentation(ref _presentation))
            {
                return;
            }
            // The presentation and _presentation.CurrentTheme are now the same object, so SetTheme
            // would return at its equality check. The stored theme is therefore sent to the parser
            // directly.
            if (!string.IsNullOrEmpty(_presentation.CurrentTheme))
            {
                _parser.DoTask(new Task_Set_Theme(_presentation.CurrentTheme));
            }

            #region Set user text
            // Each SetText call also flags the static-content image.
            _setUserTextToElement();
            _set_group_textstyle();
            #endregion

            _setPlayItemPreviewToAllElement();
            // Assigning the model's own value makes the setter push the logo display state to the
            // renderer; since the value is equal, no model change or LogoChangedEvent follows.
            IsLogoEnabled = _presentation.IsLogoEnabled;
        }

        private void bgw_open_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set whether or not DoWork finished its steps; e.Error is not read here.
            m_LoadCompleted = true;
            if (null != LoadCompletedEvent)
            {
                LoadCompletedEvent();
            }
        }

        /// <summary>
        /// Only forwards thumbnail updates for the presentation that is currently open.
        /// </summary>
        private void _parser_ThumbnailUpdated(Guid id)
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            if (id.Equals(_presentation.UUID) && (null != UpdateThumbnailEvent))
            {
                UpdateThumbnailEvent(this, new UpdateThumbnailEventArgs(id));
            }
        }

        /// <summary>
        /// Replays stored user text into the renderer. Elements whose stored text is null keep the
        /// template's own text.
        /// </summary>
        private void _setUserTextToElement()
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            foreach (string strId in _presentation.ElementIDs)
            {
                ELEMENT_TYPE type = _presentation.GetElementType(strId);
                if (ELEMENT_TYPE.Text == type)
                {
                    string strText = _presentation.GetText(strId);
                    if (null != strText)
                    {
                        SetText(strId, strText);
                    }
                }
            }
        }

        /// <summary>
        /// Applies each group's stored style once. The list serves as the set of group names
        /// already handled, including groups that have no stored style.
        /// </summary>
        private void _set_group_textstyle()
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            List<string> list = new List<string>();
            foreach (string strId in _presentation.ElementIDs)
            {
                ElementBaseInfo info;
                if (_presentation.GetElementBaseInfo(strId, out info))
                {
                    string groupname = info.GroupName;
                    if (!list.Contains(groupname))
                    {
                        TextStyle style;
                        if (_presentation.GetTextStyle(groupname, out style))
                        {
                            SetTextStyle(groupname, style);
                        }
                        list.Add(groupname);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every playloop preview to its first non-default item and re-pushes each logo
        /// image.
        /// </summary>
        private void _setPlayItemPreviewToAllElement()
        {
            if (!_check_presentation_valid())
            {
                return;
            }

            foreach (string strId in _presentation.ElementIDs)
            {
                ELEMENT_TYPE type = _presentation.GetElementType(strId);
                if (ELEMENT_TYPE.Playloop == type)
                {
                    _setPlayItemPreviewToFirstNoneDefaultItem(strId);
                }
                else if (ELEMENT_TYPE.Logo == type)
                {
                    _setLogoPreviewToElement(strId);
                }
            }
        }

        /// <summary>
        /// Skips leading default images when the loop has more than one item. Examples: [default,
        /// default, video] gives 2, and [default] gives 0. [default, default] gives 2, which equals
        /// the count, so the preview becomes -1 and the image is cleared.
        /// </summary>
        private void _setPlayItemPreviewToFirstNoneDefaultItem(string playloopID, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            ReadonlyPlayloop rpl = GetPlayloop(playloopID);
            if (null == rpl)
            {
                return;
            }

            int startIndex = 0;
            if (rpl.Items.Count > 1)
            {
                foreach (Playitem i in rpl.Items)
                {
                    if ((i is ImagePlayitem) && (i as ImagePlayitem).IsDefault)
                    {
                        startIndex++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            if (startIndex >= 0 && startIndex < rpl.Items.Count)
            {
                m_dicPreviewPlayitem[playloopID] = startIndex;
                _setPlayItemPreviewToElement(playloopID, rpl.Items[startIndex], specialType);
            }
            else
            {
                m_dicPreviewPlayitem[playloopID] = -1;
                _setPlayItemPreviewToElement(playloopID, null, specialType);
            }
        }

        /// <summary>
        /// An out-of-range index stores -1 and clears the element image instead of failing.
        /// </summary>
        private void _setPlayItemPreviewToElement(string strID, int index, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            ReadonlyPlayloop p = GetPlayloop(strID);
            if ((index >= 0) && (index < p.Items.Count))
            {
                m_dicPreviewPlayitem[strID] = index;
                _setPlayItemPreviewToElement(strID, p.Items[index], specialType);
            }
            else
            {
                m_dicPreviewPlayitem[strID] = -1;
                _setPlayItemPreviewToElement(strID, null, specialType);
            }
        }

        private void _setLogoPreviewToElement(string strID)
        {
            Playitem p = this.GetLogo(strID).Item;
            _setPlayItemPreviewToElement(strID, p, TemplateSpecialType.None);
        }

        /// <summary>
        /// A null item clears the element's image with a transparent background. If no preview
        /// image can be produced, the element keeps whatever it showed before.
        /// </summary>
        private void _setPlayItemPreviewToElement(string strID, Playitem item, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            if (!_check_parser_valid())
            {
                return;
            }

            if (item == null)
            {
                _parser.DoTask(new JSTask_Set_Image(strID, null, Color.Transparent));
                return;
            }

            Uri imgURI = null;
            Color bgColor;
            if (GetPreviewImage(item, GetElementRect(strID), out bgColor, out imgURI, specialType))
            {
                _parser.DoTask(new JSTask_Set_Image(strID, imgURI, bgColor));
            }
        }

        /// <summary>
        /// Waits 100 ms for each playloop and logo plus a base of 100 ms, capped at 2 s. Example: 3
        /// playloops and 1 logo give nCount 5 and a 500 ms sleep.
        /// </summary>
        public static void SleepForLoadingPlayItemPreview(Presentation p)
        {
            int nCount = 1;
            foreach (string strId in p.ElementIDs)
            {
                ELEMENT_TYPE type = p.GetElementType(strId);
                switch (type)
                {
                    case ELEMENT_TYPE.Playloop:
                    case ELEMENT_TYPE.Logo:
                        nCount++;
                        break;
                }
            }
            Thread.Sleep(Math.Min(20, nCount) * 100);
        }

        /// <summary>
        /// Maps an item to a preview image URI through ResourcePool and picks a background colour:
        /// black by default, transparent for local images, and the item's own colour for widgets
        /// and tickers. It returns false for an empty rectangle, a null item, or when no URI
        /// results. The first matching is test wins, and an unlisted type throws.
        /// </summary>
        public static bool GetPreviewImage(Playitem item, Rectangle rect, out Color bgcolor, out Uri previewimage, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            bgcolor = Color.Black;
            previewimage = null;

            if (rect.IsEmpty || null == item)
            {
                return false;
            }

            if (item is ImagePlayitem)
            {
                ImagePlayitem pi = item as ImagePlayitem;
                // A fill option other than these three leaves previewimage null, so the method
                // returns false.
                switch (pi.FillOption)
                {
                    case FillOption.Fit:
                    case FillOption.Stretch:
                        previewimage = _get_fill_strech_image(rect, new Uri(pi.LocalFilePath), pi.FillOption, specialType);
                        break;
                    case FillOption.Crop:
                        previewimage = ResourcePool.GetInstance().GetCroppedImage(new Uri(pi.LocalFilePath), rect.Size, pi.Width, pi.LeftTop, specialType);
                        break;
                }
                bgcolor = Color.Transparent;
            }
            else if (item is VideoPlayitem)
            {
                VideoPlayitem vpi = item as VideoPlayitem;
                // A video with no local file still gets the pool's thumbnail for a null source.
                Uri uri = string.IsNullOrEmpty(vpi.LocalFilePath) ? ResourcePool.GetInstance().GetVideoThumbnail(null) : ResourcePool.GetInstance().GetVideoThumbnail(new Uri(vpi.LocalFilePath));
                previewimage = _get_fill_strech_image(rect, uri, vpi.FillOption, TemplateSpecialType.None);
            }
            else if (item is VideoinPlayitem)
            {
                VideoinPlayitem vpi = item as VideoinPlayitem;
                Uri uri = ResourcePool.GetInstance().GetVideoinThumbnail();
                previewimage = _get_fill_strech_image(rect, uri, vpi.FillOption, TemplateSpecialType.None);
            }
            else if (item is PowerPointPlayitem)
            {
                PowerPointPlayitem ppi = item as PowerPointPlayitem;
                // A PowerPoint item with no local file produces no preview, and the method returns
                // false.
                if (!string.IsNullOrEmpty(ppi.LocalFilePath))
                {
                    Uri uri = ResourcePool.GetInstance().GetFileThumbnail(new Uri(ppi.LocalFilePath));
                    previewimage = _get_fill_strech_image(rect, uri, ppi.FillOption, TemplateSpecialType.None);
                }
            }
            else if (item is WidgetPlayitem)
            {
                WidgetPlayitem wpi = item as WidgetPlayitem;
                Uri uri = ResourcePool.GetInstance().GetFileThumbnail(wpi.IconPath);
                previewimage = _get_fill_strech_image(rect, uri, FillOption.Fit, TemplateSpecialType.None);
                bgcolor = wpi.PreviewBackgroundColor;
            }
            else if (item is TickerPlayitem)
            {
                TickerPlayitem tpi = item as TickerPlayitem;
                Uri uri = string.IsNullOrEmpty(tpi.LocalFilePath) ? ResourcePool.GetInstance().GetTextThumbnail(null) : ResourcePool.GetInstance().GetTextThumbnail(new Uri(tpi.LocalFilePath));
                previewimage = _get_fill_strech_image(rect, uri, FillOption.Fit, TemplateSpecialType.None);
                bgcolor = tpi.Background;
            }
            else if (item is IPTVPlayitem)
            {
                IPTVPlayitem ipi = item as IPTVPlayitem;
                Uri uri = ResourcePool.GetInstance().GetIPTVThumbnail();
                previewimage = _get_fill_strech_image(rect, uri, ipi.FillOption, TemplateSpecialType.None);
            }
            else if (item is WebImagePlayitem)
            {
                WebImagePlayitem pi = item as WebImagePlayitem;
                Uri uri = ResourcePool.GetInstance().GetMediaUrlThumbnail(pi.MediaURL);
                previewimage = _get_fill_strech_image(rect, uri, pi.FillOption, TemplateSpecialType.None);
            }
            else if (item is WebVideoPlayitem)
            {
                WebVideoPlayitem vpi = item as WebVideoPlayitem;
                Uri uri = ResourcePool.GetInstance().GetMediaUrlThumbnail(vpi.MediaURL);
                previewimage = _get_fill_strech_image(rect, uri, vpi.FillOption, TemplateSpecialType.None);
            }
            else
            {
                throw new NotImplementedException("GetPreviewImage: undefined playitem");
            }

            return previewimage != null;
        }

        /// <summary>
        /// Returns null for a null source and for any option other than Fit or Stretch, Crop
        /// included.
        /// </summary>
        private static Uri _get_fill_strech_image(Rectangle rect, Uri srcUri, FillOption option, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            if (null == srcUri)
            {
                return null;
            }

            Uri previewimage = null;
            switch (option)
            {
                case FillOption.Fit:
                    previewimage = ResourcePool.GetInstance().GetFitImage(srcUri, rect.Size, specialType);
                    break;
                case FillOption.Stretch:
                    previewimage = ResourcePool.GetInstance().GetStrechImage(srcUri, rect.Size, specialType);
                    break;
            }
            return previewimage;
        }

        /// <summary>
        /// Returns true at once when there is no presentation or no change. Otherwise it refreshes
        /// all previews, waits as long as SleepForLoadingPlayItemPreview decides, and regenerates
        /// both images into the model.
        /// </summary>
        public bool GenerateExportData()
        {
            if (!_check_presentation_valid())
            {
                return true;
            }

            if (!_presentation.IsChanged)
            {
                return true;
            }

            _setPlayItemPreviewToAllElement();

            SleepForLoadingPlayItemPreview(_presentation);

            return (_update_screenshot_static_content() && _update_background_image());
        }

        /// <summary>
        /// Regenerates the static-content image only if it is flagged, then stores the cached image
        /// in the model. It returns true whenever a presentation exists, even if no image was
        /// stored. The image read from the cache is disposed when the using block ends.
        /// </summary>
        private bool _update_screenshot_static_content()
        {
            if (!_check_presentation_valid())
            {
                return false;
            }

            _update_cache_image_static_content();

            using (Image img = _cache_image_static_content.Image)
            {
                if (null != img)
                {
                    _presentation.ImgStaticContent = img;
                }
            }
            return true;
        }

        /// <summary>
        /// Same steps as the static-content update, for the background image.
        /// </summary>
        private bool _update_background_image()
        {
            if (!_check_presentation_valid())
            {
                return false;
            }

            _update_cache_image_background();

            using (Image img = _cache_image_background.Image)
            {
                if (null != img)
                {
                    _presentation.BackgoundImage = img;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the renderer the text and playloop element IDs and asks for a static-content
        /// capture. The result is cloned before the task is disposed at the end of the using block.
        /// </summary>
        private bool _generate_static_content_file(out Image img)
        {
            img = null;
            if (_check_presentation_valid() && _check_parser_valid())
            {
                List<string> elemlist_playloop = new List<string>();
                List<string> elemlist_text = new List<string>();
                foreach (string strId in _presentation.ElementIDs)
                {
                    switch (_presentation.GetElementType(strId))
                    {
                        case ELEMENT_TYPE.Text:
                            elemlist_text.Add(strId);
                            break;
                        case ELEMENT_TYPE.Playloop:
                            elemlist_playloop.Add(strId);
                            break;
                    }
                }

                using (Task_Generate_StaticContent t = new Task_Generate_StaticContent(elemlist_playloop.ToArray(), elemlist_text.ToArray()))
                {
                    if (_parser.DoTask(t) && t.Result)
                    {
                        img = t.imgStaticContent.Clone() as Image;
                    }
                }
            }
            return (null != img);
        }

        /// <summary>
        /// Asks the renderer for a background image covering every element ID and clones the result
        /// before the task is disposed.
        /// </summary>
        private bool _generate_backgound_image(out Image img)
        {
            img = null;
            if (_check_presentation_valid() && _check_parser_valid())
            {
                using (Task_Generate_BackgoundImage t = new Task_Generate_BackgoundImage(_presentation.ElementIDs.ToArray()))
                {
                    if (_parser.DoTask(t) && t.Result)
                    {
                        img = t.BackgroundImage.Clone() as Image;
                    }
                }
            }
            return (null != img);
        }
        #endregion

        /// <summary>
        /// Non-image items pass unchanged. An image whose file is missing, or any exception,
        /// rejects the item. An existing file already under the presentation folder or the user
        /// resource folder is accepted as is. Otherwise it is copied into the user resource folder
        /// and FilePath is repointed to the copy.
        /// </summary>
        private bool _adjustPlayItem(Playitem item)
        {
            if (!_check_presentation_valid())
            {
                return false;
            }

            bool succ = false;
            try
            {
                if (item is ImagePlayitem)
                {
                    ImagePlayitem img = item as ImagePlayitem;
                    Uri uri = new Uri(img.LocalFilePath);
                    FileInfo finfo = new FileInfo(uri.LocalPath);
                    while (finfo.Exists)
                    {
                        string userResFolder = PresentationParser.GetEditUserResourceImg(_presentation);
                        if (finfo.FullName.Contains(_presentation.FullPath) ||
                            finfo.FullName.Contains(userResFolder))
                        {
                            succ = true;
                            break;
                        }

                        int serial;
                        // The serial count for this source path comes from m_Recent and is created
                        // when absent. Example: count 1 keeps "photo.jpg", while count 3 gives
                        // "photo (3).jpg".
                        if (!m_Recent.GetSerialCount(finfo.FullName, out serial))
                        {
                            m_Recent.AddSerialCount(finfo.FullName, ++serial);
                        }
                        m_Recent.GetSerialCount(finfo.FullName, out serial);

                        string fname;
                        if (1 == serial)
                        {
                            fname = finfo.Name;
                        }
                        else
                        {
                            fname = Path.GetFileNameWithoutExtension(finfo.Name) + " (" + serial + ")" + Path.GetExtension(finfo.Name);
                        }

                        Uri newuri = new Uri(Path.Combine(userResFolder, fname));

                        string newpath = newuri.LocalPath;
                        // FilePath is repointed before the copy happens, so the item refers to the
                        // resource-folder name whether the copy is made or skipped.
                        img.FilePath = newuri.AbsoluteUri;
                        if (File.Exists(newpath))
                        {
                            DateTime dt_t2 = File.GetLastWriteTime(newpath);
                            DateTime dt_t1 = File.GetLastWriteTime(finfo.FullName);
                            // A target with the same last-write time is taken as the same file
                            // already copied, and no copy is made.
                            if (dt_t2 == dt_t1)
                            {
                                succ = true;
                                break;
                            }
                        }

                        if (!Directory.Exists(userResFolder))
                        {
                            Directory.CreateDirectory(userResFolder);
                        }

                        // Overwrites any older file of the same name.
                        finfo.CopyTo(newpath, true);
                        succ = true;
                    }
                }
                else
                {
                    succ = true;
                }
            }
            catch (Exception)
            {
                succ = false;
            }
            return succ;
        }
        public PlaylistFuncFilter FuncFilter { get { return this._funcFilter; } }

        #region cache image

        /// <summary>
        /// Both are null before the first Open and after ReleaseCache; the update helpers check for
        /// null.
        /// </summary>
        private CacheImage _cache_image_static_content;
        private CacheImage _cache_image_background;
        private UserInactivityMonitoring.IInactivityMonitor _inactivityMonitor;

        /// <summary>
        /// An image paired with a dirty flag. Update only sets the flag, setting Image stores the
        /// new picture and clears the flag, and writes to both happen under lockobj.
        /// </summary>
        class CacheImage : IDisposable
        {
            private object lockobj = new object();
            private DateTime _time = DateTime.Now;
            private bool _toBeUpdated = false;
            private ThreadSafeImage _image = new ThreadSafeImage();


            /// <summary>
            /// Afterwards the Image getter returns null.
            /// </summary>
            public void Dispose()
            {
                _image.Dispose();
                _image = null;
                UpdateFlag = false;
            }

            /// <summary>
            /// Read without the lock and written under it.
            /// </summary>
            public bool UpdateFlag
            {
                get { return _toBeUpdated; }
                private set
                {
                    lock (lockobj)
                    {
                        _toBeUpdated = value;
                    }
                }
            }

            public System.Drawing.Image Image
            {
                get
                {
                    if (null == _image)
                    {
                        return null;
                    }
                    else
                    {
                        return _image.Image;
                    }
                }
                set
                {
                    lock (lockobj)
                    {
                        _image.Image = value;
                        _time = DateTime.Now;

                        _toBeUpdated = false;
                    }
                }
            }

            /// <summary>
            /// Only marks the image; regeneration happens on the next monitor tick or when export
            /// or save code runs the update helpers.
            /// </summary>
            public void Update()
            {
                this.UpdateFlag = true;
            }
        }

        private bool m_Startup = false;
        private Recent m_Recent;
        /// <summary>
        /// Matches the two generator methods, so _update_single_cache_image can refresh either
        /// cache.
        /// </summary>
        private delegate bool CallbackGenerateImage(out Image image);

        /// <summary>
        /// Each tick regenerates the background first and then the static content, each only if it
        /// is flagged.
        /// </summary>
        private void _inactivityMonitor_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_check_presentation_valid())
            {
                return;
            }
            _update_cache_image_background();
            _update_cache_image_static_content();
        }


        private void _update_cache_image_static_content()
        {
            if ((null != _cache_image_static_content) && _cache_image_static_content.UpdateFlag)
            {
                _update_single_cache_image(ref _cache_image_static_content, new CallbackGenerateImage(this._generate_static_content_file));
            }
        }

        private void _update_cache_image_background()
        {
            if ((null != _cache_image_background) && _cache_image_background.UpdateFlag)
            {
                _update_single_cache_image(ref _cache_image_background, new CallbackGenerateImage(this._generate_backgound_image));
            }
        }

        /// <summary>
        /// When generation fails, the old image and the set flag both stay, so the next tick tries
        /// again.
        /// </summary>
        private static void _update_single_cache_image(ref CacheImage cacheImage, TemplateManager.CallbackGenerateImage callback)
        {
            Image img;
            if (callback(out img))
            {
                cacheImage.Image = img;
            }
        }

        private void _dispose_cache_image()
        {
            if (null != _cache_image_background)
            {
                _cache_image_background.Dispose();
                _cache_image_background = null;
            }

            if (null != _cache_image_static_content)
            {
                _cache_image_static_content.Dispose();
                _cache_image_static_content = null;
            }
        }

        /// <summary>
        /// Old images are disposed before new empty caches replace them.
        /// </summary>
        private void _create_cache_image()
        {
            this._dispose_cache_image();
            _cache_image_background = new CacheImage();
            _cache_image_static_content = new CacheImage();
        }

        /// <summary>
        /// Drops the presentation, both cache images, mementos and ticker positions, then the
        /// parser together with PresentationParser's static cache. Preview indices remain.
        /// </summary>
        public void ReleaseCache()
        {
            if (null != _presentation)
            {
                _presentation = null;
            }

            _dispose_cache_image();
            // Release presentation memento
            _dicPresentationMemento.Clear();
            _dicTickerPos.Clear();

            // Dispose PresentationParser.
            if (null != _parser)
            {
                _parser.ThumbnailUpdated -= new ThumbnailUpdatedHandler(_parser_ThumbnailUpdated);
                _parser.Dispose();
                _parser = null;
                // The static cache is released only when a parser instance existed.
                PresentationParser.ReleaseCache();
            }

        }
        #endregion

        #region Instance

        /// <summary>
        /// Lazy's default mode builds the instance once, even when GetInstance is called from
        /// several threads.
        /// </summary>
        private static Lazy<TemplateManager> c_Instance = new Lazy<TemplateManager>(() => { return new TemplateManager(); });

        public static TemplateManager GetInstance()
        {
            return c_Instance.Value;
        }

        #endregion


        #region LightbarControlZoneChangeEventHandler
        public delegate void LightbarControlZoneChangeEventHandler(object sender, string controlZoneID);
        public event LightbarControlZoneChangeEventHandler LightbarControlZoneChanged;
        #endregion


        /// <summary>
        /// Raised synchronously from Open before the worker starts.
        /// </summary>
        public event LoadStartEventHandler LoadStartEvent;

        /// <summary>
        /// Raised from RunWorkerCompleted after m_LoadCompleted is set.
        /// </summary>
        public event LoadCompletedEventHandler LoadCompletedEvent;

        /// <summary>
        /// Raised only for thumbnails of the presentation that is currently open.
        /// </summary>
        public event UpdateThumbnailEventHandler UpdateThumbnailEvent;


        /// <summary>
        /// Raised by SetPlayloop for playloops and background music.
        /// </summary>
        public event PlayloopChangedEventHandler PlayloopChangedEvent;

        /// <summary>
        /// Carries the playloop ID and the affected item index.
        /// </summary>
        public event PlayloopItemChangedEventHandler PlayloopItemChangedEvent;

        /// <summary>
        /// Carries the logo ID from SetLogo, or an empty string when IsLogoEnabled changes.
        /// </summary>
        public event LogoChangedEventHandler LogoChangedEvent;

        /// <summary>
        /// Raised with an empty string when IsBGMEnabled changes.
        /// </summary>
        public event BgmChangedEventHandler BgmEnableChangedEvent;

        /// <summary>
        /// Carries the ticker element ID.
        /// </summary>
        public event TickerChangedEventHandler TickerChangedEvent;

        /// <summary>
        /// Raised by SetCurrPreviewIndex only when the index actually changes.
        /// </summary>
        public event PlayloopPreviewIndexChangedEventHandler PlayloopPreviewIndexChangedEvent;
    }
}
