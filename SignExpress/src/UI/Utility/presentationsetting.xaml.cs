/*
 * Implements a settings panel for the current presentation and playlist, covering the logo,
 * ticker, color theme, background music and LED light bar. Almost every bound property reads and
 * writes straight through to ManagerService.TemplateManager or to the current playlist in
 * EditInfoManager. The control therefore holds little state of its own besides its list of LED
 * control blocks. Refresh rebuilds the theme combo and the LED blocks and raises notifications for
 * every section, so bindings re-read the managers. The Loaded handler only subscribes to playloop
 * changes and does not call Refresh, and Unloaded removes that subscription and detaches and
 * clears the blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Apex.MVVM;
using ZennoLix.Panda.Controls;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility.DataValidator;

namespace SignExpress.UI.Utility {
    /// <summary>
    ///     PresentationSetting.xaml 的互動邏輯
    /// </summary>
    public partial class PresentationSetting : UserControl, System.ComponentModel.INotifyPropertyChanged {
        #region implements INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// Holds one block per playloop ID and is rebuilt by _init_led. The selection handler
        /// clears every other block's selection, so only one block stays selected.
        /// </summary>
        private ObservableCollection<ControlBlock> _controlBlocks = new ObservableCollection<ControlBlock>();
        /// <summary>
        /// Receives the validation errors that bound inputs route up through
        /// Window_ValidationError.
        /// </summary>
        private ValidationErrorHandler _validationErrorHandler = new ValidationErrorHandler();

        #endregion

        #region constructor

        public PresentationSetting() {
            InitializeComponent();
        }

        #endregion

        #region event handlers

        private void Window_ValidationError(object sender, ValidationErrorEventArgs e) {
            _validationErrorHandler.ErrorUpdate(e);
        }

        private void This_Loaded(object sender, RoutedEventArgs e) {
            // Subscribed on Loaded and removed on Unloaded, so the static manager stops calling
            // into a control that is no longer shown.
            ManagerService.TemplateManager.PlayloopChangedEvent += TemplateManager_PlayloopChangedEvent;
        }

        private void This_Unloaded(object sender, RoutedEventArgs e) {
            ManagerService.TemplateManager.PlayloopChangedEvent -= TemplateManager_PlayloopChangedEvent;
            // Handlers are detached before the clear so the discarded blocks no longer call back
            // into this control.
            foreach (var cb in _controlBlocks) {
                cb.ControlBlockSelected -= cb_ControlBlockSelected;
            }
            _controlBlocks.Clear();
        }

        private void TemplateManager_PlayloopChangedEvent(string strID) {
            // Only changes to the background-music playloop matter here; they make bindings
            // re-read BGMCount.
            if (strID == ManagerService.TemplateManager.BackgroundMusicID) {
                OnPropertyChanged("BGMCount");
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Call this again after the current presentation or playlist changes. The pass-through
        /// properties raise no events of their own when the managers change underneath them.
        /// </summary>
        public void Refresh() {
            _init_logo();
            _init_ticker();
            _init_comboTheme();
            _init_bgm();
            _init_led();
        }

        #endregion

        #region private methods

        private void _init_logo() {
            var art = ManagerService.EditInfoManager.CurrentPresentation;
            pnlLogo.Visibility = (art != null && art.HasLogoElement()) ?
                Visibility.Visible : Visibility.Collapsed;

            OnPropertyChanged("IsLogoEnabled");
        }

        private void _init_ticker() {
            // These three getters read the template manager live, and the notifications make the
            // ticker controls re-read them.
            OnPropertyChanged("ShowTickerOption");
            OnPropertyChanged("IsTickerEnable");
            OnPropertyChanged("TickerLocation");
        }

        private void _init_comboTheme() {
            string[] colorNames;
            string selectedName;

            ManagerService.TemplateManager.GetTheme(out colorNames, out selectedName);

            // Maps each theme name to a swatch color. A name equal to "original" in any letter
            // case gets Transparent, an HTML color such as #FF0000 parses to red, and a name
            // ColorTranslator cannot parse gets Color.Empty. Because the indexer is used, a
            // repeated name keeps its last color.
            var themes = new Dictionary<string, Color>();

            if (colorNames != null) {
                foreach (var name in colorNames) {
                    if (name.ToLower() == "original") {
                        themes[name] = Color.Transparent;
                    }
                    else {
                        try {
                            var c = ColorTranslator.FromHtml(name);
                            themes[name] = c;
                        }
                        catch {
                            themes[name] = Color.Empty;
                        }
                    }
                }
            }

            // A null name list leaves the dictionary empty, and the combo is then collapsed below.
            comboTheme.CreateDynamicItems(themes);
            comboTheme.SelectedItemName = selectedName;

            // One theme or none leaves nothing to choose, so the combo shows only when there are
            // two or more.
            comboTheme.Visibility = (themes.Count > 1) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void _init_bgm() {
            // bgmTextColor depends on IsBGMEnabled, so both are raised together, as the
            // IsBGMEnabled setter also does.
            OnPropertyChanged("IsBGMEnabled");
            OnPropertyChanged("BGMCount");
            OnPropertyChanged("bgmTextColor");
        }

        private void _init_led() {
            foreach (var cb in _controlBlocks) {
                cb.ControlBlockSelected -= cb_ControlBlockSelected;
            }
            _controlBlocks.Clear();

            var blockIDs = ManagerService.TemplateManager.GetAllPlayloopID();
            if (blockIDs != null && blockIDs.Count > 0) {
                // All rectangles are gathered first because each ControlBlock receives the full
                // ID-to-rectangle map along with the resolution. IDs must be distinct, since
                // Dictionary.Add throws on a repeat.
                var rects = new Dictionary<string, Rectangle>();
                foreach (var id in blockIDs) {
                    var rect = ManagerService.TemplateManager.GetElementRect(id);
                    rects.Add(id, rect);
                }

                foreach (var id in blockIDs) {
                    var cb = new ControlBlock(id, rects, ManagerService.TemplateManager.GetResolution());
                    cb.ControlBlockSelected += cb_ControlBlockSelected;
                    _controlBlocks.Add(cb);
                }

                // If the presentation has no stored zone ID, the first block is selected and its
                // ID is written to TemplateManager.LEDControlZoneID. If it has a stored ID, the
                // matching block is selected and nothing is written. If no block matches, or there
                // is no current presentation, no block is selected.
                var art = ManagerService.EditInfoManager.CurrentPresentation;
                if (art != null && string.IsNullOrEmpty(art.LEDControlZoneID)) {
                    _controlBlocks[0].IsSelected = true;
                    ManagerService.TemplateManager.LEDControlZoneID = _controlBlocks[0].BlockID;
                }
                else if (art != null) {
                    var selected = _controlBlocks.FirstOrDefault(
                        (x) => x.BlockID == art.LEDControlZoneID);
                    if (selected != null) {
                        selected.IsSelected = true;
                    }
                }
            }

            OnPropertyChanged("AllowLEDSetting");
            OnPropertyChanged("LEDBlinkEnable");
            OnPropertyChanged("LEDBlinkInterval");

            OnPropertyChanged("LEDEnable");
            OnPropertyChanged("LEDMode");
            // The mode radio buttons are set in code rather than bound. Setting them fires their
            // Checked handlers, which assign the same LEDMode back, and the LEDMode setter ignores
            // an unchanged value.
            rb_ledByContent.IsChecked = (LEDMode == LEDMode.ByContent);
            rb_ledByPlaylist.IsChecked = (LEDMode == LEDMode.ByPlaylist);
            OnPropertyChanged("LEDPlaylistMode");
            OnPropertyChanged("LEDPlaylistRandomInterval");
            OnPropertyChanged("LEDPlaylistColorCategory");
            OnPropertyChanged("LEDPlaylistStaticColor");
            OnPropertyChanged("LEDPlaylistStaticBlinkEnable");
            OnPropertyChanged("LEDPlaylistStaticBlinkInterval");
            // ControlBlocks returns the same collection instance, which already raised its own
            // change events while it was cleared and refilled. BlockCount is a plain getter, so it
            // needs this notification.
            OnPropertyChanged("ControlBlocks");
            OnPropertyChanged("BlockCount");
        }

        private void cb_ControlBlockSelected(object sender, string selectedID) {
            // Keeps a single selection: every block except the one that raised the event is
            // cleared, then the chosen ID is stored as the template's LED control zone.
            foreach (var cb in _controlBlocks) {
                if (cb.BlockID != selectedID) {
                    cb.IsSelected = false;
                }
            }
            ManagerService.TemplateManager.LEDControlZoneID = selectedID;
        }

        private void comboTheme_ColorSelectionChanged(object sender, RoutedEventArgs e) {
            var selected = comboTheme.SelectedItemName;
            // An empty or null name leaves the template theme unchanged.
            if (!string.IsNullOrEmpty(selected)) {
                ManagerService.TemplateManager.SetTheme(selected);
            }
        }

        /// <summary>
        /// Together with rb_ledByPlaylist_Checked, these handlers stand in for a binding on the
        /// mode. The setter does nothing when there is no current playlist.
        /// </summary>
        private void rb_ledByContent_Checked(object sender, RoutedEventArgs e) {
            LEDMode = LEDMode.ByContent;
        }

        private void rb_ledByPlaylist_Checked(object sender, RoutedEventArgs e) {
            LEDMode = LEDMode.ByPlaylist;
        }

        #endregion

        #region binding props

        public ObservableCollection<ControlBlock> ControlBlocks {
            get { return _controlBlocks; }
        }

        public int BlockCount {
            get { return _controlBlocks.Count; }
        }

        /// <summary>
        /// True only when the settings mark background music as supported. Nothing in this class
        /// raises a change notification for it.
        /// </summary>
        public bool AllowBGMSetting {
            get { return ManagerService.Settings.SupportFeature.BackgroundMusic == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support; }
        }

        public bool AllowLEDSetting {
            get {
                // Both conditions must hold: the application settings mark the light bar as
                // supported, and the template's function filter enables it.
                if (ManagerService.Settings.SupportFeature.Lightbar == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support &&
                    ManagerService.TemplateManager.FuncFilter.Support_Lightbar.Enabled) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Read from the template's function filter, not from the playlist, even though it sits
        /// with the per-playlist values.
        /// </summary>
        public string LEDPlaylistColorCategory {
            get {
                return ManagerService.TemplateManager.FuncFilter.Support_Lightbar.ColorCategory;
            }
        }

        // per playlist
        public bool LEDEnable {
            get {
                // With no current playlist, the getter reports false and the setter does nothing.
                return ManagerService.EditInfoManager.CurrentPlaylist != null
                    && ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable = value;
                        OnPropertyChanged("LEDEnable");
                    }
                }
            }
        }

        // per playlist
        public LEDMode LEDMode {
            // Without a current playlist, the per-playlist getters fall back to defaults:
            // ByPlaylist here, Random, 7.0 for the random interval, red for the static color,
            // false for static blink and 0.5 for its interval. Every setter in this group skips
            // both the write and the notification when there is no playlist or the value is
            // unchanged.
            get {
                return (ManagerService.EditInfoManager.CurrentPlaylist != null)
                    ? ManagerService.EditInfoManager.CurrentPlaylist.LEDMode
                    : LEDMode.ByPlaylist;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.LEDMode != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDMode = value;
                        OnPropertyChanged("LEDMode");
                    }
                }
            }
        }

        // per playlist
        public LEDPlaylistMode LEDPlaylistMode {
            get {
                return (ManagerService.EditInfoManager.CurrentPlaylist != null)
                    ? ManagerService.EditInfoManager.CurrentPlaylist.LEDPlaylistMode
                    : LEDPlaylistMode.Random;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.LEDPlaylistMode != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDPlaylistMode = value;
                        OnPropertyChanged("LEDPlaylistMode");
                    }
                }
            }
        }

        // per playlist
        public double LEDPlaylistRandomInterval {
            get {
                return (ManagerService.EditInfoManager.CurrentPlaylist != null)
                    ? ManagerService.EditInfoManager.CurrentPlaylist.LEDRandomInterval
                    : 7.0;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.LEDRandomInterval != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDRandomInterval = value;
                        OnPropertyChanged("LEDPlaylistRandomInterval");
                    }
                }
            }
        }

        /// <summary>
        /// Brushes are compared by reference, so assigning an equal-looking but different Brush
        /// instance still counts as a change.
        /// </summary>
        public System.Windows.Media.Brush LEDPlaylistStaticColor {
            get {
                return (ManagerService.EditInfoManager.CurrentPlaylist != null)
                    ? ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticColor
                    : System.Windows.Media.Brushes.Red;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticColor != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticColor = value;
                        OnPropertyChanged("LEDPlaylistStaticColor");
                    }
                }
            }
        }

        public bool LEDPlaylistStaticBlinkEnable {
            get {
                return (ManagerService.EditInfoManager.CurrentPlaylist != null)
                    && ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkEnable;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkEnable != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkEnable = value;
                        OnPropertyChanged("LEDPlaylistStaticBlinkEnable");
                    }
                }
            }
        }

        public double LEDPlaylistStaticBlinkInterval {
            get {
                return (ManagerService.EditInfoManager.CurrentPlaylist != null)
                    ? ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkInterval
                    : 0.5;
            }
            set {
                if (ManagerService.EditInfoManager.CurrentPlaylist != null) {
                    if (ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkInterval != value) {
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkInterval = value;
                        OnPropertyChanged("LEDPlaylistStaticBlinkInterval");
                    }
                }
            }
        }

        /// <summary>
        /// These two values are template-wide rather than per playlist, and they raise the
        /// notification on every set, changed or not.
        /// </summary>
        public bool LEDBlinkEnable {
            get { return ManagerService.TemplateManager.LEDBlinkEnable; }
            set {
                ManagerService.TemplateManager.LEDBlinkEnable = value;
                OnPropertyChanged("LEDBlinkEnable");
            }
        }

        public double LEDBlinkInterval {
            get { return ManagerService.TemplateManager.LEDBlinkInterval; }
            set {
                ManagerService.TemplateManager.LEDBlinkInterval = value;
                OnPropertyChanged("LEDBlinkInterval");
            }
        }

        /// <summary>
        /// IsLogoEnabled and IsTickerEnable write through without notifying; their bindings are
        /// refreshed by _init_logo and _init_ticker.
        /// </summary>
        public bool IsLogoEnabled {
            get { return ManagerService.TemplateManager.IsLogoEnabled; }
            set { ManagerService.TemplateManager.IsLogoEnabled = value; }
        }

        public bool ShowTickerOption {
            get {
                var art = ManagerService.EditInfoManager.CurrentPresentation;
                // The ticker option appears only when there is a current presentation with an
                // empty layout, the template has a ticker, and its ticker zone is floating.
                return (art != null) && (
                       ManagerService.TemplateManager.HasTicker
                    && ManagerService.TemplateManager.IsTickerZoneFloating
                    && art.IsEmptyLayout);

            }
        }

        public bool IsTickerEnable {
            get { return ManagerService.TemplateManager.IsTickerEnable; }
            set { ManagerService.TemplateManager.IsTickerEnable = value; }
        }

        public string TickerLocation {
            get {
                // Converts between the enum and localized labels, so the bound list must offer
                // exactly the texts LangManager returns. Any other position yields an empty
                // string.
                switch (ManagerService.TemplateManager.TickerPosition) {
                    case TemplateManager.TickerPos.Top:
                        return ManagerService.LangManager.Text("Header.Ticker.Location.Top", true);
                    case TemplateManager.TickerPos.Bottom:
                        return ManagerService.LangManager.Text("Header.Ticker.Location.Bottom", true);
                    default:
                        return string.Empty;
                }
            }
            set {
                // A label that matches neither text leaves the position as it was, but the
                // notification still fires so the binding re-reads the current label.
                if (value == ManagerService.LangManager.Text("Header.Ticker.Location.Top", true)) {
                    ManagerService.TemplateManager.TickerPosition = TemplateManager.TickerPos.Top;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.Location.Bottom", true)) {
                    ManagerService.TemplateManager.TickerPosition = TemplateManager.TickerPos.Bottom;
                }
                OnPropertyChanged("TickerLocation");
            }
        }

        public bool IsBGMEnabled {
            get { return ManagerService.TemplateManager.IsBGMEnabled; }
            set {
                // Enabling is refused while the template holds a video element, that is, while
                // GetElementIDHoldVideo returns a non-empty ID. In that case a warning is shown
                // and nothing is stored or notified. Turning it off is always accepted.
                if (value && ManagerService.TemplateManager.GetElementIDHoldVideo() != string.Empty) {
                    ZennoLix.Panda.Controls.MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.VideoWithBgm", true));
                    return;
                }
                ManagerService.TemplateManager.IsBGMEnabled = value;
                OnPropertyChanged("IsBGMEnabled");
                OnPropertyChanged("bgmTextColor");
            }
        }

        public int BGMCount {
            get {
                // Counts the items in the background-music playloop, or 0 when the template has
                // none. The count is refreshed through PlayloopChangedEvent.
                var bgmPlayloop = ManagerService.TemplateManager.GetPlayloop(ManagerService.TemplateManager.BackgroundMusicID);
                return (bgmPlayloop == null) ? 0 : bgmPlayloop.Items.Count;
            }
        }

        public System.Windows.Media.Brush bgmTextColor {
            get {
                if (IsBGMEnabled) {
                    return System.Windows.Media.Brushes.Black;
                }
                else {
                    return System.Windows.Media.Brushes.LightGray;
                }
            }
        }

        #endregion // binding props

        private void btnBgmEdit_Click(object sender, RoutedEventArgs e) {
            // BGMCount is not re-raised after this dialog closes; its update depends on
            // PlayloopChangedEvent.
            using (var dlg = new BgmSettingDialog() { Owner = Application.Current.MainWindow }) {
                dlg.ShowDialog();
            }
        }
    }
}
