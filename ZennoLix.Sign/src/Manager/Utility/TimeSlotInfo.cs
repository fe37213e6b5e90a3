/*
 * Wraps a TimeSlotSetting and exposes its schedule as editable properties: name, mode, time-of-day
 * window, weekdays, month days, date range and trigger flag. The time window and the date range
 * are stored as small structs, so each of their setters rebuilds the whole struct from the current
 * values of its siblings. Getters return fixed defaults when no setting is held. Duplicate builds
 * a new slot with a new id and copies values across through these same properties.
 */
using System;

using Drawing = System.Drawing;
using System.Collections.Generic;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager.Utility
{
    public class TimeSlotInfo
    {
        /// <summary>
        /// Kept on this object only and not in the setting, so Duplicate must copy it separately.
        /// </summary>
        public bool IsScreenOff { get; set; }
        public Guid UUID
        {
            get
            {
                if (_setting == null) { return Guid.Empty; }
                return _setting.UUID;
            }
        }
        public bool IsDefault
        {
            get
            {
                if (_setting == null) { return false; }
                return _setting.IsDefault;
            }
        }
        public string Name
        {
            get
            {
                if (_setting == null) { return string.Empty; }
                return _setting.Name;
            }
            set
            {
                _setting.Name = value;
            }
        }
        public TimeSlotMode ScheduleType
        {
            get
            {
                if (_setting == null) { return TimeSlotMode.Weekly; }
                return _setting.Mode;
            }
            set
            {
                _setting.Mode = value;
            }
        }
        public bool AllTimes
        {
            get
            {
                if (_setting == null) { return false; }
                return _setting.ActTimes.AllTimes;
            }
            set
            {
                // Rebuilds the struct with the current BeginTime and EndTime, so toggling AllTimes
                // keeps the window.
                _setting.ActTimes = new struActTimes(value, BeginTime, EndTime);
            }
        }
        public TimeSpan BeginTime
        {
            get
            {
                if (_setting == null) { return new TimeSpan(0, 0, 0); }
                return _setting.ActTimes.BeginTime;
            }
            set
            {
                // For example, setting BeginTime to 08:00 while AllTimes is false and EndTime is
                // 18:00 writes new struActTimes(false, 08:00, 18:00).
                _setting.ActTimes = new struActTimes(AllTimes, value, EndTime);
            }
        }
        public TimeSpan EndTime
        {
            get
            {
                // With no setting the window defaults to the whole day: 00:00 to TimeSpan(24, 0,
                // 0), which is one full day.
                if (_setting == null) { return new TimeSpan(24, 0, 0); }
                return _setting.ActTimes.EndTime;
            }
            set
            {
                _setting.ActTimes = new struActTimes(AllTimes, BeginTime, value);
            }
        }
        public List<DayOfWeek> WorkWDay
        {
            get
            {
                if (_setting == null) { return new List<DayOfWeek>(); }
                // Returns the setting's own list, so adding to it changes the setting. The
                // fallback for a missing setting is a new list on every call, so changes to it are
                // lost.
                return _setting.DayOfWeek;
            }
            set
            {
                _setting.DayOfWeek = value;
            }
        }
        public List<int> WorkMDay
        {
            get
            {
                if (_setting == null) { return new List<int>(); }
                return _setting.DayOfMonth;
            }
            set
            {
                _setting.DayOfMonth = value;
            }
        }
        public DateTime BeginDate
        {
            get
            {
                if (_setting == null) { return DateTime.Today; }
                return _setting.ActDates.BeginDate;
            }
            set
            {
                // struActDates is rebuilt from the current EndDate, so setting BeginDate leaves
                // the end date as it was.
                _setting.ActDates = new struActDates(value, EndDate);
            }
        }
        public DateTime EndDate
        {
            get
            {
                if (_setting == null) { return DateTime.Today; }
                return _setting.ActDates.EndDate;
            }
            set
            {
                _setting.ActDates = new struActDates(BeginDate, value);
            }
        }
        public bool EnableTrigger
        {
            get
            {
                if (_setting == null) { return false; }
                return _setting.EnableTrigger;
            }
            // Only code in this assembly can change the trigger flag.
            internal set
            {
                _setting.EnableTrigger = value;
            }
        }
        public TimeSlotInfo(Guid id)
        {
            _setting = new TimeSlotSetting(id);
        }
        public TimeSlotInfo(TimeSlotSetting t)
        {
            // Works on t.Clone() rather than on t, so edits do not touch the caller's setting.
            _setting = t.Clone() as TimeSlotSetting;
        }

        public TimeSlotInfo Duplicate()
        {
            // The copy gets a new id, and the name is copied only when this slot is not the
            // default. IsDefault itself is not copied.
            var ret = new TimeSlotInfo(Guid.NewGuid());
            if (!this.IsDefault) { ret.Name = this.Name; }
            ret.IsScreenOff = this.IsScreenOff;
            ret.ScheduleType = this.ScheduleType;
            // Each time setter rebuilds struActTimes from the copy's current values, so once
            // AllTimes, BeginTime and EndTime are all assigned, the copy holds this slot's full
            // window.
            ret.AllTimes = this.AllTimes;
            ret.BeginTime = this.BeginTime;
            ret.EndTime = this.EndTime;
            // WorkWDay and WorkMDay hand the same list instances to the copy's setting, not new
            // lists.
            ret.WorkWDay = this.WorkWDay;
            ret.WorkMDay = this.WorkMDay;
            ret.BeginDate = this.BeginDate;
            ret.EndDate = this.EndDate;
            ret.EnableTrigger = this.EnableTrigger;
            return ret;
        }
        //Private
        private TimeSlotSetting _setting;

    }
    
}
