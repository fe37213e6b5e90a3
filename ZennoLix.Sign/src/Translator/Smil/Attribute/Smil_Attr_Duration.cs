/*
 * Wraps a SMIL duration that is either a clock value in seconds or the "indefinite" keyword, with
 * a None kind that writes nothing. Implicit conversions from the kind enum, int, double and string
 * let callers assign plain values to Duration properties. ToString produces the text that the
 * DurationText properties of the element classes serialize. Comparing with == or != against a kind
 * checks only the kind and ignores the seconds.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    /// <summary>
    /// 表示時間屬性(Time)的封裝類別(Wrapper), 在這個類別中定義的必要的操作子並且會自動在類別轉換時將轉換為匹配 SMIL 2.1 規格的內容
    /// </summary>
    public class Smil_Attr_Duration
    {
        /// <summary>
        /// Only the ClockValue kind reads this. Values built for other kinds leave it at 0.
        /// </summary>
        double m_second;
        Smil_DurationType m_Type;

        /// <summary>
        /// 將 Smil_DurationType 型別自動轉換為 Smil_Attr_Duration 的操作子轉換
        /// </summary>
        /// <param name="durType"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_Duration(Smil_DurationType durType)
        {
            return new Smil_Attr_Duration(durType);
        }

        /// <summary>
        /// 將小數點形式的秒數自動轉換為 Smil_Attr_Duration 的操作子轉換
        /// </summary>
        /// <param name="dur"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_Duration(double dur)
        {
            // Negative numbers throw. Zero passes and gives a clock value written as "0".
            if (dur < 0)
            {
                throw new ArgumentOutOfRangeException("duration should > 0");
            }

            return new Smil_Attr_Duration(Smil_DurationType.ClockValue, dur);
        }

        /// <summary>
        /// 將整數形式的秒數自動轉換為 Smil_Attr_Duration 的操作子轉換
        /// </summary>
        /// <param name="dur"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_Duration(int dur)
        {
            // The int is widened to double seconds, so 5 is written as "5".
            if (dur < 0)
            {
                throw new ArgumentOutOfRangeException("duration should > 0");
            }

            return new Smil_Attr_Duration(Smil_DurationType.ClockValue, dur);
        }

        /// <summary>
        /// 將 string 自動轉換為 Smil_Attr_Duration
        /// </summary>
        /// <param name="durationText"></param>
        /// <returns></returns>
        public static implicit operator Smil_Attr_Duration(string durationText)
        {
            if (string.IsNullOrEmpty(durationText))
            {
                throw new ArgumentNullException("durationText should not be empty");
            }

            // The keyword matches in any case, so "Indefinite" also works.
            if (string.Equals(durationText, "indefinite", StringComparison.InvariantCultureIgnoreCase))
            {
                return new Smil_Attr_Duration(Smil_DurationType.Indefinite);
            }
            else
            {
                int second = 0;
                // Only whole seconds parse here. "30" gives a 30-second clock value, while "1.5"
                // or "2s" fail and the conversion returns null rather than throwing, so callers
                // must check for null.
                if (int.TryParse(durationText, out second))
                {
                    return new Smil_Attr_Duration(Smil_DurationType.ClockValue, second);
                }
                else
                {
                    return null;
                }
            }
        }

        public static bool operator ==(Smil_Attr_Duration a, Smil_DurationType b)
        {
            // The result is true when the kinds match, whatever the seconds. The left operand is
            // dereferenced, so it must not be null.
            return a.m_Type == b;
        }

        public static bool operator !=(Smil_Attr_Duration a, Smil_DurationType b)
        {
            return !(a.m_Type == b);
        }


        /// <summary>
        /// The kind alone, for callers that build the value with an initializer.
        /// </summary>
        public Smil_DurationType Type
        {
            get { return m_Type; }
            // Setting the kind leaves the stored seconds as they are. Switching to ClockValue
            // later writes whatever seconds were there, which is 0 for a value built without them.
            set { m_Type = value; }
        }

        internal Smil_Attr_Duration()
        {
        }

        internal Smil_Attr_Duration(Smil_DurationType type, double seconds = 0.0)
        {
            m_Type = type;
            m_second = seconds;
        }

        public override string ToString()
        {
            switch (m_Type)
            {
                case Smil_DurationType.ClockValue:
                    // Up to two decimals are kept, trailing zeros are dropped, and invariant
                    // culture is used: 1.256 gives "1.26" and 3 gives "3".
                    return m_second.ToString("0.##", CultureInfo.InvariantCulture);

                case Smil_DurationType.Indefinite:
                    return "indefinite";

                case Smil_DurationType.None:
                default:
                    // None and unknown kinds give null, which the string attribute properties turn
                    // into an omitted attribute.
                    return null;
            }
        }
    }
}
