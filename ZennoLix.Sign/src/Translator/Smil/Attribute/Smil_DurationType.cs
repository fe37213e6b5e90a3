/*
 * Kinds of duration, backed by short: none, clock value or indefinite.
 */
using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_DurationType : short 
    {
        None,
        ClockValue,
        Indefinite
    }
}
