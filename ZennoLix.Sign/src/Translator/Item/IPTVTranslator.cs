/*
 * Turns an IPTV playlist item into a SMIL video element through Smil_API_IPTV, using the item's
 * source, the region, its duration and its fill option mapped to a SMIL fit type. Items of any
 * other type yield null.
 */
using System;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.API;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class IPTVTranslator : PlayitemTranslator
    {
        public override Type PlayItemType
        {
            get { return typeof(IPTVPlayitem); }
        }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string regionID, GetWellNameCallback wellname, int playloopItemCount, TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            var iptvPlayitem = playitem as IPTVPlayitem;
            if (iptvPlayitem == null)
            {
                return null;
            }
            // With calc_play_time off the result duration is 0; the second argument is true here,
            // while the audio and image translators pass false.
            var result = new PlayitemTranslateResult(calc_play_time ? iptvPlayitem.Duration : 0, true);

            result.AddMediaItem(
                Smil_API_IPTV.CreateIPTV(
                iptvPlayitem.Source,
                regionID,
                iptvPlayitem.Duration,
                TranslateHelper.PlayitemFillToSmilFitType(iptvPlayitem.FillOption)));

            return result;
        }
    }
}
