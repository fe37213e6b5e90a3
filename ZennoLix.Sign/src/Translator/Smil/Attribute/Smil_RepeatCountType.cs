/*
 * Kind of repeat count: none, a numeric count, or indefinite.
 */
using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_RepeatCountType
    {
        None,
        Numeric,
        Indefinite
    }
}
