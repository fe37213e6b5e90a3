/*
 * Adapts a PowerPoint playlist item so the editor can show and change its fill mode and duration.
 * Fill mode goes through a helper that offers only Stretch and Fit and maps them to and from
 * strings. Setters write straight into the wrapped model and raise item-data and property notices
 * only when the value actually differs. The wrapper can also open the item's local copy with the
 * associated Windows program, and it can copy settings from another PowerPoint wrapper.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace SignExpress.UI.Utility.Adapter
{
    internal class WrapPowerPointPlayitem : WrapPlayitem, IDuration, IFillMode
    {
        public static string GetTypeName()
        {
            return "PowerPoint";
        }

        /// <summary>
        /// Limits the fill choices for slides to these two options. The helper is owned by this
        /// wrapper and disposed with it.
        /// </summary>
        private FillOptionHelper _fillHelper = new FillOptionHelper(new List<FillOption>()
        {
            FillOption.Stretch,
            FillOption.Fit,
        });

        internal WrapPowerPointPlayitem(PowerPointPlayitem item, string zoneID) : base(item, zoneID)
        {

        }

        private PowerPointPlayitem PowerPointItem => Item as PowerPointPlayitem;

        protected override void Dispose(bool disposing)
        {
            // The helper is released before the base class disposes the rest.
            _fillHelper.Dispose();
            base.Dispose(disposing);
        }
        public override string Name
        {
            get
            {
                if (this.PowerPointItem != null)
                {
                    Uri filePathUri = new Uri(this.PowerPointItem.FilePath);
                    return System.IO.Path.GetFileName(filePathUri.LocalPath);
                }

                return string.Empty;
            }
        }
        public string FilePath
        {
            get
            {
                if (this.PowerPointItem != null)
                {
                    Uri pptFile = new Uri(this.PowerPointItem.FilePath);

                    if (this.PowerPointItem.IsLocalFile == true)
                    {
                        return pptFile.LocalPath;
                    }
                    else
                    {
                        return pptFile.AbsoluteUri;
                    }
                }

                return string.Empty;
            }
        }
        public override BitmapImage Thumbnail
        {
            get
            {
                if (string.IsNullOrEmpty(this.PowerPointItem.LocalFilePath) == true)
                {
                    return null;
                }

                Uri filePathUri = new Uri(this.PowerPointItem.LocalFilePath);
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetFileThumbnail(filePathUri), sizes: 0);
            }
        }
        public override bool CanEditFillOption => true;
        public override FillOption FillOption => this.PowerPointItem.FillOption;

        public System.Collections.Generic.IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;
        public string FillMode
        {
            get
            {
                return this._fillHelper.GetFillOptionString(this.FillOption);
            }
            set
            {
                FillOption fillOption = FillOption.Stretch;
                // A string the helper cannot map, or one naming the current option, leaves the
                // model untouched. The notice below is raised regardless, so listeners re-read the
                // stored mode.
                if (this._fillHelper.TryGetFillOption(value, out fillOption) == true &&
                    this.PowerPointItem.FillOption != fillOption)
                {
                    this.PowerPointItem.FillOption = fillOption;
                    this.OnItemDataChanged(nameof(FillMode), true);
                }
                this.OnPropertyChanged(nameof(FillMode));
            }
        }

        public int Duration
        {
            get
            {
                return this.PowerPointItem.Duration;
            }
            set
            {
                // Equal values are ignored, so copying an unchanged duration raises no events.
                if (this.PowerPointItem.Duration != value)
                {
                    this.PowerPointItem.Duration = value;
                    this.OnItemDataChanged(nameof(Duration), false);
                    this.OnPropertyChanged(nameof(Duration));
                }
            }
        }
        public override bool CanOpenedByWindowsProgram
        {
            // OpenByWindowsProgram builds a Uri from the same local path, so it relies on this
            // being true.
            get => string.IsNullOrEmpty(this.PowerPointItem.LocalFilePath) == false;
        }
        public override void OpenByWindowsProgram()
        {
            CommonAPIs.OpenByWindowsProgram(new Uri(this.PowerPointItem.LocalFilePath));
        }
        public override void CultureChange()
        {
            // FillMode is a string produced by the helper, so it is re-announced for bound views
            // to re-read after a culture change.
            this.OnPropertyChanged(nameof(FillMode));
            base.CultureChange();
        }

        public override WrapPlayitem Clone()
        {
            return new WrapPowerPointPlayitem(this.PowerPointItem.Clone() as PowerPointPlayitem, this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // Shared settings are copied by the base first. The PowerPoint values then go through
            // the setters, so only real changes raise notices, and a wrapper of another type stops
            // here.
            base.UpdateSetting(itemNewSetting);

            var newItem = itemNewSetting as WrapPowerPointPlayitem;
            if (newItem == null)
            {
                return;
            }

            this.Duration = newItem.Duration;
            this.FillMode = newItem.FillMode;
        }
    }
}
