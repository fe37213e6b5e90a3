/*
 * Implements the editing page for the current presentation of a playlist: it shows the
 * presentation thumbnail, tracks which template element the mouse is over (FocusID) and which one
 * is being edited (CurrEditID, held in EditInfoManager), and lays an editor over that element. An
 * image, video, ticker or empty-slot editor is placed on the canvas, and text elements open a
 * modeless text dialog. Points are mapped in both directions between canvas coordinates and the
 * template's page coordinates, so overlays line up with the scaled, centred preview image.
 * TemplateManager and EditInfoManager events are subscribed in Loaded, removed in Unloaded, and
 * mostly moved onto the dispatcher before they touch controls. Files dropped on the focused
 * element or on the open editor replace or extend its play items, and side controls write
 * screen-off times, volume and sync playback back to the current playlist.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.UI.Controls;
using SignExpress.UI.Utility;
using SignExpress.UI.Utility.Adapter;
using SignExpress.UI.Utility.ItemEditor;
using DragDropLib;
using Microsoft.Win32;

namespace SignExpress.UI.Page
{
    public partial class Page_TemplateEditor : UserControl, IPage, INotifyPropertyChanged
    {
        #region 常數
        /// <summary>
        /// The CurrEditID setter picks the mode from the element type: Playloop gives MediaItem,
        /// Logo gives Logo, Text gives Text, and anything else gives None. TextGroup is reached
        /// only from Text, when the mouse enters the option panel, and leaving the panel returns to
        /// Text.
        /// </summary>
        private enum EditMode : int
        {
            None = 0,
            MediaItem = 1,
            Text = 2,
            TextGroup = 3,
            Logo = 4,
        }

        /// <summary>
        /// Typed delegates let private methods be queued through Dispatcher.BeginInvoke, which
        /// takes a Delegate rather than a bare method group.
        /// </summary>
        private delegate void LoadCompletedCallback();
        private delegate void LoadStartCallback();
        private delegate void UpdateThumbnailCallback();
        #endregion

        #region 成員
        /// <summary>
        /// The modeless text dialog exists only while a text element is edited. It is created in
        /// _showTextEditDialog and set back to null by its own Closed handler.
        /// </summary>
        private TextEditDialog _dlgTextEdit = null;
        /// <summary>
        /// Holds the one overlay editor on the canvas. _clear_media_item_editor detaches every
        /// handler that _showMediaItemEdit attached and removes the editor before a new one is
        /// added.
        /// </summary>
        private FrameworkElement m_MediaItemEditor;
        /// <summary>
        /// Built once in the constructor and frozen, so the same read-only instance can be assigned
        /// to the preview each time a media or logo edit starts.
        /// </summary>
        private BlurEffect m_BlurEffect;
        private CtrlDefaultPresentationSetting _ctrlDefaultPresentationSetting;
        private CtrlInteractivityPresentationSetting _ctrlInteractivityPresentationSetting;
        private PresentationSetting _ctrlPresentationContent;
        /// <summary>
        /// The image behind the PreviewImage binding. Its setter disposes whichever image it
        /// replaces.
        /// </summary>
        private System.Drawing.Image _previewImage;
        /// <summary>
        /// The element under the cursor, which is separate from the edited element. An empty string
        /// means nothing is focused and the focus button is collapsed.
        /// </summary>
        private string _strFocusID = string.Empty;
        /// <summary>
        /// Delays single-click handling by 150 ms so that a double-click on the focus button can
        /// stop it before it runs.
        /// </summary>
        private DispatcherTimer _clickWaitTimer;
        /// <summary>
        /// Set true from the first click until that click is handled. While it is true, mouse moves
        /// do not move the focus, so the clicked element stays focused during the timer wait.
        /// </summary>
        private bool _duringSelection;
        /// <summary>
        /// Holds the dashed outline rectangles currently on the canvas for the edited text element
        /// or its group.
        /// </summary>
        private List<FrameworkElement> _listAffectedTextElement = new List<FrameworkElement>();
        /// <summary>
        /// The focus ID captured at the first click. The double-click handler uses it because
        /// hovering may have changed FocusID between the two clicks.
        /// </summary>
        private string _focusIDOnClicked = string.Empty;
        /// <summary>
        /// The pending thumbnail refresh on the dispatcher. It is read and replaced under
        /// lockobj_update_thumbnail so that a newer request can abort an older one still waiting.
        /// </summary>
        private DispatcherOperation _operation_update_thumbnail = null;
        private object lockobj_update_thumbnail = new object();
        private object lock_object_change_edit_mode = new object();
        /// <summary>
        /// The backing value for CurrEditMode. It is only read and written through that property,
        /// under lock_object_change_edit_mode.
        /// </summary>
        private EditMode _editmode = EditMode.None;

        /// <summary>
        /// Caches one playloop wrapper per playloop element ID, used as the drop target when files
        /// are dragged onto the focus button. _update_playloop_data swaps in fresh wrappers and
        /// disposes the old ones.
        /// </summary>
        private ConcurrentDictionary<string, WrapPlayloop> _dicPlayloop = new ConcurrentDictionary<string, WrapPlayloop>();
        #endregion

        #region Property

        /// <summary>
        /// Reloads everything through the same path used when the current presentation changes.
        /// </summary>
        public void Refresh()
        {
            _loadEditData();
        }

        /// <summary>
        /// Closes any open editor and saves the template cache before another page is shown. The
        /// switch is always allowed.
        /// </summary>
        public bool ConfirmSwitch(enumPage page)
        {
            Close_edit_mode();
            ManagerService.TemplateManager.SaveCache();
            return true;
        }

        /// <summary>
        /// Only Export is handled here: it closes edit mode. All other commands pass through
        /// untouched.
        /// </summary>
        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.Export:
                    {
                        Close_edit_mode();
                        break;
                    }
            }
        }

        /// <summary>
        /// Discard is enabled only when the current playlist reports changed content. The command
        /// is marked handled even without a playlist, and in that case the result is left as it
        /// was.
        /// </summary>
        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.Discrad:
                    {
                        Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;
                        if (null != playlist)
                        {
                            args.result = playlist.IsContentChanged;
                        }
                        args.handled = true;
                        break;
                    }
            }
        }
        #endregion

        #region 事件
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for bindings on this control. PreviewImage is the only property
        /// here that raises it.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Read from EditInfoManager on every access. The time-picker handlers change the returned
        /// value and assign it back through EditInfoManager.DefaultScreenOff.
        /// </summary>
        private TimeSlotInfo defaultScreenOff
        {
            get { return ManagerService.EditInfoManager.DefaultScreenOff; }
        }

        /// <summary>
        /// Bound by the view to show the thumbnail. Only this class sets it, through
        /// _setImageSource.
        /// </summary>
        public System.Drawing.Image PreviewImage
        {
            get { return _previewImage; }
            private set
            {
                if (_previewImage != null)
                {
                    _previewImage.Dispose();
                }
                _previewImage = value;
                OnPropertyChanged("PreviewImage");
            }
        }
        #endregion

        #region 一般
        /// <summary>
        /// The blur for media and logo editing uses quality bias and radius 10. Freezing it lets
        /// the single instance be reused.
        /// </summary>
        public Page_TemplateEditor()
        {
            InitializeComponent();
            m_BlurEffect = new BlurEffect { RenderingBias = RenderingBias.Quality, Radius = 10 };
            m_BlurEffect.Freeze();
        }

        /// <summary>
        /// Subscribes to every manager event this page reacts to, and Unloaded removes each one.
        /// The screen-off pickers are reset before _loadEditData so that _updateScreenOffPanel
        /// starts from the default times.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ManagerService.TemplateManager.LoadStartEvent += new LoadStartEventHandler(TemplateManager_LoadStartEvent);
            ManagerService.TemplateManager.LoadCompletedEvent += new LoadCompletedEventHandler(TemplateManager_LoadCompletedEvent);
            ManagerService.TemplateManager.UpdateThumbnailEvent += new UpdateThumbnailEventHandler(TemplateManager_UpdateThumbnailEvent);
            ManagerService.TemplateManager.PlayloopChangedEvent += new PlayloopChangedEventHandler(TemplateManager_PlayloopChangedEvent);
            ManagerService.TemplateManager.PlayloopPreviewIndexChangedEvent += new PlayloopPreviewIndexChangedEventHandler(TemplateManager_PlayloopPreviewIndexChangedEvent);
            ManagerService.TemplateManager.PlayloopItemChangedEvent += new PlayloopItemChangedEventHandler(TemplateManager_PlayloopItemChangedEvent);
            ManagerService.TemplateManager.LogoChangedEvent += new LogoChangedEventHandler(TemplateManager_LogoChangedEvent);
            ManagerService.TemplateManager.BgmEnableChangedEvent += new BgmChangedEventHandler(TemplateManager_BgmEnableChangedEvent);
            ManagerService.TemplateManager.TickerChangedEvent += new TickerChangedEventHandler(TemplateManager_TickerChangedEvent);
            ManagerService.TemplateManager.LightbarControlZoneChanged += new TemplateManager.LightbarControlZoneChangeEventHandler(TemplateManager_LightbarControlZoneChanged);

            ManagerService.EditInfoManager.CurrentPresentationChanged += EditInfoManager_CurrentPresentationChanged;
            ManagerService.EditInfoManager.PlaylistUpdated += EditInfoManager_PlaylistUpdated;

            ManagerService.LangManager.CultureChanged += LangManager_CultureChanged;

            _clear_screenOff_panel();
            _loadEditData();
            // Option panel
            this.ToolPanel.ShowDetail = true;

            // A new timer is built on every Loaded. It runs at Background priority on this
            // thread's dispatcher, and its Tick fires the single-click path 150 ms after the first
            // click unless a double-click stops it.
            _clickWaitTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
            _clickWaitTimer.Tick += new EventHandler(mouseWaitTimer_Tick);
            _clickWaitTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
        }

        /// <summary>
        /// Removes exactly the handlers added in Loaded. Removing through a new delegate instance
        /// works because delegate equality compares target and method. Editing is closed and focus
        /// cleared so that no overlay is left behind.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ManagerService.TemplateManager.LoadStartEvent -= new LoadStartEventHandler(TemplateManager_LoadStartEvent);
            ManagerService.TemplateManager.LoadCompletedEvent -= new LoadCompletedEventHandler(TemplateManager_LoadCompletedEvent);
            ManagerService.TemplateManager.UpdateThumbnailEvent -= new UpdateThumbnailEventHandler(TemplateManager_UpdateThumbnailEvent);
            ManagerService.TemplateManager.PlayloopChangedEvent -= new PlayloopChangedEventHandler(TemplateManager_PlayloopChangedEvent);
            ManagerService.TemplateManager.PlayloopPreviewIndexChangedEvent -= new PlayloopPreviewIndexChangedEventHandler(TemplateManager_PlayloopPreviewIndexChangedEvent);
            ManagerService.TemplateManager.PlayloopItemChangedEvent -= new PlayloopItemChangedEventHandler(TemplateManager_PlayloopItemChangedEvent);
            ManagerService.TemplateManager.LogoChangedEvent -= new LogoChangedEventHandler(TemplateManager_LogoChangedEvent);
            ManagerService.TemplateManager.BgmEnableChangedEvent -= new BgmChangedEventHandler(TemplateManager_BgmEnableChangedEvent);
            ManagerService.TemplateManager.TickerChangedEvent -= new TickerChangedEventHandler(TemplateManager_TickerChangedEvent);
            ManagerService.TemplateManager.LightbarControlZoneChanged -= new TemplateManager.LightbarControlZoneChangeEventHandler(TemplateManager_LightbarControlZoneChanged);


            ManagerService.EditInfoManager.CurrentPresentationChanged -= EditInfoManager_CurrentPresentationChanged;
            ManagerService.EditInfoManager.PlaylistUpdated -= EditInfoManager_PlaylistUpdated;

            ManagerService.LangManager.CultureChanged -= LangManager_CultureChanged;

            Close_edit_mode();
            FocusID = string.Empty;
        }

        /// <summary>
        /// Invoke runs the reload synchronously on the application dispatcher, so the event may be
        /// raised from any thread.
        /// </summary>
        private void EditInfoManager_CurrentPresentationChanged(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(_loadEditData);
        }

        /// <summary>
        /// CurrEditID is read when the event arrives and passed as the lambda's argument, so the
        /// editor that is re-shown is the one that was open at that moment.
        /// </summary>
        private void EditInfoManager_PlaylistUpdated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action<string>(
                (elementID) =>
                {
                    _prepare_playloop_data();

                    _showHideVideoIcon();
                    _resetMediaItemEdit(elementID);
                }), CurrEditID);
        }

        /// <summary>
        /// Passes the culture change to the option panel and, when a playloop is being edited, to
        /// its wrapper so its texts are rebuilt.
        /// </summary>
        private void LangManager_CultureChanged(object sender, EventArgs e)
        {
            _option_panel.CultureChanged();

            var meta = ManagerService.EditInfoManager.CurrEditElementMetaData;
            if (meta is WrapPlayloop)
            {
                ((WrapPlayloop)meta).CultureChanged();
            }
        }

        /// <summary>
        /// Runs the full reload sequence. It drops the pending thumbnail reference, blanks the
        /// preview, closes editing and clears focus, then refreshes the option panel. With no
        /// playlist it stops there. A missing or screen-off presentation is handed back to
        /// EditInfoManager to select a valid one, and the page is not filled. Otherwise it fills
        /// the side panels, opens the template with the playlist's function filter, and shows the
        /// thumbnail.
        /// </summary>
        private void _loadEditData()
        {
            // Only the reference is cleared, so an operation already queued can still run, and the
            // next thumbnail event will not abort it.
            lock (lockobj_update_thumbnail)
            {
                _operation_update_thumbnail = null;
            }

            _clear_ImagePreviewSource();
            Close_edit_mode();
            FocusID = string.Empty;

            _updateOptionPanel();
            if (null != ManagerService.EditInfoManager.CurrentPlaylist)
            {
                var presentation = ManagerService.EditInfoManager.CurrentPresentation;
                if (null == presentation || presentation.IsScreenOff)
                {
                    ManagerService.EditInfoManager.ChangeCurrentPresentationToValid();
                    return;
                }

                // The tool panel is shown only for Interactivity templates.
                ToolPanel.Visibility = (presentation.TemplateSpecialType == TemplateSpecialType.Interactivity)
                                ? System.Windows.Visibility.Visible
                                : System.Windows.Visibility.Collapsed;
                _update_playlist_info();
                _updateScreenOffPanel();
                _update_presentations_info();

                ManagerService.TemplateManager.Open(presentation, 
                    ManagerService.EditInfoManager.CurrentPlaylist.FuncFilter);
                _setImagePreviewSource();
            }
        }

        /// <summary>
        /// Copies the playlist volume into the slider. The sync checkbox is shown only when the
        /// playlist's function filter supports synchronized playback, and only then is its state
        /// copied.
        /// </summary>
        private void _update_playlist_info()
        {
            ctlVolume.Value = ManagerService.EditInfoManager.CurrentPlaylist.Volume;
            if (ManagerService.EditInfoManager.CurrentPlaylist.FuncFilter.Support_SyncPlayback)
            {
                ckboxSyncPlayback.IsChecked = ManagerService.EditInfoManager.CurrentPlaylist.IsSyncronizePlaybackEnable;
                ckboxSyncPlayback.Visibility = Visibility.Visible;
            }
            else
            {
                ckboxSyncPlayback.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets both pickers from the stored default screen-off begin and end times, using their
        /// tick counts.
        /// </summary>
        private void _clear_screenOff_panel()
        {
            timeScreenOffBegin2.Value = new TimeSpan(defaultScreenOff.BeginTime.Ticks);
            timeScreenOffEnd2.Value = new TimeSpan(defaultScreenOff.EndTime.Ticks);
        }

        /// <summary>
        /// The screen-off panel appears only for the default time slot. When default screen-off is
        /// enabled, the pickers are reloaded from the stored times.
        /// </summary>
        private void _updateScreenOffPanel()
        {
            if (ManagerService.EditInfoManager.CurrentTimeSlot.IsDefault)
            {
                panelScreenOff.Visibility = System.Windows.Visibility.Visible;
                ckboxScreenOff.IsChecked = ManagerService.EditInfoManager.IsEnableDefaultScreenOff;
                if (true == ckboxScreenOff.IsChecked)
                {
                    _clear_screenOff_panel();
                }
            }
            else
            {
                panelScreenOff.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a 1-based counter only when there is more than one presentation. For example,
        /// index 2 of 5 shows "3 / 5". With a single presentation the panel is collapsed.
        /// </summary>
        private void _update_presentations_info()
        {
            ReadOnlyCollection<Presentation> listpresentations = ManagerService.EditInfoManager.Presentations;
            if (listpresentations.Count() > 1)
            {
                tbCurrSlide.Text = string.Format("{0} / {1}", CurrPresentationIndex + 1, listpresentations.Count());
                pnlPresentations.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                pnlPresentations.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The position of the current presentation in the list, found with IndexOf, so it is -1
        /// when the current one is not in the list.
        /// </summary>
        private int CurrPresentationIndex
        {
            get { return ManagerService.EditInfoManager.Presentations.IndexOf(ManagerService.EditInfoManager.CurrentPresentation); }
        }

        #endregion

        #region Playlist

        #region 事件
        /// <summary>
        /// Template loading may signal from another thread, so the UI work is queued
        /// asynchronously.
        /// </summary>
        private void TemplateManager_LoadStartEvent()
        {
            this.Dispatcher.BeginInvoke(new LoadStartCallback(_templateLoadStart));
        }

        /// <summary>
        /// While a template loads, the focus button and video icon are hidden, editing is closed,
        /// the tool panel content is disabled, and the progress bar is shown.
        /// </summary>
        private void _templateLoadStart()
        {
            this.btnFocus.Visibility = Visibility.Hidden;
            panelVideoIcon.Visibility = System.Windows.Visibility.Hidden;

            Close_edit_mode();
            if (null != ToolPanel.OpenPanelContent)
            {
                ToolPanel.OpenPanelContent.IsEnabled = false;
            }

            var command = Commands.ShowHideProgressBar;
            if (command.CanExecute(true))
            {
                command.Execute(true);
            }
        }

        private void TemplateManager_LoadCompletedEvent()
        {
            this.Dispatcher.BeginInvoke(new LoadCompletedCallback(_presentationLoadCompleted));
        }

        /// <summary>
        /// Creates the three setting controls once and reuses them across loads. The presentation
        /// type decides which are shown; the slide settings appear only when there is more than one
        /// slide. Each visible control gets a new wrapper as DataContext after the old one is
        /// disposed. The panel container is built once, then enabled again, and the playloop drop
        /// cache is rebuilt before the progress bar is hidden.
        /// </summary>
        private void _presentationLoadCompleted()
        {
            if (null == _ctrlDefaultPresentationSetting)
            {
                _ctrlDefaultPresentationSetting = new CtrlDefaultPresentationSetting();
                _ctrlDefaultPresentationSetting.MouseDoubleClick += _ctrlDefaultPresentationSetting_MouseDoubleClick;
            }
            if (null == _ctrlInteractivityPresentationSetting)
            {
                _ctrlInteractivityPresentationSetting = new CtrlInteractivityPresentationSetting();
                _ctrlInteractivityPresentationSetting.MouseDoubleClick += _ctrlInteractivityPresentationSetting_MouseDoubleClick;
            }
            if (null == _ctrlPresentationContent)
            {
                _ctrlPresentationContent = new PresentationSetting();
            }

            switch (ManagerService.EditInfoManager.CurrentPresentType)
            {
                case EditInfoManager.PresentationType.Slide:
                    _ctrlDefaultPresentationSetting.Visibility = ManagerService.EditInfoManager.Slides.Count() > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    _ctrlInteractivityPresentationSetting.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case EditInfoManager.PresentationType.Interactivity:
                    _ctrlDefaultPresentationSetting.Visibility = System.Windows.Visibility.Collapsed;
                    _ctrlInteractivityPresentationSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case EditInfoManager.PresentationType.ScreenOff:
                    _ctrlDefaultPresentationSetting.Visibility = System.Windows.Visibility.Collapsed;
                    _ctrlInteractivityPresentationSetting.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
            _ctrlPresentationContent.Visibility = System.Windows.Visibility.Visible;

            // Disposing the previous wrapper before replacing it releases whatever it held from
            // the slide of the last load.
            if (System.Windows.Visibility.Visible == _ctrlDefaultPresentationSetting.Visibility)
            {
                var d = _ctrlDefaultPresentationSetting.DataContext as IDisposable;
                if (null != d)
                {
                    d.Dispose();
                }
                _ctrlDefaultPresentationSetting.DataContext = new WrapSlideInfo(ManagerService.EditInfoManager.CurrentSlide);
            }
            if (System.Windows.Visibility.Visible == _ctrlInteractivityPresentationSetting.Visibility)
            {
                var d = _ctrlInteractivityPresentationSetting.DataContext as IDisposable;
                if (null != d)
                {
                    d.Dispose();
                }
                _ctrlInteractivityPresentationSetting.DataContext = new WrapInteractivityInfo(ManagerService.EditInfoManager.CurrentSlide, ManagerService.EditInfoManager.CurrentInteractivity);
            }
            _ctrlPresentationContent.Refresh();

            // OpenPanelContent stays in place after the first load, so later loads only change
            // visibility and data on the same controls.
            if (null == ToolPanel.OpenPanelContent)
            {
                var panelA = new StackPanel();
                panelA.Children.Add(_ctrlDefaultPresentationSetting);
                panelA.Children.Add(_ctrlInteractivityPresentationSetting);
                panelA.Children.Add(_ctrlPresentationContent);
                ToolPanel.OpenPanelContent = new System.Windows.Controls.ContentControl { Content = panelA };
            }
            ToolPanel.OpenPanelContent.IsEnabled = true;

            _showHideVideoIcon();
            _prepare_playloop_data();

            var command = Commands.ShowHideProgressBar;
            if (command.CanExecute(false))
            {
                command.Execute(false);
            }
        }

        /// <summary>
        /// Rebuilds the drop-target wrapper for every element of the current presentation.
        /// _update_playloop_data skips IDs that are not playloops, and screen-off presentations are
        /// skipped entirely.
        /// </summary>
        private void _prepare_playloop_data()
        {
            var presentation = ManagerService.EditInfoManager.CurrentPresentation;
            if (null != presentation && !presentation.IsScreenOff)
            {
                foreach (string id in presentation.ElementIDs)
                {
                    _update_playloop_data(id);
                }
            }
        }

        /// <summary>
        /// The double-clicked control's DataContext is the WrapSlideInfo set in
        /// _presentationLoadCompleted.
        /// </summary>
        void _ctrlDefaultPresentationSetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var wsld = (sender as Control).DataContext as WrapSlideInfo;
            _show_set_slide_dialog(wsld);
        }

        /// <summary>
        /// The dialog edits the wrapper in place. Only an explicit false result cancels; otherwise
        /// the edited content is pushed to EditInfoManager.
        /// </summary>
        private void _show_set_slide_dialog(WrapSlideInfo wsld)
        {
            var dlg = new SlideSettingDialog(wsld);
            dlg.Owner = Application.Current.MainWindow;
            if (false == dlg.ShowDialog())
            {
                return;
            }

            ManagerService.EditInfoManager.UpdateSlide(wsld.Content);
        }

        void _ctrlInteractivityPresentationSetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _do_set_interactivity((sender as Control).DataContext as WrapInteractivityInfo);
        }

        /// <summary>
        /// Writes the interactivity content back only when the dialog was not cancelled.
        /// </summary>
        private void _do_set_interactivity(WrapInteractivityInfo w)
        {
            if (_show_set_interactivity_dialog(w))
            {
                ManagerService.EditInfoManager.UpdateInteractivity(w.Content);
            }
        }

        /// <summary>
        /// Returns false only when ShowDialog returns false, so a null result counts as accepted.
        /// </summary>
        private bool _show_set_interactivity_dialog(WrapInteractivityInfo wact)
        {
            var dlg = new InteractivitySettingDialog(wact);
            dlg.Owner = Application.Current.MainWindow;
            if (false == dlg.ShowDialog())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ignores thumbnails for any presentation other than the current one. The lock keeps the
        /// check-abort-replace step in _invoke_update_thumbnail atomic against _loadEditData.
        /// </summary>
        private void TemplateManager_UpdateThumbnailEvent(object sender, UpdateThumbnailEventArgs e)
        {
            if (e.Information.id.Equals(ManagerService.EditInfoManager.CurrentPresentation.UUID))
            {
                lock (this.lockobj_update_thumbnail)
                    this._invoke_update_thumbnail(new UpdateThumbnailCallback(_setImagePreviewSource), ref _operation_update_thumbnail);
            }
        }

        /// <summary>
        /// Aborts a still-pending refresh before queuing the new one, so a burst of thumbnail
        /// events results in a single refresh with the latest image. A completed operation is left
        /// alone.
        /// </summary>
        private void _invoke_update_thumbnail(UpdateThumbnailCallback callback, ref DispatcherOperation operation)
        {
            if (null != operation && operation.Status != DispatcherOperationStatus.Completed)
            {
                operation.Abort();
            }
            operation = Dispatcher.BeginInvoke(callback);
        }

        /// <summary>
        /// Rebuilds the editor only if the changed playloop is the one being edited. The video icon
        /// and cached drop wrapper are refreshed in every case.
        /// </summary>
        private void TemplateManager_PlayloopChangedEvent(string strID)
        {
            if (CurrEditID == strID)
            {
                _resetMediaItemEdit(strID);
            }
            _showHideVideoIcon();
            _update_playloop_data(strID);
        }

        private void TemplateManager_PlayloopPreviewIndexChangedEvent(string strID)
        {
            if (CurrEditID == strID)
            {
                _resetMediaItemEdit(strID);
            }
        }

        /// <summary>
        /// An item change matters to the open editor only when the changed index is the one being
        /// previewed. The cached wrapper is refreshed regardless.
        /// </summary>
        private void TemplateManager_PlayloopItemChangedEvent(string strID, int index)
        {
            if (CurrEditID == strID && (index == ManagerService.TemplateManager.GetCurrPreviewIndex(strID)))
            {
                _resetMediaItemEdit(strID);
            }
            _update_playloop_data(strID);
        }

        /// <summary>
        /// Moves focus and the editor to the changed control zone unless that zone is already the
        /// edited element.
        /// </summary>
        private void TemplateManager_LightbarControlZoneChanged(object sender, string controlZoneID)
        {
            if (CurrEditID != controlZoneID)
            {
                FocusID = controlZoneID;
                _showMediaItemEdit(FocusID);
            }
        }

        /// <summary>
        /// When the logo is enabled, focus and the editor switch to the element ID "logo". When it
        /// is disabled while a logo is being edited, the editor is closed.
        /// </summary>
        private void TemplateManager_LogoChangedEvent(string strID)
        {
            if (ManagerService.TemplateManager.IsLogoEnabled)
            {
                FocusID = "logo";
                _showMediaItemEdit(FocusID);
            }
            else if (ELEMENT_TYPE.Logo == ManagerService.TemplateManager.GetElementType(CurrEditID))
            {
                FocusID = string.Empty;
                _hideMediaItemEdit();
            }
        }

        private void TemplateManager_BgmEnableChangedEvent(string strID)
        {
            _resetMediaItemEdit(CurrEditID);
        }

        /// <summary>
        /// First clears focus and the editor if they belong to this ticker. If the ticker is
        /// enabled but its playloop is empty, the user picks a ticker mode and then a file, which
        /// is appended to the playloop. Cancelling either dialog or a failed append turns the
        /// ticker back off, so an enabled ticker never stays empty through this path.
        /// </summary>
        private void TemplateManager_TickerChangedEvent(string strID)
        {
            if (strID == FocusID)
            {
                FocusID = string.Empty;
            }

            if (strID == CurrEditID)
            {
                _hideMediaItemEdit();
            }

            if (ManagerService.TemplateManager.IsTickerEnable
                && ManagerService.TemplateManager.GetPlayloop(strID).Items.Count <= 0)
            {
                // Setting CurrEditID on a playloop creates the WrapPlayloop that is read back
                // below as the edit metadata.
                CurrEditID = strID;
                var wp = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
                if (null == wp)
                {
                    return;
                }

                var dlg = new TickerModeDialog();
                dlg.Owner = Application.Current.MainWindow;
                bool result = false;
                if (true == dlg.ShowDialog())
                {
                    List<Type> typeFilter = new List<Type>();
                    if (TickerMode.Text == dlg.TickerMode)
                    {
                        typeFilter.Add(typeof(TickerPlayitem));
                    }
                    else
                    {
                        typeFilter.Add(typeof(WidgetPlayitem));
                    }

                    string mediapath = _select_file(strID, typeFilter);
                    if (!string.IsNullOrEmpty(mediapath))
                    {
                        List<string> listDroppedFile = new List<string>();
                        listDroppedFile.Add(mediapath);

                        if (typeFilter.Count > 0)
                        {
                            result = wp.AppendFiles(typeFilter, listDroppedFile);
                        }
                        else
                        {
                            result = wp.AppendFiles(listDroppedFile);
                        }
                    }
                }

                if (!result)
                {
                    ManagerService.TemplateManager.IsTickerEnable = false;
                }
            }
        }

        /// <summary>
        /// An empty ID is ignored. Otherwise focus moves to the ID and its editor is rebuilt at the
        /// current layout.
        /// </summary>
        private void _resetMediaItemEdit(string strID)
        {
            if (string.IsNullOrEmpty(strID))
            {
                return;
            }

            FocusID = strID;
            _showMediaItemEdit(strID);
        }
        #endregion

        #region 滑鼠事件
        /// <summary>
        /// The timer is stopped first so each click is handled only once.
        /// </summary>
        void mouseWaitTimer_Tick(object sender, EventArgs e)
        {
            _clickWaitTimer.Stop();
            _handle_one_click_event();
        }

        /// <summary>
        /// While a modal editor is waiting, the click only asks it to show its hint. For a playloop
        /// with no edit in progress, setting CurrEditID enters MediaItem mode; the setter's call to
        /// _updateOptionPanel then reaches _resetMediaItemEdit, which builds the editor. Unknown
        /// elements close editing.
        /// </summary>
        private void _handle_one_click_event()
        {
            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                ManagerService.ViewManager.ModalControl.Hint();
                return;
            }

            switch (ManagerService.TemplateManager.GetElementType(FocusID))
            {
                case ELEMENT_TYPE.Text:
                    _showTextEditDialog();
                    break;
                case ELEMENT_TYPE.Playloop:
                    if (EditMode.None == CurrEditMode)
                    {
                        CurrEditID = FocusID; // change MediaItem
                    }
                    else
                    {
                        _showMediaItemEdit(FocusID);
                    }
                    break;
                case ELEMENT_TYPE.Logo:
                    _showMediaItemEdit(FocusID);
                    break;
                default:
                    Close_edit_mode();
                    break;
            }
            _duringSelection = false;
        }

        /// <summary>
        /// With no edit in progress the click waits for the timer so a double-click can take over.
        /// While editing, it is handled immediately.
        /// </summary>
        private void btnFocus_Click(object sender, RoutedEventArgs e)
        {
            _duringSelection = true;
            _focusIDOnClicked = FocusID;

            if (EditMode.None == CurrEditMode)
            {
                _clickWaitTimer.Start();
            }
            else
            {
                _handle_one_click_event();
            }
        }

        /// <summary>
        /// Stops the pending single click, then opens the current preview item of the playloop
        /// clicked first in its associated Windows program. The event is marked handled.
        /// </summary>
        private void btnFocus_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _clickWaitTimer.Stop();

            if (ELEMENT_TYPE.Playloop == ManagerService.TemplateManager.GetElementType(_focusIDOnClicked))
            {
                _open_playitem_by_windows_program(_focusIDOnClicked);
            }
            e.Handled = true;
            _duringSelection = false;
        }


        /// <summary>
        /// The temporary wrapper is disposed after use, and the item is opened only when the
        /// wrapper says it can be.
        /// </summary>
        private void _open_playitem_by_windows_program(string id)
        {
            var playitem = ManagerService.TemplateManager.GetCurrPreviewPlayItem(id);
            if (null != playitem)
            {
                using (var w = WrapPlayitem.GenerateWrapPlayitem(playitem, FocusID))
                {
                    if (w.CanOpenedByWindowsProgram)
                    {
                        w.OpenByWindowsProgram();
                    }
                }
            }
        }
        #endregion

        #region EditArea
        /// <summary>
        /// Applies the image editor's result to the playloop's current preview item or to the logo,
        /// then writes it back. After that the editor is rebuilt if the option panel is visible and
        /// closed otherwise. The video editor path only copies the fill mode for items that support
        /// it and replaces the item.
        /// </summary>
        private void _mediaItemEdit_SaveClickEvent()
        {
            if (m_MediaItemEditor is SignExpress.UI.Utility.ItemEditor.ImageEditor)
            {
                ELEMENT_TYPE type = ManagerService.TemplateManager.GetElementType(CurrEditID);
                ImagePlayitem playitem = null;
                if (ELEMENT_TYPE.Playloop == type)
                {
                    playitem = (ImagePlayitem)ManagerService.TemplateManager.GetCurrPreviewPlayItem(CurrEditID);
                }
                else if (ELEMENT_TYPE.Logo == type)
                {
                    playitem = ManagerService.TemplateManager.GetLogo(CurrEditID).Item as ImagePlayitem;
                }
                // Nothing is saved if the element is neither a playloop nor a logo, or if its item
                // is not an image.
                if (null == playitem)
                {
                    return;
                }

                var editControl = m_MediaItemEditor as SignExpress.UI.Utility.ItemEditor.ImageEditor;
                // Fit and Stretch store only the fill mode. Crop also stores the size and
                // offset the user set.
                switch (editControl.Fill)
                {
                    case FillOption.Fit:
                    case FillOption.Stretch:
                        {
                            playitem.FillOption = editControl.Fill;
                            break;
                        }
                    case FillOption.Crop:
                        {
                            // Canvas positions include the centring offset that
                            // _convertBrowserPtToImage adds, so it is subtracted before scaling to
                            // page units. Example: page width 1920 shown 960 wide with zero
                            // offset; whole-image left at canvas 100 becomes page 200, and right
                            // at 580 becomes page 1160.
                            var ptCtrlImgEditAreaPosInBrowser = _convertImagePtToBrowser(new System.Windows.Point(
                                Canvas.GetLeft(editControl) + editControl.WholeImage.Left - (_imagePreviewPanel.Width - _imagePreview.ActualWidth) / 2,
                                Canvas.GetTop(editControl) + editControl.WholeImage.Top - (_imagePreviewPanel.Height - _imagePreview.ActualHeight) / 2));
                            var ptCtrlImgEditAreaEndPosInBrowser = _convertImagePtToBrowser(new System.Windows.Point(
                                Canvas.GetLeft(editControl) + editControl.WholeImage.Right - (_imagePreviewPanel.Width - _imagePreview.ActualWidth) / 2,
                                Canvas.GetTop(editControl) + editControl.WholeImage.Top - (_imagePreviewPanel.Height - _imagePreview.ActualHeight) / 2));

                            // The element's page rectangle gives the origin that the crop offset
                            // is measured from.
                            var rectElementPosInBrowser = ManagerService.TemplateManager.GetElementRect(CurrEditID);
                            var ptElementPosInBrowser = new System.Drawing.Point(rectElementPosInBrowser.Left, rectElementPosInBrowser.Top);

                            playitem.FillOption = FillOption.Crop;
                            // Only X of the end point is used, giving the displayed image width in
                            // page units; with the example above, 1160 - 200 = 960.
                            playitem.Width = ptCtrlImgEditAreaEndPosInBrowser.X - ptCtrlImgEditAreaPosInBrowser.X;
                            // LeftTop is the element origin minus the image origin. With the
                            // element at page x 400 and the image at 200, it is 200, meaning the
                            // element starts 200 units inside the image.
                            playitem.LeftTop =
                                new System.Drawing.Point(ptElementPosInBrowser.X - ptCtrlImgEditAreaPosInBrowser.X,
                                    ptElementPosInBrowser.Y - ptCtrlImgEditAreaPosInBrowser.Y);
                            break;
                        }
                }

                if (ELEMENT_TYPE.Playloop == type)
                {
                    var wp = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
                    if (null != wp)
                    {
                        // The edited item goes back into the slot that is currently previewed.
                        wp.ReplacePlayitem(ManagerService.TemplateManager.GetCurrPreviewIndex(CurrEditID), playitem);
                    }
                }
                else if (ELEMENT_TYPE.Logo == type)
                {
                    ManagerService.TemplateManager.SetLogo(CurrEditID, playitem);
                }

                if (Visibility.Visible == _option_panel.Visibility)
                {
                    _resetMediaItemEdit(CurrEditID);
                }
                else
                {
                    _hideMediaItemEdit();
                }
            }
            else if (m_MediaItemEditor is SignExpress.UI.Utility.ItemEditor.VideoEditor)
            {
                var editControl = m_MediaItemEditor as SignExpress.UI.Utility.ItemEditor.VideoEditor;
                Playitem playitem = ManagerService.TemplateManager.GetCurrPreviewPlayItem(CurrEditID);
                if (playitem is IFillOption)
                {
                    ((IFillOption)playitem).FillOption = editControl.Fill;
                }

                var wp = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
                if (null != wp)
                {
                    wp.ReplacePlayitem(ManagerService.TemplateManager.GetCurrPreviewIndex(CurrEditID), playitem);
                }
            }
        }

        /// <summary>
        /// Chooses where the new item comes from. Video-in and IPTV items are created empty. Web
        /// media comes from a URL dialog offering the image and video kinds the playloop supports.
        /// Anything else comes from a file dialog, limited to widgets or, for a logo, to images.
        /// When no item results, nothing changes. A playloop replaces its previewed item, or
        /// appends when the preview index is negative, and a logo is set directly.
        /// </summary>
        private void _change_current_playitem(string strID, Type type)
        {
            var elementType = ManagerService.TemplateManager.GetElementType(strID);
            var wp = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;

            Playitem playitem = null;
            if (typeof(VideoinPlayitem) == type)
            {
                playitem = new VideoinPlayitem();
            }
            else if (typeof(IPTVPlayitem) == type)
            {
                playitem = new IPTVPlayitem();
            }
            else if (typeof(WebMediaPlayitem) == type)
            {
                // The URL dialog offers only the web media kinds this element accepts for the
                // current template type.
                var supportedTypes = ManagerService.TemplateManager.GetSupportedPlayloopItemType(strID, ManagerService.EditInfoManager.CurrentPresentation.TemplateSpecialType);
                var wm = new List<WebMediaPlayitem.WebMediaType>();
                if (supportedTypes.Contains(typeof(WebImagePlayitem)))
                {
                    wm.Add(WebMediaPlayitem.WebMediaType.Image);
                }
                if (supportedTypes.Contains(typeof(WebVideoPlayitem)))
                {
                    wm.Add(WebMediaPlayitem.WebMediaType.Video);
                }
                var info = new AddMediaURLViewModel(wm, false);
                var dlg = new AddMediaURLDialog { DataContext = info, Owner = Application.Current.MainWindow };
                if (true == dlg.ShowDialog())
                {
                    // Only the first entered URL is used, along with the optional credentials.
                    playitem = WebMediaPlayitem.Create(new Uri(info.MediaURLs.FirstOrDefault()), info.Username, info.Password);
                }
            }
            else
            {
                // An empty filter means any type the playloop supports. FilePlayitem from
                // SelectFile takes this path with no filter, unless the element is a logo.
                var typeFilter = new List<Type>();
                if (typeof(WidgetPlayitem) == type)
                {
                    typeFilter.Add(typeof(WidgetPlayitem));
                }
                else if (ELEMENT_TYPE.Logo == elementType)
                {
                    typeFilter.Add(typeof(ImagePlayitem));
                }

                var mediapath = _select_file(strID, typeFilter);
                if (!string.IsNullOrEmpty(mediapath))
                {
                    if (ELEMENT_TYPE.Logo == elementType)
                    {
                        playitem = WrapPlayitem.GeneratePlayitemByFile(strID, typeFilter, mediapath);
                    }
                    else if (null != wp)
                    {
                        WrapPlayitem w = null;
                        // The wrapper only serves to build the item. It is disposed in finally,
                        // whether or not generation succeeded, and only its Item is kept.
                        try
                        {
                            if (typeFilter.Count > 0)
                            {
                                if (wp.GenerateWrapPlayitem(ref w, typeFilter, mediapath))
                                {
                                    playitem = w.Item;
                                }
                            }
                            else
                            {
                                if (wp.GenerateWrapPlayitem(ref w, mediapath))
                                {
                                    playitem = w.Item;
                                }
                            }
                        }
                        finally
                        {
                            if (null != w)
                            {
                                w.Dispose();
                            }
                        }
                    }
                }
            }

            if (null == playitem)
            {
                // do not change
                return;
            }

            if (ELEMENT_TYPE.Playloop == elementType)
            {
                var curr_playitem_index = ManagerService.TemplateManager.GetCurrPreviewIndex(strID);
                // A negative preview index means there is no current item, so the new item is
                // appended instead of replaced.
                if (curr_playitem_index >= 0)
                {
                    wp.ReplacePlayitem(curr_playitem_index, playitem);
                }
                else
                {
                    wp.AppendPlayitem(playitem);
                }

                _showHideVideoIcon();
            }
            else if (ELEMENT_TYPE.Logo == elementType)
            {
                ManagerService.TemplateManager.SetLogo(strID, playitem as ImagePlayitem);
            }


            // With the option panel visible the editor is rebuilt. Otherwise it is closed, except
            // for a logo, whose editor stays open.
            if (Visibility.Visible == _option_panel.Visibility)
            {
                _resetMediaItemEdit(strID);
            }
            else if (ELEMENT_TYPE.Logo != elementType)
            {
                _hideMediaItemEdit();
            }
        }

        /// <summary>
        /// Shows an open-file dialog and returns the chosen path, or an empty string on cancel. The
        /// lower-cased extension list comes from the requested types, or from the playloop's
        /// supported extensions when none are given. For Interactivity playlists the filter is a
        /// label plus WrapPlayitem.GetOpenFileFilter over those extensions. Any other playlist gets
        /// a fixed filter that replaces whatever was built.
        /// </summary>
        private string _select_file(string strID, List<Type> listConfineType)
        {
            List<string> orders = new List<string>();

            var dlg = new OpenFileDialog();
            if (listConfineType.Count > 0)
            {
                foreach (Type t in listConfineType)
                {
                    if (t == typeof(WidgetPlayitem))
                    {
                        foreach (string extName in WidgetPlayitem.SupportFileExtension)
                        {
                            orders.Add(extName.ToLower());
                        }
                        // Widget selection starts in the "widget" folder under the internal
                        // content directory.
                        dlg.InitialDirectory = System.IO.Path.Combine(ManagerService.Settings.InternalContentDir, "widget");
                        if (string.IsNullOrEmpty(dlg.Filter))
                        {
                            dlg.Filter = "Widget Files|";
                        }
                    }
                    else if (t == typeof(TickerPlayitem))
                    {
                        foreach (string extName in TickerPlayitem.SupportFileExtension)
                        {
                            orders.Add(extName.ToLower());
                        }
                        dlg.Filter = "Media Files|";
                    }
                    else if (t == typeof(ImagePlayitem))
                    {
                        foreach (string extName in ImagePlayitem.SupportFileExtension)
                        {
                            orders.Add(extName.ToLower());
                        }
                        dlg.Filter = "Media Files|";
                    }
                    else
                    {
                        // Only widget, ticker and image types are supported as restrictions. Any
                        // other type throws.
                        throw new NotImplementedException();
                    }
                }
            }
            else
            {
                foreach (string extName in ManagerService.TemplateManager.GetPlayloopSupportFileExtension(strID))
                {
                    orders.Add(extName.ToLower());
                }
                dlg.Filter = "Media Files|";
            }

            if (ManagerService.EditInfoManager.CurrentPlaylist.TemplateSpecialType == TemplateSpecialType.Interactivity)
            {
                dlg.Filter += WrapPlayitem.GetOpenFileFilter(orders);
            }
            else
            {
                dlg.Filter = "Media Files (MP3, MPEG-1, DivX, JPEG) | *.mp3;*.mpg;*.mpeg;*.avi;*.divx;*.jpg;*.jpeg;"; 
            }

            if (false == dlg.ShowDialog(Application.Current.MainWindow))
            {
                return string.Empty;
            }

            return dlg.FileName;
        }

        /// <summary>
        /// Resizing the panel changes the image scale, so every overlay is laid out again.
        /// </summary>
        private void _imagePreviewPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _resetImageItem();
        }

        /// <summary>
        /// Re-lays out every overlay for the current scale and mode. Text modes redraw their
        /// outlines, and media and logo modes rebuild the editor at the new position. The focus
        /// button, gray panel and video icon follow.
        /// </summary>
        void _resetImageItem()
        {
            switch (CurrEditMode)
            {
                case EditMode.Text:
                case EditMode.TextGroup:
                    _updateAffectedTextElement();
                    break;
                case EditMode.MediaItem:
                case EditMode.Logo:
                    _resetMediaItemEdit(CurrEditID);
                    break;
            }
            _updateFocusBtn();
            _resetPanelGrayPosition();
            _showHideVideoIcon();
        }

        /// <summary>
        /// The image is centred in the panel, so half the spare space gives its top-left. Example:
        /// panel width 800 and image width 600 give left 100.
        /// </summary>
        private void _resetPanelGrayPosition()
        {
            Canvas.SetLeft(this.panelGray, (this._imagePreviewPanel.Width - this._imagePreview.ActualWidth) / 2);
            Canvas.SetTop(this.panelGray, (this._imagePreviewPanel.Height - this._imagePreview.ActualHeight) / 2);
        }

        /// <summary>
        /// A click on empty edit area ends editing, unless a modal editor is waiting, in which case
        /// it only shows its hint.
        /// </summary>
        private void _EditArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                ManagerService.ViewManager.ModalControl.Hint();
                return;
            }

            Close_edit_mode();
        }

        /// <summary>
        /// Focus follows the cursor only after the template has loaded, while no click is pending,
        /// and while no modal editor is waiting.
        /// </summary>
        private void _imagePreview_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_duringSelection)
                return;

            if (!ManagerService.TemplateManager.IsLoaded)
            {
                return;
            }

            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                return;
            }

            _setFocusElementByCursor(e.GetPosition(this._imagePreview));
        }

        private void _imagePreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _resetPanelGrayPosition();
            _showHideVideoIcon();
        }

        /// <summary>
        /// Moves over the focus button also update focus, because the button covers the element
        /// under the cursor.
        /// </summary>
        private void btnFocus_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_duringSelection)
                return;
            _setFocusElementByCursor(e.GetPosition(this._imagePreview));
        }

        /// <summary>
        /// While the pointer is over the open editor, focus stays on the edited element.
        /// </summary>
        private void mediaItemEdit_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.FocusID != CurrEditID)
            {
                this.FocusID = CurrEditID;
            }
        }

        /// <summary>
        /// Maps the cursor to page coordinates and asks the template for the element there. An
        /// empty answer clears focus.
        /// </summary>
        private void _setFocusElementByCursor(System.Windows.Point ptClient)
        {
            var ptBrowser = _convertImagePtToBrowser(ptClient);
            var strID = ManagerService.TemplateManager.GetElementIDByCursor(ptBrowser);
            if (string.IsNullOrEmpty(strID))
            {
                this.FocusID = string.Empty;
            }
            else
            {
                if (strID != this.FocusID)
                {
                    this.FocusID = strID;
                }
            }
        }

        private void _clear_ImagePreviewSource()
        {
            _setImageSource(null);
        }

        /// <summary>
        /// Does nothing when there is no current presentation, so the preview keeps its previous
        /// image.
        /// </summary>
        private void _setImagePreviewSource()
        {
            if (null != ManagerService.EditInfoManager.CurrentPresentation)
            {
                _setImageSource(ManagerService.EditInfoManager.CurrentPresentation.Thumbnail);
            }
        }

        /// <summary>
        /// The text outlines are redrawn after every image change so they match the newly shown
        /// preview.
        /// </summary>
        private void _setImageSource(System.Drawing.Image imagesource)
        {
            this.PreviewImage = imagesource;
            _updateAffectedTextElement();
        }

        /// <summary>
        /// With no focus, the button collapses to zero size at the origin and is hidden; the option
        /// panel handlers use that zero width to detect no focus. A logo not being edited is framed
        /// by its image rectangle instead of the element box. If the chosen rectangle is empty, the
        /// button is left where it was.
        /// </summary>
        private void _updateFocusBtn()
        {
            if (string.IsNullOrEmpty(FocusID))
            {
                Canvas.SetLeft(btnFocus, 0);
                Canvas.SetTop(btnFocus, 0);
                btnFocus.Width = 0;
                btnFocus.Height = 0;
                btnFocus.Visibility = Visibility.Hidden;
            }
            else
            {
                System.Drawing.Rectangle rectBrowser = System.Drawing.Rectangle.Empty;

                if (ELEMENT_TYPE.Logo == ManagerService.TemplateManager.GetElementType(FocusID)
                    && CurrEditID != FocusID)
                {
                    var item = ManagerService.TemplateManager.GetLogo(FocusID);
                    var rectLog = ManagerService.TemplateManager.GetImageRectangle(FocusID, item.Item as ImagePlayitem);
                    if (!rectLog.IsEmpty)
                    {
                        rectBrowser = rectLog;
                    }
                }
                else
                {
                    rectBrowser = ManagerService.TemplateManager.GetElementRect(FocusID);
                }


                if (!rectBrowser.IsEmpty)
                {
                    _set_canvas_child_position(btnFocus, rectBrowser);
                    btnFocus.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Converts both corners from page units to canvas positions and sizes the element between
        /// them. An empty rectangle leaves the element unchanged.
        /// </summary>
        private void _set_canvas_child_position(FrameworkElement element, System.Drawing.Rectangle browserPosition)
        {
            if (browserPosition != System.Drawing.Rectangle.Empty)
            {
                System.Windows.Point ptImgLeftTop = _convertBrowserPtToImage(new System.Drawing.Point(browserPosition.Left, browserPosition.Top));
                System.Windows.Point ptImgRightBottom = _convertBrowserPtToImage(new System.Drawing.Point(browserPosition.Right, browserPosition.Bottom));
                Canvas.SetLeft(element, ptImgLeftTop.X);
                Canvas.SetTop(element, ptImgLeftTop.Y);
                element.Height = ptImgRightBottom.Y - ptImgLeftTop.Y;
                element.Width = ptImgRightBottom.X - ptImgLeftTop.X;
            }
        }

        private void _hideMediaItemEdit()
        {
            Close_edit_mode();
            _updateFocusBtn();
        }

        /// <summary>
        /// Undoes everything _showMediaItemEdit attached, including the editor-event handler from
        /// _create_playitem_editor and the modal-control registration, then takes the editor off
        /// the canvas.
        /// </summary>
        private void _clear_media_item_editor()
        {
            if (m_MediaItemEditor is IItemEditor)
            {
                ((IItemEditor)m_MediaItemEditor).EditorEvent -= new EventHandler<ItemEditorEventArgs>(mediaItemEdit_EditorEvent);
            }
            if (m_MediaItemEditor is IModalControl)
            {
                ManagerService.ViewManager.ModalControl = null;
            }

            if (null != m_MediaItemEditor)
            {
                m_MediaItemEditor.MouseMove -= new System.Windows.Input.MouseEventHandler(mediaItemEdit_MouseMove);
                m_MediaItemEditor.PreviewDragEnter -= new DragEventHandler(mediaItemEditor_PreviewDragEnter);
                m_MediaItemEditor.DragEnter -= new DragEventHandler(mediaItemEditor_DragEnter);
                m_MediaItemEditor.DragLeave -= new DragEventHandler(mediaItemEditor_DragLeave);
                m_MediaItemEditor.DragOver -= new DragEventHandler(mediaItemEditor_DragOver);
                m_MediaItemEditor.Drop -= new DragEventHandler(mediaItemEditor_Drop);
                m_MediaItemEditor.PreviewDragLeave -= new DragEventHandler(mediaItemEditor_PreviewDragLeave);
                m_MediaItemEditor.PreviewDragOver -= new DragEventHandler(mediaItemEditor_PreviewDragOver);
                m_MediaItemEditor.PreviewDrop -= new DragEventHandler(mediaItemEditor_PreviewDrop);
                canvas.Children.Remove(m_MediaItemEditor);
                m_MediaItemEditor = null;
            }
        }

        /// <summary>
        /// Clearing CurrEditID runs its setter, which makes the template element visible again and
        /// drops the edit mode to None.
        /// </summary>
        public void Close_edit_mode()
        {
            _clear_media_item_editor();
            _clear_text_editor();
            CurrEditID = string.Empty;
        }

        private void mediaItemEditor_PreviewDragEnter(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void mediaItemEditor_PreviewDragLeave(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void mediaItemEditor_PreviewDragOver(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void mediaItemEditor_PreviewDrop(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        /// <summary>
        /// Drops that cannot be accepted are marked handled in the preview phase, so the bubbling
        /// drag handlers never show a drop hint for them.
        /// </summary>
        private void _preview_drag_event(ref DragEventArgs e, WrapPlayloop playloop)
        {
            _update_drag_drop_effects(ref e, playloop);
            if (DragDropEffects.None == e.Effects) { e.Handled = true; }
        }

        /// <summary>
        /// Starts from None and allows Copy only if there is a playloop, no other element is being
        /// edited, and the playloop accepts every dragged file. Copy also has to be among the
        /// effects the source allows.
        /// </summary>
        private void _update_drag_drop_effects(ref DragEventArgs e, WrapPlayloop playloop)
        {
            e.Effects = DragDropEffects.None;
            if (null != playloop)
            {
                if (EditMode.None == CurrEditMode || CurrEditID == playloop.PlayloopID)
                {
                    var fileList = _get_file_drop_list(e.Data);
                    e.Effects = playloop.IsAcceptableFile(fileList) ? (e.AllowedEffects & DragDropEffects.Copy) : DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Only System.Windows.DataObject exposes a file drop list here. Other data gives an empty
        /// list.
        /// </summary>
        private List<string> _get_file_drop_list(System.Windows.IDataObject data)
        {
            var dataFile = data as System.Windows.DataObject;
            if (null != dataFile)
            {
                return dataFile.GetFileDropList().Cast<string>().ToList();
            }
            return new List<string>();
        }

        private void mediaItemEditor_DragEnter(object sender, DragEventArgs e)
        {
            var wplaylist = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
            _do_drag_enter(ref e, wplaylist);
        }

        /// <summary>
        /// Shows the drag hint over the main window. A single file onto a playloop that already has
        /// items means replace; any other case means add. For example, one file onto an empty
        /// playloop, or three files onto any playloop, shows the add text.
        /// </summary>
        private void _do_drag_enter(ref DragEventArgs e, WrapPlayloop wplayloop)
        {
            var droplist = _get_file_drop_list(e.Data);

            if (0 == droplist.Count || null == wplayloop)
            {
                return;
            }

            var textMsg = (1 == droplist.Count && wplayloop.Items.Count > 0)
                        ? ManagerService.LangManager.Text("Text.DropFile.Replace", true)
                        : ManagerService.LangManager.Text("Text.DropFile.Add", true);
            DropTargetHelper.DragEnter(Application.Current.MainWindow, e.Data,
                                    e.GetPosition(Application.Current.MainWindow),
                                    e.Effects,
                                    textMsg,
                                    string.Empty);
            e.Handled = true;
        }

        private void mediaItemEditor_DragOver(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragOver(e.GetPosition(Application.Current.MainWindow), e.Effects);
            e.Handled = true;
        }

        private void mediaItemEditor_DragLeave(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragLeave(e.Data);
            e.Handled = true;
        }

        /// <summary>
        /// After a successful drop the option panel is refreshed, which also re-lays out the
        /// editor.
        /// </summary>
        private void mediaItemEditor_Drop(object sender, DragEventArgs e)
        {
            var wplaylist = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
            if (_do_drop(ref e, wplaylist))
            {
                _updateOptionPanel();
            }
        }

        /// <summary>
        /// The helper is told about the drop first, so its drag image is cleared even when nothing
        /// is applied. One file onto a non-empty playloop replaces the previewed item; anything
        /// else is appended. Returns whether a change was made.
        /// </summary>
        private bool _do_drop(ref DragEventArgs e, WrapPlayloop playloop)
        {
            DropTargetHelper.Drop(e.Data, e.GetPosition(Application.Current.MainWindow), e.Effects);

            var droplist = _get_file_drop_list(e.Data);
            if (null == playloop || 0 == droplist.Count)
            {
                return false;
            }

            if (1 == droplist.Count && playloop.Items.Count > 0)
            {
                playloop.ReplacePlayitem(ManagerService.TemplateManager.GetCurrPreviewIndex(playloop.PlayloopID), droplist[0]);
            }
            else
            {
                playloop.AppendFiles(droplist);
            }
            e.Handled = true;
            return true;
        }


        /// <summary>
        /// Builds the overlay editor for a play item. Null gives the empty-slot editor. Images get
        /// a crop/fit editor positioned relative to the element, and the video-like kinds and
        /// widgets get the video editor. Tickers get a preview editor. Any other type, an empty
        /// image rectangle, or a NullReferenceException while building the video editor returns
        /// null.
        /// </summary>
        private FrameworkElement _create_playitem_editor(string strID, Rect rect, Playitem playitem)
        {
            if (null == playitem)
            {
                return new NoContentEditor();
            }

            FrameworkElement element = null;
            if (playitem is ImagePlayitem)
            {
                ImagePlayitem ip = playitem as ImagePlayitem;
                if (null == ip)
                {
                    return null;
                }

                var rcImgBrowser = ManagerService.TemplateManager.GetImageRectangle(strID, ip);
                if (rcImgBrowser.IsEmpty)
                {
                    return null;
                }

                var elementType = ManagerService.TemplateManager.GetElementType(strID);
                // The image's page rectangle converted to canvas coordinates, which may extend
                // past the element when cropped.
                Rect rcImgPos = new Rect(_convertBrowserPtToImage(new System.Drawing.Point(rcImgBrowser.Left, rcImgBrowser.Top)), _convertBrowserPtToImage(new System.Drawing.Point(rcImgBrowser.Right, rcImgBrowser.Bottom)));

                // Example: image at canvas (100,50) sized 400x200 with the element at (200,100)
                // sized 100x50. The editor's image rectangle relative to the element is
                // (-100,-50,400,200), and the edit area as fractions of the image is
                // (0.25,0.25,0.25,0.25).
                Rect rectEditor = new Rect(rcImgPos.Left - rect.Left, rcImgPos.Top - rect.Top, rcImgPos.Width, rcImgPos.Height);
                Rect rectEditArea = new Rect((rect.Left - rcImgPos.Left) / rcImgPos.Width, (rect.Top - rcImgPos.Top) / rcImgPos.Height, rect.Width / rcImgPos.Width, rect.Height / rcImgPos.Height);

                element = new SignExpress.UI.Utility.ItemEditor.ImageEditor(
                    ip,
                    rectEditor,
                    rectEditArea,
                    ELEMENT_TYPE.Playloop == elementType,
                    ELEMENT_TYPE.Logo == elementType,
                    strID,
                    ELEMENT_TYPE.Playloop == elementType);
            }
            else if (playitem is VideoPlayitem
                || playitem is VideoinPlayitem
                || playitem is PowerPointPlayitem
                || playitem is IPTVPlayitem
                || playitem is WebImagePlayitem
                || playitem is WebVideoPlayitem)
            {
                try
                {
                    element = new SignExpress.UI.Utility.ItemEditor.VideoEditor(playitem, strID);
                }
                catch (NullReferenceException)
                {
                    element = null;
                }
            }
            else if (playitem is TickerPlayitem)
            {
                // The wrapper supplies only the preview colour and thumbnail, and is disposed
                // right after.
                using (var pi = WrapPlayitem.GenerateWrapPlayitem(playitem, strID))
                {
                    element = new TickerEditor
                    {
                        Background = new SolidColorBrush(pi.PreviewBackgroundColor),
                        ThumbnailFilePath = pi.PreviewThumbnail,
                    };
                }
            }
            else if (playitem is WidgetPlayitem)
            {
                try
                {
                    using (var pi = WrapPlayitem.GenerateWrapPlayitem(playitem, strID))
                    {
                        element = new SignExpress.UI.Utility.ItemEditor.VideoEditor(playitem, strID)
                        {
                            Background = new SolidColorBrush(pi.PreviewBackgroundColor),
                        };
                    }
                }
                catch (NullReferenceException)
                {
                    element = null;
                }
            }

            // Editors that raise editor events get routed to mediaItemEdit_EditorEvent.
            // _clear_media_item_editor removes that subscription.
            if (element is IItemEditor)
            {
                ((IItemEditor)element).EditorEvent += new EventHandler<ItemEditorEventArgs>(mediaItemEdit_EditorEvent);
            }

            return element;
        }

        /// <summary>
        /// Sends each editor button to its action. The Select and Add events all go through
        /// _change_current_playitem with the type naming the source. Cancel rebuilds or hides the
        /// editor like Save does, and DoubleClick opens the edited item externally.
        /// </summary>
        private void mediaItemEdit_EditorEvent(object sender, ItemEditorEventArgs e)
        {
            switch (e.EventType)
            {
                case ItemEditorEvent.SelectFile: _change_current_playitem(CurrEditID, typeof(FilePlayitem)); break;
                case ItemEditorEvent.SelectWidget: _change_current_playitem(CurrEditID, typeof(WidgetPlayitem)); break;
                case ItemEditorEvent.AddVideoin: _change_current_playitem(CurrEditID, typeof(VideoinPlayitem)); break;
                case ItemEditorEvent.AddIPTV: _change_current_playitem(CurrEditID, typeof(IPTVPlayitem)); break;
                case ItemEditorEvent.AddWebMedia: _change_current_playitem(CurrEditID, typeof(WebMediaPlayitem)); break;
                case ItemEditorEvent.Save: _mediaItemEdit_SaveClickEvent(); break;
                case ItemEditorEvent.Cancel:
                    {
                        if (Visibility.Visible == _option_panel.Visibility)
                        {
                            _resetMediaItemEdit(CurrEditID);
                        }
                        else
                        {
                            _hideMediaItemEdit();
                        }
                        
                        break;
                    }
                case ItemEditorEvent.DoubleClick:
                    {
                        _open_playitem_by_windows_program(CurrEditID);
                        break;
                    }
            }
        }

        /// <summary>
        /// Closes the text dialog, whose Closed handler also ends edit mode, and removes all
        /// outline rectangles.
        /// </summary>
        private void _clear_text_editor()
        {
            if (_dlgTextEdit != null)
            {
                _dlgTextEdit.Close();
            }
            foreach (var element in _listAffectedTextElement)
            {
                canvas.Children.Remove(element);
            }
            _listAffectedTextElement.Clear();
        }

        /// <summary>
        /// The option panel shows content only for playloop, text and logo elements, and is emptied
        /// otherwise. The overlays are then laid out again.
        /// </summary>
        private void _updateOptionPanel()
        {
            var elementType = ManagerService.TemplateManager.GetElementType(CurrEditID);
            if (elementType == ELEMENT_TYPE.Playloop || elementType == ELEMENT_TYPE.Text || elementType == ELEMENT_TYPE.Logo)
            {
                _option_panel.ChangeContent(CurrEditID);
            }
            else
            {
                _option_panel.ChangeContent(string.Empty);
            }

            _resetImageItem();
        }

        /// <summary>
        /// The write happens under the lock, but the UI changes after it read the mode back. Media
        /// and logo modes show the gray panel and blur the preview. Text modes clear both, show the
        /// dialog only in Text mode, and redraw the outlines.
        /// </summary>
        private EditMode CurrEditMode
        {
            get
            {
                lock (lock_object_change_edit_mode)
                {
                    return _editmode;
                }
            }
            set
            {
                lock (lock_object_change_edit_mode)
                {
                    _editmode = value;
                }

                switch (CurrEditMode)
                {
                    case EditMode.None:
                        panelGray.Visibility = Visibility.Hidden;
                        _imagePreview.Effect = null;
                        break;
                    case EditMode.Logo:
                    case EditMode.MediaItem:
                        panelGray.Visibility = Visibility.Visible;
                        _imagePreview.Effect = m_BlurEffect;
                        break;
                    case EditMode.Text:
                    case EditMode.TextGroup:
                        panelGray.Visibility = Visibility.Hidden;
                        _imagePreview.Effect = null;
                        if (null != _dlgTextEdit)
                        {
                            _dlgTextEdit.Visibility = (EditMode.Text == CurrEditMode) ? Visibility.Visible : Visibility.Hidden;
                        }
                        _updateAffectedTextElement();
                        break;
                }
            }
        }

        /// <summary>
        /// Always removes the old outlines first. In Text mode it draws a yellow dashed 4-pixel
        /// frame around the edited element; in TextGroup mode it frames every element in that
        /// element's group.
        /// </summary>
        private void _updateAffectedTextElement()
        {
            foreach (var element in _listAffectedTextElement)
            {
                this.canvas.Children.Remove(element);
            }
            _listAffectedTextElement.Clear();

            if (EditMode.Text == CurrEditMode || EditMode.TextGroup == CurrEditMode)
            {
                var groupName = ManagerService.TemplateManager.GetGroupName(CurrEditID);
                var affectedTextID = new List<string>();
                if (EditMode.Text == CurrEditMode)
                {
                    affectedTextID.Add(CurrEditID);
                }
                else
                {
                    foreach (var textID in ManagerService.TemplateManager.GetElementIDByGroup(groupName))
                    {
                        affectedTextID.Add(textID);
                    }
                }

                foreach (var textID in affectedTextID)
                {
                    var element = new Rectangle();
                    element.Stroke = Brushes.Yellow;
                    element.StrokeDashArray = new DoubleCollection(new double[] { 2 });
                    element.StrokeThickness = 4;
                    var rect = ManagerService.TemplateManager.GetElementRect(textID);
                    _set_canvas_child_position(element, rect);
                    _listAffectedTextElement.Add(element);
                    this.canvas.Children.Add(element);
                }
            }
        }

        /// <summary>
        /// The setter acts only on a real change and moves the focus button to the new element.
        /// </summary>
        private string FocusID
        {
            get { return _strFocusID; }
            set
            {
                if (FocusID != value)
                {
                    _strFocusID = value;
                    _updateFocusBtn();
                }
            }
        }

        /// <summary>
        /// Stored in EditInfoManager, so the edited element is shared with other code that reads
        /// CurrEditElementID.
        /// </summary>
        private string CurrEditID
        {
            get { return ManagerService.EditInfoManager.CurrEditElementID; }
            // Assigning the same ID does nothing. Otherwise the previous element is made visible,
            // the mode and metadata for the new element are chosen, stored and applied, and the
            // option panel is refreshed. A playloop gets a fresh WrapPlayloop as metadata. For
            // media and logo edits the template element is hidden while the editor covers it.
            set
            {
                if (CurrEditID == value)
                {
                    return;
                }

                ManagerService.TemplateManager.SetElementVisibility(CurrEditID, true);
                var mode = EditMode.None;
                object meta = null;
                switch (ManagerService.TemplateManager.GetElementType(value))
                {
                    case ELEMENT_TYPE.Playloop:
                        mode = EditMode.MediaItem;
                        meta = new WrapPlayloop(value, true);
                        break;
                    case ELEMENT_TYPE.Logo:
                        mode = EditMode.Logo;
                        break;
                    case ELEMENT_TYPE.Text:
                        mode = EditMode.Text;
                        break;
                    case ELEMENT_TYPE.Unknown:
                    default:
                        mode = EditMode.None;
                        break;
                }
                ManagerService.EditInfoManager.SetCurrEditElement(value, meta);
                this.CurrEditMode = mode;
                if (CurrEditMode == EditMode.MediaItem || CurrEditMode == EditMode.Logo)
                {
                    ManagerService.TemplateManager.SetElementVisibility(CurrEditID, false);
                }
                _updateOptionPanel();
            }
        }

        /// <summary>
        /// Scales a point relative to the preview image into page units, rounded with
        /// Convert.ToInt32. Example: image width 960 and page width 1920 map x 100 to 200. A zero
        /// size on either side yields 0 on that axis. Callers pass points already relative to the
        /// image, or subtract the centring offset first.
        /// </summary>
        private System.Drawing.Point _convertImagePtToBrowser(System.Windows.Point ptImage)
        {
            double dImageWidth = this._imagePreview.ActualWidth;
            double dImageHeight = this._imagePreview.ActualHeight;
            double dTemplateWidth = ManagerService.TemplateManager.PageWidth;
            double dTemplateHeight = ManagerService.TemplateManager.PageHeight;

            double x = 0;
            double y = 0;
            if (dImageWidth != 0 && dTemplateWidth != 0)
            {
                x = (ptImage.X) / dImageWidth * dTemplateWidth;
            }
            if (dImageHeight != 0 && dTemplateHeight != 0)
            {
                y = (ptImage.Y) / dImageHeight * dTemplateHeight;
            }
            return new System.Drawing.Point(Convert.ToInt32(x), Convert.ToInt32(y));
        }

        /// <summary>
        /// Scales page units to the displayed image and adds the centring offset inside the panel.
        /// Example: page x 200, image width 960 and page width 1920 give 100; a panel width of 1000
        /// adds 20, giving canvas x 120.
        /// </summary>
        private System.Windows.Point _convertBrowserPtToImage(System.Drawing.Point ptBrowser)
        {
            double dImageWidth = this._imagePreview.ActualWidth;
            double dImageHeight = this._imagePreview.ActualHeight;
            double dTemplateWidth = ManagerService.TemplateManager.PageWidth;
            double dTemplateHeight = ManagerService.TemplateManager.PageHeight;

            double x = 0;
            double y = 0;
            if (dTemplateWidth != 0)
            {
                x = Convert.ToDouble(ptBrowser.X * dImageWidth) / dTemplateWidth;
            }
            if (dTemplateHeight != 0)
            {
                y = Convert.ToDouble(ptBrowser.Y * dImageHeight) / dTemplateHeight;
            }

            x += (this._imagePreviewPanel.Width - dImageWidth) / 2;
            y += (this._imagePreviewPanel.Height - dImageHeight) / 2;
            return new System.Windows.Point(x, y);
        }

        /// <summary>
        /// Clears any open editor, then reads the focused element's text. If the read fails,
        /// nothing opens. The dialog field is set before CurrEditID, so the Text-mode switch in the
        /// setter can already make it visible. Show keeps it modeless.
        /// </summary>
        private void _showTextEditDialog()
        {
            _clear_media_item_editor();
            _clear_text_editor();

            string textcontent;
            bool acceptNewLine;
            if (!ManagerService.TemplateManager.GetText(out textcontent, out acceptNewLine, FocusID))
            {
                return;
            }

            _dlgTextEdit = new TextEditDialog
            {
                Owner = Application.Current.MainWindow,
                TextContent = textcontent,
                AcceptNewLine = acceptNewLine,
            };
            _dlgTextEdit.TextChanged += new EventHandler(_dlgTextEdit_TextChanged);
            _dlgTextEdit.Closed += new EventHandler(_dlgTextEdit_Closed);
            this.CurrEditID = FocusID;
            _dlgTextEdit.Show();
        }

        /// <summary>
        /// Unhooks the dialog's handlers and forgets it, then ends edit mode.
        /// </summary>
        private void _dlgTextEdit_Closed(object sender, EventArgs e)
        {
            if (null != _dlgTextEdit)
            {
                _dlgTextEdit.TextChanged -= new EventHandler(_dlgTextEdit_TextChanged);
                _dlgTextEdit.Closed -= new EventHandler(_dlgTextEdit_Closed);
                _dlgTextEdit = null;
            }
            Close_edit_mode();
        }

        /// <summary>
        /// Every keystroke is written straight into the template for the edited element.
        /// </summary>
        private void _dlgTextEdit_TextChanged(object sender, EventArgs e)
        {
            string textcontent = _dlgTextEdit.TextContent;
            ManagerService.TemplateManager.SetText(this.CurrEditID, textcontent);
        }

        /// <summary>
        /// Only playloops and logos get an editor, and an element with an empty rectangle closes
        /// editing. When building fails, the previous editor stays on the canvas. When strID
        /// differs from CurrEditID, the setter re-enters this method through _updateOptionPanel; on
        /// that nested call the ID already matches, so the setter returns early.
        /// </summary>
        private void _showMediaItemEdit(string strID)
        {
            var elementType = ManagerService.TemplateManager.GetElementType(strID);
            var rectBrowser = ManagerService.TemplateManager.GetElementRect(strID);
            Playitem playitem;
            if (ELEMENT_TYPE.Playloop == elementType)
            {
                playitem = ManagerService.TemplateManager.GetCurrPreviewPlayItem(strID);
            }
            else if (ELEMENT_TYPE.Logo == elementType)
            {
                playitem = ManagerService.TemplateManager.GetLogo(strID).Item;
            }
            else
            {
                return;
            }

            if (rectBrowser == System.Drawing.Rectangle.Empty)
            {
                _hideMediaItemEdit();
                return;
            }
            Rect rcPosInImage = new Rect(_convertBrowserPtToImage(new System.Drawing.Point(rectBrowser.Left, rectBrowser.Top)), _convertBrowserPtToImage(new System.Drawing.Point(rectBrowser.Right, rectBrowser.Bottom)));
            FrameworkElement editElement = _create_playitem_editor(strID, rcPosInImage, playitem);

            if (null != editElement)
            {
                _clear_media_item_editor();
                _clear_text_editor();

                // Z-index 3 keeps the editor above the other canvas overlays. Drops on it are
                // handled by the same handlers that _clear_media_item_editor removes.
                Panel.SetZIndex(editElement, 3);
                Canvas.SetLeft(editElement, rcPosInImage.Left);
                Canvas.SetTop(editElement, rcPosInImage.Top);
                editElement.Width = rcPosInImage.Width;
                editElement.Height = rcPosInImage.Height;
                editElement.Visibility = Visibility.Visible;
                editElement.MouseMove += new System.Windows.Input.MouseEventHandler(mediaItemEdit_MouseMove);
                editElement.AllowDrop = true;
                editElement.PreviewDragEnter += new DragEventHandler(mediaItemEditor_PreviewDragEnter);
                editElement.PreviewDragLeave += new DragEventHandler(mediaItemEditor_PreviewDragLeave);
                editElement.PreviewDragOver += new DragEventHandler(mediaItemEditor_PreviewDragOver);
                editElement.PreviewDrop += new DragEventHandler(mediaItemEditor_PreviewDrop);
                editElement.DragEnter += new DragEventHandler(mediaItemEditor_DragEnter);
                editElement.DragLeave += new DragEventHandler(mediaItemEditor_DragLeave);
                editElement.DragOver += new DragEventHandler(mediaItemEditor_DragOver);
                editElement.Drop += new DragEventHandler(mediaItemEditor_Drop);
                m_MediaItemEditor = editElement;
                this.canvas.Children.Add(m_MediaItemEditor);

                if (m_MediaItemEditor is IModalControl)
                {
                    ManagerService.ViewManager.ModalControl = m_MediaItemEditor as IModalControl;
                }
            }

            this.CurrEditID = strID;
            _updateFocusBtn();
        }

        /// <summary>
        /// Frames the element that holds video with the video icon, and hides the icon when no
        /// element does. If that element's rectangle is empty, the icon keeps its previous state.
        /// </summary>
        private void _showHideVideoIcon()
        {
            var videoID = ManagerService.TemplateManager.GetElementIDHoldVideo();

            if (videoID != string.Empty)
            {
                System.Drawing.Rectangle rect = ManagerService.TemplateManager.GetElementRect(videoID);
                if (rect != System.Drawing.Rectangle.Empty)
                {
                    System.Windows.Point ptLeftTop = _convertBrowserPtToImage(new System.Drawing.Point(rect.Left, rect.Top));
                    System.Windows.Point ptRightBottom = _convertBrowserPtToImage(new System.Drawing.Point(rect.Right, rect.Bottom));
                    Canvas.SetLeft(panelVideoIcon, ptLeftTop.X);
                    Canvas.SetTop(panelVideoIcon, ptLeftTop.Y);
                    panelVideoIcon.Height = ptRightBottom.Y - ptLeftTop.Y;
                    panelVideoIcon.Width = ptRightBottom.X - ptLeftTop.X;

                    panelVideoIcon.Visibility = Visibility.Visible;
                }
            }
            else
            {
                panelVideoIcon.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stores the enabled state. When enabled, the picker times are saved with seconds dropped
        /// and AllTimes turned off.
        /// </summary>
        private void ckboxScreenOff_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.IsEnableDefaultScreenOff = (true == ckboxScreenOff.IsChecked);
            if (ManagerService.EditInfoManager.IsEnableDefaultScreenOff)
            {
                var time = ManagerService.EditInfoManager.DefaultScreenOff;
                time.AllTimes = false;
                time.BeginTime = new TimeSpan(timeScreenOffBegin2.Value.Hours, timeScreenOffBegin2.Value.Minutes, 0);
                time.EndTime = new TimeSpan(timeScreenOffEnd2.Value.Hours, timeScreenOffEnd2.Value.Minutes, 0);
                ManagerService.EditInfoManager.DefaultScreenOff = time;
            }
        }

        /// <summary>
        /// Saves the new begin time, then moves the end time one hour later if it now equals the
        /// begin time, wrapping past midnight. Example: begin and end both 23:30 gives 24:30, which
        /// is one day, so the end becomes 00:30.
        /// </summary>
        private void timeScreenOffBegin2_ValueChange(object sender, RoutedEventArgs e)
        {
            var eChange = e as TimePickerValueChangeEventArgs;
            if (null != eChange)
            {
                var t = eChange.NewTime.Value;
                var newTime = new TimeSpan(t.Hours, t.Minutes, 0);
                var time = defaultScreenOff;
                time.AllTimes = false;
                time.BeginTime = newTime;
                ManagerService.EditInfoManager.DefaultScreenOff = time;

                var endTime = new TimeSpan(timeScreenOffEnd2.Value.Hours, timeScreenOffEnd2.Value.Minutes, 0);
                if (newTime.Equals(endTime))
                {
                    endTime = endTime.Add(new TimeSpan(1, 0, 0));
                    if (endTime.Days > 0)
                    {
                        endTime = endTime.Subtract(new TimeSpan(1, 0, 0, 0));
                    }
                    timeScreenOffEnd2.Value = new TimeSpan(endTime.Ticks);
                }
            }
        }

        /// <summary>
        /// Saves the picked end time as given, without dropping seconds.
        /// </summary>
        private void timeScreenOffEnd2_ValueChange(object sender, RoutedEventArgs e)
        {
            var eChange = e as TimePickerValueChangeEventArgs;
            if (null != eChange)
            {
                var endTime = eChange.NewTime.Value;
                var time = defaultScreenOff;
                time.AllTimes = false;
                time.EndTime = endTime;
                ManagerService.EditInfoManager.DefaultScreenOff = time;
            }
        }

        /// <summary>
        /// Asks the shared GoToPage command to show the schedule page, only when it can execute.
        /// </summary>
        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
            enumPage nextpage = enumPage.PAGE_SCHEDULE;
            var command = Commands.GoToPage;
            if (command.CanExecute(nextpage))
            {
                command.Execute(nextpage);
            }
        }

        /// <summary>
        /// Switching presentation in EditInfoManager raises CurrentPresentationChanged, which this
        /// page handles by reloading.
        /// </summary>
        private void btnPrevPresentation_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.ChangeToPrevPresentation();
        }

        private void btnNextPresentation_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.ChangeToNextPresentation();
        }

        /// <summary>
        /// Writes the slider value back only when it differs, so setting the slider from the
        /// playlist during a load does not write it again.
        /// </summary>
        private void ctlVolume_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (ManagerService.EditInfoManager.CurrentPlaylist.Volume != ctlVolume.Value)
            {
                ManagerService.EditInfoManager.CurrentPlaylist.Volume = ctlVolume.Value;
            }
        }
        #endregion

        #region OptionPanel

        /// <summary>
        /// Leaving the option panel returns from group to single-text mode. The focus button is
        /// shown again only if a focus target exists, which is signalled by its non-zero width.
        /// </summary>
        private void _option_panel_MouseLeave(object sender, MouseEventArgs e)
        {
            // to text mode
            if (EditMode.TextGroup == CurrEditMode)
            {
                CurrEditMode = EditMode.Text;
                if (btnFocus.Width != 0)
                {
                    btnFocus.Visibility = Visibility.Visible; // to enable mouse captured event
                }
            }
        }

        /// <summary>
        /// Entering the option panel in Text mode switches to TextGroup, which hides the text
        /// dialog and frames the whole group. The focus button is hidden so it does not capture the
        /// mouse meanwhile.
        /// </summary>
        private void _option_panel_MouseEnter(object sender, MouseEventArgs e)
        {
            // to text group mode
            if (EditMode.Text == CurrEditMode)
            {
                CurrEditMode = EditMode.TextGroup;
                if (btnFocus.Width != 0)
                {
                    btnFocus.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion

        #region 聯播拖放陣列元素

        /// <summary>
        /// Non-playloop IDs are ignored. A fresh wrapper replaces any cached one, and the replaced
        /// one is disposed inside the update callback.
        /// </summary>
        private void _update_playloop_data(string id)
        {
            if (ELEMENT_TYPE.Playloop == ManagerService.TemplateManager.GetElementType(id))
            {
                var wp = new WrapPlayloop(id, true);
                _dicPlayloop.AddOrUpdate(id, wp, (key, oldValue) => { oldValue.Dispose(); return wp; });
            }
        }

        /// <summary>
        /// Returns null for IDs without a cached wrapper, and the drop handlers then reject the
        /// drag.
        /// </summary>
        private WrapPlayloop _get_playloop(string id)
        {
            WrapPlayloop p = null;
            if (_dicPlayloop.TryGetValue(id, out p))
            {
                return p;
            }
            return null;
        }

        private void btnFocus_PreviewDragEnter(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, _get_playloop(FocusID));
        }

        private void btnFocus_PreviewDragLeave(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, _get_playloop(FocusID));
        }

        /// <summary>
        /// With no edit in progress, focus follows the cursor during the drag. If it moved to
        /// another element, the helper is told the drag left so the old hint goes away, and the
        /// effects are recomputed for the new target.
        /// </summary>
        private void btnFocus_PreviewDragOver(object sender, DragEventArgs e)
        {
            string lastFocus = FocusID;
            if (EditMode.None == CurrEditMode)
            {
                _setFocusElementByCursor(e.GetPosition(this._imagePreview));
            }

            if (lastFocus != FocusID)
            {
                DropTargetHelper.DragLeave(e.Data);
            }

            _preview_drag_event(ref e, _get_playloop(FocusID));
        }

        private void btnFocus_PreviewDrop(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, _get_playloop(FocusID));
        }

        private void btnFocus_DragEnter(object sender, DragEventArgs e)
        {
            _do_drag_enter(ref e, _get_playloop(FocusID));
        }

        private void btnFocus_DragLeave(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragLeave(e.Data);
            e.Handled = true;
        }

        private void btnFocus_DragOver(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragOver(e.GetPosition(Application.Current.MainWindow), e.Effects);
            e.Handled = true;
        }

        /// <summary>
        /// After a successful drop on the focused element, its editor is opened to show the result.
        /// </summary>
        private void btnFocus_Drop(object sender, DragEventArgs e)
        {
            if (_do_drop(ref e, _get_playloop(FocusID)))
            {
                _showMediaItemEdit(FocusID);
            }
        }

        /// <summary>
        /// Keeps focus following the cursor while dragging over the preview, but only when nothing
        /// is being edited.
        /// </summary>
        private void _imagePreview_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (EditMode.None == CurrEditMode)
            {
                _setFocusElementByCursor(e.GetPosition(this._imagePreview));
            }
        }

        /// <summary>
        /// The preview itself never accepts a drop; only the focus button and the editor do.
        /// </summary>
        private void _imagePreview_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            DropTargetHelper.DragOver(e.GetPosition(Application.Current.MainWindow), e.Effects);
            e.Handled = true;
        }

        private void _imagePreview_DragLeave(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragLeave(e.Data);
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// When an element is focused, the left-button press on the preview is marked handled, so
        /// later handlers on its route do not receive it.
        /// </summary>
        private void _imagePreview_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(FocusID))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Writes the checkbox state straight to the playlist. A null state counts as off.
        /// </summary>
        private void ckboxSyncPlayback_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentPlaylist.IsSyncronizePlaybackEnable = (true == ckboxSyncPlayback.IsChecked);
        }
    }

    #endregion
}
