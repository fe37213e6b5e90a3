using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Adapter over an ImagePlayitem: duration and fill mode (crop, fit or stretch) are editable.
    /// </summary>
    internal class WrapImagePlayitem : WrapPlayitem, IDuration, IFillMode
    {
        /// <summary>
        /// Width of the decoded thumbnail.
        /// </summary>
        private const int ThumbnailDecodeWidth = 160;

        public static string GetTypeName()
        {
            return ManagerService.LangManager.Text("Header.Image", true).ToLower();
        }

        private FillOptionHelper _fillHelper = new FillOptionHelper(new List<FillOption>()
        {
            FillOption.Crop,
            FillOption.Fit,
            FillOption.Stretch,
        });

        internal WrapImagePlayitem(ImagePlayitem item, string zoneID) : base(item, zoneID)
        {
        }

        private ImagePlayitem ImageItem => Item as ImagePlayitem;

        protected override void Dispose(bool disposing)
        {
            _fillHelper.Dispose();
            base.Dispose(disposing);
        }

        public override BitmapImage Thumbnail
        {
            get
            {
                if (string.IsNullOrEmpty(this.ImageItem.LocalFilePath))
                {
                    return null;
                }
                return CommonAPIs.GetBitmapImage(new Uri(this.ImageItem.LocalFilePath), ThumbnailDecodeWidth);
            }
        }

        public int Duration
        {
            get { return this.ImageItem.Duration; }
            set
            {
                if (this.ImageItem.Duration != value)
                {
                    this.ImageItem.Duration = value;
                    this.OnItemDataChanged(nameof(Duration), false);
                    this.OnPropertyChanged(nameof(Duration));
                }
            }
        }

        public override bool CanEditFillOption => true;
        public override FillOption FillOption => this.ImageItem.FillOption;

        public IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;

        public string FillMode
        {
            get { return _fillHelper.GetFillOptionString(this.FillOption); }
            set
            {
                FillOption fillOption;
                if (_fillHelper.TryGetFillOption(value, out fillOption) && this.ImageItem.FillOption != fillOption)
                {
                    this.ImageItem.FillOption = fillOption;
                    if (fillOption == FillOption.Crop && !string.IsNullOrEmpty(_zoneID))
                    {
                        // A newly cropped image starts out covering the whole zone.
                        var image = this.ImageItem;
                        ManagerService.TemplateManager.GetImageScaleSetting(_zoneID, FitOption.Stretch, ref image);
                    }
                    this.OnItemDataChanged(nameof(FillMode), true);
                }
                // Raised even when nothing changed, so a selector showing an unknown text snaps back.
                this.OnPropertyChanged(nameof(FillMode));
            }
        }

        public override void CultureChange()
        {
            this.OnPropertyChanged(nameof(FillMode));
            base.CultureChange();
        }

        public override WrapPlayitem Clone()
        {
            return new WrapImagePlayitem(this.ImageItem.Clone() as ImagePlayitem, this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            var newItem = itemNewSetting as WrapImagePlayitem;
            if (newItem == null)
            {
                return;
            }
            this.Duration = newItem.Duration;
            if (this.FillMode != newItem.FillMode)
            {
                this.FillMode = newItem.FillMode;
            }
        }
    }
}
