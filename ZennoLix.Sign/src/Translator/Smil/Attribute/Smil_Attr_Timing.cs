/*
 * Collects timing items and renders them as one SMIL timing value joined by semicolons. Integer
 * offsets are wrapped in offset items, and an empty list renders as null rather than as an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_Timing 
    {
		public void Add(Smil_TimingItem item)
        {
            m_timingItems.Add(item);
        }

        public void Add(IEnumerable<Smil_TimingItem> items)
        {
            foreach (Smil_TimingItem item in items)
            {
                m_timingItems.Add(item);
            }
        }

        public void Add(int offset)
        {
            m_timingItems.Add(new Smil_TimingItem_Offset(offset));
        }

        public override string ToString()
        {
            var str = String.Join(";", m_timingItems.Select(n => n.ToString()));
            return (str.Length > 0) ? str : null;
        }

        private List<Smil_TimingItem> m_timingItems = new List<Smil_TimingItem>();
    }
}
