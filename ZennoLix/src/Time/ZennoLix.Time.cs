/*
 * Models times within a week and merges time ranges into sorted sets. WeekTime stores a weekday
 * offset as a TimeSpan and is ordered by it. WeekTimeSlot holds an ordered begin and end and
 * reports whether another slot overlaps it or lies before or after it. WeekTimeSlotSet keeps its
 * slots sorted and non-overlapping by merging each added slot with the slots it touches.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Permissions;
using ZennoLix.Utility;

namespace ZennoLix.Time
{
	public class WeekTime
	{
		/// <summary>
		/// Returns the absolute difference, so operand order does not matter: day 1 10:00 minus day
		/// 0 22:00 and the reverse both give 12 hours.
		/// </summary>
		public static TimeSpan operator -(WeekTime a, WeekTime b)
		{
			if (a.m_Time >= b.m_Time)
				return a.m_Time - b.m_Time;
			else
				return b.m_Time - a.m_Time;
		}
		public static bool operator ==(WeekTime a, WeekTime b)
		{
			return a.Equals(b);
		}
		public static bool operator !=(WeekTime a, WeekTime b)
		{
			return !(a == b);
		}
		public static bool operator >(WeekTime a, WeekTime b)
		{
			return a.m_Time > b.m_Time;
		}
		public static bool operator <(WeekTime a, WeekTime b)
		{
			return !(a >= b);
		}
		public static bool operator >=(WeekTime a, WeekTime b)
		{
			return a > b || a == b;
		}
		public static bool operator <=(WeekTime a, WeekTime b)
		{
			return !(a > b);
		}

		public static WeekTime Minimum = new WeekTime(0, 0, 0, 0);
		public static WeekTime Maximum = new WeekTime(6, 23, 59, 59);

		TimeSpan m_Time;
		
		public int Weekday { get { return m_Time.Days; } }
		public int Hour { get { return m_Time.Hours; } }
		public int Minute { get { return m_Time.Minutes; } }
		public int Second { get { return m_Time.Seconds; } }

		public WeekTime(int weekday, int hour, int minute, int second)
		{
			// Wraps the weekday, e.g. 8 becomes 1.
			weekday %= 7;
			m_Time = new TimeSpan(weekday, hour, minute, second);
		}

		public override bool Equals(object obj)
		{
			WeekTime o = obj as WeekTime;
			if ((object)o == null)
				return false;
			return m_Time.Equals(o.m_Time);
		}

		public override int GetHashCode()
		{
			return m_Time.GetHashCode();
		}

		public override string ToString()
		{
			return m_Time.ToString();
		}
	}

	public class WeekTimeSlot
	{
		WeekTime m_Begin;
		WeekTime m_End;

		public WeekTime Begin { get { return m_Begin; } }
		public WeekTime End { get { return m_End; } }
		public TimeSpan TimeSpan { get { return m_End - m_Begin; } }

		/// <summary>
		/// Orders the endpoints so Begin is never after End.
		/// </summary>
		public WeekTimeSlot(WeekTime a, WeekTime b)
		{
			if (a <= b) {
				m_Begin = a;
				m_End = b;
			} else {
				m_Begin = b;
				m_End = a;
			}
		}

		public void Extend(WeekTimeSlot slot)
		{
			if (m_Begin > slot.m_Begin)
				m_Begin = slot.m_Begin;
			if (m_End < slot.m_End)
				m_End = slot.m_End;
		}
		
		/// <summary>
		/// Shared endpoints count as overlap, so 1–3 and 3–5 overlap and are merged by
		/// WeekTimeSlotSet.
		/// </summary>
		public bool IsOverlap(WeekTimeSlot slot)
		{
			if (m_Begin >= slot.m_Begin && m_End <= slot.m_End)
				return true;
			if (m_Begin <= slot.m_Begin && m_End >= slot.m_Begin)
				return true;
			if (m_Begin <= slot.m_End && m_End >= slot.m_End)
				return true;
			return false;
		}

		public WeekTimeSlotRelation Relation(WeekTimeSlot slot)
		{
			if (IsOverlap(slot))
				return WeekTimeSlotRelation.Overlap;

			if (m_End < slot.Begin)
				return WeekTimeSlotRelation.Less;
			else
				return WeekTimeSlotRelation.Greater;
		}
		
		public override string ToString()
		{
			return m_Begin?.ToString() + "→" + m_End?.ToString();
		}
	}

	public class WeekTimeSlotSet
	{
		List<WeekTimeSlot> m_Set = new List<WeekTimeSlot>();

		public WeekTimeSlot[] Slots { get { return m_Set.ToArray(); } }

		/// <summary>
		/// Finds the first slot that add does not lie wholly after, then absorbs each following
		/// overlapping slot into add before inserting it there; add itself is widened. Example in
		/// hours of day 0: adding 2–6 to 1–3, 5–7, 9–10 gives 1–7, 9–10.
		/// </summary>
		public void Add(WeekTimeSlot add)
		{
			int index = 0;
			for (; index < m_Set.Count; ++index)
			{
				// Greater means add lies wholly after this slot; a Less slot gets add inserted
				// before it with no merge.
				if (add.Relation(m_Set[index]) != WeekTimeSlotRelation.Greater)
					break;
			}

			if (index >= m_Set.Count) {
				m_Set.Add(add);
				return;
			}

			while (index < m_Set.Count && add.Relation(m_Set[index]) == WeekTimeSlotRelation.Overlap)
			{
				add.Extend(m_Set[index]);
				m_Set.RemoveAt(index);
			}
			m_Set.Insert(index, add);
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (WeekTimeSlot slot in m_Set) {
				sb.AppendLine(slot.ToString());
			}
			return sb.ToString();
		}
	}
}
