/*
 * Represents a SMIL repeatCount as either a whole number or the "indefinite" keyword, with a None
 * kind that writes nothing. Callers assign an int, a kind or a string through the implicit
 * conversions. ToString yields the text that the container's RepeatCountText property serializes.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_RepeatCount
    {
        Smil_RepeatCountType m_countType;
        /// <summary>
        /// Only the Numeric kind reads this.
        /// </summary>
        int m_count;

        #region Operator Overwrite

        /// <summary>
        /// 將 int 自動轉換為 Smil_Attr_RepeatCount 的操作子轉換
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_RepeatCount(int count)
        {
            // Negative counts throw. Zero is accepted and written as "0".
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count should be > 0");
            }
            else
            {
                return new Smil_Attr_RepeatCount(Smil_RepeatCountType.Numeric, count);
            }
        }

        public static implicit operator Smil_Attr_RepeatCount(Smil_RepeatCountType countType)
        {
            // Converting Numeric through this operator stores a count of 0.
            return new Smil_Attr_RepeatCount(countType);
        }

        /// <summary>
        /// 將 string 自動轉換為 Smil_Attr_RepeatCount
        /// </summary>
        /// <param name="countText"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_RepeatCount(string countText)
        {
            if (string.IsNullOrEmpty(countText))
            {
                throw new ArgumentNullException("countText should not be empty. Possible value is \"indefinite\" or a int value");
            }
            else
            {
                // The keyword is matched in any case.
                if (string.Equals(countText, "indefinite", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new Smil_Attr_RepeatCount(Smil_RepeatCountType.Indefinite);
                }
                else
                {
                    int count;
                    // Only whole numbers parse: "3" gives a count of 3, while "2.5" or "abc" end
                    // at null without an exception.
                    if (int.TryParse(countText, out count))
                    {
                        return new Smil_Attr_RepeatCount(Smil_RepeatCountType.Numeric, count);
                    }
                }
            }
            return null;
        }

        #endregion


        internal Smil_Attr_RepeatCount()
        {

        }
        internal Smil_Attr_RepeatCount(Smil_RepeatCountType countType, int count = 0)
        {
            m_countType = countType;
            m_count = count;
        }

        public override string ToString()
        {
            switch (m_countType)
            {
                case Smil_RepeatCountType.Numeric:
                    // The count is an int, so this format writes it as a plain whole number, for
                    // example 3 as "3".
                    return m_count.ToString("0.##", CultureInfo.InvariantCulture);

                case Smil_RepeatCountType.Indefinite:
                    return "indefinite";

                case Smil_RepeatCountType.None:
                default:
                    // None and unknown kinds give null, so no repeatCount attribute is written.
                    return null;
            }
        }
    }
}
