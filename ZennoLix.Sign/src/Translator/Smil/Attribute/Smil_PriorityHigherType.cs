/*
 * XML text pause or stop for a higher priority class.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PriorityHigherType
    {
        [XmlEnum("pause")]
        Pause,

        [XmlEnum("stop")]
        Stop
    }
}
