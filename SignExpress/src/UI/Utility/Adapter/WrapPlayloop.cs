/*
 * Wraps one zone's playloop for the editor. It loads the zone's model items from TemplateManager
 * into an observable list of WrapPlayitem wrappers and reports which item types and file
 * extensions the zone accepts. It also handles appending, replacing, removing and drag-and-drop
 * reordering. Most changes follow one path: build wrappers, confirm their settings through a
 * dialog when needed, edit Items, rebuild a Playloop and push it with the preview index through
 * _update_playloop_to_manager, then raise PlayloopChangedEvent. Items edited in place report
 * through ItemDataChanged, which writes that one item back by index. Removed wrappers are disposed
 * only after the event has fired.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    #region WrapPlayloop
    public class WrapPlayloop : INotifyPropertyChanged, IDropTarget, IDisposable
    {
        /// <summary>
        /// Raised after the manager has been updated. A drag reorder raises it with both lists
        /// empty.
        /// </summary>
        public event PlayloopChangedEventHandler PlayloopChangedEvent;
        public class PlayloopChangedEventArgs : EventArgs
        {
            public IList<WrapPlayitem> AddedItems { get; private set; }
            public IList<WrapPlayitem> RemovedItems { get; private set; }
            /// <summary>
            /// Copies both inputs into new lists, so callers can reuse theirs; note that the
            /// removed list comes first.
            /// </summary>
            public PlayloopChangedEventArgs(IList<WrapPlayitem> removedItems, IList<WrapPlayitem> addedItems)
            {
                AddedItems = new List<WrapPlayitem>();
                RemovedItems = new List<WrapPlayitem>();

                foreach (var item in addedItems)
                    AddedItems.Add(item);
                foreach (var item in removedItems)
                    RemovedItems.Add(item);
            }
        }
        public delegate void PlayloopChangedEventHandler(WrapPlayloop.PlayloopChangedEventArgs e);

        private string _zoneID = string.Empty;
        private ObservableCollection<WrapPlayitem> _items = new ObservableCollection<WrapPlayitem>();
        /// <summary>
        /// Replaced wholesale by _init_support_type; before that it is empty, so
        /// SupportItemTypeString reads "None".
        /// </summary>
        private List<Type> _supportTypes = new List<Type>();
        private bool _selectAppendItem = true;
        /// <summary>
        /// Captured once, at construction, from the current presentation; Reload does not re-read
        /// it.
        /// </summary>
        private TemplateSpecialType _templateSpecialType = TemplateSpecialType.None;

        /// <summary>
        /// The template special type must be read before _init_support_type, which passes it to
        /// TemplateManager when asking for supported types.
        /// </summary>
        public WrapPlayloop(string zoneId, bool selectAppendItem = true)
        {
            PlayloopID = zoneId;
            SelectAppendItem = selectAppendItem;
            if (ManagerService.EditInfoManager.CurrentPresentation != null)
                _templateSpecialType = ManagerService.EditInfoManager.CurrentPresentation.TemplateSpecialType;
            this._init_items();
            this._init_support_type();
        }

        #region properties
        /// <summary>
        /// Zone ID
        /// </summary>
        public string PlayloopID
        {
            get
            {
                return _zoneID;
            }
            private set
            {
                _zoneID = value;
            }
        }
        /// <summary>
        /// 是否在 append item 時選擇新加入的 item
        /// </summary>
        private bool SelectAppendItem
        {
            get { return _selectAppendItem; }
            set { _selectAppendItem = value; }
        }
        /// <summary>
        /// 支援的副檔名
        /// </summary>
        public IEnumerable<string> SupportFileExtension
        {
            // Comes from TemplateManager by zone, not from _supportTypes.
            get { return ManagerService.TemplateManager.GetPlayloopSupportFileExtension(PlayloopID); }
        }
        /// <summary>
        /// 支援的檔案類型描述字串
        /// </summary>
        public string SupportItemTypeString
        {
            get
            {
                if (_supportTypes.Count == 0)
                    return "None";

                string result = string.Empty;
                // Works on a copy, so the substitution below never changes _supportTypes. Example:
                // [Image, WebImage, WebVideo] becomes [Image, WebMedia], and the type names are
                // joined with ", ". Types whose name is empty are skipped.
                List<Type> types = new List<Type>(_supportTypes);
                // 為了向前相容僅能使用網圖或是網影
                if (types.Contains(typeof(WebImagePlayitem)) || types.Contains(typeof(WebVideoPlayitem)))
                {
                    types.Remove(typeof(WebImagePlayitem));
                    types.Remove(typeof(WebVideoPlayitem));
                    types.Add(typeof(WebMediaPlayitem));
                }
                foreach (var type in types)
                {
                    string typeName = WrapPlayitem.GetTypeName(type);
                    if (typeName != string.Empty)
                    {
                        if (result != string.Empty)
                        {
                            result += ", ";
                        }
                        result += typeName;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// 支援的檔案類型
        /// </summary>
        public IEnumerable<Type> SupportItemTypes
        {
            get
            {
                return _supportTypes;
            }
        }
        /// <summary>
        /// 是否支援 Widget 對映
        /// </summary>
        public bool IsSupportWidget
        {
            get
            {
                // Widgets count only on templates without a special type.
                return _supportTypes.Contains(typeof(WidgetPlayitem)) && _templateSpecialType == TemplateSpecialType.None;
            }
        }
        /// <summary>
        /// 是否支援 VideoIn 對映
        /// </summary>
        public bool IsSupportVideoin
        {
            get
            {
                // All three must hold: the HDMI_IN feature is set to Support, the zone accepts
                // VideoinPlayitem, and the template has no special type. IsSupportIPTV below uses
                // the same rule with the IPTV flag.
                return ManagerService.Settings.SupportFeature.HDMI_IN == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support &&
                    _supportTypes.Contains(typeof(VideoinPlayitem)) && _templateSpecialType == TemplateSpecialType.None;
            }
        }
        /// <summary>
        /// 是否支援 IPTV 對映
        /// </summary>
        public bool IsSupportIPTV
        {
            get
            {
                return ManagerService.Settings.SupportFeature.IPTV == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support &&
                    _supportTypes.Contains(typeof(IPTVPlayitem)) && _templateSpecialType == TemplateSpecialType.None;
            }
        }
        public bool IsSupportWebMedia
        {
            get
            {
                // True if any supported type is WebMediaPlayitem itself or derives from it.
                return _supportTypes.Any(itemType => itemType.IsSubclassOf(typeof(WebMediaPlayitem)) || itemType == typeof(WebMediaPlayitem));
            }
        }
        /// <summary>
        /// 待播放的素材列表
        /// </summary>
        public ObservableCollection<WrapPlayitem> Items
        {
            get { return _items; }
        }
        /// <summary>
        /// 選取的項目
        /// </summary>
        public IEnumerable<WrapPlayitem> SelectedItems
        {
            // A new list snapshot on every read; it is not kept in sync with later selection
            // changes.
            get { return Items.Where((w) => { return w.IsSelected; }).ToList(); }
        }
        #endregion

        #region Public

        /// <summary>
        /// Clears and disposes the current wrappers, rebuilds them from the manager, then re-reads
        /// the supported types. The template special type is left as captured at construction.
        /// </summary>
        public void Reload()
        {
            this._init_items();
            this._init_support_type();
        }
        public void CultureChanged()
        {
            OnPropertyChanged("SupportItemTypes");
            OnPropertyChanged("SupportItemTypeString");
            foreach (var item in Items)
            {
                item.CultureChange();
            }
        }

        /// <summary>
        /// 把 filePath 的檔案取代到 index 的位置
        /// </summary>
        /// <param name="index"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool ReplacePlayitem(int index, string file)
        {
            return ReplacePlayitem(index, file, _supportTypes);
        }
        /// <summary>
        /// 把 filePath 的檔案, 以 restrictTypes 的型態, 取代到 index 的位置
        /// </summary>
        /// <param name="index"></param>
        /// <param name="file"></param>
        /// <param name="restrictTypes"></param>
        /// <returns></returns>
        public bool ReplacePlayitem(int index, string file, IEnumerable<Type> restrictTypes)
        {
            // Only the upper bound is checked here. At most one model item is created, and only
            // the first is used.
            if (index >= this.Items.Count)
            {
                return false;
            }
            List<string> willAdd = new List<string>();
            willAdd.Add(file);
            var playitems = _create_item_by_files(restrictTypes, willAdd);
            // 產生失敗
            if (playitems.Count <= 0)
            {
                return false;
            }
            return ReplacePlayitem(index, playitems[0]);
        }

        /// <summary>
        /// Items that are not videos pass. A video fails when there is no current presentation, and
        /// passes when its resolution cannot be read. A video whose resolution is over the limit
        /// passes only if the user picks Continue in the warning dialog.
        /// </summary>
        private bool _isVideoAvailable(Playitem item)
        {
            if (item is VideoPlayitem)
            {
                var video = (item as VideoPlayitem);
                if (video != null)
                {
                    if (ManagerService.EditInfoManager.CurrentPresentation == null)
                        return false;
                    string notAvailbleStr = string.Empty;
                    System.Drawing.Size videoResolution = default(System.Drawing.Size);

                    if (CommonAPIs.GetVideoResolution(video.LocalFilePath, ref videoResolution))
                    {
                        if (_isVideoResolutionAvailable(videoResolution.Width, videoResolution.Height))
                        {
                            return true;
                        }
                        // Local files are shown by their local path, other sources by FilePath as
                        // stored.
                        notAvailbleStr = string.Format("{0} ({1} * {2})\r\n", video.IsLocalFile ? new Uri(video.FilePath).LocalPath : video.FilePath, videoResolution.Width, videoResolution.Height);
                        WarningDialog dlg = new WarningDialog("The resolution of following video(s) are larger than 1080p and is not recommended for this presentation.\r\n\r\n"
                            + notAvailbleStr + "\r\nChoose 'Continue' to add the video(s) anyway or 'Ignore' to ignore the video(s)"
                            , ManagerService.LangManager.Text(LanguageKey.Text_Global_Continue), ManagerService.LangManager.Text(LanguageKey.Ignore), true);
                        bool? result = dlg.ShowDialog();
                        if (result == true)
                            return true;
                        else
                            return false;
                    }
                    else
                        return true;

                }
            }
            return true;
        }
        /// <summary>
        /// The limit applies only when the presentation is under 2000x1100 in landscape or
        /// 1100x2000 in portrait; any larger presentation accepts every video. Example: on a
        /// 1920x1080 presentation, a 3840x2160 video fails (3840 &gt; 2500), while a 1080x1920
        /// portrait video passes (1080 ≤ 1400, 1920 ≤ 2500). This method expects
        /// EditInfoManager.CurrentPresentation to be set.
        /// </summary>
        private bool _isVideoResolutionAvailable(int videoWidth, int videoHeight)
        {
            var app = ManagerService.EditInfoManager.CurrentPresentation.Resolution;
            var videoIsPortrait = videoWidth < videoHeight;
            var appIsPortrait = app.Width < app.Height;

            // If app is 1080p or portrait 1080p, should be able to have max resolution of video 1080p.
            // If app is other resolution, max video resolution is 2500 * 1400 / 1400 * 2500 .
            // Additonal limitation is applied to portrait video. Max resolution of portrait video is 1400 *2500 / 2500 * 1400
            if ((!appIsPortrait && app.Width < 2000 && app.Height < 1100)
                || (appIsPortrait && app.Width < 1100 && app.Height < 2000))
            {
                if (videoIsPortrait)
                {
                    if (videoWidth > 1400 || videoHeight > 2500)
                        return false;
                }
                else
                {
                    if (videoWidth > 2500 || videoHeight > 1400)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Filters a batch with at most one dialog. Non-video files, and videos whose resolution
        /// cannot be read, are kept. Over-limit videos are listed together in one warning. Continue
        /// returns the original input strings unchanged; otherwise the result is the kept files as
        /// local paths.
        /// </summary>
        private IEnumerable<string> _isVideoAvailable(IEnumerable<string> filePaths)
        {
            List<string> notAvailbles = new List<string>();
            List<string> availbles = new List<string>();
            string notAvailbleStr = string.Empty;
            string filePath, ext;
            System.Drawing.Size videoResolution = default(System.Drawing.Size);
            foreach (var _filePath in filePaths)
            {
                // Each entry must parse as an absolute Uri, or the Uri constructor throws.
                filePath = new Uri(_filePath).LocalPath;
                ext = System.IO.Path.GetExtension(filePath).TrimStart('.');
                if (VideoPlayitem.SupportFileExtension.Contains(ext))
                {
                    if (CommonAPIs.GetVideoResolution(filePath, ref videoResolution))
                    {
                        if (_isVideoResolutionAvailable(videoResolution.Width, videoResolution.Height))
                        {
                            availbles.Add(filePath);
                        }
                        else
                        {
                            notAvailbleStr += filePath + " (" + videoResolution.Width.ToString() + " * " + videoResolution.Height.ToString() + ")\r\n";
                            notAvailbles.Add(filePath);
                        }
                    }
                    else
                        availbles.Add(filePath);
                }
                else
                    availbles.Add(filePath);

            }

            if (notAvailbles.Count > 0)
            {
                WarningDialog dlg = new WarningDialog("The resolution of following video(s) are larger than 1080p and is not recommended for this presentation.\r\n\r\n"
                    + notAvailbleStr + "\r\nChoose 'Continue' to add the video(s) anyway or 'Ignore' to ignore the video(s)"
                    , ManagerService.LangManager.Text(LanguageKey.Text_Global_Continue), "Ignore", true);
                bool? result = dlg.ShowDialog();
                if (result == true)
                    return filePaths;
                else
                    return availbles;
            }
            else
                return availbles;
        }

        /// <summary>
        /// 把 item 取代到 index 的位置
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool ReplacePlayitem(int index, Playitem item)
        {
            // The resolution check, and its possible dialog, runs before the index and wrapper
            // checks.
            if (!this._isVideoAvailable(item))
                return false;

            if (index >= Items.Count)
            {
                return false;
            }
            WrapPlayitem wrapItem = WrapPlayitem.GenerateWrapPlayitem(item, _zoneID);
            if (wrapItem == null)
            {
                return false;
            }
            List<WrapPlayitem> waitForConfirmItemSetting = new List<WrapPlayitem>();
            waitForConfirmItemSetting.Add(wrapItem);
            if (!_confirm_playitem_setting(waitForConfirmItemSetting))
            {
                return false;
            }
            // The new wrapper inherits the replaced item's selection, and every other item is
            // deselected.
            for (int i = 0; i < Items.Count; i++)
            {
                if (i == index)
                {
                    wrapItem.IsSelected = Items[index].IsSelected;
                }
                else
                {
                    Items[i].IsSelected = false;
                }
            }
            List<WrapPlayitem> added = new List<WrapPlayitem>();
            List<WrapPlayitem> removed = new List<WrapPlayitem>();
            added.Add(wrapItem);
            // Records the old item for the event, swaps it out at the same index, then pushes the
            // new list to the manager.
            removed.Add(Items[index]);
            _remove_playitem(Items[index]);
            _insert_playitem(index, wrapItem);
            _update_playloop_to_manager();
            if (PlayloopChangedEvent != null)
            {
                PlayloopChangedEvent(new PlayloopChangedEventArgs(removed, added));
            }
            // Old wrappers are disposed only after event handlers have seen them.
            removed.ForEach(i => { i.Dispose(); });
            return true;
        }

        /// <summary>
        /// 檢查檔案名稱是否是允許的副檔名
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public bool IsAcceptableFile(IEnumerable<string> files)
        {
            // True when any one file has a supported extension, not all of them. Example:
            // ["a.JPG", "b.txt"] is accepted if "jpg" is supported, because the extension is
            // lower-cased and its dot stripped.
            if (files == null)
            {
                return false;
            }
            var extensions = this.SupportFileExtension;
            return files.Any((item) =>
            {
                var tempExt = System.IO.Path.GetExtension(item).ToLower();
                if (tempExt.StartsWith("."))
                {
                    tempExt = tempExt.Substring(1);
                }
                return tempExt != null && extensions.Contains(tempExt);
            });
        }

        /// <summary>
        /// 附加新的 item 在 playloop 上, 自動擴充其內容屬性
        /// </summary>
        /// <param name="item"></param>
        public void AppendPlayitem(Playitem item)
        {
            // Unlike AppendFiles, this skips the video resolution check and leaves every item's
            // selection as it is.
            if (item == null)
            {
                return;
            }
            WrapPlayitem wrapItem = WrapPlayitem.GenerateWrapPlayitem(item, _zoneID);
            if (wrapItem == null)
            {
                return;
            }
            List<WrapPlayitem> waitForConfirmItemSetting = new List<WrapPlayitem>();
            waitForConfirmItemSetting.Add(wrapItem);
            if (!_confirm_playitem_setting(waitForConfirmItemSetting))
            {
                return;
            }
            _add_playitem(wrapItem);
            List<WrapPlayitem> added = new List<WrapPlayitem>();
            added.Add(wrapItem);
            _update_playloop_to_manager();

            if (PlayloopChangedEvent != null)
            {
                PlayloopChangedEvent(new PlayloopChangedEventArgs(new List<WrapPlayitem>(), added));
            }
        }

        public bool AppendFiles(IEnumerable<string> files)
        {
            // Files the user chose to ignore in the resolution dialog are dropped before any model
            // item is built.
            IEnumerable<string> availableFiles = this._isVideoAvailable(files);
            return _append_files(_supportTypes, availableFiles);
        }

        /// <summary>
        /// 把 files 轉為特定的 restrictTypes (ex: image file).  再依次附加到 playloop 上
        /// </summary>
        /// <param name="files"></param>
        /// <param name="restrictTypes"></param>
        /// <returns></returns>
        public bool AppendFiles(IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            IEnumerable<string> availableFiles = this._isVideoAvailable(files);
            return _append_files(restrictTypes, availableFiles);
        }

        /// <summary>
        /// 移除多個 items
        /// </summary>
        /// <param name="items"></param>
        public void RemoveItems(IEnumerable<WrapPlayitem> items)
        {
            // Removes from the highest current index down. Items not in the list get index -1 and
            // are ignored by Remove, but they are still reported in the event and disposed.
            if (items.Count() == 0)
            {
                return;
            }
            foreach (var item in items.OrderByDescending(p => Items.IndexOf(p)))
            {
                _remove_playitem(item);
            }
            _update_playloop_to_manager();
            if (PlayloopChangedEvent != null)
            {
                PlayloopChangedEvent(new PlayloopChangedEventArgs(items.ToList(), new List<WrapPlayitem>()));
            }
            items.ToList().ForEach(i => { i.Dispose(); });
        }

        /// <summary>
        /// 編輯 item 設定
        /// </summary>
        /// <returns></returns>
        public bool EditPlayitemSetting(IEnumerable<WrapPlayitem> listItemsToSetting)
        {
            // Returns true unless the dialog returns false; a null result counts as accepted.
            return _show_setting_dialog(listItemsToSetting);
        }

        /// <summary>
        /// 把 file 轉換為 WrapPlayitem.  可用在播放清單編輯時使用
        /// </summary>
        /// <param name="witem"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool GenerateWrapPlayitem(ref WrapPlayitem witem, string filename)
        {
            return GenerateWrapPlayitem(ref witem, _supportTypes, filename);
        }
        /// <summary>
        /// 把 file 轉換為 WrapPlayitem.  可用在播放清單編輯時使用
        /// </summary>
        /// <param name="witem"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool GenerateWrapPlayitem(ref WrapPlayitem witem, IEnumerable<Type> restrictTypes, string filename)
        {
            List<string> willAdd = new List<string>();
            willAdd.Add(filename);
            var playitems = _create_item_by_files(restrictTypes, willAdd);
            // Wraps only the first created model item. The wrapper is not added to Items, not
            // confirmed and not sent to the manager.
            witem = playitems.Count > 0 ? WrapPlayitem.GenerateWrapPlayitem(playitems[0], _zoneID) : null;
            return witem != null;
        }
        #endregion


        #region Private methods
        private bool _append_files(IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            // With no files or no supported types nothing is created and the result is false.
            if (files.Count() <= 0 || restrictTypes.Count() <= 0)
            {
                return false;
            }

            var playitems = _create_item_by_files(restrictTypes, files);
            List<WrapPlayitem> wplayitems = new List<WrapPlayitem>();
            foreach (var item in playitems)
            {
                // Model items that cannot be wrapped are dropped without notice.
                var wrapItem = WrapPlayitem.GenerateWrapPlayitem(item, _zoneID);
                if (wrapItem != null)
                {
                    wplayitems.Add(wrapItem);
                }
            }
            if (wplayitems.Count > 0)
            {
                // If the user cancels the settings dialog, none of the batch is added.
                if (!_confirm_playitem_setting(wplayitems))
                {
                    return false;
                }
                // Clears the old selection so that, with SelectAppendItem true, exactly the newly
                // appended items end up selected.
                foreach (var itemsItem in _items)
                {
                    itemsItem.IsSelected = false;
                }
                foreach (var item in wplayitems)
                {
                    item.IsSelected = SelectAppendItem;
                    _add_playitem(item);
                }
                this._update_playloop_to_manager();
                if (PlayloopChangedEvent != null)
                {
                    PlayloopChangedEvent(new PlayloopChangedEventArgs(new List<WrapPlayitem>(), wplayitems));
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        private IList<Playitem> _create_item_by_files(IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            return WrapPlayitem.GeneratePlayitemByFiles(PlayloopID, restrictTypes, files);
        }
        private bool _show_setting_dialog(IEnumerable<WrapPlayitem> listItemsToSetting)
        {
            var dlg = new PlayItemsSettingDialog(listItemsToSetting)
            {
                Owner = Application.Current.MainWindow
            };
            // ShowDialog returns a nullable bool, and only an explicit false counts as cancel.
            return dlg.ShowDialog() != false;
        }
        private void _init_support_type()
        {
            // Every support-related property is recomputed from this list, so each one is
            // notified.
            _supportTypes = ManagerService.TemplateManager.GetSupportedPlayloopItemType(PlayloopID, _templateSpecialType);
            OnPropertyChanged("SupportItemTypes");
            OnPropertyChanged("SupportItemTypeString");
            OnPropertyChanged("IsSupportWidget");
            OnPropertyChanged("IsSupportVideoin");
            OnPropertyChanged("IsSupportIPTV");
            OnPropertyChanged("IsSupportWebMedia");
            OnPropertyChanged("SupportFileExtension");
        }
        private void _init_items()
        {
            // Existing wrappers are detached and disposed first; an empty zone id leaves the list
            // empty.
            this._clear_playitems();

            if (string.IsNullOrEmpty(PlayloopID))
            {
                return;
            }
            var playloop = ManagerService.TemplateManager.GetPlayloop(PlayloopID);
            int currentIndex = ManagerService.TemplateManager.GetCurrPreviewIndex(PlayloopID);
            if (playloop == null)
            {
                return;
            }
            int managerIndex = 0;
            WrapPlayitem previewItem = null;
            foreach (var itemItem in playloop.Items)
            {
                WrapPlayitem wItem = WrapPlayitem.GenerateWrapPlayitem(itemItem, _zoneID);
                if (wItem != null)
                {
                    _add_playitem(wItem);
                    // Counts model positions, including items that failed to wrap. Example: model
                    // [A, B (fails), C] with preview index 2 selects C, which sits at Items index
                    // 1.
                    if (managerIndex == currentIndex)
                    {
                        previewItem = wItem;
                    }
                }
                managerIndex++;
            }

            if (currentIndex >= 0 && previewItem != null)
            {
                previewItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Subscribes to both events; _remove_playitem detaches both.
        /// </summary>
        private void _add_playitem(WrapPlayitem item)
        {
            item.PropertyChanged += WrapPlayitem_PropertyChanged;
            item.ItemDataChanged += WrapPlayitem_ItemDataChanged;
            _items.Add(item);
        }
        private void _remove_playitem(WrapPlayitem item)
        {
            item.PropertyChanged -= WrapPlayitem_PropertyChanged;
            item.ItemDataChanged -= WrapPlayitem_ItemDataChanged;
            _items.Remove(item);
        }
        private void _insert_playitem(int index, WrapPlayitem item)
        {
            // Used by ReplacePlayitem; this handler is what sends later edits of the inserted item
            // to the manager.
            item.ItemDataChanged += WrapPlayitem_ItemDataChanged;
            _items.Insert(index, item);
        }
        private void _clear_playitems()
        {
            // Detaches ItemDataChanged and disposes each wrapper before the list is emptied.
            foreach (var item in _items)
            {
                item.ItemDataChanged -= this.WrapPlayitem_ItemDataChanged;
                item.Dispose();
            }
            _items.Clear();
        }

        private void WrapPlayitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SelectedItems is computed, so any item's selection change is relayed as a change of
            // that property.
            if (e.PropertyName == "IsSelected")
                OnPropertyChanged("SelectedItems");
        }
        /// <summary>
        /// Writes back just the changed model item at its current position and forwards
        /// ReloadEditor. A wrapper no longer in Items gives index -1 and is ignored.
        /// </summary>
        private void WrapPlayitem_ItemDataChanged(object sender, ItemDataChangedEventArgs e)
        {
            var playitem = sender as WrapPlayitem;
            if (playitem != null)
            {
                var index = this.Items.IndexOf(playitem);
                if (index >= 0)
                {
                    ManagerService.TemplateManager.SetPlayloopItem(PlayloopID, index, playitem.Item, e.ReloadEditor);
                }
            }
        }

        /// <summary>
        /// Collects items with invalid settings, plus every widget item, since widgets always go
        /// through the dialog. If none are collected the batch is accepted with no dialog;
        /// otherwise the dialog's result decides for the whole batch.
        /// </summary>
        private bool _confirm_playitem_setting(IEnumerable<WrapPlayitem> listNewItem)
        {
            var playitemsNoAvailable = new List<WrapPlayitem>();

            foreach (var item in listNewItem)
            {
                if (!item.IsSettingValid)
                {
                    playitemsNoAvailable.Add(item);
                    continue;
                }
                if (item is WrapWidgetPlayitem)
                {
                    WrapWidgetPlayitem widgetItem = item as WrapWidgetPlayitem;
                    playitemsNoAvailable.Add(widgetItem);
                    continue;
                }
            }
            return playitemsNoAvailable.Count <= 0 ? true : _show_setting_dialog(playitemsNoAvailable);
        }

        private void _update_playloop_to_manager()
        {
            // A fresh Playloop holding the wrappers' model items in the current display order.
            Playloop updatePlayloop = new Playloop();
            foreach (var item in Items)
            {
                updatePlayloop.Items.Add(item.Item);
            }

            int currentIndex = ManagerService.TemplateManager.GetCurrPreviewIndex(PlayloopID);
            // Repairs the preview index against the new list. Example: with 3 items and a stored
            // index of 4, Items[0] is selected and 0 is sent. With a stored index of 1 whose item
            // is not selected, the index of the first selected item is sent, or -1 if none is. A
            // negative index, or an empty list, is passed through unchanged.
            if (Items.Count > 0 && currentIndex >= 0)
            {
                if (currentIndex >= Items.Count)
                {
                    Items[0].IsSelected = true;
                    currentIndex = 0;
                }
                else if (!Items[currentIndex].IsSelected)
                {
                    currentIndex = Items.IndexOf(this.SelectedItems.FirstOrDefault());
                }
            }

            ManagerService.TemplateManager.SetPlayloop(PlayloopID, updatePlayloop, currentIndex, _templateSpecialType);
            // The push can change which item is selected, so SelectedItems is refreshed
            // afterwards.
            OnPropertyChanged("SelectedItems");
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region IDropTarget
        public void DragOver(IDropInfo dropInfo)
        {
            // The default handler decides internal moves first. Only if it refuses are external
            // file drops considered, which get Copy and a highlight when any file is acceptable.
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.DragOver(dropInfo);
            if (dropInfo.Effects == DragDropEffects.None)
            {
                var packageFiles = dropInfo.Data as DataObject;
                if (packageFiles != null)
                {
                    var source = packageFiles.GetFileDropList().Cast<string>().ToList();
                    dropInfo.Effects = IsAcceptableFile(source) ? DragDropEffects.Copy : DragDropEffects.None;
                    if (dropInfo.Effects == System.Windows.DragDropEffects.Copy)
                    {
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    }
                }
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            // drag source is external
            if (dropInfo.DragInfo == null)
            {
                var packageFiles = dropInfo.Data as DataObject;
                if (packageFiles != null)
                {
                    var source = packageFiles.GetFileDropList().Cast<string>().ToList();
                    AppendFiles(source);
                }
                return;
            }
            // drag source is internal
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                int insertIndex = dropInfo.InsertIndex;
                var sourceList = DefaultDropHandler.ExtractData(dropInfo.Data);
                var sourcePlayitems = new List<WrapPlayitem>();

                // When moving the selected items by altering the insert index
                // shift the insert index to accomodate the removal and reinsertion.
                // 因為 selecteditems 可能會適配於 insert index 所以才要把 index 減一 (ex: item(0) => (1), 由於 0 移到 1 時, 1 位置會被插入而更動, 要減 1).
                // (修正) 變數名稱 selectedItemsIndexList 改為 sourcePlayitems, 因為並不一定只有 selected items 被拖拉 (ex: item(0) 拖拉選取 item(2) 時, 如果不是所有的 items 都被移動, 那此时的插入位置就會不對)
                foreach (WrapPlayitem sourceItem in sourceList)
                {
                    sourcePlayitems.Add(sourceItem);
                }
                // Dropping a single item just before or just after itself is a no-op. Example: an
                // item at index 2 dropped at insert index 2 or 3 returns here.
                if (sourcePlayitems.Count == 1)
                {
                    var selectedItem = sourcePlayitems[0];
                    var itemIndex = Items.IndexOf(selectedItem);
                    if (itemIndex == insertIndex || itemIndex == insertIndex - 1)
                    {// 同一個 item 機會沒有移動則直接 return
                        return;
                    }
                }
                
                // Moves items in their original order; each removal from before the target shifts
                // the target left by one. Example: [A,B,C,D] dragging A and B to insert index 4
                // gives [B,C,D,A] and then [C,D,A,B]. Items.RemoveAt and Insert are used directly,
                // so event subscriptions stay attached.
                foreach (var item in sourcePlayitems.OrderBy(item => Items.IndexOf(item)))
                {
                    var sourceIndex = Items.IndexOf(item);
                    if (sourceIndex != -1)
                    {
                        Items.RemoveAt(sourceIndex);
                        if (sourceIndex < insertIndex)
                        {
                            insertIndex--;
                        }
                        Items.Insert(insertIndex++, item);
                    }
                }

                _update_playloop_to_manager();
                if (PlayloopChangedEvent != null)
                {
                    // Empty lists tell listeners the order changed without any item being added or
                    // removed.
                    PlayloopChangedEvent(new PlayloopChangedEventArgs(new List<WrapPlayitem>(), new List<WrapPlayitem>()));
                }
            }


        }
        public void DragEnter(IDropInfo dropInfo)
        {
        }
        public void DragLeave(IDropInfo dropInfo)
        {
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Detaches and disposes every wrapper and empties Items.
            _clear_playitems();
        }
        #endregion

    }
    #endregion
}
