/*
 * Holds an ARGB color for a SMIL attribute and turns it into the attribute text. Values come in
 * through implicit conversions from a System.Drawing color, a WPF System.Windows.Media color or a
 * string. ToString picks the output form from the alpha: an opaque color gives hex, a partial
 * alpha gives an rgba() string, and zero alpha gives either "transparent" or hex.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_Color
    {
        #region Private Members

        /// <summary>
        /// Channels are kept as ints. The conversions fill them from byte channels, so they stay in
        /// 0–255 unless the internal constructor is given other values.
        /// </summary>
        int m_a;
        int m_r;
        int m_g;
        int m_b;

        #endregion

        #region Operator Overwrite

        public static implicit operator Smil_Attr_Color(System.Drawing.Color color)
        {
            return new Smil_Attr_Color(color.A, color.R, color.G, color.B);
        }

        public static implicit operator Smil_Attr_Color(System.Windows.Media.Color color)
        {
            return new Smil_Attr_Color(color.A, color.R, color.G, color.B);
        }

        public static implicit operator Smil_Attr_Color(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                throw new ArgumentNullException("color should not be empty.");
            }

            // The keyword is matched in any case. It maps to alpha 0 with white channels, which is
            // the combination ToString turns back into "transparent".
            if (string.Equals(color, "transparent", StringComparison.InvariantCultureIgnoreCase))
            {
                return new Smil_Attr_Color(0, 255, 255, 255);
            }
            else
            {
                try
                {
                    // FromHtml accepts hex forms such as "#FF0000" and color names. Any input it
                    // rejects throws and is caught here, so a bad string yields null instead of an
                    // exception.
                    var col = System.Drawing.ColorTranslator.FromHtml(color);

                    return new Smil_Attr_Color(col.A, col.R, col.G, col.B);
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion


        internal Smil_Attr_Color()
        {

        }

        internal Smil_Attr_Color(int a, int r, int g, int b)
        {
            m_a = a;

            m_r = r;
            m_g = g;
            m_b = b;
        }

        public override string ToString()
        {
            if(m_a > 0)
            {
                // An opaque color drops its alpha because ToHtml writes only the color channels.
                // For example, (255,255,0,0) gives "#FF0000".
                if(m_a == 255)
                {
                    return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(m_a, m_r, m_g, m_b));
                }
                else
                {
                    // Alpha is scaled to 0–1 and written with two significant digits. Alpha 128
                    // gives 128/255 = 0.502, written "0.5", so (128,255,0,0) becomes
                    // "rgba(255,0,0,0.5)".
                    return $"rgba({m_r.ToString(CultureInfo.InvariantCulture)},{m_g.ToString(CultureInfo.InvariantCulture)},{m_b.ToString(CultureInfo.InvariantCulture)},{(m_a / 255.0).ToString("G02", CultureInfo.InvariantCulture)})";
                }
            }
            else
            {
                // Zero alpha where the OR of the three channels is 255 gives the keyword back. The
                // white channels that "transparent" produces are such a case.
                if((m_r | m_g | m_b) == 255)
                {
                    return "transparent";
                }
                else
                {
                    // Any other zero-alpha value is written as plain hex, and its transparency
                    // does not appear in the text.
                    return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(m_a, m_r, m_g, m_b));
                }
            }
        }
    }
}
