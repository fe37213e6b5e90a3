using System;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Adapter over a VideoPlayitem, or a VideoinPlayitem (the HDMI input played like a video).
    /// Only the fill mode is editable; a video file's duration is its own.
    /// </summary>
    internal class WrapVideoPlayitem : WrapFillModePlayitem
    {
        public static string GetTypeName()
        {
            return ManagerService.LangManager.Text("Header.Video", true).ToLower();
        }

        internal WrapVideoPlayitem(Playitem item, string zoneID) : base(item, zoneID, FillOption.Fit, FillOption.Stretch)
        {
        }

        private VideoPlayitem VideoItem => Item as VideoPlayitem;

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

        public override WrapPlayitem Clone()
        {
            return new WrapVideoPlayitem(this.Item.Clone(), this._zoneID);
        }
    }
}
