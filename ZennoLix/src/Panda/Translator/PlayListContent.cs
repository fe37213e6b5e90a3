using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// One line-based player playlist as ScheduleTranslator builds it, one line per header,
    /// command or item. While SaveToFile writes it out it counts as being edited, and no line is
    /// added then.
    /// </summary>
    public class T_PlayListContent
    {
        private readonly List<string> m_aLines = new List<string>();
        private bool m_bEditing;

        public bool IsEditing()
        {
            lock (m_aLines)
            {
                return m_bEditing;
            }
        }

        public void add_line(string sLine)
        {
            lock (m_aLines)
            {
                m_aLines.Add(sLine);
            }
        }

        /// <summary>
        /// Writes the lines, each ended by "\n", as UTF-8 without a byte-order mark, replacing any
        /// file of that name.
        /// </summary>
        public void SaveToFile(string sFileName)
        {
            lock (m_aLines)
            {
                m_bEditing = true;
                try
                {
                    var text = new StringBuilder();
                    foreach (string line in m_aLines)
                    {
                        text.Append(line).Append('\n');
                    }
                    File.WriteAllText(sFileName, text.ToString(), new UTF8Encoding(false));
                }
                finally
                {
                    m_bEditing = false;
                }
            }
        }
    }

    /// <summary>
    /// The play windows of one time slot per weekday (index 0 is Sunday). A day may hold several
    /// windows once later slots have cut into it; m_aStartTimes[d][i] and m_aEndTimes[d][i] form
    /// one window.
    /// </summary>
    public class T_PlayTime
    {
        public int m_iTimeSlotId;
        public bool[] m_bWeekDays = new bool[7];
        public List<T_Time>[] m_aStartTimes = new List<T_Time>[7];
        public List<T_Time>[] m_aEndTimes = new List<T_Time>[7];

        public T_PlayTime()
        {
            for (int day = 0; day < 7; day++)
            {
                m_aStartTimes[day] = new List<T_Time>();
                m_aEndTimes[day] = new List<T_Time>();
            }
        }
    }

    /// <summary>
    /// A time of day compared by value. Hour 24 is allowed and marks the end of the day, so
    /// 24:00:00 comes after 23:59:59.
    /// </summary>
    public struct T_Time
    {
        public int m_iHours;
        public int m_iMins;
        public int m_iSecs;

        public T_Time(int iHours, int iMins, int iSecs)
        {
            m_iHours = iHours;
            m_iMins = iMins;
            m_iSecs = iSecs;
        }

        private int TotalSeconds
        {
            get { return m_iHours * 3600 + m_iMins * 60 + m_iSecs; }
        }

        public static bool operator <(T_Time a, T_Time b)
        {
            return a.TotalSeconds < b.TotalSeconds;
        }

        public static bool operator >(T_Time a, T_Time b)
        {
            return a.TotalSeconds > b.TotalSeconds;
        }

        public static bool operator ==(T_Time a, T_Time b)
        {
            return a.TotalSeconds == b.TotalSeconds;
        }

        public static bool operator !=(T_Time a, T_Time b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is T_Time && this == (T_Time)obj;
        }

        public override int GetHashCode()
        {
            return TotalSeconds;
        }
    }
}
