/*
 * Transition subtypes numbered 0–3, written by SMIL names. The numbering is separate from
 * Smil_TransitionType, so (int)LeftToRight is 1, the same as BarWipe.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public enum Smil_TransitionSubType : int
    {
        [XmlEnum("crossfade")]
        Crossfade = 0,

        [XmlEnum("leftToRight")]
        LeftToRight = 1,

        [XmlEnum("topToBottom")]
        TopToBottom = 2,

        [XmlEnum("fadeFromColor")]
        FadeFromColor = 3
    }
}
