/*
 * Edits a set of playitems in a dialog that is its own binding source. The Items setter keeps the
 * passed-in items in _itemsOriginal and pairs each with the object returned by Clone() in
 * _itemsToModify, so all editing happens on those clones. A GlobalPlayitemSetting for each
 * supported type, keyed by runtime type, counts the items of that type and holds duration and
 * fill-mode values that the apply button pushes onto matching clones. Validation errors and clone
 * property changes re-raise OKIsEnable. OK writes each clone back to its original by index, and
 * closing unhooks and disposes every clone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Sign.Utility.DataValidator;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Batch setting for one item type. The options it shows depend on the type it was built for,
    /// and its check flags decide which values btnApplyGlobalSetting copies onto items.
    /// </summary>
    public class GlobalPlayitemSetting : INotifyPropertyChanged
    {
        protected GlobalPlayitemSetting() { }
        public GlobalPlayitemSetting(Type itemType)
            : this()
        {
            _type = itemType;
        }


        private int _count;

        /// <summary>
        /// True only when at least two items of this type are loaded: a Count of 2 gives true, a
        /// Count of 1 gives false.
        /// </summary>
        public bool IsShown
        {
            get
            {
                if (_count > 1)
                    return true;
                return false;
            }
        }
        public bool ShowDurationSetting
        {
            get
            {
                // IsAssignableFrom makes this true whenever the item type implements IDuration,
                // not only when the type equals it.
                return typeof(Adapter.IDuration).IsAssignableFrom(_type);
            }
        }
        private bool _isCheckDuration;
        public bool IsCheckDuration
        {
            get { return _isCheckDuration; }
            set
            {
                _isCheckDuration = value;
                OnPropertyChanged("IsCheckDuration");
            }
        }
        /// <summary>
        /// Starting value offered to the user; unlike the check flags, this setter notifies only
        /// when the value actually changes.
        /// </summary>
        private int _duration = 7;
        public int Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }
        public bool ShowFillModeSetting
        {
            get
            {
                return typeof(Adapter.IFillMode).IsAssignableFrom(_type);
            }
        }
        private bool _isCheckFillMode;
        public bool IsCheckFillMode
        {
            get { return _isCheckFillMode; }
            set
            {
                _isCheckFillMode = value;
                OnPropertyChanged("IsCheckFillMode");
            }
        }
        private ZennoLix.Sign.Model.Playloops.FillOption _fillOption = ZennoLix.Sign.Model.Playloops.FillOption.Stretch;
        /// <summary>
        /// Exposed as localized header text so it can bind directly to the texts from
        /// FillModeOptions; the getter maps the stored FillOption to its text.
        /// </summary>
        public string FillMode
        {
            get
            {
                switch (_fillOption)
                {
                    case ZennoLix.Sign.Model.Playloops.FillOption.Fit:
                        return ManagerService.LangManager.Text("Header.Fit", true);
                    case ZennoLix.Sign.Model.Playloops.FillOption.Stretch:
                        return ManagerService.LangManager.Text("Header.Stretch", true);
                    case ZennoLix.Sign.Model.Playloops.FillOption.Crop:
                        return ManagerService.LangManager.Text("Header.Crop", true);
                    default:
                        return String.Empty;
                }
            }
            set
            {
                // Matches against the current localized texts; a text that matches none leaves
                // _fillOption unchanged but still raises the notification.
                if (value == ManagerService.LangManager.Text("Header.Fit", true))
                {
                    _fillOption = ZennoLix.Sign.Model.Playloops.FillOption.Fit;
                }
                else if (value == ManagerService.LangManager.Text("Header.Stretch", true))
                {
                    _fillOption = ZennoLix.Sign.Model.Playloops.FillOption.Stretch;
                }
                else if (value == ManagerService.LangManager.Text("Header.Crop", true))
                {
                    _fillOption = ZennoLix.Sign.Model.Playloops.FillOption.Crop;
                }
                OnPropertyChanged("FillMode");
            }
        }
        /// <summary>
        /// The texts the FillMode setter takes; crop only where ShowCropOption allows it.
        /// </summary>
        public IEnumerable<string> FillModeOptions
        {
            get
            {
                var options = new List<string>() { ManagerService.LangManager.Text("Header.Fit", true), ManagerService.LangManager.Text("Header.Stretch", true) };
                if (ShowCropOption)
                    options.Add(ManagerService.LangManager.Text("Header.Crop", true));
                return options;
            }
        }
        public bool ShowCropOption
        {
            get
            {
                // Exact type comparison, so only WrapImagePlayitem itself gets the crop choice.
                return _type == typeof(Adapter.WrapImagePlayitem);
            }
        }
        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                // The notification goes out under IsShown because IsShown is derived from this
                // count.
                OnPropertyChanged("IsShown");
            }
        }

        public string Name
        {
            get
            {
                return Adapter.WrapPlayitem.GetTypeName(this._type);
            }
        }
        public string DurationText
        {
            get
            {                
                if (_type == typeof(Adapter.WrapPowerPointPlayitem))
                    return ManagerService.LangManager.Text("Header.UnspecifiedSlide.Duration", true);
                return ManagerService.LangManager.Text("Header.Duration", true);
            }
        }
        /// <summary>
        /// Drives the Show*, Name and DurationText results.
        /// </summary>
        private readonly Type _type; //不用判斷空值，沒輸入就不用寫

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }

    public partial class PlayItemsSettingDialog : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        List<Adapter.WrapPlayitem> _itemsOriginal = new List<Adapter.WrapPlayitem>();
        ObservableCollection<Adapter.WrapPlayitem> _itemsToModify = new ObservableCollection<Adapter.WrapPlayitem>();
        ValidationErrorHandler _validationErrorHandler = new ValidationErrorHandler();
        /// <summary>
        /// DataContext is set before InitializeComponent so bindings to Items, the Global*Setting
        /// properties and OKIsEnable resolve against this instance. Field initializers, including
        /// _dicGlobolSetting, have already run, so the per-type counts can be incremented while
        /// Items is assigned.
        /// </summary>
        public PlayItemsSettingDialog(IEnumerable<Adapter.WrapPlayitem> items)
        {
            this.Items = items;
            this.DataContext = this;
            InitializeComponent();
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removes the handlers and disposes the clones however the window closes; after OK,
            // the values have already been copied back by this point.
            _clear_items_to_modify();
        }

        void _clear_items_to_modify()
        {
            foreach (var item in _itemsToModify)
            {
                // Unhooking before Dispose stops a disposed clone from still re-raising OKIsEnable
                // on this dialog.
                item.PropertyChanged -= item_PropertyChanged;
                item.Dispose();
            }
            _itemsToModify.Clear();
        }
        void _add_item_to_modify(Adapter.WrapPlayitem item)
        {
            // Bindings target the object returned by Clone(), so the original is changed only
            // through UpdateSetting when OK is clicked.
            var modifyItem = item.Clone();
            modifyItem.PropertyChanged += item_PropertyChanged;
            _itemsToModify.Add(modifyItem);
        }

        public IEnumerable<Adapter.WrapPlayitem> Items
        {
            get
            {
                return _itemsToModify; //原本的會被修改
            }
            private set
            {
                // Resets both lists so they stay the same length and order; _update_original_items
                // relies on index i in one list matching index i in the other.
                _clear_items_to_modify();
                _itemsOriginal.Clear();
                if (value == null)
                    return;
                foreach (var item in value)
                {
                    _itemsOriginal.Add(item);
                    _add_item_to_modify(item);

                    // Only types in globalsettingSupportTypes are counted; items of other types
                    // are still edited individually but have no batch setting.
                    if (_dicGlobolSetting.Keys.Contains(item.GetType()))
                        _dicGlobolSetting[item.GetType()].Count++;
                }
            }
        }

        static List<Type> globalsettingSupportTypes = new List<Type>()//需要update時 需要注意此處是否也要更新
        {
            typeof(Adapter.WrapVideoPlayitem),
            typeof(Adapter.WrapImagePlayitem),
            typeof(Adapter.WrapPowerPointPlayitem),
            typeof(Adapter.WrapWidgetPlayitem),
            typeof(Adapter.WrapIPTVPlayitem),
        };
        /// <summary>
        /// Holds one GlobalPlayitemSetting per supported type for each dialog instance; every
        /// Global*Setting property uses a key from that list, so its lookup always finds an entry.
        /// </summary>
        readonly Dictionary<Type, GlobalPlayitemSetting> _dicGlobolSetting = globalsettingSupportTypes.Select(type => new KeyValuePair<Type, GlobalPlayitemSetting>(type, new GlobalPlayitemSetting(type))).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


        public GlobalPlayitemSetting GlobalVideoSetting
        {
            get
            {
                return _dicGlobolSetting[typeof(Adapter.WrapVideoPlayitem)];
            }
        }
        public GlobalPlayitemSetting GlobalImageSetting
        {
            get
            {
                return _dicGlobolSetting[typeof(Adapter.WrapImagePlayitem)];
            }
        }
        public GlobalPlayitemSetting GlobalPPTSetting
        {
            get
            {
                return _dicGlobolSetting[typeof(Adapter.WrapPowerPointPlayitem)];
            }
        }
        public GlobalPlayitemSetting GlobalWidgetSetting
        {
            get
            {
                return _dicGlobolSetting[typeof(Adapter.WrapWidgetPlayitem)];
            }
        }
        public GlobalPlayitemSetting GlobalIPTVSetting
        {
            get
            {
                return _dicGlobolSetting[typeof(Adapter.WrapIPTVPlayitem)];
            }
        }

        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("OKIsEnable");
        }
        public bool OKIsEnable
        {
            get
            {
                // A single invalid clone disables OK; otherwise the result follows the binding
                // validation errors tracked by the handler.
                if (Items.Any(i => !i.IsSettingValid))
                    return false;
                return ApplyGlobalSettingEnable;
            }
        }
        public bool ApplyGlobalSettingEnable
        {
            //當有資料錯誤時，此值設為false
            get
            {
                return !_validationErrorHandler.HasError;
            }
        }

        void _update_original_items()
        {
            // Walks by index because each clone sits at the same position as the original it came
            // from.
            for (Int32 i = 0; i < _itemsToModify.Count(); i++)
            {
                var item = _itemsToModify[i];
                _itemsOriginal[i].UpdateSetting(item);
            }
        }

        void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            // Copying back must happen before Close, since Window_Closing disposes the clones.
            _update_original_items();
            this.DialogResult = true;
            this.Close();
        }
        void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        void Window_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Both properties are re-raised because OKIsEnable itself reads
            // ApplyGlobalSettingEnable.
            _validationErrorHandler.ErrorUpdate(e);           
            OnPropertyChanged("OKIsEnable");
            OnPropertyChanged("ApplyGlobalSettingEnable");
        }

        private void btnApplyGlobalSetting_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _itemsToModify)
            {
                GlobalPlayitemSetting globalSetting;
                // The lookup uses the exact runtime type, so an item whose type is not a key is
                // skipped.
                if (_dicGlobolSetting.TryGetValue(item.GetType(), out globalSetting))
                {
                    // Each value is applied only when its check flag is set, and only to items
                    // implementing the matching interface. For example, with IsCheckDuration true
                    // and Duration 7, every IDuration clone of that type gets a Duration of 7.
                    if (item is Adapter.IDuration && globalSetting.IsCheckDuration)
                        ((Adapter.IDuration)item).Duration = globalSetting.Duration;

                    if (item is Adapter.IFillMode && globalSetting.IsCheckFillMode)
                        ((Adapter.IFillMode)item).FillMode = globalSetting.FillMode;
                }
            }
        }
    }
}
