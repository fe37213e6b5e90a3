/*
 * Two factories for SMIL ref elements: one references "adapi:blankScreen" for the given duration,
 * and one references "adapi:x-rs232" with a "control" parameter carrying the supplied id.
 */
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.API
{
    public static class Smil_API_ScreenPowerControl
    {
        public static Smil_Media_Base CreateDefaultScreenOff(Smil_Attr_Duration duration)
        {
            var media_ref = new Smil_Media_Ref() { Source = "adapi:blankScreen", Duration = duration };
            return media_ref;
        }

        public static Smil_Media_Base CreateRS232ScreenCommand(string id)
        {
            var smilItem = new Smil_Media_Ref { Source = "adapi:x-rs232" };
            smilItem.Add(new Smil_Parameter("control", id));
            return smilItem;
        }
    }
}
