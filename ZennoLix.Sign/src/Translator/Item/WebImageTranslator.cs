/*
 * Translates a web image playitem into a SMIL image element sourced directly from its MediaURL.
 * After the base source rewrite, a cache condition on that source is attached.
 */
using System;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Item
{
    internal class WebImageTranslator : PlayitemTranslator
    {
        public override Type PlayItemType { get { return typeof(WebImagePlayitem); } }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string regionID, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            var webimage = playitem as WebImagePlayitem;
            // A different playitem type or a missing MediaURL both yield null, so the item is
            // skipped.
            if (webimage == null)
                return null;

            if (webimage.MediaURL == null)
                return null;

            PlayitemTranslateResult result = new PlayitemTranslateResult();
            // Requests an empty SMIL seq from the playloop; Duration is filled in only when play
            // time is calculated.
            result.NeedEmptySmilSeqAtPlayloop = true;
            if (calc_play_time) result.Duration = webimage.Duration;

            var image = new Smil_Media_Image
            {
                Region = regionID,
                Fit = TranslateHelper.PlayitemFillToSmilFitType(webimage.FillOption),
                Duration = webimage.Duration
            };
            // The absolute URL serves as both source and well name.
            result.AddMediaItem(webimage.MediaURL.AbsoluteUri, webimage.MediaURL.AbsoluteUri, image);

            return result;
        }

        public override void ModifySmilMediaSrc(Model.Playloops.Playitem playitem, string smilSrc, ref Smil.Element.MediaElement.Smil_Media_Base media)
        {
            base.ModifySmilMediaSrc(playitem, smilSrc, ref media);
            // Built after the base rewrite so the condition uses the final smilSrc; it replaces
            // any Condition the base set.
            media.Condition = SmilHelper.CreateSmilCacheCondition(true, SmilCacheConditionType.All, new string[] { smilSrc });
        }
    }
}
