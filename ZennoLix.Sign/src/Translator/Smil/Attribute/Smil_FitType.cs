/*
 * Media fit modes. None has no XmlEnum, so it serializes as its member name.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_FitType
    {
        /// <summary>
        /// Members without XmlEnum are written by member name.
        /// </summary>
        None,

        [XmlEnum("fill")]
        Fill,

        [XmlEnum("hidden")]
        Hidden,

        [XmlEnum("meet")]
        Meet,

        [XmlEnum("meetBest")]
        MeetBest,

        [XmlEnum("scroll")]
        Scroll,

        [XmlEnum("slice")]
        Slice
    }
}
