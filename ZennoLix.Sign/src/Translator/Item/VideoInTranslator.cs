/*
 * Wraps a video-input playitem in a single SMIL video-in element built by Smil_API_VideoIn from
 * the region, duration and fit option.
 */
using System;

using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.API;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Model.Playloops;


namespace ZennoLix.Sign.Translator.Item
{
    internal class VideoInTranslator : PlayitemTranslator
    {
        public override Type PlayItemType { get { return typeof(VideoinPlayitem); } }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            if (playitem == null)
                return null;

            var vidioin = playitem as VideoinPlayitem;


            // Reported play time is the item's Duration only when calc_play_time is set, and 0
            // otherwise.
            var result = new PlayitemTranslateResult(calc_play_time ? vidioin.Duration : 0, true);

            var videoin = Smil_API_VideoIn.CreateVideoIn(region_playloop_id,
                vidioin.Duration,
                TranslateHelper.PlayitemFillToSmilFitType(vidioin.FillOption));

            // With exactly two items in the playloop, the element's duration becomes indefinite
            // instead of the item's Duration.
            if (playloopItemCount == 2)
                videoin.Duration = Smil_DurationType.Indefinite;
            result.AddMediaItem(videoin);

            return result;
        }

    }
}
