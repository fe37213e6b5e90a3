/*
 * Turns a PowerPoint playitem into a run of still images, one SMIL image element per exported
 * slide. Translate first checks the source file and PowerPoint availability. It then gets a
 * per-file export folder from _get_ppt_trans_path, sets the helper's shared slide duration, and
 * has PowerPointTranslateHelper export the slides as images. Each image is then fitted to the
 * element size through ResourcePool.
 */
using System;
using System.IO;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Item
{
    internal class PowerPointTranslator : PlayitemTranslator
    {
        private static readonly string DIR_PPT = "ppt";

        public override Type PlayItemType { get { return typeof(PowerPointPlayitem); } }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            if (playitem == null)
                return null;

            var ppt = playitem as PowerPointPlayitem;

            Uri ppt_uri = new Uri(ppt.LocalFilePath);
            try
            {
                // An exception from either check is treated like a missing file, and the item is
                // skipped with null.
                if (!File.Exists(ppt_uri.LocalPath) || !PowerPointTranslateHelper.IsPowerpointInstalled)
                    return null;
            }
            catch(Exception)
            {
                return null;
            }

            var trans_dir = _get_ppt_trans_path(ppt_uri.LocalPath);

            // DefaultSlideDuration is static state on the helper, so it must be set just before
            // the Translate call below; the playitem's Duration becomes the per-slide default.
            PowerPointTranslateHelper.DefaultSlideDuration = ppt.Duration;

            var imgs = PowerPointTranslateHelper.Translate(ppt_uri.LocalPath, trans_dir, PowerPointTranslateHelper.TranslateType.Images);

            var result = new PlayitemTranslateResult(0, true);
            foreach (var img in imgs)
            {
                Uri img_uri = new Uri(img.FilePath.LocalPath);
                // The fitted image becomes the media source, while the well name is derived from
                // the exported slide path.
                Uri iamge_uri = ResourcePool.GetInstance().GetFitImage(img_uri, elementPos.Size, templateSpecialType);
                string wname = wellname(img.FilePath.LocalPath);
                result.AddMediaItem(iamge_uri.LocalPath, wname, new Smil_Media_Image()
                {
                    Region = region_playloop_id,
                    Fit = TranslateHelper.PlayitemFillToSmilFitType(ppt.FillOption),
                    Duration = img.Duration
                });
                // Play time is the sum of slide durations, e.g. three slides of 5 give 15; without
                // calc_play_time it stays 0.
                if (calc_play_time)
                    result.Duration += img.Duration;
            }

            return result;
        }

        private string _get_ppt_trans_path(string filepath)
        {
            // Reuses the name Recent already holds for this file, so repeated runs share one
            // folder; a new name is generated only when none exists.
            string unique = Recent.GetInstance().GetUniqueName(filepath);
            if (string.IsNullOrEmpty(unique))
                unique = ResourcePool.GetInstance().GenerateUniqueName(new Uri(filepath));

            // Dots become underscores, e.g. unique "deck.v2.pptx" gives folder "deck_v2" under
            // TmpPath\ppt.
            string result = Path.Combine(Manager.Settings.GetInstance().TmpPath, DIR_PPT, Path.GetFileNameWithoutExtension(unique).Replace('.', '_'));
            if (!Directory.Exists(result))
                Directory.CreateDirectory(result);
            return result;
        }
    }
}
