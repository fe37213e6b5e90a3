/*
 * Translates a Task.Schedule into two player formats: a line-based playlist text held in four
 * T_PlayListContent buffers, and a SMIL document serialized to XML. initilize_translator must run
 * first: it loads the slot list, and compute_playtimes turns each slot into per-weekday start/end
 * intervals in m_aPlayTimes, trimming earlier slots wherever a later slot overlaps them.
 * GeneratePlaylist reads those intervals to write timed headers, setup commands and one action
 * line per playitem into each zone's buffer, and ExportPlaylist saves one buffer. ExportSMIL
 * builds regions, transitions, GPIO and audience triggers and one priority class per slot, with
 * _timeslot_children_to_par turning each group of zone children into media sequences.
 * ExportFeatureCheckPlaylist writes a fixed playlist and uses none of this state.
 */
using System;
using System.Collections.Generic;
using ZennoLix.Adapi.Smil;
using System.IO;
using ZennoLix.Panda.Configuration;
using System.Text;
using ZennoLix.Panda.Task;
using ZennoLix.Panda;
using System.Drawing;
using System.Windows.Media;
using W3C.Smil;
using ZennoLix.Utility;
using System.Globalization;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Both outputs depend on state that initilize_translator fills. GeneratePlaylist appends to
    /// the buffers at indexes 0–3 without clearing them, so a second run without re-initialising
    /// adds its lines after the first run's lines.
    /// </summary>
    public class ScheduleTranslator
    {
        private const int c_NMP_MaxPLId = 255;
        private const int c_HMP_MaxPLId = 1023;
        /// <summary>
        /// These ids link two places: ExportSMIL declares one header transition under each id, and
        /// _timeslot_children_to_par writes the same ids into TransitionInId. Renaming one side
        /// alone leaves image references pointing at no transition.
        /// </summary>
        private const string c_FadeinTransitionId = "fadein_transition";
        private const string c_BarWipeLeftToRightTransitionId = "barwipe_left_to_right_transition";
        private const string c_BarWipeRightToLeftTransitionId = "barwipe_right_to_left_transition";
        private const string c_BarWipeTopToBottomTransitionId = "barwipe_top_to_bottom_transition";
        private const string c_BarWipeBottomToTopTransitionId = "barwipe_bottom_to_top_transition";

        /// <summary>
        /// Supplies the layouts, time slots, playlists, content list and meta values that both
        /// translations read. It is set once in the constructor.
        /// </summary>
        private Task.Schedule m_oSchedule;
        /// <summary>
        /// Index i holds the text for zone i. Zone i is the i-th child of each slot, and every
        /// insert_* call takes this index.
        /// </summary>
        private List<T_PlayListContent> m_aPlaylistbuffer;
        /// <summary>
        /// Index positions matter. compute_playtimes stores them as m_iTimeSlotId, GeneratePlaylist
        /// finds them again with IndexOf(Owner), and ExportSMIL walks them in reverse to set
        /// priority.
        /// </summary>
        private List<Task.TimeSlot> m_aTimeSlots;
        /// <summary>
        /// Holds one entry per time slot, in slot order. Each entry keeps, for each of 7 weekdays,
        /// parallel lists of start and end times. These intervals are trimmed by every later
        /// overlapping slot, and an interval trimmed to nothing keeps start equal to end.
        /// </summary>
        private List<T_PlayTime> m_aPlayTimes;
        /// <summary>
        /// Weekday index z in m_bWeekDays and GetDays() is printed as m_aWeekDays[z], so index 0 is
        /// written as SUN and index 6 as SAT.
        /// </summary>
        private string[] m_aWeekDays;

        /// <summary>
        /// Tells _timeslot_children_to_par whether a zone's sequence may end its parent (Stop) or must loop
        /// forever (Repeat).
        /// </summary>
        private enum PlaylistEnd { Stop = 0, Repeat };

        /// <summary>
        /// The constructor only allocates empty buffers. Nothing is computed until
        /// initilize_translator runs.
        /// </summary>
        public ScheduleTranslator(Task.Schedule oSchedule)
        {
            m_oSchedule = oSchedule;
            m_aPlaylistbuffer = new List<T_PlayListContent>();
            m_aTimeSlots = new List<TimeSlot>();
            m_aPlayTimes = new List<T_PlayTime>();
            m_aWeekDays = new string[7];
            m_aWeekDays[0] = "SUN";
            m_aWeekDays[1] = "MON";
            m_aWeekDays[2] = "TUE";
            m_aWeekDays[3] = "WED";
            m_aWeekDays[4] = "THU";
            m_aWeekDays[5] = "FRI";
            m_aWeekDays[6] = "SAT";
        }

        /// <summary>
        /// Adds one buffer for each of the four zones GeneratePlaylist can write, because children
        /// after the fourth are dropped. The returned index of the last buffer is not used by the
        /// caller.
        /// </summary>
        private int create_playlist()
        {
            m_aPlaylistbuffer.Add(new T_PlayListContent());
            m_aPlaylistbuffer.Add(new T_PlayListContent());
            m_aPlaylistbuffer.Add(new T_PlayListContent());
            m_aPlaylistbuffer.Add(new T_PlayListContent());
            return m_aPlaylistbuffer.Count - 1;
        }

        private string generate_timespec(string sDate, string sWeekDay, string sTime)
        {
            return sDate + "-" + sWeekDay + "-" + sTime;
        }

        /// <summary>
        /// Pairs each action with the parameter at the same index. Example: actions {"R","L","E"}
        /// with params {"0","30","Stretch"} give "R(0),L(30),E(Stretch)". Empty arrays give an
        /// empty string, and aParams must be at least as long as aActions.
        /// </summary>
        private string generate_actionspec(string[] aActions, string[] aParams)
        {
            string strSpecs = string.Empty;
            for (int i = 0; i < aActions.Length; i++)
            {
                strSpecs += aActions[i] + "(" + aParams[i] + ")";
                if (i != aActions.Length - 1)
                {
                    strSpecs += ",";
                }
            }
            return strSpecs;
        }
        
        private string generate_eventparam()
        {
            return "";
        }

        private bool insert_header(int iIndex, string sPLID, string sParam)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    oPlaylist.add_line("[PL" + sPLID + (sParam.Trim() == "" ? "" : ":") + sParam + "]");
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes "&lt;&lt;command&gt;&gt;" followed by two spaces and the parameter text.
        /// </summary>
        private bool insert_command(int iIndex, string sCommand, string sParam)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    oPlaylist.add_line("<<" + sCommand + ">>  " + sParam);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes "@(event:params )". The space before the closing parenthesis is part of the
        /// format.
        /// </summary>
        private bool insert_event(int iIndex, string sEvent, string sParams)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    oPlaylist.add_line("@(" + sEvent + ":" + sParams + " )");
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes "&lt;url&gt;" and, only when sSpecs is not blank, a comma and the specs. Example:
        /// "clip.mp4" with "R(0),L(30)" gives "&lt;clip.mp4&gt;,R(0),L(30)".
        /// </summary>
        private bool insert_actionfile(int iIndex, string sUrl, string sSpecs)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    string delimiter;
                    if (sSpecs.Trim() != "")
                    {
                        delimiter = ",";
                    }
                    else
                    {
                        delimiter = "";
                    }
                    oPlaylist.add_line("<" + sUrl + ">" + delimiter + sSpecs);
                    return true;
                }
                return false;
            }
            else
            {
                return false;

            }
        }

        /// <summary>
        /// Writes a bare "&lt;&lt;command&gt;&gt;" line. GeneratePlaylist uses it for the VIDEO,
        /// VOLUME, REGION and DRAW setup commands.
        /// </summary>
        private bool insert_action_internel_command(int iIndex, string sCommand)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    oPlaylist.add_line("<<" + sCommand + ">>");
                    return true;
                }
                return false;
            }
            else
            {
                return false;

            }
        }

        /// <summary>
        /// Writes "&lt;&lt;:command&gt;&gt;", then ",specs" when sSpecs is not blank. The leading
        /// colon inside the brackets is what sets it apart from the internal-command form.
        /// </summary>
        private bool insert_action_external_command(int iIndex, string sCommand, string sSpecs)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    string delimiter;
                    if (sSpecs.Trim() != "")
                    {
                        delimiter = ",";
                    }
                    else
                    {
                        delimiter = "";
                    }
                    oPlaylist.add_line("<<:" + sCommand + ">>" + delimiter + sSpecs);
                    return true;
                }
                return false;
            }
            else
            {
                return false;

            }

        }

        /// <summary>
        /// Writes "^[PL&lt;id&gt;]". GeneratePlaylist uses it after a playlist body to point at the
        /// header with that id.
        /// </summary>
        private bool insert_actionjump(int iIndex, string sPLID)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    oPlaylist.add_line("^[PL" + sPLID + "]");
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes the text after a leading "#".
        /// </summary>
        private bool insert_comment(int iIndex, string sComments)
        {
            T_PlayListContent oPlaylist = m_aPlaylistbuffer[iIndex];
            if (oPlaylist != null)
            {
                if (!oPlaylist.IsEditing())
                {
                    oPlaylist.add_line("#" + sComments);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds m_aPlayTimes so that a later slot wins wherever it overlaps an earlier one. Each
        /// slot becomes one interval [S,E) per active weekday. Every existing interval [s,e) of
        /// every earlier slot on the same day is then cut: its front is trimmed, it is emptied, or
        /// it is split. Example: earlier 08:00–12:00 and new 10:00–11:00 leave 08:00–10:00 plus an
        /// appended 11:00–12:00.
        /// </summary>
        private void compute_playtimes()
        {
            for (int i = 0; i < m_aTimeSlots.Count; i++)
            {
                // GetDays() must have at least 7 entries, because both loops below index it from 0
                // to 6.
                bool[] days = m_aTimeSlots[i].GetDays();
                TimeSpan start = m_aTimeSlots[i].StartTime;
                TimeSpan end = m_aTimeSlots[i].EndTime;

                T_PlayTime StaticList = new T_PlayTime();
                // Links this entry back to its index in m_aTimeSlots. get_playtimes and
                // check_continous_start_end depend on this link.
                StaticList.m_iTimeSlotId = i;  //record slot id//

                for (int j = 0; j < 7; j++)
                {
                    if (days[j])
                    {
                        StaticList.m_bWeekDays[j] = true;
                        // TotalHours is used instead of Hours so an end of one day becomes hour
                        // 24, not 0. A slot ending at midnight then has end 24:00:00, which
                        // compares after every earlier time. This is also why later code maps hour
                        // 24 to 23:59.
                        StaticList.m_aStartTimes[j].Add(new T_Time((int)start.TotalHours, start.Minutes, start.Seconds));
                        StaticList.m_aEndTimes[j].Add(new T_Time((int)end.TotalHours, end.Minutes, end.Seconds));
                    }
                    else
                    {
                        StaticList.m_bWeekDays[j] = false;
                    }
                }

                // Only entries already in the list are compared, meaning earlier slots. The new
                // entry is trimmed later, when each following slot is processed.
                for (int pl = 0; pl < m_aPlayTimes.Count; pl++)
                {
                    for (int day = 0; day < 7; day++)
                    {
                        if (m_aPlayTimes[pl].m_bWeekDays[day] == true && StaticList.m_bWeekDays[day] == true)
                        {
                            // The loop bound is re-read each pass, so an interval appended by a
                            // split is also checked against the same new slot. Its start equals E,
                            // so none of the three cases changes it.
                            for (int t = 0; t < m_aPlayTimes[pl].m_aStartTimes[day].Count; t++)
                            {
                                // Case where the new interval starts before the existing one. It
                                // matters only when the new end E reaches past the existing start.
                                if (StaticList.m_aStartTimes[day][0] < m_aPlayTimes[pl].m_aStartTimes[day][t])
                                {
                                    if (StaticList.m_aEndTimes[day][0] > m_aPlayTimes[pl].m_aStartTimes[day][t])
                                    {
                                        if (StaticList.m_aEndTimes[day][0] < m_aPlayTimes[pl].m_aEndTimes[day][t])
                                        {
                                            // Example: existing 10:00–12:00 and new 09:00–11:00
                                            // give a new start of 11:00, leaving 11:00–12:00.
                                            m_aPlayTimes[pl].m_aStartTimes[day][t] = StaticList.m_aEndTimes[day][0];
                                        }
                                        else
                                        {
                                            // The new interval covers all of this one, so the
                                            // start moves to the end. The resulting empty interval
                                            // is skipped later by the start < end tests in
                                            // GeneratePlaylist.
                                            m_aPlayTimes[pl].m_aStartTimes[day][t] = m_aPlayTimes[pl].m_aEndTimes[day][t];
                                        }
                                    }
                                }
                                else if (StaticList.m_aStartTimes[day][0] == m_aPlayTimes[pl].m_aStartTimes[day][t])
                                {
                                    // The intervals start together, so only the part after the new
                                    // end survives. If the new end reaches or passes the existing
                                    // end, the interval is emptied.
                                    if (StaticList.m_aEndTimes[day][0] < m_aPlayTimes[pl].m_aEndTimes[day][t])
                                    {
                                        m_aPlayTimes[pl].m_aStartTimes[day][t] = StaticList.m_aEndTimes[day][0];
                                    }
                                    else
                                    {
                                        m_aPlayTimes[pl].m_aStartTimes[day][t] = m_aPlayTimes[pl].m_aEndTimes[day][t];
                                    }
                                }
                                else if ((StaticList.m_aStartTimes[day][0] > m_aPlayTimes[pl].m_aStartTimes[day][t]) && (StaticList.m_aStartTimes[day][0] < m_aPlayTimes[pl].m_aEndTimes[day][t]))
                                {
                                    // The new interval starts inside the existing one. If it also
                                    // ends inside, the existing interval is split, otherwise only
                                    // its tail is cut.
                                    if (StaticList.m_aEndTimes[day][0] < m_aPlayTimes[pl].m_aEndTimes[day][t])
                                    {
                                        // The right-hand part [E, e) is appended as a new pair at
                                        // the end of both lists, so the start and end lists stay
                                        // the same length and stay aligned by index.
                                        m_aPlayTimes[pl].m_aStartTimes[day].Add(new T_Time(StaticList.m_aEndTimes[day][0].m_iHours, StaticList.m_aEndTimes[day][0].m_iMins, StaticList.m_aEndTimes[day][0].m_iSecs));
                                        m_aPlayTimes[pl].m_aEndTimes[day].Add(new T_Time(m_aPlayTimes[pl].m_aEndTimes[day][t].m_iHours, m_aPlayTimes[pl].m_aEndTimes[day][t].m_iMins, m_aPlayTimes[pl].m_aEndTimes[day][t].m_iSecs));
                                        // The original pair keeps only the left-hand part [s, S).
                                        // This must run after the copy above, which reads the old
                                        // end.
                                        m_aPlayTimes[pl].m_aEndTimes[day][t] = StaticList.m_aStartTimes[day][0];
                                    }
                                    else
                                    {
                                        // The new interval runs past the existing end, so only [s,
                                        // S) remains.
                                        m_aPlayTimes[pl].m_aEndTimes[day][t] = StaticList.m_aStartTimes[day][0];
                                    }
                                }
                            }
                        }
                    }
                }
                // The entry is added after the comparisons, so its position in m_aPlayTimes equals
                // the slot index i. GeneratePlaylist and ExportSMIL rely on that order matching
                // m_aTimeSlots.
                m_aPlayTimes.Add(StaticList);
            }  //compute slot

        }
        /// <summary>
        /// Resets all buffers and takes the schedule's current slot list. This must run before
        /// GeneratePlaylist or ExportSMIL. m_aTimeSlots then holds a copy of the schedule's list
        /// (TimeslotList returns one), so clearing it on the next run leaves the schedule alone.
        /// </summary>
        public void initilize_translator()
        {
            m_aPlaylistbuffer.Clear();
            m_aTimeSlots.Clear();
            m_aPlayTimes.Clear();
            m_aTimeSlots = m_oSchedule.TimeslotPool.TimeslotList;
            compute_playtimes();
        }

        /// <summary>
        /// Collects the m_aPlayTimes indexes for one slot. compute_playtimes makes exactly one
        /// entry per slot, so a valid id gives a one-element list. An id of -1 from a failed
        /// IndexOf gives an empty list, and the caller then writes nothing for that child.
        /// </summary>
        private void get_playtimes(int iSlotID, ref List<int> oTimeList)
        {
            for (int i = 0; i < m_aPlayTimes.Count; i++)
            {
                if (m_aPlayTimes[i].m_iTimeSlotId == iSlotID)
                {
                    oTimeList.Add(i);
                }
            }
        }

        //禁止連續的開始時間與結束時間相同的狀況發生//
        private bool check_continous_start_end(int iZoneId ,int iWeekday ,int iHour ,int iMin , int iSec)
        {
            // Returns true when any slot has a non-empty interval on this weekday that starts
            // exactly at the given time, and that slot has a child at index iZoneId.
            // GeneratePlaylist then writes no end-time header for the zone, so a slot ending at
            // 10:00 does not compete with the start header of another slot beginning at 10:00 in
            // the same zone.
            foreach (T_PlayTime pt in m_aPlayTimes)
            {
                for (int k = 0; k < pt.m_aStartTimes[iWeekday].Count; k++)
                {
                    // The zone test counts only slots that have a child at this index. Only those
                    // slots write start headers into this zone's buffer. In looping mode the
                    // caller passes weekday 0.
                    if ((
                        (pt.m_bWeekDays[iWeekday] == true) && 
                        (iHour == pt.m_aStartTimes[iWeekday][k].m_iHours) && 
                        (iMin == pt.m_aStartTimes[iWeekday][k].m_iMins) && 
                        (iSec == pt.m_aStartTimes[iWeekday][k].m_iSecs)) &&
                        (pt.m_aStartTimes[iWeekday][k] != pt.m_aEndTimes[iWeekday][k]) && 
                        (iZoneId < m_aTimeSlots[pt.m_iTimeSlotId].ChildsCopy.Count))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the four zone buffers. sModel "NMP" switches to short file names, drops the R and
        /// E actions and the REGION/DRAW block, and offsets end-header ids by 127 instead of 341.
        /// Any other model string takes the full branch. Only the first layout's aspect ratio is
        /// read.
        /// </summary>
        public void GeneratePlaylist(string sModel)
        {
            // Pixel size used to turn region ratios into coordinates. 1280x720 is kept for every
            // ratio other than 4:3.
            int screenWidth = 1280;
            int screenHeight = 720;
            Size size = m_oSchedule.LayoutPool.Layouts[0].Size;
            // The ratio is compared by exact double equality. 1024x768 and 800x600 both divide to
            // the same double as 4.0/3.0 and select 1024x768. A 16:10 layout matches neither and
            // keeps 1280x720. A height of 0 gives Infinity or NaN, which matches neither.
            if (((double)size.Width / size.Height) == (4.0 / 3.0))
            {
                screenWidth = 1024;
                screenHeight = 768;
            }
            else if (((double)size.Width / size.Height) == (16.0 / 9.0))
            {
                screenWidth = 1280;
                screenHeight = 720;
            }
            // Zone i writes to buffer i, so the four buffers must exist before the loops below.
            create_playlist();//multi-zone translate refer towhich playlist//
 
            // Regroups children by their position in each slot. List j gets every slot's j-th
            // child in slot order. Example: slots with 2, 3 and 1 children give zone 0 three
            // entries, zone 1 two entries and zone 2 one entry.
            List<List<TimeslotChild>> oTimeslotChildsList = new List<List<TimeslotChild>>();
            oTimeslotChildsList.Add(new List<TimeslotChild>());
            oTimeslotChildsList.Add(new List<TimeslotChild>());
            oTimeslotChildsList.Add(new List<TimeslotChild>());
            oTimeslotChildsList.Add(new List<TimeslotChild>());
            for (int i = 0; i < m_aTimeSlots.Count; i++)
            {
                for (int j = 0; j < m_aTimeSlots[i].ChildsCopy.Count; j++)
                {
                    // Children after the fourth have no buffer and are left out of the playlist
                    // text.
                    if (j > 3) break;
                    oTimeslotChildsList[j].Add(m_aTimeSlots[i].ChildsCopy[j]);
                }
            }

            for (int i = 0; i < oTimeslotChildsList.Count; i++)
            {
                for (int j = 0; j < oTimeslotChildsList[i].Count; j++)
                {
                    // The header id is the child's order within its zone. The zone's first slot
                    // writes PL0 headers, the second writes PL1 headers, and so on.
                    int playlistId = j;
                    List<int> oTimelist = new List<int>();
                    // Maps the child back to its slot through the Owner reference, then to that
                    // slot's play-time entry.
                    this.get_playtimes(m_aTimeSlots.IndexOf(oTimeslotChildsList[i][j].Owner), ref oTimelist);

                    // Stays true when every interval of the slot is empty after trimming. The
                    // child then produces no header, setup or media lines.
                    bool everyday = true;
                    for (int k = 0; k < oTimelist.Count; k++)
                    {
                        // The mode meta is compared case-insensitively with "looping". In that
                        // mode only weekday 0's intervals are read and the weekday field is "*".
                        // Any other value writes one header per active weekday.
                        if(m_oSchedule.GetMetaValue("_shceduleMode").ToLower().Equals("looping"))
                        {
                            for (int t = 0; t < m_aPlayTimes[oTimelist[k]].m_aStartTimes[0].Count; t++)
                            {
                                // Skips intervals that compute_playtimes collapsed to zero length,
                                // so a slot fully covered by later slots gets no header.
                                if (m_aPlayTimes[oTimelist[k]].m_aStartTimes[0][t] < m_aPlayTimes[oTimelist[k]].m_aEndTimes[0][t])
                                {
                                    int hour = m_aPlayTimes[oTimelist[k]].m_aStartTimes[0][t].m_iHours;
                                    int min = m_aPlayTimes[oTimelist[k]].m_aStartTimes[0][t].m_iMins;
                                    int sec = m_aPlayTimes[oTimelist[k]].m_aStartTimes[0][t].m_iSecs;
                                    //hour/min/sec error protect//
                                    if (hour == 24)
                                    {
                                        hour = 23;//DateTime formate .
                                        min = 59;
                                    }
                                        String spec = this.generate_timespec("*/*/*", "*", hour.ToString("00") + ":" + min.ToString("00") + ":" + sec.ToString("00"));
                                        this.insert_header(i, System.Convert.ToString(playlistId), spec);
                                        everyday = false;
                                }
                            }
                        }
                        else
                        {
                            for (int z = 0; z < 7; z++)
                            {
                                if (m_aPlayTimes[oTimelist[k]].m_bWeekDays[z] == true)
                                {
                                    for (int t = 0; t < m_aPlayTimes[oTimelist[k]].m_aStartTimes[z].Count; t++)
                                    {
                                        if (m_aPlayTimes[oTimelist[k]].m_aStartTimes[z][t] < m_aPlayTimes[oTimelist[k]].m_aEndTimes[z][t])
                                        {
                                            int hour = m_aPlayTimes[oTimelist[k]].m_aStartTimes[z][t].m_iHours;
                                            int min = m_aPlayTimes[oTimelist[k]].m_aStartTimes[z][t].m_iMins;
                                            int sec = m_aPlayTimes[oTimelist[k]].m_aStartTimes[z][t].m_iSecs;
                                            //hour/min/sec error protect//
                                            if (hour == 24)
                                            {
                                                hour = 23;//DateTime formate .
                                                min = 59;
                                            }
                                            String spec = this.generate_timespec("*/*/*", m_aWeekDays[z], hour.ToString("00") + ":" + min.ToString("00") + ":" + sec.ToString("00"));
                                            this.insert_header(i, System.Convert.ToString(playlistId), spec);
                                            everyday = false;
                                        }
                                    }
                                }
                            }
                        }
                        //@ all day , @ all time
                        if (everyday == false)
                        {
                            //BGOff
                            bool isVideoOff = false;
                            // Every header written above shares the one body written here. The
                            // first item also emits the zone setup, and each item then becomes one
                            // action line.
                            foreach (Playitem item in oTimeslotChildsList[i][j].Playlist.PlayitemsCopy)
                            {
                                // The setup block runs for the playitem at index 0.
                                if (oTimeslotChildsList[i][j].Playlist.PlayitemsCopy.IndexOf(item) == 0)
                                {
                                    // Video output and volume commands are written only for zone
                                    // 0. Other zones share the screen state set there.
                                    if (i == 0) //First Zone
                                    {
                                        // When zone 0 starts with a video-off item, the body is
                                        // only "<<VIDEO:OFF>>". The break skips all remaining
                                        // items, and isVideoOff later suppresses the end-time
                                        // headers. The closing jump is still written.
                                        if (item.Type == PlayitemType.Internal && (((InternalPlayitem)item).InternalPlayitemType == InternalPlayitemType.VideOff))
                                        {
                                            isVideoOff = true;
                                            this.insert_action_internel_command(i, "VIDEO:OFF");
                                            break;
                                        }
                                        else
                                        {
                                            this.insert_action_internel_command(i, "VIDEO:ON");
                                            // A sound level of zero or less writes mute. Otherwise
                                            // the level is scaled to a whole percent, truncating:
                                            // 0.755 becomes "<<VOLUME:75%>>".
                                            if (oTimeslotChildsList[i][j].Region.SoundLevel <= 0d)
                                            {
                                                this.insert_action_internel_command(i, "VOLUME:mute");
                                            }
                                            else
                                            {
                                                // InvariantCulture keeps the digits free of
                                                // culture-specific formatting.
                                                this.insert_action_internel_command(i, "VOLUME:" + ((int)(oTimeslotChildsList[i][j].Region.SoundLevel * 100)).ToString(CultureInfo.InvariantCulture) + "%");
                                            }
                                        }
                                    }

                                    // Non-NMP models get a region and a background fill in pixels.
                                    // Example: XRatio 0.25 with width 1280 gives x 320. The int
                                    // casts truncate any fraction.
                                    if (sModel != "NMP")
                                    {
                                        this.insert_action_internel_command(i, "REGION:0:" + ((int)(oTimeslotChildsList[i][j].Region.XRatio * screenWidth)).ToString() + "," + ((int)(oTimeslotChildsList[i][j].Region.YRatio * screenHeight)).ToString() + "," + ((int)(oTimeslotChildsList[i][j].Region.WidthRatio * screenWidth)).ToString() + "," + ((int)(oTimeslotChildsList[i][j].Region.HeightRatio * screenHeight)).ToString());
                                        // A "#RRGGBB"-style meta value is rewritten with a "0x"
                                        // prefix in place of "#", so "#FF102030" becomes
                                        // "0xFF102030". A bare "#", an empty value or any value
                                        // without a leading "#" falls back to "0x00000000".
                                        string drawBackcolor = oTimeslotChildsList[i][j].Region.GetMetaValue("backcolor");
                                        if (drawBackcolor.Length > 1 && drawBackcolor[0] == '#')
                                        {
                                            drawBackcolor = "0x" + drawBackcolor.Substring(1);
                                        }
                                        else
                                        {
                                            drawBackcolor = "0x00000000";
                                        }
                                        this.insert_action_internel_command(i, "DRAW:FillRect:" + ((int)(oTimeslotChildsList[i][j].Region.XRatio * screenWidth)).ToString() + "," + ((int)(oTimeslotChildsList[i][j].Region.YRatio * screenHeight)).ToString() + "," + ((int)(oTimeslotChildsList[i][j].Region.WidthRatio * screenWidth)).ToString() + "," + ((int)(oTimeslotChildsList[i][j].Region.HeightRatio * screenHeight)).ToString() + ":" + drawBackcolor);

                                        // Moves the media under a second, untimed header. Example:
                                        // child 0 jumps to "^[PL341]" and opens "[PL341]". The
                                        // closing jump after the items targets this id too, so
                                        // repeats replay the media without the REGION and DRAW
                                        // lines. The change lasts for the rest of this child.
                                        playlistId += 341;
                                        this.insert_actionjump(i, (playlistId).ToString());
                                        this.insert_header(i, (playlistId).ToString(), string.Empty);
                                    }
                                }

                                // Built fresh per item. Non-NMP lines always begin with R(0), so
                                // even an item with no duration or mode gets specs.
                                List<string> oPlayitemActions = new List<string>();
                                List<string> oPlayitemParams = new List<string>();
                                if (sModel != "NMP")
                                {
                                    oPlayitemActions.Add("R");
                                    oPlayitemParams.Add("0");
                                }

                                if (item.Type == PlayitemType.Video)
                                {
                                    VideoPlayitem oPlayitem = (VideoPlayitem)item;
                                    // NMP players get ShortFileName and other models get FileName,
                                    // and this choice applies to every media type.
                                    string fileName = ((sModel == "NMP") ? oPlayitem.Content.ShortFileName : oPlayitem.Content.FileName);
                                    string spec = string.Empty;
                                    //Duration//
                                    if (oPlayitem.Duration != Playitem.NullDuration && oPlayitem.Duration < int.MaxValue)
                                    {
                                        oPlayitemActions.Add("L");
                                        oPlayitemParams.Add(oPlayitem.Duration.ToString());
                                    }

                                    // Display mode maps Fill, Meet and Slice to Stretch, LetterBox
                                    // and PanScan. Other modes add no E action. Example result:
                                    // "<clip.mp4>,R(0),L(30),E(LetterBox)".
                                    if (sModel != "NMP")
                                    {
                                        //DisplayMode
                                        if (oPlayitem.DisplayMode == DisplayMode.Fill)
                                        {
                                            oPlayitemActions.Add("E");
                                            oPlayitemParams.Add("Stretch");
                                        }
                                        else if (oPlayitem.DisplayMode == DisplayMode.Meet)
                                        {
                                            oPlayitemActions.Add("E");
                                            oPlayitemParams.Add("LetterBox");
                                        }
                                        else if (oPlayitem.DisplayMode == DisplayMode.Slice)
                                        {
                                            oPlayitemActions.Add("E");
                                            oPlayitemParams.Add("PanScan");
                                        }
                                    }

                                    spec = this.generate_actionspec(oPlayitemActions.ToArray(), oPlayitemParams.ToArray());
                                    this.insert_actionfile(i, fileName, spec);
                                }
                                else if (item.Type == PlayitemType.Image)
                                {
                                    ImagePlayitem oPlayitem = (ImagePlayitem)item;
                                    string fileName = ((sModel == "NMP") ? oPlayitem.Content.ShortFileName : oPlayitem.Content.FileName);
                                    string spec = string.Empty;
                                    if (oPlayitem.Duration != Playitem.NullDuration && oPlayitem.Duration < int.MaxValue)
                                    {
                                        oPlayitemActions.Add("L");
                                        oPlayitemParams.Add(oPlayitem.Duration.ToString());
                                    }

                                    if (sModel != "NMP")
                                    {
                                        // A display mode is written only for images without a
                                        // transition. Push transitions become E crawl actions
                                        // instead. Other transition types, such as fades and bar
                                        // wipes, add no E action in this format.
                                        if (oPlayitem.Transition.Type == Task.TransitionType.None)
                                        {
                                            //DisplayMode
                                            if (oPlayitem.DisplayMode == DisplayMode.Fill)
                                            {
                                                oPlayitemActions.Add("E");
                                                oPlayitemParams.Add("Stretch");
                                            }
                                            else if (oPlayitem.DisplayMode == DisplayMode.Meet)
                                            {
                                                oPlayitemActions.Add("E");
                                                oPlayitemParams.Add("LetterBox");
                                            }
                                            else if (oPlayitem.DisplayMode == DisplayMode.Slice)
                                            {
                                                oPlayitemActions.Add("E");
                                                oPlayitemParams.Add("PanScan");
                                            }
                                        }
                                        else if (oPlayitem.Transition.Type == Task.TransitionType.PushLeft)
                                        {
                                            oPlayitemActions.Add("E");
                                            // The crawl parameter is appended only when set.
                                            // Example: PushLeft with ParamInt 5 gives
                                            // "E(CrawlLeft,5)", and NullParamInt gives
                                            // "E(CrawlLeft)".
                                            if (oPlayitem.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                oPlayitemParams.Add("CrawlLeft");
                                            }
                                            else
                                            {
                                                oPlayitemParams.Add("CrawlLeft," + oPlayitem.Transition.ParamInt.ToString());
                                            }
                                        }
                                        else if (oPlayitem.Transition.Type == Task.TransitionType.PushRight)
                                        {
                                            oPlayitemActions.Add("E");
                                            if (oPlayitem.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                oPlayitemParams.Add("CrawlRight");
                                            }
                                            else
                                            {
                                                oPlayitemParams.Add("CrawlRight," + oPlayitem.Transition.ParamInt.ToString());
                                            }
                                        }
                                        else if (oPlayitem.Transition.Type == Task.TransitionType.PushTop)
                                        {
                                            oPlayitemActions.Add("E");
                                            if (oPlayitem.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                oPlayitemParams.Add("CrawlUp");
                                            }
                                            else
                                            { 
                                                oPlayitemParams.Add("CrawlUp," + oPlayitem.Transition.ParamInt.ToString());
                                            }
                                        }
                                        else if (oPlayitem.Transition.Type == Task.TransitionType.PushBottom)
                                        {
                                            oPlayitemActions.Add("E");
                                            if (oPlayitem.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                oPlayitemParams.Add("CrawlDown");
                                            }
                                            else
                                            {
                                                oPlayitemParams.Add("CrawlDown," + oPlayitem.Transition.ParamInt.ToString());
                                            }
                                        }
                                    }

                                    spec = this.generate_actionspec(oPlayitemActions.ToArray(), oPlayitemParams.ToArray());
                                    this.insert_actionfile(i, fileName, spec);
                                }
                                else if (item.Type == PlayitemType.Audio)
                                {
                                    // Audio items carry only R and L. Item types other than video,
                                    // image and audio add no action line, though a first item of
                                    // such a type still emits the setup commands above.
                                    AudioPlayitem oPlayitem = (AudioPlayitem)item;
                                    string fileName = ((sModel == "NMP") ? oPlayitem.Content.ShortFileName : oPlayitem.Content.FileName);
                                    string spec = string.Empty;

                                    if (oPlayitem.Duration != Playitem.NullDuration && oPlayitem.Duration < int.MaxValue)
                                    {
                                        oPlayitemActions.Add("L");
                                        oPlayitemParams.Add(oPlayitem.Duration.ToString());
                                    }

                                    spec = this.generate_actionspec(oPlayitemActions.ToArray(), oPlayitemParams.ToArray());
                                    this.insert_actionfile(i, fileName, spec);
                                }
                            }
                            // Closes the body with a jump to its own header: PL<j> for NMP, or
                            // PL<j+341> after the REGION block.
                            this.insert_actionjump(i, System.Convert.ToString(playlistId));
                            // Id for the end-of-slot headers. Non-NMP child 1 gives 342 + 341 =
                            // 683, and NMP child 1 gives 1 + 127 = 128.
                            int playlistId2 = playlistId + ((sModel == "NMP") ? 127 : 341);
                            // Becomes true once at least one end header is written. Only then is
                            // the closing self-jump written.
                            bool everyday2 = false;
                            // A zone-0 video-off body writes no end headers.
                            if (!isVideoOff)
                            {
                                if (m_oSchedule.GetMetaValue("_shceduleMode").ToLower().Equals("looping"))
                                {
                                    // Looping mode places an end header at each surviving
                                    // interval's end. It is skipped when another slot with this
                                    // zone starts at that same time.
                                    for (int t = 0; t < m_aPlayTimes[oTimelist[k]].m_aStartTimes[0].Count; t++)
                                    {
                                        if (m_aPlayTimes[oTimelist[k]].m_aStartTimes[0][t] < m_aPlayTimes[oTimelist[k]].m_aEndTimes[0][t])
                                        {
                                            // Unlike the start headers, these read the end time,
                                            // so a slot ending at midnight arrives here as hour
                                            // 24.
                                            int hour = m_aPlayTimes[oTimelist[k]].m_aEndTimes[0][t].m_iHours;
                                            int min = m_aPlayTimes[oTimelist[k]].m_aEndTimes[0][t].m_iMins;
                                            int sec = m_aPlayTimes[oTimelist[k]].m_aEndTimes[0][t].m_iSecs;

                                            //禁止連續的開始時間與結束時間相同的狀況發生//
                                            if (!check_continous_start_end(i, 0, hour, min, sec))
                                            {
                                                //hour/min/sec error protect//
                                                if (hour == 24)
                                                {
                                                    hour = 23; //DateTime formate .
                                                    min = 59;
                                                }
                                                // Manual two-digit padding, giving the same result
                                                // as ToString("00"): 7 becomes "07".
                                                string strHour = ((hour < 10) ?
                                                    "0" + System.Convert.ToString(hour) :
                                                    System.Convert.ToString(hour));

                                                string strMin = ((min < 10) ?
                                                    "0" + System.Convert.ToString(min) :
                                                    System.Convert.ToString(min));

                                                string strSec = ((sec < 10) ?
                                                    "0" + System.Convert.ToString(sec) :
                                                    System.Convert.ToString(sec));

                                                string strTime = strHour + ":" + strMin + ":" + strSec;

                                                string spec = generate_timespec("*/*/*", "*", strTime);
                                                insert_header(i, System.Convert.ToString(playlistId2), spec);
                                                everyday2 = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (int z = 0; z < 7; z++)
                                    {
                                        if (m_aPlayTimes[oTimelist[k]].m_bWeekDays[z] == true)
                                        {
                                            for (int t = 0; t < m_aPlayTimes[oTimelist[k]].m_aStartTimes[z].Count; t++)
                                            {
                                                if (m_aPlayTimes[oTimelist[k]].m_aStartTimes[z][t] < m_aPlayTimes[oTimelist[k]].m_aEndTimes[z][t])
                                                {

                                                    int hour = m_aPlayTimes[oTimelist[k]].m_aEndTimes[z][t].m_iHours;
                                                    int min = m_aPlayTimes[oTimelist[k]].m_aEndTimes[z][t].m_iMins;
                                                    int sec = m_aPlayTimes[oTimelist[k]].m_aEndTimes[z][t].m_iSecs;

                                                    //禁止連續的開始時間與結束時間相同的狀況發生//
                                                    if (!check_continous_start_end(i, z, hour, min, sec))
                                                    {
                                                        //hour/min/sec error protect//
                                                        if (hour == 24)
                                                        {
                                                            hour = 23; //DateTime formate .
                                                            min = 59;
                                                        }
                                                        string strHour = ((hour < 10) ?
                                                            "0" + System.Convert.ToString(hour) :
                                                            System.Convert.ToString(hour));

                                                        string strMin = ((min < 10) ?
                                                            "0" + System.Convert.ToString(min) :
                                                            System.Convert.ToString(min));

                                                        string strSec = ((sec < 10) ?
                                                            "0" + System.Convert.ToString(sec) :
                                                            System.Convert.ToString(sec));

                                                        string strTime = strHour + ":" + strMin + ":" + strSec;

                                                        string spec = generate_timespec("*/*/*", m_aWeekDays[z], strTime);
                                                        insert_header(i, System.Convert.ToString(playlistId2), spec);
                                                        everyday2 = true;
                                                    }
                                                }
                                            }
                                        }

                                    }   //end for
                                }
                            }
                            if (everyday2)
                            {
                                // All end headers share a body that is only a jump back to
                                // themselves, so it holds no media lines.
                                insert_actionjump(i, System.Convert.ToString(playlistId2));
                            }
                        } //end if (!everyday)


                    }//end for
                }//end for
            }//end for
        }

        /// <summary>
        /// Saves one zone's text. After a single GeneratePlaylist, valid indexes are 0–3. Returns
        /// true whenever SaveToFile returns without throwing.
        /// </summary>
        public bool ExportPlaylist(int index, string sFileName)
        {
            this.m_aPlaylistbuffer[index].SaveToFile(sFileName);
            return true;
        }

        /// <summary>
        /// Builds the SMIL document from the layouts, playlists and m_aTimeSlots, so
        /// initilize_translator must have run. The header gets metas, optional restart state, the
        /// root layout, the regions and five transitions. The body is one global par holding
        /// trigger, prefetch, content and per-day period elements.
        /// </summary>
        public bool ExportSMIL(int index, string sFileName, ScheduleTranslatorSettings settings, WidgetProfile wp)
        {
            // Gives each region UUID one generated id. Media objects look their region up here
            // later, so every child's region must belong to some layout, or the dictionary indexer
            // throws KeyNotFoundException.
            Dictionary<Guid, Id> regionIdMap = new Dictionary<Guid, Id>();
            Smil smil = new Smil();
            W3C.Smil.Meta metaApplication = new W3C.Smil.Meta();
            smil.Header.Add(metaApplication);
            metaApplication.Name = "application";
            metaApplication.Content = settings.ApplicationMetadata;

            // The flag starts at "0" in the header state. The restart timer later sets it to "1",
            // and the restart elements added by _timeslot_children_to_par carry the expression
            // isAbleToRestart=1.
            if (settings.PlayerRestartRegular)
            {
                smil.Header.State = new State();
                Data d = new Data();
                smil.Header.State.Add(d);
                d.Add("isAbleToRestart", "0");
            }

            smil.Header.Add(ZennoLix.Adapi.Smil.Meta.Refresh(60));
            smil.Header.Layout = new W3C.Smil.Layout();
            // Only the first layout sets the root size, so LayoutPool must hold at least one
            // layout. The root may later be replaced by a 1920x1080 one.
            smil.Header.Layout.RootLayout = _size_to_rootlayout(m_oSchedule.LayoutPool.Layouts[0].Size);
            List<Guid> idRegionsWithAnimation = new List<Guid>();
            // Marks regions whose child has any animated playitem. One animated item is enough,
            // which is why the inner loop breaks. These regions skip the center/fill defaults set
            // below.
            foreach (TimeSlot slot in m_oSchedule.TimeslotPool.TimeslotList)
            {
                foreach (TimeslotChild child in slot.ChildsCopy)
                {
                    foreach (Playitem playitem in child.Playlist.PlayitemsCopy)
                    {
                        IAnimation iAnimation = playitem as IAnimation;
                        if (iAnimation != null && iAnimation.Animation.Attribute != AnimationAttribute.None)
                        {
                            idRegionsWithAnimation.Add(child.Region.UUID);
                            break;
                        }
                    }
                }
            }
            // Both flags feed the header choice: multiple regions also change the restart
            // interval, and the resolution flag stays true only when every layout is exactly
            // 1280x720.
            bool anyLayoutConsistOfMultipleRegions = false;
            bool whichResolutionRegionIsSmallerThanFullScreen = true;
            foreach (Task.Layout oLayout in m_oSchedule.LayoutPool.Layouts)
            {
                if (oLayout.Regions.Count > 1)
                {
                    anyLayoutConsistOfMultipleRegions = true;
                }

                if (!(oLayout.Size.Width == 1280 && oLayout.Size.Height == 720))
                {
                    whichResolutionRegionIsSmallerThanFullScreen = false;
                }

                foreach (Task.Region rg in oLayout.Regions)
                {
                    W3C.Smil.Region regionLayout = new W3C.Smil.Region();
                    smil.Header.Layout.Add(regionLayout);
                    // A UUID that appears in more than one layout keeps its first id, and each
                    // occurrence still adds a region element with that id.
                    if (!regionIdMap.ContainsKey(rg.UUID))
                    {
                        regionIdMap.Add(rg.UUID, Id.New());
                    }
                    regionLayout.Id = regionIdMap[rg.UUID].ToString();
                    // Positions are taken directly from the stored ratios. The playlist text
                    // format converts the same ratios to pixels.
                    regionLayout.Left = (Position)rg.XRatio;
                    regionLayout.Top = (Position)rg.YRatio;
                    regionLayout.Width = (Position)rg.WidthRatio;
                    regionLayout.Height = (Position)rg.HeightRatio;
                    regionLayout.SoundLevel = rg.SoundLevel;
                    regionLayout.BackgroundColor = (W3C.Smil.Color)System.Windows.Media.Colors.Transparent;
                    // Non-animated regions get centered, filled media. Animated regions keep the
                    // library defaults, and their media objects set fit and position per item.
                    if (!idRegionsWithAnimation.Contains(rg.UUID))
                    {
                        regionLayout.MediaAlign = MediaAlignType.Center;
                        regionLayout.Fit = FitType.Fill;
                    }
                }
            }

            // All five transitions last one second and fade through black. Right-to-left and
            // bottom-to-top reuse the left-to-right and top-to-bottom subtypes with Direction
            // Reverse.
            W3C.Smil.Transition transitionTagFadeIn = new W3C.Smil.Transition();
            transitionTagFadeIn.Id = c_FadeinTransitionId;
            transitionTagFadeIn.Type = W3C.Smil.TransitionType.Fade;
            transitionTagFadeIn.SubType = TransitionSubType.Crossfade;
            transitionTagFadeIn.Duration = (Duration)1;
            transitionTagFadeIn.Direction = TransitionDirection.Forward;
            transitionTagFadeIn.FadeColor = System.Drawing.Color.Black;
            smil.Header.Add(transitionTagFadeIn);
            W3C.Smil.Transition transitionTagLeftToRight = new W3C.Smil.Transition();
            transitionTagLeftToRight.Id = c_BarWipeLeftToRightTransitionId;
            transitionTagLeftToRight.Type = W3C.Smil.TransitionType.BarWipe;
            transitionTagLeftToRight.SubType = TransitionSubType.LeftToRight;
            transitionTagLeftToRight.Duration = (Duration)1;
            transitionTagLeftToRight.Direction = TransitionDirection.Forward;
            transitionTagLeftToRight.FadeColor = System.Drawing.Color.Black;
            smil.Header.Add(transitionTagLeftToRight);
            W3C.Smil.Transition transitionTagRightToLeft = new W3C.Smil.Transition();
            transitionTagRightToLeft.Id = c_BarWipeRightToLeftTransitionId;
            transitionTagRightToLeft.Type = W3C.Smil.TransitionType.BarWipe;
            transitionTagRightToLeft.SubType = TransitionSubType.LeftToRight;
            transitionTagRightToLeft.Duration = (Duration)1;
            transitionTagRightToLeft.Direction = TransitionDirection.Reverse;
            transitionTagRightToLeft.FadeColor = System.Drawing.Color.Black;
            smil.Header.Add(transitionTagRightToLeft);
            W3C.Smil.Transition transitionTagTopToBottom = new W3C.Smil.Transition();
            transitionTagTopToBottom.Id = c_BarWipeTopToBottomTransitionId;
            transitionTagTopToBottom.Type = W3C.Smil.TransitionType.BarWipe;
            transitionTagTopToBottom.SubType = TransitionSubType.TopToBottom;
            transitionTagTopToBottom.Duration = (Duration)1;
            transitionTagTopToBottom.Direction = TransitionDirection.Forward;
            transitionTagTopToBottom.FadeColor = System.Drawing.Color.Black;
            smil.Header.Add(transitionTagTopToBottom);
            W3C.Smil.Transition transitionTagBottomToTop = new W3C.Smil.Transition();
            transitionTagBottomToTop.Id = c_BarWipeBottomToTopTransitionId;
            transitionTagBottomToTop.Type = W3C.Smil.TransitionType.BarWipe;
            transitionTagBottomToTop.SubType = TransitionSubType.TopToBottom;
            transitionTagBottomToTop.Duration = (Duration)1;
            transitionTagBottomToTop.Direction = TransitionDirection.Reverse;
            transitionTagBottomToTop.FadeColor = System.Drawing.Color.Black;
            smil.Header.Add(transitionTagBottomToTop);

            // The exact type test excludes subclasses of InternalPlayitem. The search stops at the
            // first widget found in any playlist of the pool.
            bool anyPlaylistContainsWidget = false;
            foreach (Playlist playlist in m_oSchedule.PlaylistPool.PlaylistsCopy)
            {
                foreach (Playitem playitem in playlist.PlayitemsCopy)
                {
                    if (playitem.GetType() == typeof(InternalPlayitem))
                    {
                        InternalPlayitem internalPlayItem = playitem as InternalPlayitem;
                        if (internalPlayItem != null)
                        {
                            if (internalPlayItem.InternalPlayitemType == InternalPlayitemType.Widget)
                            {
                                anyPlaylistContainsWidget = true;
                                break;
                            }
                        }
                    }
                }

                if (anyPlaylistContainsWidget)
                {
                    break;
                }
            }

            // Picks one player switch meta. Any widget gives Switch2QT. If not, single-region
            // layouts that are all 1280x720 with FullscreenRootLayout720pTo1080p set give a
            // 1920x1080 root and SwitchTo1080p. Anything else gives Switch2V2.
            if (anyPlaylistContainsWidget)
            {
                smil.Header.Add(ZennoLix.Adapi.Smil.Meta.Switch2QT());
            }
            else if (!anyLayoutConsistOfMultipleRegions && whichResolutionRegionIsSmallerThanFullScreen != false && settings.FullscreenRootLayout720pTo1080p)
            {
                smil.Header.Layout.RootLayout = _size_to_rootlayout(new Size(1920, 1080));
                smil.Header.Add(ZennoLix.Adapi.Smil.Meta.SwitchTo1080p());
            }
            else
            {
                smil.Header.Add(ZennoLix.Adapi.Smil.Meta.Switch2V2());
            }

            // Parallel root of the body. Children are the GPIO triggers, the audience excl, the
            // light reset, the prefetch loop, the main content seq, the optional restart timer and
            // one period seq per slot and day.
            Par parGlobal = new Par();
            smil.Body.Add(parGlobal);
            // Indefinite par holding ten 0.01-second seqs, one per GPIO input. Their end events
            // begin GPIO channels, and their begin events start initializeGpio. Later code adds
            // begin and end events to this par from blink-mode content.
            Par retainGpioParams = new Par();
            parGlobal.Add(retainGpioParams);
            retainGpioParams.Duration = Duration.Indefinite;
            Seq gpioA = new Seq();
            retainGpioParams.Add(gpioA);
            gpioA.Id = "press_a";
            gpioA.Duration = (Duration)0.01;
            // press_a to press_f answer both a letter key and a GPI key. press_g to press_j answer
            // only GPI6 to GPI9.
            gpioA.Begin.Add(new Accesskey("A"));
            gpioA.Begin.Add(new Accesskey("GPI0"));
            Seq gpioB = new Seq();
            retainGpioParams.Add(gpioB);
            gpioB.Id = "press_b";
            gpioB.Duration = (Duration)0.01;
            gpioB.Begin.Add(new Accesskey("B"));
            gpioB.Begin.Add(new Accesskey("GPI1"));
            Seq gpioc = new Seq();
            retainGpioParams.Add(gpioc);
            gpioc.Id = "press_c";
            gpioc.Duration = (Duration)0.01;
            gpioc.Begin.Add(new Accesskey("C"));
            gpioc.Begin.Add(new Accesskey("GPI2"));
            Seq gpioD = new Seq();
            retainGpioParams.Add(gpioD);
            gpioD.Id = "press_d";
            gpioD.Duration = (Duration)0.01;
            gpioD.Begin.Add(new Accesskey("D"));
            gpioD.Begin.Add(new Accesskey("GPI3"));
            Seq gpioE = new Seq();
            retainGpioParams.Add(gpioE);
            gpioE.Id = "press_e";
            gpioE.Duration = (Duration)0.01;
            gpioE.Begin.Add(new Accesskey("E"));
            gpioE.Begin.Add(new Accesskey("GPI4"));
            Seq gpioF = new Seq();
            retainGpioParams.Add(gpioF);
            gpioF.Id = "press_f";
            gpioF.Duration = (Duration)0.01;
            gpioF.Begin.Add(new Accesskey("F"));
            gpioF.Begin.Add(new Accesskey("GPI5"));
            Seq gpioG = new Seq();
            retainGpioParams.Add(gpioG);
            gpioG.Id = "press_g";
            gpioG.Duration = (Duration)0.01;
            gpioG.Begin.Add(new Accesskey("GPI6"));
            Seq gpioH = new Seq();
            retainGpioParams.Add(gpioH);
            gpioH.Id = "press_h";
            gpioH.Duration = (Duration)0.01;
            gpioH.Begin.Add(new Accesskey("GPI7"));
            Seq gpioI = new Seq();
            retainGpioParams.Add(gpioI);
            gpioI.Id = "press_i";
            gpioI.Duration = (Duration)0.01;
            gpioI.Begin.Add(new Accesskey("GPI8"));
            Seq gpioJ = new Seq();
            retainGpioParams.Add(gpioJ);
            gpioJ.Id = "press_j";
            gpioJ.Duration = (Duration)0.01;
            gpioJ.Begin.Add(new Accesskey("GPI9"));
            // Audience trigger. The excl repeats indefinitely and restarts only when not active.
            // s0, listed first, holds the 0.01-second press_audience seq begun by the AUDIENCE
            // key, and its end event starts audience channels. s1 holds an indefinite seq begun at
            // 0 that s0 stops when pressed.
            Excl execAudience = new Excl();
            parGlobal.Add(execAudience);
            execAudience.Restart = RestartType.WhenNotActive;
            execAudience.RepeatCount = RepeatCount.Indefinite;
            PriorityClass s0 = new PriorityClass();
            execAudience.Add(s0);
            s0.Higher = PriorityClassHigherAction.Stop;
            s0.Lower = PriorityClassLowerAction.Never;
            Seq execAudience0 = new Seq();
            s0.Add(execAudience0);
            execAudience0.Id = "press_audience";
            execAudience0.Duration = (Duration)0.01;
            execAudience0.Begin.Add(new Accesskey("AUDIENCE"));
            PriorityClass s1 = new PriorityClass();
            execAudience.Add(s1);
            s1.Higher = PriorityClassHigherAction.Stop;
            Seq execAudience1 = new Seq();
            s1.Add(execAudience1);
            execAudience1.Duration = Duration.Indefinite;
            execAudience1.Begin.Add(0);
            // Turns all lights off whenever any of the ten GPIO seqs begins, before the channel
            // triggered by that seq's end starts.
            Seq initializeGpio = new Seq();
            parGlobal.Add(initializeGpio);
            MediaObject lightControlAllOff = LightControl.AllOff;
            initializeGpio.Add(lightControlAllOff);
            initializeGpio.Begin.Add(new Event(gpioA, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioB, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioc, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioD, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioE, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioF, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioG, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioH, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioI, SmilTimingEventType.Begin));
            initializeGpio.Begin.Add(new Event(gpioJ, SmilTimingEventType.Begin));
            // Repeating par. Its 300-second empty seq makes each repeat last at least 300 seconds,
            // and its prefetch seq is reissued on that cycle.
            var playlistContent = new Par();
            parGlobal.Add(playlistContent);
            playlistContent.RepeatCount = RepeatCount.Indefinite;
            Seq refreshCycle = new Seq();
            playlistContent.Add(refreshCycle);
            {
                refreshCycle.Duration = (Duration)300;
                refreshCycle.Begin.Add(0);
            }
            var prefetchAll = new Seq();
            playlistContent.Add(prefetchAll);
            {
                prefetchAll.Begin.Add(0);
                foreach (var en in m_oSchedule.ContentInfo.GetAllContents())
                {
                    var prefetch = new Prefetch();
                    prefetchAll.Add(prefetch);
                    {
                        // The same "media/" prefix is used for every media Source in
                        // _timeslot_children_to_par, so prefetched and played paths match.
                        prefetch.Source = "media/" + en.Value.FileName;
                    }
                }
            }

            // Starts at once and holds the slot excl. This is the content that actually plays.
            var mainSeq = new Seq();
            parGlobal.Add(mainSeq);
            {
                mainSeq.Begin.Add(0);
                if (settings.PlayerRestartRegular)
                {
                    // Added to the global par rather than mainSeq. It fires once, after 3600
                    // seconds when any layout has several regions and after 7200 otherwise, and
                    // sets isAbleToRestart to "1".
                    var restartTimer = new Seq();
                    parGlobal.Add(restartTimer);
                    {
                        int next_restart_interval = (anyLayoutConsistOfMultipleRegions) ? 3600 : 7200;
                        restartTimer.Begin.Add(next_restart_interval);
                        var setRestartFlag = new Setvalue("isAbleToRestart", "1");
                        restartTimer.Add(setRestartFlag);
                    }
                }

                // Each slot gets one priority class, then a final offline class is added. Classes
                // listed first have higher priority.
                var gpioAudience = new Excl();
                mainSeq.Add(gpioAudience);
                gpioAudience.RepeatCount = RepeatCount.Indefinite;

            // Walking slots from last to first gives later slots the higher priority, which
            // matches compute_playtimes letting later slots override earlier ones in the text
            // format.
            for (int i = m_aTimeSlots.Count - 1; i >= 0; i--)
            {   //for every time slots
                TimeSlot slot = m_aTimeSlots[i];
                // A new class stops a running peer or lower class, and lower classes may not start
                // while this one runs.
                PriorityClass priorityClass = new PriorityClass();
                priorityClass.Peers = PriorityClassPeersAction.Stop;
                priorityClass.Higher = PriorityClassHigherAction.Stop;
                priorityClass.Lower = PriorityClassLowerAction.Never;
                gpioAudience.Add(priorityClass);
                // gpioLoop, audience and audienceLoop are created only for GPIO and audience
                // modes, and they are read only in those modes.
                SmilElement gpiContent = null;
                PriorityClass gpioLoop = null;
                PriorityClass audience = null;
                PriorityClass audienceLoop = null;
                TimeSpan start = slot.StartTime;
                TimeSpan end = slot.EndTime;
                // A one-day end has end.Hours of 0, which would put the end at midnight of the
                // start day. Clamping to 23:59:59 keeps the end after the start.
                if (end.Days >= 1)//formate
                {
                    end = new TimeSpan(23, 59, 59);
                }
                TimeSlotMode mode = slot.Mode;
                // Loop mode plays every child group in one par. GPIO and audience modes use a seq
                // around an excl of three classes in priority order: GPIO channels, audience
                // channels, then default content. Modes not listed leave gpiContent null.
                switch (mode)
                {
                    case TimeSlotMode.Loop:
                        gpiContent = new Par();
                        gpiContent.Restart = RestartType.WhenNotActive;
                        break;
                    case TimeSlotMode.GpioOnceNoneInterruptible:
                    case TimeSlotMode.GpioOnceInterruptible:
                    case TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience:
                    case TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience:
                    case TimeSlotMode.GpioLoop:
                    case TimeSlotMode.GpioOnceUndefine:
                    case TimeSlotMode.AudienceLoop:
                        gpiContent = new Seq();
                        gpiContent.Restart = RestartType.WhenNotActive;
                        Excl partshow = new Excl();
                        gpiContent.Add(partshow);
                        partshow.RepeatCount = RepeatCount.Indefinite;
                        gpioLoop = new PriorityClass();
                        partshow.Add(gpioLoop);
                        // Interruptible modes let a new GPIO channel stop the running one. The
                        // others set peers to never, so a channel that is playing cannot be
                        // replaced by another.
                        if (slot.Mode == TimeSlotMode.GpioOnceInterruptible ||
                            slot.Mode == TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience)
                        {
                            gpioLoop.Peers = PriorityClassPeersAction.Stop;
                        }
                        else
                        {
                            gpioLoop.Peers = PriorityClassPeersAction.Never;
                        }
                        gpioLoop.Lower = PriorityClassLowerAction.Never;
                        audience = new PriorityClass();
                        partshow.Add(audience);
                        // An audience channel is stopped by a GPIO channel, and it keeps default
                        // content from starting while it plays.
                        audience.Higher = PriorityClassHigherAction.Stop;
                        audience.Lower = PriorityClassLowerAction.Never;
                        audienceLoop = new PriorityClass();
                        partshow.Add(audienceLoop);
                        // Default content is stopped by any GPIO or audience channel.
                        audienceLoop.Higher = PriorityClassHigherAction.Stop;
                        break;
                }
                int startDay = slot.GetStartDay();
                int endDay = slot.GetEndDay();
                // Each day from start to end, inclusive, gets its own period seq. The weekday
                // argument maps day 0 to 7, so day 0 becomes 7 and days 1–6 pass through.
                for (int day = startDay; day <= endDay; day++)
                {
                    Seq slotPeriod = new Seq();
                    parGlobal.Add(slotPeriod);
                    slotPeriod.Id = Id.New().ToString();
                    // The trigger repeats a 0.1-second tick for the whole period. Each tick end
                    // tries to begin gpiContent, and since gpiContent restarts only when not
                    // active, it begins again within 0.1 s of ending while the period lasts.
                    Seq slotTrigger = new Seq();
                    slotPeriod.Add(slotTrigger);
                    slotTrigger.RepeatCount = RepeatCount.Indefinite;
                    Seq slotTick = new Seq();
                    slotTick.Id = Id.New().ToString();
                    slotTick.Duration = (Duration)0.1;
                    slotTick.Begin.Add(0);
                    slotTrigger.Add(slotTick);
                    gpiContent.Begin.Add(new Event(slotTick, SmilTimingEventType.End));
                    // Ending the period ends the slot content, so nothing from this slot plays
                    // outside its wallclock window.
                    gpiContent.End.Add(new Event(slotPeriod, SmilTimingEventType.End));
                    slotPeriod.Begin.Add(new Wallclock(0, new DateTime(2007, 1, 1, start.Hours, start.Minutes, start.Seconds, DateTimeKind.Local), (short)(day == 0 ? 7 : day), 0, 0, 1, 0, 0, 0, 0));
                    // A slot covering whole days is one continuous period. Example: days 1–5 from
                    // 00:00 to one full day begin on day 1 at 00:00:00 and end on day 5 at
                    // 23:59:59, and the break skips the per-day periods.
                    if (start.Equals(new TimeSpan(0, 0, 0)))
                    {
                        if (slot.EndTime.Equals(new TimeSpan(1, 0, 0, 0)))
                        {
                            slotPeriod.End.Add(new Wallclock(0, new DateTime(2007, 1, 1, end.Hours, end.Minutes, end.Seconds, DateTimeKind.Local), (short)(endDay == 0 ? 7 : endDay), 0, 0, 1, 0, 0, 0, 0));
                            break;
                        }
                    }
                    slotPeriod.End.Add(new Wallclock(0, new DateTime(2007, 1, 1, end.Hours, end.Minutes, end.Seconds, DateTimeKind.Local), (short)(day == 0 ? 7 : day), 0, 0, 1, 0, 0, 0, 0));
                }
                if (gpiContent != null)
                {
                    priorityClass.Add(gpiContent);

                    // The child list is consumed as the children are grouped. content is one par
                    // per slot, shared by the default groups.
                    List<TimeslotChild> childs = slot.ChildsCopy;
                    Par content = new Par();
                    content.Id = Id.New().ToString();
                    // Groups children by equal BeginDefault and BeginGpio, keeping the first-seen
                    // order. Example: [A(default), B(GPI1), C(default)] gives [A, C] and then [B].
                    // The j-- after RemoveAt keeps the next child from being skipped.
                    while (childs.Count > 0)
                    {
                        ChannelBeginType beginSyncId = childs[0].BeginGpio;
                        bool beginDefault = childs[0].BeginDefault;
                        List<TimeslotChild> consistOfTimeslotChildren = new List<TimeslotChild>();
                        consistOfTimeslotChildren.Add(childs[0]);
                        childs.RemoveAt(0);
                        for (int j = 0; j < childs.Count; j++)
                        {
                            if (childs[j].BeginDefault == beginDefault && childs[j].BeginGpio == beginSyncId)
                            {
                                consistOfTimeslotChildren.Add(childs[j]);
                                childs.RemoveAt(j);
                                j--;
                            }
                        }

                        mode = slot.Mode;
                        switch (mode)
                        {
                            case TimeSlotMode.GpioOnceNoneInterruptible:
                            case TimeSlotMode.GpioOnceInterruptible:
                            case TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience:
                            case TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience:
                            case TimeSlotMode.GpioLoop:
                            case TimeSlotMode.GpioOnceUndefine:
                            case TimeSlotMode.AudienceLoop:
                                // Default groups start at once in the lowest class and loop
                                // forever. In the two GpioOnce modes without audience triggering
                                // they also blink the lights, and their begin restarts the GPIO
                                // trigger par.
                                if (beginDefault)
                                {
                                    audienceLoop.Add(content);
                                    content.Begin.Add(0);
                                    if (slot.Mode == TimeSlotMode.GpioOnceInterruptible || slot.Mode == TimeSlotMode.GpioOnceNoneInterruptible)
                                    {
                                        content.Add(_light_blink_seq());
                                        retainGpioParams.Begin.Add(new Event(content, SmilTimingEventType.Begin));
                                    }
                                    _timeslot_children_to_par(consistOfTimeslotChildren, content, PlaylistEnd.Repeat, regionIdMap, settings, wp);
                                }
                                else // default is false
                                {
                                        // Audience groups start at the end of press_audience and
                                        // stop when their first video-supporting region's sequence
                                        // ends. In the TriggerWhenAudience modes they blink, and
                                        // they begin and end the GPIO trigger par around default
                                        // content.
                                        if (beginSyncId == ChannelBeginType.Audience) // audience
                                        {
                                            var channelAudience = new Par();
                                            channelAudience.Id = Id.New().ToString();
                                                channelAudience.Restart = RestartType.WhenNotActive;
                                            audience.Add(channelAudience);
                                                channelAudience.Begin.Add(new Event(execAudience0, SmilTimingEventType.End));
                                        if (slot.Mode == TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience ||
                                            slot.Mode == TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience)
                                        {
                                            channelAudience.Add(_light_blink_seq());
                                            retainGpioParams.Begin.Add(new Event(channelAudience, SmilTimingEventType.Begin));
                                            retainGpioParams.End.Add(new Event(content, SmilTimingEventType.Begin));
                                        }
                                        _timeslot_children_to_par(consistOfTimeslotChildren, channelAudience, PlaylistEnd.Stop, regionIdMap, settings, wp);
                                    }
                                    else
                                    {
                                            // GPIO groups begin at the end of each matching press
                                            // seq. Each matching flag adds one begin event.
                                            // Example: GPI0 together with C begins on press_a or
                                            // press_c ending. GPI6 to GPI9 have no letter
                                            // alternative.
                                            Par channellGpioN = new Par();
                                            gpioLoop.Add(channellGpioN);
                                            channellGpioN.Restart = RestartType.WhenNotActive;
                                            if ((beginSyncId & ChannelBeginType.GPI0) == ChannelBeginType.GPI0 ||
                                                   (beginSyncId & ChannelBeginType.A) == ChannelBeginType.A)
                                        { channellGpioN.Begin.Add(new Event(gpioA, SmilTimingEventType.End)); }
                                            if ((beginSyncId & ChannelBeginType.GPI1) == ChannelBeginType.GPI1 ||
                                                (beginSyncId & ChannelBeginType.B) == ChannelBeginType.B)
                                        { channellGpioN.Begin.Add(new Event(gpioB, SmilTimingEventType.End)); }
                                            if ((beginSyncId & ChannelBeginType.GPI2) == ChannelBeginType.GPI2 ||
                                                (beginSyncId & ChannelBeginType.C) == ChannelBeginType.C)
                                        { channellGpioN.Begin.Add(new Event(gpioc, SmilTimingEventType.End)); }
                                            if ((beginSyncId & ChannelBeginType.GPI3) == ChannelBeginType.GPI3 ||
                                                (beginSyncId & ChannelBeginType.D) == ChannelBeginType.D)
                                        { channellGpioN.Begin.Add(new Event(gpioD, SmilTimingEventType.End)); }
                                        if ((beginSyncId & ChannelBeginType.GPI4) == ChannelBeginType.GPI4 ||
                                                (beginSyncId & ChannelBeginType.E) == ChannelBeginType.E)
                                        { channellGpioN.Begin.Add(new Event(gpioE, SmilTimingEventType.End)); }
                                        if ((beginSyncId & ChannelBeginType.GPI5) == ChannelBeginType.GPI5 ||
                                                (beginSyncId & ChannelBeginType.F) == ChannelBeginType.F)
                                        { channellGpioN.Begin.Add(new Event(gpioF, SmilTimingEventType.End)); }

                                        if ((beginSyncId & ChannelBeginType.GPI6) == ChannelBeginType.GPI6)
                                        { channellGpioN.Begin.Add(new Event(gpioG, SmilTimingEventType.End));}

                                        if ((beginSyncId & ChannelBeginType.GPI7) == ChannelBeginType.GPI7)
                                        { channellGpioN.Begin.Add(new Event(gpioH, SmilTimingEventType.End)); }

                                        if ((beginSyncId & ChannelBeginType.GPI8) == ChannelBeginType.GPI8)
                                        { channellGpioN.Begin.Add(new Event(gpioI, SmilTimingEventType.End)); }

                                        if ((beginSyncId & ChannelBeginType.GPI9) == ChannelBeginType.GPI9)
                                        { channellGpioN.Begin.Add(new Event(gpioJ, SmilTimingEventType.End)); }
                                        _timeslot_children_to_par(consistOfTimeslotChildren, channellGpioN, PlaylistEnd.Stop, regionIdMap, settings, wp);
                                    }
                                }
                                break;
                            case TimeSlotMode.Loop:
                                // Loop mode puts every group straight into the slot par, looping
                                // forever, and leaves content unused.
                                _timeslot_children_to_par(consistOfTimeslotChildren, gpiContent, PlaylistEnd.Repeat, regionIdMap, settings, wp);
                                break;
                        }
                    }
                }
            }  //for every time slots

            // Lowest class, with an indefinite seq from time 0. It fills the excl when no slot is
            // active, and any slot class stops it.
            PriorityClass line08_1 = new PriorityClass();
                line08_1.Higher = PriorityClassHigherAction.Stop;
                gpioAudience.Add(line08_1);
                Seq offlineLine08 = new Seq();
                offlineLine08.Begin.Add(0);
                offlineLine08.Duration = Duration.Indefinite;
                line08_1.Add(offlineLine08);
            }
                
            // Serializes the whole tree to sFileName. Returns true when serialization does not
            // throw.
            ZennoLix.Utility.Xml.SerializeToXml(smil, sFileName);
            return true;
        }

        /// <summary>
        /// Writes a fixed two-playlist text. PL0 holds a FEATURE(weekly) check pointing at PL1, the
        /// error image with L(3600) and a self-jump. PL1 holds a LOAD of the other playlist and a
        /// self-jump. Returns false on any exception.
        /// </summary>
        public bool ExportFeatureCheckPlaylist(string sFeatureCheckPLFileName, string sLoadPLFileName, string sErrorImgFileName)
        {
            try
            { 
                // Only file names are written, because Path.GetFileName drops directories. An
                // empty error image name leaves an empty line in place of the image action.
                String plText = "[PL0:start]\n" +
                                "<<IF:FEATURE(weekly):PL1>>\n" +
                                ((sErrorImgFileName.Length > 0) ? (@"<" + System.IO.Path.GetFileName(sErrorImgFileName) + ">,L(3600)") : String.Empty) +
                                "\n^[PL0]\n" +
                                "[PL1]\n" +
                                @"<<LOAD:" + System.IO.Path.GetFileName(sLoadPLFileName) + @">>" + "\n" +
                                "^[PL1]\n"; 


                using (System.IO.FileStream fs = new System.IO.FileStream(sFeatureCheckPLFileName, System.IO.FileMode.Create))
                {
                    // ASCII gives one byte per character for ASCII-only text, so plText.Length is
                    // the byte count. FileMode.Create replaces any existing file.
                    fs.Write((new ASCIIEncoding()).GetBytes(plText), 0, plText.Length);
                }
           
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Appends one seq per child to elem. In Stop mode the first child whose region has
        /// _videoSupport "yes" plays once and ends elem. Every other seq, and every seq in Repeat
        /// mode, loops forever. Media objects are then added per item, followed by an optional
        /// restart element.
        /// </summary>
        private void _timeslot_children_to_par(List<TimeslotChild> childs, SmilElement elem, PlaylistEnd end,
                                      Dictionary<Guid, Id> region_id_map, ScheduleTranslatorSettings settings, WidgetProfile wp)
        {
            bool ret = false;
            foreach (var child in childs)
            {
                var plist = child.Playlist.PlayitemsCopy;

                var childSeq = new Seq();
                elem.Add(childSeq);
                childSeq.Id = Id.New().ToString();
                // The "yes" check is ordinal and case-sensitive. ret makes sure only one child
                // drives the end. If no child matches, elem gets no end event from here.
                if (end == PlaylistEnd.Stop && ret == false && child.Region.GetMetaValue("_videoSupport").Equals("yes", StringComparison.Ordinal))
                {
                    elem.End.Add(new Event(childSeq, SmilTimingEventType.End));
                    ret = true;

                    // An empty playlist gets a 0.01-second duration, so the Stop-mode parent ends
                    // almost at once.
                    if (plist.Count <= 0)
                        childSeq.Duration = (Duration)0.01;
                }
                else
                {
                    childSeq.RepeatCount = RepeatCount.Indefinite;
                }
                for (int i = 0; i < plist.Count; ++i)
                {
                    var item = plist[i];
                    // Neighbours wrap around: the first item's previous is the last item, and a
                    // single item is its own neighbour.
                    var prev_item = i - 1 > -1 ? plist[i - 1] : plist[plist.Count - 1];
                    var next_item = i + 1 < plist.Count ? plist[i + 1] : plist[0];
                    MediaObject mo = null;
                    switch (item.Type)
                    {
                        // Internal items produce media only for video-off and widget types. Any
                        // other internal type leaves mo null and adds nothing.
                        case PlayitemType.Internal:
                            if (((ZennoLix.Panda.Task.InternalPlayitem)item).InternalPlayitemType == InternalPlayitemType.VideOff)
                            {
                            // Element.VideoOff gives a new blank-screen object; its duration is
                            // set here.
                            mo = Element.VideoOff;
                                mo.Duration = Duration.Indefinite;
                            }
                            else if (((ZennoLix.Panda.Task.InternalPlayitem)item).InternalPlayitemType == InternalPlayitemType.Widget)
                            {
                                mo = new MediaObject();
                                // Widget duration follows the shared rule: NullDuration or a value
                                // of int.MaxValue or more gives Duration.None.
                                mo.Duration = (item.Duration != ZennoLix.Panda.Task.Playitem.NullDuration && item.Duration < int.MaxValue)
                                    ? (Duration)item.Duration : Duration.None;
                                mo.SystemComponent = "http://www.w3.org/1999/xhtml";
                                // The webpage widget is referenced by its "url" meta when
                                // WebpageUseRef is set. Any other widget points at
                                // "media/<TypeId>.wgt", with every meta passed as a parameter.
                                if (settings.WebpageUseRef && ((ZennoLix.Panda.Task.InternalPlayitem)item).TypeId == wp.Webpage.Id)
                                {
                                    mo.Type = "text/html";
                                    mo.Source = item.GetMetaValue("url");
                                }
                                else
                                {
                                    mo.Type = "application/widget";
                                    mo.Source = "media/" + ((ZennoLix.Panda.Task.InternalPlayitem)item).TypeId.ToString() + ".wgt";
                                    foreach (var p_qname in item.GetMetas())
                                    {
                                        mo.Add(new W3C.Smil.Parameter(p_qname.Key, p_qname.Value));
                                    }
                                }
                            }
                            break;
                        case PlayitemType.Video:
                            mo = new Video();
                            mo.Source = "media/" + ((VideoPlayitem)item).Content.FileName;
                            mo.Duration = (item.Duration != ZennoLix.Panda.Task.Playitem.NullDuration && item.Duration < int.MaxValue)
                                ? (Duration)item.Duration : Duration.None;
                            if (((VideoPlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Fill)
                            {
                                mo.Fit = FitType.Fill;
                            }
                            else if (((VideoPlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Meet)
                            {
                                mo.Fit = FitType.Meet;
                            }
                            else if (((VideoPlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Slice)
                            {
                                mo.Fit = FitType.Slice;
                            }
                            break;
                        case PlayitemType.VideoInput:
                            // Live input takes the item's duration and display mode like a video,
                            // but has no Source.
                            mo = Element.VideoInput;
                            mo.Duration = (item.Duration != ZennoLix.Panda.Task.Playitem.NullDuration && item.Duration < int.MaxValue)
                                ? (Duration)item.Duration : Duration.None;
                            if (((VideoInputPlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Fill)
                            {
                                mo.Fit = FitType.Fill;
                            }
                            else if (((VideoInputPlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Meet)
                            {
                                mo.Fit = FitType.Meet;
                            }
                            else if (((VideoInputPlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Slice)
                            {
                                mo.Fit = FitType.Slice;
                            }
                            break;
                        case PlayitemType.Image:
                            mo = new W3C.Smil.Image();
                            mo.Source = "media/" + ((ImagePlayitem)item).Content.FileName;
                            // Images without a usable duration show for 7 seconds.
                            mo.Duration = (Duration)((item.Duration != ZennoLix.Panda.Task.Playitem.NullDuration && item.Duration < int.MaxValue)
                                ? ((ImagePlayitem)item).Duration : 7);
                            if (((ImagePlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Fill)
                            {
                                mo.Fit = FitType.Fill;
                            }
                            else if (((ImagePlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Meet)
                            {
                                mo.Fit = FitType.Meet;
                            }
                            else if (((ImagePlayitem)item).DisplayMode == ZennoLix.Panda.Task.DisplayMode.Slice)
                            {
                                mo.Fit = FitType.Slice;
                            }

                            // Uses this image's own transition type on entry, but only when the
                            // previous item is an image. Push transitions have no SMIL mapping
                            // here. A single image is its own neighbour, so its transition applies
                            // on each repeat.
                            if (prev_item is ImagePlayitem)
                            {
                                switch (((ImagePlayitem)item).Transition.Type)
                                {
                                    case ZennoLix.Panda.Task.TransitionType.FadeIn:
                                        mo.TransitionInId = c_FadeinTransitionId;
                                        break;
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeLeftToRight:
                                        mo.TransitionInId = c_BarWipeLeftToRightTransitionId;
                                        break;
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeRightToLeft:
                                        mo.TransitionInId = c_BarWipeRightToLeftTransitionId;
                                        break;
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeTopToButtom:
                                        mo.TransitionInId = c_BarWipeTopToBottomTransitionId;
                                        break;
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeBottomToTop:
                                        mo.TransitionInId = c_BarWipeBottomToTopTransitionId;
                                        break;
                                }
                            }

                            // Keeps this image visible through the next image's entry transition.
                            // Without fill=transition, the next transition would have no previous
                            // image to blend from.
                            if (next_item is ImagePlayitem)
                            {
                                switch (((ImagePlayitem)next_item).Transition.Type)
                                {
                                    case ZennoLix.Panda.Task.TransitionType.FadeIn:
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeLeftToRight:
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeRightToLeft:
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeTopToButtom:
                                    case ZennoLix.Panda.Task.TransitionType.BarWipeBottomToTop:
                                        mo.Fill = FillType.Transition;
                                        break;
                                }
                            }
                            break;
                        case PlayitemType.Audio:
                            mo = new W3C.Smil.Audio();
                            mo.Source = "media/" + ((AudioPlayitem)item).Content.FileName;
                            mo.Duration = (item.Duration != ZennoLix.Panda.Task.Playitem.NullDuration && item.Duration < int.MaxValue)
                                ? (Duration)item.Duration : Duration.None;
                            break;
                        case PlayitemType.Unknown:
                            break;
                        case PlayitemType.Text:
                            break;
                    }
                    if (mo != null)
                    {
                        childSeq.Add(mo);
                        // Every media object is placed in its child's region through the id map
                        // built in ExportSMIL.
                        mo.Region = region_id_map[child.Region.UUID].ToString();
                        if (settings.NoCacheContent)
                        {
                            mo.Add(ZennoLix.Adapi.Smil.Parameter.CacheContorl(CacheControl.NoCache));
                        }

                        // Animated items hide overflow and start at 0,0. Then the animated
                        // coordinate is set to the start position and moved from FromPosition to
                        // ToPosition, beginning at StartTime. Freeze holds the final position
                        // after the animation ends.
                        var anim = item as IAnimation;
                        if (anim != null && anim.Animation.Attribute != AnimationAttribute.None)
                        {
                            mo.Fit = FitType.Hidden;
                            mo.Left = (Position)0;
                            mo.Top = (Position)0;
                            var animElm = new W3C.Smil.Animation();
                            mo.Add(animElm);
                            switch (anim.Animation.Attribute)
                            {
                                case AnimationAttribute.Top:
                                    animElm.AttributeName = W3C.Smil.Attribute.Top;
                                    mo.Top = (Position)anim.Animation.FromPosition;
                                    break;
                                case AnimationAttribute.Left:
                                    animElm.AttributeName = W3C.Smil.Attribute.Left;
                                    mo.Left = (Position)anim.Animation.FromPosition;
                                    break;
                            }
                            animElm.From = anim.Animation.FromPosition;
                            animElm.To = anim.Animation.ToPosition;
                            animElm.Begin.Add(anim.Animation.StartTime);
                            animElm.Duration = (Duration)anim.Animation.Duration;
                            animElm.Fill = FillType.Freeze;
                        }
                    }
                }
                    // Added after all items of a video-supporting region when PlayerRestartRegular
                    // is set. Its expression makes it depend on the isAbleToRestart flag that the
                    // restart timer sets.
                    if (child.Region.GetMetaValue("_videoSupport").Equals("yes", StringComparison.Ordinal) && settings.PlayerRestartRegular)
                    {
                    var restartElement = new W3C.Smil.MediaObject();
                    restartElement.Source = "adapi:x-restart-rm-1366";
                    restartElement.Expression = "isAbleToRestart=1";
                    childSeq.Add(restartElement);
                }
            }
        }

        /// <summary>
        /// Repeats a 2.5-second cycle forever. All lights are on for the first 2 seconds, and the
        /// last 0.5 seconds hold no element.
        /// </summary>
        private Seq _light_blink_seq()
        {
            // <Seq repeatCount="indefinite">
            var light_blink_seq = new Seq();
            light_blink_seq.RepeatCount = RepeatCount.Indefinite;

            // <Seq dur="2.5s">
            var blinkCycle = new Seq();
            light_blink_seq.Add(blinkCycle);
            blinkCycle.Duration = (Duration)2.5d;

            var lightControlAllOn = LightControl.AllOn;
            lightControlAllOn.Duration = (Duration)2d;
            blinkCycle.Add(lightControlAllOn);
 
            return light_blink_seq;
        }

        /// <summary>
        /// Every root layout produced here, including the 1920x1080 replacement, gets the id
        /// "display:0".
        /// </summary>
        private static RootLayout _size_to_rootlayout(Size size)
        {
            var root_layout = new RootLayout(size.Width, size.Height);
            root_layout.Id = "display:0";
            return root_layout;
        }

    }
}
