/*
 * Represents a SMIL position or size as either an absolute pixel count or a relative percentage,
 * and formats it as "Npx" or "N%". The kind is chosen by how the value arrives: an int means
 * pixels, a double means percent, and a string is parsed by its suffix. ToString reads the kind
 * back to pick the unit.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_Position
    {
        #region Private Members

        double m_position;
        Smil_PositionType m_Type;

        #endregion

        #region Operator Overwrite

        /// <summary>
        /// Literal types decide the unit. The assignment 10 gives "10px", while 10.0 goes through
        /// the double conversion and gives "10%".
        /// </summary>
        public static implicit operator Smil_Attr_Position(int position)
        {
            return new Smil_Attr_Position(Smil_PositionType.Absolute, position);
        }

        public static implicit operator Smil_Attr_Position(double position)
        {
            return new Smil_Attr_Position(Smil_PositionType.Relative, position);
        }

        /// <summary>
        /// 將 string 自動轉換為 Smil_Attr_Position
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_Position(string position)
        {
            if (string.IsNullOrEmpty(position))
            {
                throw new ArgumentNullException("position should not be empty. The possible value could be [xxx]px or [xxx]%");
            }
            else
            {
                // Check whether the value contains % or px
                if (position.EndsWith("%", StringComparison.InvariantCultureIgnoreCase))
                {
                    double number;
                    // The percent number may carry decimals and parses with invariant culture, so
                    // "12.5%" gives a relative 12.5.
                    if (double.TryParse(position.Substring(0, position.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        return new Smil_Attr_Position(Smil_PositionType.Relative, number);
                    }
                }
                else if (position.EndsWith("px", StringComparison.InvariantCultureIgnoreCase))
                {
                    int number;
                    // The suffix matches in any case. Pixels must be whole, so "100px" gives 100
                    // but "10.5px" fails and the method returns null.
                    if (int.TryParse(position.Substring(0, position.Length - 2), out number))
                    {
                        return new Smil_Attr_Position(Smil_PositionType.Absolute, number);
                    }
                }
                else
                {
                    // Without px and %
                    int number;
                    // A bare integer counts as pixels, so "40" is the same as "40px". Anything
                    // else, such as "abc" or "5em", ends at null.
                    if (int.TryParse(position, out number))
                    {
                        return new Smil_Attr_Position(Smil_PositionType.Absolute, number);
                    }
                }
            }
            return null;
        }

        #endregion


        internal Smil_Attr_Position()
        {

        }

        internal Smil_Attr_Position(Smil_PositionType type, double position)
        {
            m_position = position;
            m_Type = type;
        }

        public override string ToString()
        {
            switch (m_Type)
            {
                case Smil_PositionType.Absolute:
                    // Pixels are floored before writing, so a fractional value such as 12.7 from
                    // the internal constructor becomes "12px".
                    return (Math.Floor(m_position)).ToString(CultureInfo.InvariantCulture) + "px";

                case Smil_PositionType.Relative:
                    // Percent keeps up to two decimals, so 33.333 gives "33.33%".
                    return m_position.ToString("0.##", CultureInfo.InvariantCulture) + "%";

                default:
                    // None or any unknown kind gives null.
                    return null;
            }
        }
    }
}
