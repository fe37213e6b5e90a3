/*
 * Values start at 1, so the default 0 matches no member; XML text is lowercase.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_RestartType
    {
        [XmlEnum("always")]
        Always = 1,

        [XmlEnum("whenNotActive")]
        WhenNotActive = 2,

        [XmlEnum("never")]
        Never = 3
    }
}
