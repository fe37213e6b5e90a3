using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Adapter over a VideoPlayitem, or a VideoinPlayitem (the HDMI input played like a video).
    /// Only the fill mode is editable; a video file's duration is its own.
    /// </summary>
    internal class WrapVideoPlayitem : WrapPlayitem, IFillMode
    {
        public static string GetTypeName()
        {
            return ManagerService.LangManager.Text("Header.Video", true).ToLower();
        }

        private FillOptionHelper _fillHelper = new FillOptionHelper(new List<FillOption>()
        {
            FillOption.Fit,
            FillOption.Stretch,
        });

        internal WrapVideoPlayitem(Playitem item, string zoneID) : base(item, zoneID)
        {
        }

        private VideoPlayitem VideoItem => Item as VideoPlayitem;
        private IFillOption FillItem => Item as IFillOption;

        protected override void Dispose(bool disposing)
        {
            _fillHelper.Dispose();
            base.Dispose(disposing);
        }

        public override string Name
        {
            get
            {
                if (this.VideoItem == null)
                {
                    return ManagerService.LangManager.Text("Header.Videoin", true);
                }
                return base.Name;
            }
        }

        /// <summary>
        /// A video previews its own file (the editor makes the picture from it); the HDMI input
        /// has a fixed picture.
        /// </summary>
        public override Uri PreviewThumbnail
        {
            get
            {
                if (this.VideoItem == null)
                {
                    return ManagerService.ResourcePool.GetVideoinThumbnail();
                }
                return base.PreviewThumbnail;
            }
        }

        public override BitmapImage Thumbnail
        {
            get
            {
                if (this.VideoItem == null)
                {
                    return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetVideoinThumbnail(), 0);
                }
                if (string.IsNullOrEmpty(this.VideoItem.LocalFilePath))
                {
                    return null;
                }
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetVideoThumbnail(new Uri(this.VideoItem.LocalFilePath)), 0);
            }
        }

        public int Duration
        {
            get { return this.VideoItem != null ? this.VideoItem.Duration : 0; }
        }

        public override bool IsSettingValid
        {
            get { return this.VideoItem == null || base.IsSettingValid; }
        }

        public override bool CanEditFillOption => true;
        public override FillOption FillOption => this.FillItem.FillOption;

        public IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;

        public string FillMode
        {
            get { return _fillHelper.GetFillOptionString(this.FillOption); }
            set
            {
                FillOption fillOption;
                if (_fillHelper.TryGetFillOption(value, out fillOption) && this.FillItem.FillOption != fillOption)
                {
                    this.FillItem.FillOption = fillOption;
                    this.OnItemDataChanged(nameof(FillMode), true);
                }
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
            return new WrapVideoPlayitem(this.Item.Clone(), this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            var newItem = itemNewSetting as WrapVideoPlayitem;
            if (newItem == null)
            {
                return;
            }
            if (this.FillMode != newItem.FillMode)
            {
                this.FillMode = newItem.FillMode;
            }
        }
    }
}
