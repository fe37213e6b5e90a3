/*
 * Models the time slots of a Schedule. TimeslotPool creates, finds, reorders and removes TimeSlot
 * objects. Each slot covers a start and end time over a weekday range and is bound to a Layout. A
 * slot holds children, each pairing a playlist with a region of the slot's layout. Slots and
 * children keep only the UUIDs of their layout, playlists and regions and look them up on each
 * access through the owning Schedule's LayoutPool and PlaylistPool, so removal code also deletes
 * those pooled objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Globalization;
using System.Xml.Serialization;
using System.Windows.Markup;
using System.Web;
using System.Runtime.InteropServices;

namespace ZennoLix.Panda.Task
{
    /*********************************************************************/
    /** TimeslotPool **/

    public class TimeslotPool
    {
        /// <summary>
        /// Kept in insertion order, except that MoveTimeslotToTop moves a slot to the end.
        /// </summary>
        private List<TimeSlot> m_TimeslotList = new List<TimeSlot>();

        private Schedule m_Owner = null;
        public Schedule Owner
        {
            get
            {
                return m_Owner;
            }
        }

        public List<TimeSlot> TimeslotList
        {
            get
            {
                // Returns a copy, so callers that add or remove items do not change the pool.
                return new List<TimeSlot>(m_TimeslotList);
            }
        }

        public TimeslotPool(Schedule owner)
        {
            m_Owner = owner;
        }

        public TimeSlot NewTimeslot()
        {
            // Overloads given no layout ask the Schedule's LayoutPool for a new one, and every
            // overload ends in the four-argument version.
            return NewTimeslot(m_Owner.LayoutPool.NewLayout());
        }

        public TimeSlot NewTimeslot(Layout layout)
        {
            // The defaults cover the whole day on every weekday.
            return NewTimeslot("00:00:00", "24:00:00", "SUN-SAT", layout);
        }

        public TimeSlot NewTimeslot(string beginTime, string endTime, string weekdays)
        {
            return NewTimeslot(beginTime, endTime, weekdays, m_Owner.LayoutPool.NewLayout());
        }

        public TimeSlot NewTimeslot(string beginTime, string endTime, string weekdays, Layout layout)
        {
            // Without an owning Schedule no slot is created and null is returned.
            if (m_Owner == null)
                return null;

            // TimeSpan conversion
            string[] beginTimeParts = beginTime.Split(':');
            string[] endTimeParts = endTime.Split(':');

            TimeSpan bTime = TimeSpan.MinValue;
            TimeSpan eTime = TimeSpan.MinValue;
            // Times given as "HH:mm" get ":00" appended, so "08:30" becomes 8 hours, 30 minutes, 0
            // seconds.
            if (beginTimeParts.Length == 2)
                beginTimeParts = (beginTime + ":00").Split(':');
            if (endTimeParts.Length == 2)
                endTimeParts = (endTime + ":00").Split(':');

            // When the hour part contains a dot it includes days, as in "1.02:00:00", and
            // TimeSpan.Parse reads the whole string. Otherwise the span is built from its parts,
            // which turns "24:00:00" into a one-day span. int.Parse throws on non-numeric parts.
            if (beginTimeParts[0].Contains("."))
                bTime = TimeSpan.Parse(beginTime);
            else
                bTime = new TimeSpan(int.Parse(beginTimeParts[0]), int.Parse(beginTimeParts[1]), int.Parse(beginTimeParts[2]));
            if (endTimeParts[0].Contains("."))
                eTime = TimeSpan.Parse(endTime);
            else
                eTime = new TimeSpan(int.Parse(endTimeParts[0]), int.Parse(endTimeParts[1]), int.Parse(endTimeParts[2]));

            TimeSlot ts = null;
            // A missing layout, or one with an empty UUID, is replaced by a new layout from the
            // pool, because the slot stores only the layout's UUID.
            if (layout == null || layout.UUID == Guid.Empty)
            {
                Layout ts_Layout = m_Owner.LayoutPool.NewLayout();
                ts = new TimeSlot(this, bTime, eTime, weekdays.ToUpper(), ts_Layout);
            }
            else
            {
                ts = new TimeSlot(this, bTime, eTime, weekdays.ToUpper(), layout);
            }
            m_TimeslotList.Add(ts);
            return ts;
        }

        public void RemoveTimeslot(Guid uuid)
        {
            if (m_Owner == null)
                return;
            TimeSlot removed = null;
            foreach (TimeSlot ts in m_TimeslotList)
            {
                if (ts.UUID == uuid)
                {
                    removed = ts;
                    break;
                }
            }
            if (removed != null)
            {
                m_TimeslotList.Remove(removed);
                // Children are removed before the layout. Each RemoveChild deletes the child's
                // playlist from the PlaylistPool and reaches the slot's layout through this pool's
                // Schedule to delete the child's region.
                removed.RemoveAllChild();
                m_Owner.LayoutPool.RemoveLayout(removed.Layout);
            }
        }

        public TimeSlot SelectTimeslot(Guid uuid)
        {
            foreach (TimeSlot ts in m_TimeslotList)
            {
                if (ts.UUID == uuid)
                {
                    return ts;
                }
            }
            return null;
        }

        /// <summary>
        /// Moving a slot to the "top" places it last in the list. Slots not held by this pool are
        /// ignored.
        /// </summary>
        public void MoveTimeslotToTop(TimeSlot timeslot)
        {
            if (m_TimeslotList.Contains(timeslot))
            {
                m_TimeslotList.Remove(timeslot);
                m_TimeslotList.Add(timeslot);
            }
        }
    }


    /*********************************************************************/
    /** TimeSlot **/

    public class TimeSlot
    {
        /// <summary>
        /// Index 0 is SUN and index 6 is SAT, matching m_WDays and the numbers returned by
        /// GetStartDay and GetEndDay.
        /// </summary>
        private static readonly string[] c_WDaysString = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

        private TimeslotPool m_Owner = null;
        public TimeslotPool Owner
        {
            get
            {
                return m_Owner;
            }
        }

        private Guid m_UUID = Guid.Empty;
        public Guid UUID
        {
            get
            {
                return m_UUID;
            }
        }

        /// <summary>
        /// Holds one flag per weekday in c_WDaysString order, and every day is active by default.
        /// </summary>
        private bool[] m_WDays = { true, true, true, true, true, true, true };

        private TimeSpan m_BeginTime = new TimeSpan(0, 0, 0);
        private TimeSpan m_EndTime = new TimeSpan(24, 0, 0);

        /// <summary>
        /// Only the layout's UUID is stored. Layout resolves it through the TimeslotPool's Schedule
        /// LayoutPool on every read.
        /// </summary>
        private Guid m_LayoutUUID = Guid.Empty;
        public Layout Layout
        {
            get
           {
                return m_Owner.Owner.LayoutPool.SelectLayout(m_LayoutUUID);
            }
        }

        private Dictionary<Guid, TimeslotChild> m_Childs = new Dictionary<Guid, TimeslotChild>();

        private Dictionary<string, string> m_Metas = new Dictionary<string, string>();

        public string BeginWeekday
        {
            get
            {
                // Returns the name of the first active day, or an empty string when no day is
                // active.
                for (int i = 0; i < m_WDays.Length; ++i)
                {
                    if (m_WDays[i])
                    {
                        return c_WDaysString[i];
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives the end of the first unbroken run of active days, not the last active day. With
        /// MON, TUE and THU active this returns "TUE", while GetEndDay returns 4 (THU).
        /// </summary>
        public string EndWeekday
        {
            get
            {
                int Begin = -1;
                int End;

                for (int i = 0; i < m_WDays.Length; ++i)
                {
                    if (m_WDays[i])
                    {
                        Begin = i;
                        break;
                    }
                }

                if (Begin == -1)
                {
                    return string.Empty;
                }

                End = Begin;

                for (int i = Begin + 1; i < m_WDays.Length; ++i)
                {
                    if (!m_WDays[i])
                        break;
                    End = i;
                }

                return c_WDaysString[End];
            }
        }

        public TimeSpan StartTime
        {
            get
            {
                return m_BeginTime;
            }
            set
            {
                m_BeginTime = value;
            }
        }

        public TimeSpan EndTime
        {
            get
            {
                return m_EndTime;
            }
            set
            {
                m_EndTime = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // The result is never negative because, when the end lies before the start, the
                // subtraction is reversed. Begin 22:00 with end 02:00 gives 20 hours.
                if (m_EndTime >= m_BeginTime)
                {
                    return m_EndTime - m_BeginTime;
                }
                else
                {
                    return m_BeginTime - m_EndTime;
                }
            }
        }

        public Dictionary<string, string> Metas
        {
            get
            {
                // Returns the live dictionary, so changes made by callers are kept.
                return m_Metas;
            }
        }

        public List<TimeslotChild> ChildsCopy
        {
            get
            {
                // The outer loop keeps scanning after each match, so the last child in dictionary
                // order whose playlist holds a video item goes first. The others follow in
                // dictionary order. With no such child, vid stays Guid.Empty and every child keeps
                // dictionary order.
                Guid vid = Guid.Empty;
                List<TimeslotChild> cp = new List<TimeslotChild>();
                foreach (TimeslotChild child in m_Childs.Values)
                {
                    foreach (Playitem pi in child.Playlist.PlayitemsCopy)
                    {
                        if (pi.Type == PlayitemType.Video)
                        {
                            vid = child.UUID;
                            break;
                        }
                    }
                }
                if (m_Childs.ContainsKey(vid))
                {
                    cp.Add(m_Childs[vid]);
                }
                foreach (TimeslotChild child in m_Childs.Values)
                {
                    if (child.UUID != vid)
                    {
                        cp.Add(child);
                    }
                }
                return cp;
            }
        }

        public TimeSlotMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// True when any child's playlist holds an internal VideOff item.
        /// </summary>
        public bool IsScreenOff
        {
            get
            {
                foreach (TimeslotChild child in ChildsCopy)
                {
                    foreach (Playitem pi in child.Playlist.PlayitemsCopy)
                    {
                        if (pi.Type == PlayitemType.Internal && ((InternalPlayitem)pi).InternalPlayitemType == InternalPlayitemType.VideOff)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public TimeSlot(TimeslotPool owner,
            TimeSpan beginTime, TimeSpan endTime, string days,
            Layout layout)
        {
            // Each slot gets a new UUID and keeps only the layout's UUID, so the layout argument
            // must not be null.
            m_Owner = owner;
            m_UUID = Guid.NewGuid();
            m_LayoutUUID = layout.UUID;

            ParseWeekday(days);

            m_BeginTime = beginTime;
            m_EndTime = endTime;
        }

        /// <summary>
        /// Reads a range such as "MON-FRI". The first three characters give the start day, and when
        /// the text is longer than four characters, characters 4 to 6 give the end day. Days from
        /// start to end inclusive are set and the rest cleared. "MON-FRI" sets indices 1 to 5, and
        /// a single "WED" sets only index 3.
        /// </summary>
        public void ParseWeekday(string wday)
        {
            try
            {
                int Begin = 0, End = 7;

                Begin = new List<string>(c_WDaysString).IndexOf(wday.Substring(0, 3).ToUpper(CultureInfo.InvariantCulture));
                if (wday.Length > 4)
                {
                    End = new List<string>(c_WDaysString).IndexOf(wday.Substring(4, 3).ToUpper(CultureInfo.InvariantCulture));
                }
                else
                {
                    End = Begin;
                }

                for (int i = 0; i < m_WDays.Length; ++i)
                {
                    if (i < Begin || i > End)
                    {
                        m_WDays[i] = false;
                    }
                    else
                    {
                        m_WDays[i] = true;
                    }
                }
            }
            catch
            {
                // Text too short for Substring throws, and every day is then enabled.
                for (int i = 0; i < m_WDays.Length; ++i)
                {
                    m_WDays[i] = true;
                }
            }
        }

        public bool[] GetDays()
        {
            // Returns the internal array itself, so writes by the caller change the slot's days.
            return m_WDays;
        }

        /// <summary>
        /// Returns the first active day index, from 0 (SUN) to 6 (SAT), or -1 when no day is
        /// active.
        /// </summary>
        public int GetStartDay()
        {
            for (int i = 0; i < 7; ++i)
            {
                if (m_WDays[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public int GetEndDay()
        {
            // Returns the last active day index, or -1 when no day is active.
            for (int i = 6; i >= 0; --i)
            {
                if (m_WDays[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public void SetMetaValue(string name, string value)
        {
            try
            {
                // The indexer adds a missing name or overwrites an existing one.
                m_Metas[name] = value;
            }
            catch
            {
                m_Metas.Add(name, value);
            }
        }

        public string GetMetaValue(string name)
        {
            try
            {
                // A missing name makes the indexer throw. The catch then returns "#FFFFFFFF" for
                // "_BgColor" and an empty string for any other name.
                return m_Metas[name];
            }
            catch
            {
                if (name == "_BgColor") return "#FFFFFFFF";
                else return string.Empty;
            }
        }

        /** timeslot child **/
        public TimeslotChild NewChild()
        {
            // Each NewChild overload builds the child, which creates or references its playlist
            // and region. The child is then registered under its own UUID.
            TimeslotChild child = new TimeslotChild(this);
            m_Childs.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild NewChild(Playlist playlist)
        {
            TimeslotChild child = new TimeslotChild(this, playlist);
            m_Childs.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild NewChild(int x, int y, int width, int height)
        {
            TimeslotChild child = new TimeslotChild(this, x, y, width, height);
            m_Childs.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild NewChild(Playlist playlist, int x, int y, int width, int height)
        {
            TimeslotChild child = new TimeslotChild(this, playlist, x, y, width, height);
            m_Childs.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild SelectChild(Guid uuid)
        {
            try
            {
                // An unknown UUID makes the dictionary throw, and that is turned into null.
                return m_Childs[uuid];
            }
            catch
            {
                return null;
            }
        }

        public void RemoveChild(Guid uuid)
        {
            if (m_Childs.ContainsKey(uuid))
            {
                TimeslotChild removedChild = m_Childs[uuid];
                m_Childs.Remove(uuid);
                // The child's playlist is deleted from the Schedule's PlaylistPool. Its region is
                // removed from this slot's layout when the region still resolves.
                this.Owner.Owner.PlaylistPool.RemovePlaylist(removedChild.Playlist);
                if (removedChild.Region != null)
                {
                    this.Layout.RemoveRegion(removedChild.Region);
                }
            }
        }

        public void RemoveAllChild()
        {
            while (m_Childs.Count > 0)
            {
                // Keys are copied on every pass because removing entries while enumerating the
                // dictionary would throw. Each pass removes one child until none remain.
                List<Guid> keys = new List<Guid>(m_Childs.Keys);
                RemoveChild(keys[0]);
            }
        }
    }

    /// <summary>
    /// Links a slot to one playlist and one region by UUID. Playlist and Region look these up on
    /// every read and return null when the child has no owning slot.
    /// </summary>
    public class TimeslotChild
    {
        private TimeSlot m_Owner = null;
        public TimeSlot Owner
        {
            get
            {
                return m_Owner;
            }
        }

        private Guid m_UUID = Guid.Empty;
        public Guid UUID
        {
            get
            {
                return m_UUID;
            }
        }

        private Guid m_PlaylistUUID = Guid.Empty;
        public Playlist Playlist
        {
            get
            {
                if (m_Owner == null)
                {
                    return null;
                }
                // Reached through the owning slot's TimeslotPool, then that pool's Schedule and
                // its PlaylistPool.
                return m_Owner.Owner.Owner.PlaylistPool.SelectPlaylist(m_PlaylistUUID);
            }
        }

        private Guid m_RegionUUID = Guid.Empty;
        public Region Region
        {
            get
            {
                if (m_Owner == null)
                {
                    return null;
                }
                return m_Owner.Layout.SelectRegion(m_RegionUUID);
            }
        }

        private ChannelBeginType m_BeginGpio;
        public ChannelBeginType BeginGpio
        {
            get
            {
                return m_BeginGpio;
            }
            set
            {
                m_BeginGpio = value;
            }
        }

        /// <summary>
        /// New children start with BeginDefault set to true.
        /// </summary>
        private bool m_BeginDefault = true;
        public bool BeginDefault
        {
            get
            {
                return m_BeginDefault;
            }
            set
            {
                m_BeginDefault = value;
            }
        }

        public TimeslotChild(TimeSlot owner)
        {
            m_Owner = owner;
            m_UUID = Guid.NewGuid();
            // A child made without a playlist gets a new one from the Schedule's PlaylistPool. A
            // child made without coordinates is bound to the layout's full-screen region.
            m_PlaylistUUID = m_Owner.Owner.Owner.PlaylistPool.NewPlaylist().UUID;
            m_RegionUUID = m_Owner.Layout.SelectRegionFullScreen().UUID;
        }

        public TimeslotChild(TimeSlot owner, Playlist playlist)
        {
            m_Owner = owner;
            m_UUID = Guid.NewGuid();
            m_PlaylistUUID = playlist.UUID;
            m_RegionUUID = m_Owner.Layout.SelectRegionFullScreen().UUID;
        }

        public TimeslotChild(TimeSlot owner, int x, int y, int width, int height)
        {
            m_Owner = owner;
            m_UUID = Guid.NewGuid();
            m_PlaylistUUID = m_Owner.Owner.Owner.PlaylistPool.NewPlaylist().UUID;
            // With coordinates, the region comes from the slot layout's SelectRegion(x, y, width,
            // height).
            m_RegionUUID = m_Owner.Layout.SelectRegion(x, y, width, height).UUID;
        }

        public TimeslotChild(TimeSlot owner, Playlist playlist, int x, int y, int width, int height)
        {
            m_Owner = owner;
            m_UUID = Guid.NewGuid();
            m_PlaylistUUID = playlist.UUID;
            m_RegionUUID = m_Owner.Layout.SelectRegion(x, y, width, height).UUID;
        }

    }
}
