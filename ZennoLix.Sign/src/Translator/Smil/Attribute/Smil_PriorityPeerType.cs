/*
 * Four peer choices numbered 0–3 that serialize as stop, pause, defer or never.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PriorityPeerType
    {
        [XmlEnum("stop")]
        Stop,

        [XmlEnum("pause")]
        Pause,

        [XmlEnum("defer")]
        Defer,

        [XmlEnum("never")]
        Never,
    }
}
