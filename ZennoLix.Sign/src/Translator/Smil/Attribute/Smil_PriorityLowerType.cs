/*
 * XML text defer or never for a lower priority class.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PriorityLowerType
    {
        [XmlEnum("defer")]
        Defer,

        [XmlEnum("never")]
        Never
    }
}
