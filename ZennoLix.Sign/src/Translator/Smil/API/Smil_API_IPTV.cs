/*
 * Wraps an IPTV source in a SMIL video element, copying the URI as a string along with the region,
 * duration and fit; IPTVTranslator calls it for IPTV items.
 */
using System;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.API
{
    class Smil_API_IPTV
    {
        public static Smil_Media_Base CreateIPTV(Uri ipsource, string region, Smil_Attr_Duration duration, Smil_FitType fitType)
        {
            var video = new Smil_Media_Video() {
                Source = ipsource.ToString(),
                Region = region,
                Duration = duration,
                Fit = fitType};

            return video;
        }
    }
}
