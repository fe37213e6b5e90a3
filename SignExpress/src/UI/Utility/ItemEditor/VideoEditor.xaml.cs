/*
 * Editor panel for one video playlist item in a template zone. The constructor reads the zone's
 * supported item types and LED state into flags, wraps the playitem, and takes the thumbnail path
 * and fill option from it. User actions are not handled here: each is passed to the host as an
 * ItemEditorEvent through EditorEvent, and a fill change also sends Save. While loaded, the panel
 * listens for playlist LED setting changes and lightbar control zone changes to recompute
 * AllowLEDControl. Unloaded detaches those handlers and disposes the wrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using SignExpress.UI.Utility.Adapter;

namespace SignExpress.UI.Utility.ItemEditor
{
    /// <summary>
    /// Interaction logic for VideoEditor.xaml
    /// </summary>
    public partial class VideoEditor : UserControl, INotifyPropertyChanged , IItemEditor
    {
        /// <summary>
        /// _zoneID has to be assigned before _update_UI_flag_by_zoneID runs, because the support
        /// flags and AllowLEDControl are computed from it.
        /// </summary>
        public VideoEditor(Playitem playitem, string zoneID)
        {
            this._zoneID = zoneID;
            this._update_UI_flag_by_zoneID();     

            _wrapItem = WrapPlayitem.GenerateWrapPlayitem(playitem, zoneID);
            // Only LEDColor changes from the wrapper are passed on to this control's bindings, and
            // the subscription is removed in This_Unloaded.
            Item.PropertyChanged += _wrapItem_PropertyChanged;

            // m_filepath is set only here, so PreviewImage and IsShowPPTIcon always reflect the
            // thumbnail the item had when the editor was created.
            m_filepath = new Uri(Item.PreviewThumbnail.LocalPath);
            m_fill = Item.FillOption;
            IsSupportChangeFillOption = Item.CanEditFillOption;
            Background = new SolidColorBrush(Item.PreviewBackgroundColor);
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this control's properties, with the flags already computed.
            DataContext = this;
            InitializeComponent();
        }

        #region Notify Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region IImageEditor Members

        public event EventHandler<ItemEditorEventArgs> EditorEvent;
        /// <summary>
        /// If no host has subscribed, nothing is raised; each event carries only its type, and the
        /// sender is this editor.
        /// </summary>
        private void _send_event(ItemEditorEvent etype)
        {
            if (EditorEvent != null)
                EditorEvent(this, new ItemEditorEventArgs { EventType = etype });
        }

        private void btnAddSpecial_AddVideoinEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddVideoin);
        }

        private void btnAddSpecial_SelectWidgetEvent(object sender)
        {
            _send_event(ItemEditorEvent.SelectWidget);
        }

        private void AddSpecialItemButton_AddIPTVEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddIPTV);
        }

        private void AddSpecialItemButton_AddWebMediaEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddWebMedia);
        }

        #endregion

        #region Property

        private WrapPlayitem _wrapItem;
        private WrapPlayitem Item { get { return _wrapItem; } }

        #endregion

        #region Prpoerty

        Uri m_filepath;
        FillOption m_fill;

        #endregion

        #region Methods

        /// <summary>
        /// Extensions that PowerPointPlayitem supports get a generic file thumbnail, and every
        /// other file gets a video frame thumbnail; both come from the shared resource pool.
        /// </summary>
        public ImageSource PreviewImage
        {
            get { return IsShowPPTIcon ? ManagerService.ResourcePool.GetFileThumbnail(m_filepath).GetBitmapImage() : ManagerService.ResourcePool.GetVideoThumbnail(m_filepath).GetBitmapImage(); }
        }

        public Stretch PreviewStrech
        {
            get
            {
                // Any FillOption other than Fit or Crop falls back to Uniform, the same as Fit;
                // Crop maps to UniformToFill, which fills the area and clips what overflows.
                switch (m_fill)
                {
                    case FillOption.Fit: return Stretch.Uniform;
                    case FillOption.Crop: return Stretch.UniformToFill;
                    default: return Stretch.Uniform;
                }
            }
        }

        public Brush LEDColor
        {
            get { return Item.LEDColor; }
            set
            {
                // The value is written through to the wrapper, and the notification is raised even
                // when the colour did not change.
                Item.LEDColor = value;
                OnPropertyChanged("LEDColor");
            }
        }

        public string LightbarColorCategory { get => ManagerService.TemplateManager.FuncFilter.Support_Lightbar.ColorCategory; }

        private bool _allowLEDControl = false;
        public bool AllowLEDControl
        {
            get { return _allowLEDControl; }
            set
            {
                // Notifies only on an actual change, so repeated recomputation by the LED handlers
                // does not re-raise AllowLEDControl for the same value.
                if (_allowLEDControl != value)
                {
                    _allowLEDControl = value;
                    OnPropertyChanged("AllowLEDControl");
                }
            }
        }

        public FillOption Fill
        {
            get { return m_fill; }
            set
            {
                // Assigning the current value does nothing; a new value refreshes the
                // PreviewStrech binding and asks the host to persist the item through the Save
                // event.
                if (m_fill != value)
                {
                    m_fill = value;
                    OnPropertyChanged("PreviewStrech");
                    _send_event(ItemEditorEvent.Save);
                }
            }
        }

        public bool IsSupportChangeFillOption { get; private set; }
        
        public bool IsShowPPTIcon 
        {
            get {
                // 以副檔名為判斷，是否支援 PPT 直接播放.
                FileInfo fi = new FileInfo(m_filepath.LocalPath);
                string ext = fi.Extension;
                if (ext.Length > 0 && ext[0] == '.')
                    ext = ext.Remove(0, 1);

                if (PowerPointPlayitem.SupportFileExtension.Contains(ext)) return true;

                return false;
            }
        }

        #endregion

        #region Control Event Handler

        private readonly string _zoneID;

        public bool IsSupportWidget { get; private set; }
        public bool IsSupportVideoin { get; private set; }
        public bool IsSupportIPTV { get; private set; }
        public bool IsSupportWebMedia { get; private set; }

        private void _update_UI_flag_by_zoneID()
        {
            // The supported item types depend on both this zone and the current presentation's
            // template special type; web media counts as supported if either web images or web
            // videos are.
            var types = ManagerService.TemplateManager.GetSupportedPlayloopItemType(_zoneID, ManagerService.EditInfoManager.CurrentPresentation.TemplateSpecialType);
            IsSupportWidget = types.Contains(typeof(WidgetPlayitem));
            IsSupportVideoin = types.Contains(typeof(VideoinPlayitem));
            IsSupportIPTV = types.Contains(typeof(IPTVPlayitem));
            IsSupportWebMedia = types.Contains(typeof(WebImagePlayitem)) || types.Contains(typeof(WebVideoPlayitem));

            // LED control needs four things: the lightbar feature, LED enabled on the playlist,
            // the ByContent mode, and this zone being the LED control zone. The zone IDs are
            // compared without regard to case.
            AllowLEDControl = (ManagerService.Settings.SupportFeature.Lightbar == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support) &&
                               ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable &&
                               ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == LEDMode.ByContent &&
                               _zoneID.Equals(ManagerService.TemplateManager.LEDControlZoneID, StringComparison.OrdinalIgnoreCase);
        }

        private void btnSelectFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _send_event(ItemEditorEvent.SelectFile);
        }

        private void This_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _send_event(ItemEditorEvent.DoubleClick);
        }

        private void This_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //拖拉檔案到此處。結果會有拉兩個clip的BUG，
            //推測是UserControl裡沒處理，然後再往上丟到播放清單那邊再處理了一次。
            //故將event給截下來不處理。
            e.Handled = true;
        }

        private void This_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // These handlers live on shared managers, so they are attached here and removed in
            // This_Unloaded to keep the managers from calling a panel that has left the visual
            // tree.
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated += CurrentPlaylist_LEDSettingUpdated;
            ManagerService.TemplateManager.LightbarControlZoneChanged += TemplateManager_LightbarControlZoneChanged;
        }

        private void _wrapItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is matched case-insensitively, but the wrapper's own spelling is
            // what gets raised again.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName.Equals("LEDColor", StringComparison.OrdinalIgnoreCase))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        private void This_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated -= CurrentPlaylist_LEDSettingUpdated;
            ManagerService.TemplateManager.LightbarControlZoneChanged -= TemplateManager_LightbarControlZoneChanged;
            _wrapItem.PropertyChanged -= _wrapItem_PropertyChanged;

            //為了通知下層改變編輯月歷狀態為false。
            _wrapItem.Dispose();
        }

        private void CurrentPlaylist_LEDSettingUpdated(object sender, LEDSettingUpdateEventArgs args)
        {
            // The rule is the same one used in _update_UI_flag_by_zoneID, except that the enabled
            // flag and the mode come from the event arguments, which describe the new setting,
            // instead of being read back from the playlist.
            AllowLEDControl = (ManagerService.Settings.SupportFeature.Lightbar == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support) &&
                               args.IsEnabled && 
                               args.CurrentLEDMode == LEDMode.ByContent &&
                               this._zoneID.Equals(ManagerService.TemplateManager.LEDControlZoneID, StringComparison.OrdinalIgnoreCase);
        }

        private void TemplateManager_LightbarControlZoneChanged(object sender, string controlZoneID)
        {
            // Here the zone is compared with the ID delivered by the event rather than with
            // TemplateManager.LEDControlZoneID; the enabled flag and the mode are still read from
            // the current playlist.
            AllowLEDControl = (ManagerService.Settings.SupportFeature.Lightbar == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support) &&
                               ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable &&
                               ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == LEDMode.ByContent &&
                               this._zoneID.Equals(controlZoneID, StringComparison.OrdinalIgnoreCase);
        }

        #endregion        
    }
}
