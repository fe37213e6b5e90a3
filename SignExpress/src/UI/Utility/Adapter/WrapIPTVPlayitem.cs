/*
 * Adapts an IPTV model play item for the editor. Each property reads from and writes to the
 * wrapped IPTVPlayitem. A setter that changes the model raises OnItemDataChanged, so the owning
 * playloop can write the item back, and then OnPropertyChanged for bindings. Fill mode is limited
 * to Stretch and Crop through a FillOptionHelper. The source is kept as an absolute Uri but
 * exposed as a string. Clone and UpdateSetting copy settings between wrappers, and Dispose
 * releases the helper before the base.
 */
using System;
using System.Collections.Generic;

namespace SignExpress.UI.Utility.Adapter
{
    internal class WrapIPTVPlayitem : WrapPlayitem, IDuration, IFillMode
    {
        /// <summary>
        /// Filled lazily by SupportFileExtension on first access.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> _fileExtension;
        public static string GetTypeName()
        {
            // Display name for the type is the localized IPTV header text, lower-cased.
            return ManagerService.LangManager.Text("Header.IPTV", true).ToLower();
        }

        /// <summary>
        /// Only these two options are offered. FillModeOptions and the FillMode setter both go
        /// through this helper, so no other option can be set through FillMode.
        /// </summary>
        FillOptionHelper _fillHelper = new FillOptionHelper(new List<ZennoLix.Sign.Model.Playloops.FillOption>(){
            ZennoLix.Sign.Model.Playloops.FillOption.Stretch,
            ZennoLix.Sign.Model.Playloops.FillOption.Crop});
        internal WrapIPTVPlayitem(ZennoLix.Sign.Model.Playloops.IPTVPlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }
        /// <summary>
        /// Typed view of the base Item; every IPTV member below reads and writes through it.
        /// </summary>
        private ZennoLix.Sign.Model.Playloops.IPTVPlayitem IPTVItem { get { return Item as ZennoLix.Sign.Model.Playloops.IPTVPlayitem; } }

        #region override properties
        public override string Name
        {
            get { return ShowName; }
        }
        public string ShowName
        {
            get
            {
                return IPTVItem.Name;
            }
            set
            {
                // Skipping equal values keeps an unchanged name from raising either change
                // notification.
                if (IPTVItem.Name != value)
                {
                    IPTVItem.Name = value;
                    OnItemDataChanged("ShowName");
                    OnPropertyChanged("ShowName");
                }
            }
        }
        public override System.Windows.Media.Imaging.BitmapImage Thumbnail
        {
            get { return ZennoLix.Sign.Utility.CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetIPTVThumbnail()); }
        }
        public int Duration
        {
            get
            {
                return IPTVItem.Duration;
            }
            set
            {
                if (IPTVItem.Duration != value)
                {
                    IPTVItem.Duration = value;
                    // Unlike the name, source and fill-mode setters, this passes false as the
                    // second argument to OnItemDataChanged.
                    OnItemDataChanged("Duration", false);
                    OnPropertyChanged("Duration");
                }
            }
        }
        public string Source
        {
            get
            {
                // An unset Source reads as the empty string, which IsSettingValid treats as
                // invalid.
                if (IPTVItem.Source != null)
                    return IPTVItem.Source.ToString();
                else
                    return string.Empty;
            }
            set
            {
                Uri newUri = null;
                // Text that does not parse as an absolute URI is ignored and the model keeps its
                // old Source; for example "abc" changes nothing. Uri's equality operator compares
                // values, so the same address typed again raises no data change.
                if (Uri.TryCreate(value, UriKind.Absolute, out newUri) && IPTVItem.Source != newUri)
                {
                    IPTVItem.Source = newUri;
                    OnItemDataChanged("Source");
                }
                // Raised even when the input was rejected, so bindings re-read and show the stored
                // value.
                OnPropertyChanged("Source");
            }
        }
        public override Uri PreviewThumbnail
        {
            get
            {
                return ZennoLix.Sign.Manager.ResourcePool.GetInstance().GetIPTVThumbnail();
            }
        }
        public override bool IsSettingValid
        {
            get
            {
                // Guards the AbsoluteUri read below, because Source is empty exactly when the
                // model's Uri is null.
                if (string.IsNullOrEmpty(Source))
                    return false;

                return Uri.IsWellFormedUriString(IPTVItem.Source.AbsoluteUri, UriKind.Absolute) && base.IsSettingValid;
            }
        }
        public override void CultureChange()
        {
            // Lets bindings refresh the name and fill-mode text after a language change, before
            // the base handles its own part.
            OnPropertyChanged("ShowName");
            OnPropertyChanged("FillMode");
            base.CultureChange();
        }

        public override WrapPlayitem Clone()
        {
            // Clones through the base Playitem and casts back, then wraps the copy for the same
            // zone.
            var iptvItem = (((ZennoLix.Sign.Model.Playloops.Playitem)IPTVItem).Clone() as ZennoLix.Sign.Model.Playloops.IPTVPlayitem);
            return new WrapIPTVPlayitem(iptvItem, _zoneID);
        }
        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // The base settings are copied first. A source that is not an IPTV wrapper stops after
            // that step. Each setter below raises notifications only when its value differs.
            base.UpdateSetting(itemNewSetting);

            var item = itemNewSetting as WrapIPTVPlayitem;
            if (item == null)
                return;
            Duration = item.Duration;
            FillMode = item.FillMode;
            ShowName = item.ShowName;
            // Goes through the parsing setter, so an empty source string fails TryCreate and
            // leaves the current Uri in place.
            Source = item.Source;
        }
        public override bool CanEditFillOption
        {
            get { return true; }
        }
        public override ZennoLix.Sign.Model.Playloops.FillOption FillOption
        {
            get { return IPTVItem.FillOption; }
        }
        #endregion

        #region IFillMode
        public System.Collections.Generic.IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;
        public string FillMode
        {
            get
            {
                return _fillHelper.GetFillOptionString(FillOption);
            }
            set
            {
                // This value only satisfies the out parameter; TryGetFillOption overwrites it.
                var newOption = ZennoLix.Sign.Model.Playloops.FillOption.Stretch;
                if (_fillHelper.TryGetFillOption(value, out newOption) && IPTVItem.FillOption != newOption)
                {
                    IPTVItem.FillOption = newOption;
                    OnItemDataChanged("FillMode");
                }
                OnPropertyChanged("FillMode");
            }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            // The helper is disposed before the base dispose runs.
            _fillHelper.Dispose();
            base.Dispose(disposing);
        }

        #region


        public System.Collections.ObjectModel.ObservableCollection<string> SupportFileExtension
        {
            get
            {
                // Copies the model's static extension list once; later reads return the same
                // collection.
                if (_fileExtension == null)
                {
                    _fileExtension = new System.Collections.ObjectModel.ObservableCollection<string>(ZennoLix.Sign.Model.Playloops.IPTVPlayitem.SupportFileExtension);
                }
                return _fileExtension;
            }
        }

        #endregion
    }
}
