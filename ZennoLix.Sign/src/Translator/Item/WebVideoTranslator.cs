/*
 * Translates a web video playitem into a SMIL video element sourced directly from its MediaURL. It
 * asks the playloop for a black background and an empty seq. After the base source rewrite, a
 * cache condition on that source is attached.
 */
using System;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Item
{
    internal class WebVideoTranslator : PlayitemTranslator
    {
        public override Type PlayItemType { get { return typeof(WebVideoPlayitem); } }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string regionID, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            var webVideo = playitem as WebVideoPlayitem;
            // A different playitem type or a missing MediaURL both yield null, so the item is
            // skipped.
            if (webVideo == null)
                return null;

            if (webVideo.MediaURL == null)
                return null;

            PlayitemTranslateResult result = new PlayitemTranslateResult();
            result.NeedBlackBg = true;
            result.NeedEmptySmilSeqAtPlayloop = true;
            // Result Duration is set only with calc_play_time; the element itself gets no Duration
            // from the playitem.
            if (calc_play_time) result.Duration = webVideo.Duration;

            var video = new Smil_Media_Video()
            {
                Region = regionID,
                Fit = TranslateHelper.PlayitemFillToSmilFitType(webVideo.FillOption)
            };
            // With TemplateSpecialType.None the video gets an indefinite duration and a new
            // SmilEventId; special templates leave both unset.
            if (templateSpecialType == Model.TemplateSpecialType.None)
            {
                video.Duration = Smil.Attribute.Smil_DurationType.Indefinite;
                video.ID = ZennoLix.Utility.SmilEventId.New().ToString();
            }
            // The absolute URL serves as both source and well name.
            result.AddMediaItem(webVideo.MediaURL.AbsoluteUri, webVideo.MediaURL.AbsoluteUri, video);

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
