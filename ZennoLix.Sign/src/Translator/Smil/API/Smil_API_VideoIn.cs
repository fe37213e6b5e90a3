/*
 * Creates a SMIL video element whose source is "adapi:capture", placed in the given region with
 * the given duration and fit type.
 */
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.API
{
    public class Smil_API_VideoIn
    {
        public static Smil_Media_Base CreateVideoIn(string region, Smil_Attr_Duration duration, Smil_FitType fitType)
        {
            var video = new Smil_Media_Video()
            {
                Source = "adapi:capture",
                Region = region,
                Duration = duration,
                Fit = fitType
            };

            return video;
        }
    }
}
