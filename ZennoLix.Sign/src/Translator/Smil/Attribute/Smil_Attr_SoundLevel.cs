/*
 * Represents a SMIL sound level as either a decibel value, stored under the Absolute kind, or a
 * percentage, stored under the Relative kind. It formats the value with the matching "dB" or "%"
 * unit. Ints and strings convert implicitly, and an int is always taken as a percentage.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public class Smil_Attr_SoundLevel
    {
        #region Private Members

        SoundLevelType m_type;
        double m_sound;

        #endregion

        #region Operator Overwrite

        public static implicit operator Smil_Attr_SoundLevel(int sound)
        {
            // The int becomes a percentage, so 60 gives "60%".
            return new Smil_Attr_SoundLevel(SoundLevelType.Relative, sound);
        }

        /// <summary>
        /// 將 string 自動轉換為 Smil_Attr_SoundLevel
        /// </summary>
        /// <param name="sound"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_SoundLevel(string sound)
        {
            if (string.IsNullOrEmpty(sound))
            {
                throw new ArgumentNullException("sound should not be empty. Possible value could be 6dB / 60% / -6dB");
            }
            else
            {
                // The unit matches in any case, and the number may be signed or fractional: "-6dB"
                // gives -6 and "6.5dB" gives 6.5.
                if (sound.EndsWith("dB", StringComparison.InvariantCultureIgnoreCase))
                {
                    double result;
                    if (double.TryParse(sound.Substring(0, sound.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    {
                        return new Smil_Attr_SoundLevel(SoundLevelType.Absolute, result);
                    }
                }
                else
                {
                    int percentage;
                    // A percentage needs the "%" suffix and a whole number. A bare "60" or "60.5%"
                    // ends at null.
                    if (sound.EndsWith("%", StringComparison.InvariantCultureIgnoreCase)
                        && int.TryParse(sound.Substring(0, sound.Length - 1), out percentage))
                    {
                        return new Smil_Attr_SoundLevel(SoundLevelType.Relative, percentage);
                    }
                }
            }
            return null;
        }

        #endregion



        internal Smil_Attr_SoundLevel()
        {

        }

        internal Smil_Attr_SoundLevel(SoundLevelType type, double sound)
        {
            m_type = type;
            m_sound = sound;
        }

        public override string ToString()
        {
            switch (m_type)
            {
                case SoundLevelType.Absolute:
                    // Decibels are floored, which rounds toward negative infinity: 6.5 gives "6dB"
                    // and -6.5 gives "-7dB".
                    return (Math.Floor(m_sound)).ToString(CultureInfo.InvariantCulture) + "dB";

                case SoundLevelType.Relative:
                    // Percent keeps up to two decimals, so 33.333 gives "33.33%".
                    return m_sound.ToString("0.##", CultureInfo.InvariantCulture) + "%";

                default:
                    return null;
            }
        }
    }
}
