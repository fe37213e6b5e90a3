/*
 * Renders a SMIL wallclock timing value with an optional repeat and period. When every period
 * field is zero, the output is only "wallclock(<date>T<time>)". Otherwise a repeat prefix
 * "R<count>/" and a period suffix "/P..." in ISO 8601 duration style are added. Date and time use
 * invariant formats, so the output does not depend on the current culture.
 */
using System;
using System.Text;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
	public class Smil_TimingItem_Wallclock : Smil_TimingItem
	{
        public Smil_TimingItem_Wallclock(
		    int repeat,
		    DateTime start,
		    short start_weekday,
		    int period_year,
		    int period_month,
		    int period_week,
		    int period_day,
		    int period_hour,
		    int period_minute,
		    int period_second)
        {
            m_Repeat = repeat;
            m_Start = start;
            m_StartWeekday = start_weekday;
            m_PeriodYear = period_year;
            m_PeriodMonth = period_month;
            m_PeriodWeek = period_week;
            m_PeriodDay = period_day;
            m_PeriodHour = period_hour;
            m_PeriodMinute = period_minute;
            m_PeriodSecond = period_second;
        }
		
		public override string ToString()
		{
            // Any non-zero period field, negative ones included, turns on repeat mode; a negative
            // field then adds nothing to the period text.
            int repeat_time = (m_PeriodYear == 0 && m_PeriodMonth == 0 && m_PeriodWeek == 0 &&
                    m_PeriodDay == 0 && m_PeriodHour == 0 && m_PeriodMinute == 0 && m_PeriodSecond == 0) ? 0 : 1;

			StringBuilder sb = new StringBuilder();
			sb.Append("wallclock(");
            // With repeat 3 and period day 1, the output is "wallclock(R3/<date>T<time>/P1D)".
            if (repeat_time != 0)
            {
                sb.Append("R");
                // A repeat of 0 or less writes a bare "R/" with no count.
                if (m_Repeat > 0)
                    sb.Append(m_Repeat.ToString(CultureInfo.InvariantCulture));

                sb.Append("/");
            }

            sb.Append(m_Start.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo));
            // A non-zero weekday adds "+w<n>" or "-w<n>" after the date; for example, -2 gives
            // "-w2".
            if (m_StartWeekday != 0)
            {
                sb.Append(m_StartWeekday > 0 ? "+" : "-");
                sb.Append("w" + Math.Abs(m_StartWeekday).ToString(CultureInfo.InvariantCulture));
            }

            sb.Append("T");
            // The invariant "T" format is HH:mm:ss, so the time is written in 24-hour form.
            sb.Append(m_Start.ToString("T", DateTimeFormatInfo.InvariantInfo));
            if (repeat_time != 0)
            {
                sb.Append("/");
                sb.Append("P");

                if (m_PeriodYear > 0)
                    sb.Append(m_PeriodYear.ToString(CultureInfo.InvariantCulture) + "Y");

                if (m_PeriodMonth > 0)
                    sb.Append(m_PeriodMonth.ToString(CultureInfo.InvariantCulture) + "M");

                if (m_PeriodWeek > 0)
                    sb.Append(m_PeriodWeek.ToString(CultureInfo.InvariantCulture) + "W");

                if (m_PeriodDay > 0)
                    sb.Append(m_PeriodDay.ToString(CultureInfo.InvariantCulture) + "D");

                // The "T" separator appears only when a time part is present. For example, day 1,
                // hour 2 and minute 30 give "P1DT2H30M", while day 1 alone gives "P1D".
                if (m_PeriodHour > 0 || m_PeriodMinute > 0 || m_PeriodSecond > 0)
                {
                    sb.Append("T");

                    if (m_PeriodHour > 0)
                        sb.Append(m_PeriodHour.ToString(CultureInfo.InvariantCulture) + "H");

                    if (m_PeriodMinute > 0)
                        sb.Append(m_PeriodMinute.ToString(CultureInfo.InvariantCulture) + "M");

                    if (m_PeriodSecond > 0)
                        sb.Append(m_PeriodSecond.ToString(CultureInfo.InvariantCulture) + "S");
                }
            }

			sb.Append(")");

			return sb.ToString();
		}
		
		private int m_Repeat;
		private DateTime m_Start;
		private short m_StartWeekday;
		private int m_PeriodYear;
		private int m_PeriodMonth;
		private int m_PeriodWeek;
		private int m_PeriodDay;
		private int m_PeriodHour;
		private int m_PeriodMinute;
		private int m_PeriodSecond;
	}
}
