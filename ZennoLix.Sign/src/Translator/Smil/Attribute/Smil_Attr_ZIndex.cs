/*
 * Wraps an integer stacking index that can be built from an int or from text, and supports
 * subtraction and printing.
 */
using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_ZIndex
    {
        int m_index;

        public static implicit operator Smil_Attr_ZIndex(int index)
        {
            return new Smil_Attr_ZIndex(index);
        }

        public static implicit operator Smil_Attr_ZIndex(string index)
        {
            // Null or empty text throws, but text that is not an integer, such as "1.5" or "2s",
            // returns null.
            if (string.IsNullOrEmpty(index))
            {
                throw new ArgumentNullException("interval should not be empty. Possible value could be 0.5 / 1 / 0.5s / 500ms");
            }

            if (int.TryParse(index, out int m))
            {
                return new Smil_Attr_ZIndex(m);
            }

            return null;
        }

        /// <summary>
        /// Returns a new instance holding the difference, so 5 minus 2 gives 3.
        /// </summary>
        public static Smil_Attr_ZIndex operator -(Smil_Attr_ZIndex x, Smil_Attr_ZIndex y)
        {
            return new Smil_Attr_ZIndex(x.m_index - y.m_index);
        }

        /// <summary>
        /// The index keeps the int default of 0.
        /// </summary>
        internal Smil_Attr_ZIndex() { }

        internal Smil_Attr_ZIndex(int index)
        {
            m_index = index;
        }

        public int Value
        {
            get { return m_index; }
        }

        public override string ToString()
        {
            return m_index.ToString();
        }
    }
}
