/*
 * Sound level given as absolute or relative; numbered 0 and 1.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum SoundLevelType
    { 
        Absolute,

        Relative
    }
}
