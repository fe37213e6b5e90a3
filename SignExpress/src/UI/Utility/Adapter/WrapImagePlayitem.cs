/*
 * Adapts an image playitem for the editor, offering crop, fit and stretch as fill options, an
 * editable duration, and a thumbnail decoded from the item's local file. Duration edits are
 * written straight into the model item, and the change event says the editor needs no rebuild.
 * Clone and UpdateSetting let a copy be edited and its settings applied back.
 */
using System;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Adapter over an ImagePlayitem: duration and fill mode (crop, fit or stretch) are editable.
    /// </summary>
    internal class WrapImagePlayitem : WrapFillModePlayitem, IDuration
    {
        /// <summary>
        /// Width of the decoded thumbnail.
        /// </summary>
        private const int ThumbnailDecodeWidth = 160;

        public static string GetTypeName()
        {
            return ManagerService.LangManager.Text("Header.Image", true).ToLower();
        }

        internal WrapImagePlayitem(ImagePlayitem item, string zoneID)
            : base(item, zoneID, FillOption.Crop, FillOption.Fit, FillOption.Stretch)
        {
        }

        private ImagePlayitem ImageItem => Item as ImagePlayitem;

        public override BitmapImage Thumbnail
        {
            get
            {
                // Returning null for an item without a local file avoids building a Uri from an
                // empty path, which would throw.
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
                // Setting an equal value raises no events, so an unchanged duration in
                // UpdateSetting stays silent.
                if (this.ImageItem.Duration != value)
                {
                    this.ImageItem.Duration = value;
                    this.OnItemDataChanged(nameof(Duration), false);
                    this.OnPropertyChanged(nameof(Duration));
                }
            }
        }

        public override WrapPlayitem Clone()
        {
            return new WrapImagePlayitem(this.ImageItem.Clone() as ImagePlayitem, this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // The base call applies the fill mode first, and the duration is copied after it.
            base.UpdateSetting(itemNewSetting);

            var newItem = itemNewSetting as WrapImagePlayitem;
            if (newItem != null)
            {
                this.Duration = newItem.Duration;
            }
        }
    }
}
