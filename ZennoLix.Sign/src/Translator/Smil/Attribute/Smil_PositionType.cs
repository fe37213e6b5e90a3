/*
 * Absolute or relative position; XML text is the member name.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PositionType
    {
        Absolute,

        Relative
    }
}
