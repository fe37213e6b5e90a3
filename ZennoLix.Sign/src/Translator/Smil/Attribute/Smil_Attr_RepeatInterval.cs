/*
 * Holds a repeat interval in seconds and writes it as a bare number. The string conversion accepts
 * milliseconds with "ms", seconds with an optional "s", or a plain number. It scales all of them
 * to seconds before storing.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_RepeatInterval
    {
        double m_interval;

        #region Opertator Overwrite

        public static implicit operator Smil_Attr_RepeatInterval(double interval)
        {
            // Negative numbers throw. Zero is accepted.
            if (interval < 0.0)
            {
                throw new ArgumentOutOfRangeException("interval should be larger than 0");
            }
            else
            {
                return new Smil_Attr_RepeatInterval(interval);
            }
        }

        /// <summary>
        /// 將 string 自動轉換為 Smil_Attr_RepeatInterval
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_RepeatInterval(string interval)
        {
            if (string.IsNullOrEmpty(interval))
            {
                throw new ArgumentNullException("interval should not be empty. Possible value could be 0.5 / 1 / 0.5s / 500ms");
            }
            else
            {
                // The "ms" test must run before the "s" test. Otherwise "500ms", which also ends
                // with "s", would be cut to the unparsable "500m".
                if (interval.EndsWith("ms", StringComparison.InvariantCultureIgnoreCase))
                {
                    int ms;
                    // Milliseconds must be whole and are divided by 1000, so "500ms" gives 0.5
                    // seconds. "0.5ms" does not parse, and the conversion returns null without
                    // trying the seconds branch.
                    if (int.TryParse(interval.Substring(0, interval.Length - 2), out ms))
                    {
                        return new Smil_Attr_RepeatInterval(ms / 1000.0);
                    }
                }
                else
                {
                    double sec;
                    // The "s" suffix is optional. "0.5s" gives 0.5, and a bare "1" gives 1.
                    string secText = interval.EndsWith("s", StringComparison.InvariantCultureIgnoreCase)
                        ? interval.Substring(0, interval.Length - 1) : interval;
                    if (double.TryParse(secText, NumberStyles.Float, CultureInfo.InvariantCulture, out sec))
                    {
                        return new Smil_Attr_RepeatInterval(sec);
                    }
                }
            }
            return null;
        }

        #endregion

        internal Smil_Attr_RepeatInterval()
        {

        }

        internal Smil_Attr_RepeatInterval(double interval)
        {
            m_interval = interval;
        }

        public override string ToString()
        {
            // No unit is appended: 0.5 gives "0.5" and 1.256 gives "1.26".
            return m_interval.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
