/*
 * Adapts an audio playlist item for display. It reads duration, title and file path from the
 * wrapped model and builds a thumbnail from its local file through the shared resource pool. Its
 * values are read-only here, and applying settings from another wrapper changes nothing.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Runtime.CompilerServices;

namespace SignExpress.UI.Utility.Adapter
{
    internal class WrapAudioPlayitem : WrapPlayitem
    {

        public static string GetTypeName()
        {
            return "Audio";
        }

        internal WrapAudioPlayitem(AudioPlayitem item, string zoneID) : base(item, zoneID)
        {

        }

        private AudioPlayitem AudioItem => Item as AudioPlayitem;

        public override BitmapImage Thumbnail
        {
            get
            {
                // Without a local copy there is nothing to thumbnail, so null is returned before
                // the Uri constructor could reject an empty path.
                if (string.IsNullOrEmpty(this.AudioItem.LocalFilePath) == true)
                {
                    return null;
                }

                Uri filePathUri = new Uri(this.AudioItem.LocalFilePath);
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetFileThumbnail(filePathUri), sizes: 0);
            }
        }
        public int Duration
        {
            get
            {
                return this.AudioItem.Duration;
            }
        }
        public string FilePath
        {
            get
            {
                Uri pptFile = new Uri(this.AudioItem.FilePath);

                // Remote items keep their full URI text, while local ones are shown as a plain
                // file system path.
                if (this.AudioItem.IsLocalFile == false)
                {
                    return pptFile.AbsoluteUri;
                }
                else
                {
                    return pptFile.LocalPath;
                }
            }
        }
        public string Title
        {
            get
            {
                return this.AudioItem.Title;
            }
        }
        public override WrapPlayitem Clone()
        {
            // The clone wraps a copy of the model and keeps the same zone ID.
            return new WrapAudioPlayitem(this.AudioItem.Clone() as AudioPlayitem, this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            
        }
    }
}
