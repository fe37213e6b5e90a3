/*
 * Converts an image playlist item into a SMIL image element that points at a prepared copy of the
 * picture rather than at the source file. The fill option picks which ResourcePool method prepares
 * that copy for the element's size. The copy's local path and its wellname mapping are then added
 * to the result. Null comes back for a null item, a default image in a loop of several items, a
 * missing source file, or a fill option with no matching case.
 */
using System;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Item
{
	class ImageTranslator : PlayitemTranslator
	{
		public override Type PlayItemType
		{
			get { return typeof(ImagePlayitem); }
        }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            if (playitem == null)
            {
                return null;
            }

            ImagePlayitem imagePlayitem = playitem as ImagePlayitem;
            // A default image is dropped whenever the playloop holds more than one item, so it
            // only plays when it is alone.
            if (playloopItemCount > 1 && imagePlayitem.IsDefault == true)
            {
                return null;
            }

            // LocalFilePath is parsed as a URI, and its LocalPath is what gets checked on disk.
            var imageUri = new Uri(imagePlayitem.LocalFilePath);

            if (System.IO.File.Exists(imageUri.LocalPath) == false)
            {
                return null;
            }

            Uri imagepath = null;
            // Only Crop, Fit and Stretch assign imagepath; Crop also passes the item's width and
            // top-left position to the pool.
            switch (imagePlayitem.FillOption)
            {
                case FillOption.Crop:
                    imagepath = Manager.ResourcePool.GetInstance().GetCroppedImage(imageUri, elementPos.Size, imagePlayitem.Width, imagePlayitem.LeftTop, templateSpecialType);
                    break;

                case FillOption.Fit:
                    imagepath = Manager.ResourcePool.GetInstance().GetFitImage(imageUri, elementPos.Size, templateSpecialType);
                    break;

                case FillOption.Stretch:
                    imagepath = Manager.ResourcePool.GetInstance().GetStrechImage(imageUri, elementPos.Size, templateSpecialType);
                    break;
            }

            if (imagepath == null)
            {
                return null;
            }

            string wellpath = wellname(imagepath.LocalPath);
            var result = calc_play_time ? new PlayitemTranslateResult(imagePlayitem.Duration, false) : new PlayitemTranslateResult();
            // Fit is always Fill here, because the item's own fill option only chose how the file
            // was prepared. Duration and transition come from the item.
            result.AddMediaItem(imagepath.LocalPath, wellpath, new Smil_Media_Image() {
                Region = region_playloop_id,
                Fit = Smil_FitType.Fill,
                Duration = imagePlayitem.Duration,
                TransitionInId = TranslateHelper.PlayitemTransitionToTransitionID(imagePlayitem.TransitionType)
            });
            return result;
        }
    }
}
