using System.Collections.Generic;
using ZennoLix.Sign.Model.Playloops;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Base of the image and video adapters: the fill mode is edited as one of the display texts of
    /// the options the kind offers.
    /// </summary>
    internal abstract class WrapFillModePlayitem : WrapPlayitem, IFillMode
    {
        private readonly FillOptionHelper _fillHelper;

        protected WrapFillModePlayitem(Playitem item, string zoneID, params FillOption[] options) : base(item, zoneID)
        {
            _fillHelper = new FillOptionHelper(new List<FillOption>(options));
        }

        protected override void Dispose(bool disposing)
        {
            _fillHelper.Dispose();
            base.Dispose(disposing);
        }

        public override bool CanEditFillOption => true;

        public IEnumerable<string> FillModeOptions => _fillHelper.FillModeOptions;

        public string FillMode
        {
            get { return _fillHelper.GetFillOptionString(this.FillOption); }
            set
            {
                FillOption fillOption;
                var fillItem = (IFillOption)this.Item;
                if (_fillHelper.TryGetFillOption(value, out fillOption) && fillItem.FillOption != fillOption)
                {
                    fillItem.FillOption = fillOption;
                    ScaleCroppedImage(this.Item, _zoneID);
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

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            var newItem = itemNewSetting as WrapFillModePlayitem;
            if (newItem != null && this.FillMode != newItem.FillMode)
            {
                this.FillMode = newItem.FillMode;
            }
        }
    }
}
