/*
 * Models single tokens of a SMIL begin or end value: an access key, an integer offset, or another
 * element's begin or end event. The base class has no members and only groups these kinds. Each
 * subclass produces its token text in ToString.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_TimingItem
    {
        
    }

    public class Smil_TimingItem_AccessKey : Smil_TimingItem
    {
        string m_Key;

        public Smil_TimingItem_AccessKey(string key)
        {
            m_Key = key;
        }

        public override string ToString()
        {
            // A null key gives "accesskey()", because concatenating null adds nothing.
            return "accesskey(" + m_Key + ")";
        }
    }

    public class Smil_TimingItem_Offset : Smil_TimingItem
    {
        int m_Value;

        public Smil_TimingItem_Offset(int value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            // The value is written as a bare integer with invariant culture, so 5 gives "5" and -2
            // gives "-2".
            return m_Value.ToString(CultureInfo.InvariantCulture);
        }
    }



    public class Smil_TimingItem_Event : Smil_TimingItem
    {
        public enum Smil_TimingItem_EventType : int
        {
            Begin,
            End,
        }

        string m_TargetId;
        Smil_TimingItem_EventType m_Event;

        public Smil_TimingItem_Event(string id, Smil_TimingItem_EventType type)
        {
            m_TargetId = id;
            m_Event = type;
        }

        public Smil_TimingItem_Event(Element.TimeContainerElement.Smil_TimeContainer_Base elem, Smil_TimingItem_EventType type)
        {
            // Changes elem: an element without an Id gets a generated unique id, so the event has
            // a target name.
            if (string.IsNullOrEmpty(elem.Id))
            {
                // Format "N" gives 32 hex digits with no hyphens. The "id" prefix makes the value
                // start with a letter.
                elem.Id = "id" + Guid.NewGuid().ToString("N");
            }

            m_TargetId = elem.Id;
            m_Event = type;
        }

        public override string ToString()
        {
            switch (m_Event)
            {
                case Smil_TimingItem_EventType.Begin:
                    // A target "intro" yields "intro.beginEvent", and the End case yields
                    // "intro.endEvent".
                    return m_TargetId + ".beginEvent";

                case Smil_TimingItem_EventType.End:
                    return m_TargetId + ".endEvent";

                default:
                    return null;
            }
        }

    }
}
