/*
 * Transition types, which serialize as fade or barWipe.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public enum Smil_TransitionType : int
    {
        [XmlEnum("fade")]
        Fade = 0,

        [XmlEnum("barWipe")]
        BarWipe = 1
    }
}
