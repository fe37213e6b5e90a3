/*
 * Transition direction, which serializes as forward or reverse.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public enum Smil_TransitionDirection : int
    {
        [XmlEnum("forward")]
        Forward = 0,

        [XmlEnum("reverse")]
        Reverse = 1
    }
}
