/*
 * Presents a TimeSlotInfo schedule entry to the UI. Localized labels for name, content type,
 * active time and active dates come from ManagerService.LangManager, and setters write through to
 * the wrapped slot. UpdateOcurrDateTime computes the next start, or the current moment if the slot
 * is active now, for weekly, monthly or specific-day schedules, and caches it with an expired
 * flag. CompareTo orders default slots first and the rest by that cached time, so
 * UpdateOcurrDateTime needs to run on every item with the same now before sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    public class WrapTimeSlotInfo : INotifyPropertyChanged, IComparable
    {
        #region Private Member
        private TimeSlotInfo _content;
        /// <summary>
        /// HasExtraInfo is a separate flag. Setting it neither creates nor clears ExtraInfo, and
        /// the two are not checked against each other here.
        /// </summary>
        private bool _useExtrainfo;
        private WrapTimeSlotInfo _extraInfo;
        private bool _isExpired;
        /// <summary>
        /// Cached results of UpdateOcurrDateTime. Until it runs, OccurDateTime stays at
        /// DateTime.MaxValue and IsExpired stays false.
        /// </summary>
        private DateTime _occurDateTime = DateTime.MaxValue;
        #endregion // Private Member

        #region Constructor
        public WrapTimeSlotInfo(TimeSlotInfo info)
        {
            this._content = info;
        }
        #endregion // Constructor

        #region Public Property
        public TimeSlotInfo Content
        {
            get { return this._content; }
        }
        public bool HasExtraInfo
        {
            get
            {
                return this._useExtrainfo;
            }
            set
            {
                if (this._useExtrainfo != value)
                {
                    this._useExtrainfo = value;
                    this.OnPropertyChanged("HasExtraInfo");
                }
            }
        }
        public WrapTimeSlotInfo ExtraInfo
        {
            get
            {
                return this._extraInfo;
            }
            set
            {
                // Raises the event on every assignment, even when the same reference is assigned
                // again.
                this._extraInfo = value;
                this.OnPropertyChanged("ExtraInfo");
            }
        }
        public bool IsDefault
        {
            get { return this._content.IsDefault; }
        }
        public bool IsScreenOff
        {
            get
            {
                return this._content.IsScreenOff;
            }
            set
            {
                // Announces only ContentTypeImagePath, although Name and ContentType also read
                // IsScreenOff; CultureChange re-raises those two.
                if (this._content.IsScreenOff != value)
                {
                    this._content.IsScreenOff = value;
                    this.OnPropertyChanged("ContentTypeImagePath");
                }
            }
        }
        public string Name
        {
            get
            {
                string name = this._content.Name;
                // Default slots never show their stored name. They show the localized
                // default-schedule header, or the screen-off header when the screen is off.
                if (this._content.IsDefault)
                {
                    if (!this._content.IsScreenOff)
                    {
                        name = ManagerService.LangManager.Text("Header.Schedule.Default", true);
                    }
                    else
                    {
                        name = ManagerService.LangManager.Text("Header.ScreenOff", true);
                    }
                }

                return name;
            }
            set
            {
                // Writes to a default slot are dropped without notice; the getter ignores its
                // stored name anyway.
                if (this._content.IsDefault)
                {
                    return;
                }
                
                this._content.Name = value;
            }
        }
        public string DisplayName
        {
            get
            {
                string name = this.Name;
                // Null or empty names fall back to the localized placeholder for an unnamed event.
                if (System.String.IsNullOrEmpty(name))
                {
                    name = ManagerService.LangManager.Text("Header.EmptyEventName", true);
                }

                return name;
            }
        }
        public string ContentType
        {
            get
            {
                string type = System.String.Empty;
                if (!this._content.IsScreenOff)
                {
                    type = ManagerService.LangManager.Text("Header.PresentationPlayback", true);
                }
                else
                {
                    type = ManagerService.LangManager.Text("Header.ScreenOff", true);
                }

                return type;
            }
        }
        public string ContentTypeImagePath
        {
            get
            {
                // Default takes priority over screen-off, so a default screen-off slot still shows
                // the default-schedule icon.
                if (this._content.IsDefault)
                {
                    return @"pack://application:,,,/AppData/images/icon_default_schedule.png";
                }
                else if (this._content.IsScreenOff)
                {
                    return @"pack://application:,,,/AppData/images/icon_screen_off.png";
                }
                else
                {
                    return @"pack://application:,,,/AppData/images/icon_calendar.png";
                }
            }
        }
        public string ActiveTime
        {
            get
            {
                string activeTime = System.String.Empty;
                if (this._content.AllTimes)
                {
                    activeTime = ManagerService.LangManager.Text("Header.Schedule.ActTime.AllDay", true);
                }
                else
                {
                    // Begin and end are TimeSpans formatted as two-digit hours and minutes; for
                    // example 9 h 5 min and 17 h 30 min give "09:05 - 17:30". The hh part is the
                    // hours component, so spans of a day or more lose their day part.
                    activeTime = String.Format("{0} - {1}",
                                                                   this._content.BeginTime.ToString(@"hh\:mm"),
                                                                   this._content.EndTime.ToString(@"hh\:mm"));
                }

                return activeTime;
            }
        }
        public string ActiveDate
        {
            get
            {
                string activeDate = System.String.Empty;
                // Any mode other than these three leaves the text empty.
                switch (this._content.ScheduleType)
                {
                    case TimeSlotMode.Weekly:
                        {
                            var workwday = this._content.WorkWDay;
                            List<int> days = new List<int>();
                            foreach (var d in workwday)
                            {
                                if (d != DayOfWeek.Sunday)
                                {
                                    // DayOfWeek numbers Sunday as 0, so subtracting Sunday leaves
                                    // Monday to Saturday as 1 to 6, and Sunday is moved to 7,
                                    // giving a Monday-first week. For example, Monday, Tuesday and
                                    // Sunday become 1, 2 and 7.
                                    days.Add((int)d - (int)DayOfWeek.Sunday);
                                }
                                else
                                {
                                    days.Add(7);
                                }
                            }
                            // The numbers are turned into a range string by
                            // ConvertToRangeExpansion. Each digit 1 to 7 in it is then replaced by
                            // its localized day name, starting with Monday, and the result fills
                            // {0} of the every-week template.
                            string strDay = days.ConvertToRangeExpansion();
                            if (strDay.Contains("1"))
                            {
                                strDay = strDay.Replace("1", ManagerService.LangManager.Text("Header.Mon", true));
                            }
                            if (strDay.Contains("2"))
                            {
                                strDay = strDay.Replace("2", ManagerService.LangManager.Text("Header.Tue", true));
                            }
                            if (strDay.Contains("3"))
                            {
                                strDay = strDay.Replace("3", ManagerService.LangManager.Text("Header.Wed", true));
                            }
                            if (strDay.Contains("4"))
                            {
                                strDay = strDay.Replace("4", ManagerService.LangManager.Text("Header.Thu", true));
                            }
                            if (strDay.Contains("5"))
                            {
                                strDay = strDay.Replace("5", ManagerService.LangManager.Text("Header.Fri", true));
                            }
                            if (strDay.Contains("6"))
                            {
                                strDay = strDay.Replace("6", ManagerService.LangManager.Text("Header.Sat", true));
                            }
                            if (strDay.Contains("7"))
                            {
                                strDay = strDay.Replace("7", ManagerService.LangManager.Text("Header.Sun", true));
                            }
                            activeDate = String.Format(ManagerService.LangManager.Text("Header.Schedule.ActDate.EveryWeek", true),
                                                                         strDay);
                        }
                        break;

                    case TimeSlotMode.Monthly:
                        {
                            // Month days go into the range string as given and are not localized.
                            string strDay = this._content.WorkMDay.ConvertToRangeExpansion();
                            activeDate = String.Format(ManagerService.LangManager.Text("Header.Schedule.ActDate.EveryMonth", true),
                                                                         strDay);
                        }
                        break;

                    case TimeSlotMode.SpecificDay:
                        {
                            // Dates use the invariant culture's "d" pattern (MM/dd/yyyy) whatever
                            // the UI language; only the From and To words are localized.
                            activeDate = String.Format("{0} {1} {2} {3}",
                                                                    ManagerService.LangManager.Text("Header.From", true),
                                                                    this._content.BeginDate.ToString(@"d", System.Globalization.CultureInfo.InvariantCulture),
                                                                    ManagerService.LangManager.Text("Header.To", true),
                                                                    this._content.EndDate.ToString(@"d", System.Globalization.CultureInfo.InvariantCulture));
                        }break;
                }

                return activeDate;
            }
        }
        public string EventType
        {
            get
            {
                string eventType = string.Empty;
                // Any mode other than the three listed yields an empty label.
                switch (this._content.ScheduleType)
                {
                    case TimeSlotMode.Weekly:
                        eventType = ManagerService.LangManager.Text("Header.Schedule.Type.Weekly", true); break;
                    case TimeSlotMode.Monthly:
                        eventType = ManagerService.LangManager.Text("Header.Schedule.Type.Monthly", true); break;
                    case TimeSlotMode.SpecificDay:
                        eventType = ManagerService.LangManager.Text("Header.Schedule.Type.SpecificDay", true); break;
                }

                return eventType;
            }
        }
        public DateTime OccurDateTime
        {
            get
            {
                return this._occurDateTime;
            }
        }
        public bool IsExpired
        {
            get
            {
                return this._isExpired;
            }
        }
        #endregion // Public Property

        #region Public Method
        /// <summary>
        /// now is both the reference for the search and the expiry threshold. Only results earlier
        /// than now count as expired, so neither an in-progress slot that returns now itself nor
        /// DateTime.MaxValue is expired.
        /// </summary>
        public void UpdateOcurrDateTime(DateTime now)
        {
            this._occurDateTime = this._getOcuurDateTime(now);
            this._isExpired = this._occurDateTime < now;
        }
        #endregion // Public Method

        #region Calculate Next Ocurr Time
        /// <summary>
        /// Returns now when the slot is active at that moment, the next start time when it lies
        /// ahead, and DateTime.MaxValue when no day is configured or none is found. For
        /// specific-day ranges it can return a time already past. AllTimes slots land on midnight
        /// of the found day rather than on a begin time.
        /// </summary>
        private DateTime _getOcuurDateTime(DateTime now)
        {
            var slot  = this.Content;
            switch (slot.ScheduleType)
            {
                // 循環週
                case TimeSlotMode.Weekly:
                    {
                        var sortDayOfWeeks = slot.WorkWDay;
                        if (sortDayOfWeeks.Count <= 0)
                        {
                            return DateTime.MaxValue;
                        }

                        // 最近的ㄧ天
                        DateTime dt = new DateTime(now.Year, now.Month, now.Day);
                        // Picks the first configured day on or after today, which relies on
                        // WorkWDay being in ascending DayOfWeek order (Sunday = 0 first). If no
                        // such day is left this week, it wraps to the first entry, which falls
                        // next week.
                        DayOfWeek nearestDayOfWeek = sortDayOfWeeks[0];
                        foreach (var d in sortDayOfWeeks)
                        {
                            if (d >= now.DayOfWeek)
                            {
                                nearestDayOfWeek = d;
                                break;
                            }
                        }

                        // 如果是今天
                        if (now.DayOfWeek == nearestDayOfWeek)
                        {
                            // 全天
                            if (slot.AllTimes)
                            {
                                return now;
                            }
                            // 未開始
                            else if (slot.BeginTime > now.TimeOfDay)
                            {
                                var today = new DateTime(now.Year, now.Month, now.Day);
                                dt = today.Add(slot.BeginTime);

                                return dt;
                            }
                            // 執行中
                            else if (slot.BeginTime <= now.TimeOfDay && slot.EndTime > now.TimeOfDay)
                            {
                                return now;
                            }
                            // 已結束 , 下一個設定日
                            else
                            {
                                // After today's window has ended, the search is repeated for a day
                                // strictly after today, again wrapping to the first entry.
                                DayOfWeek nextDayOfWeek = sortDayOfWeeks[0];
                                foreach (var d in sortDayOfWeeks)
                                {
                                    if (d > now.DayOfWeek)
                                    {
                                        nextDayOfWeek = d;
                                        break;
                                    }
                                }
                                // Yields 1 to 7 days ahead, never 0. For example, today Wednesday
                                // (3) and next Friday (5) give (5 - 3 + 6) % 7 + 1 = 2. If today
                                // is the only configured day, the wrap gives (3 - 3 + 6) % 7 + 1 =
                                // 7, the same weekday next week.
                                int nextDays = ((int)nextDayOfWeek - (int)dt.DayOfWeek + 6) % 7 + 1;
                                dt = dt.AddDays(nextDays);
                            }
                        }
                        else
                        {
                            // Yields 0 to 6 days ahead. For example, today Saturday (6) wrapping
                            // to Monday (1) gives (1 - 6 + 7) % 7 = 2.
                            int days = ((int)nearestDayOfWeek - (int)dt.DayOfWeek + 7) % 7;
                            dt = dt.AddDays(days);
                        }

                        // Reached from the ended-today branch and the other-day branch, where dt
                        // is midnight. Adding BeginTime gives the start time, while AllTimes keeps
                        // midnight.
                        if (!slot.AllTimes)
                        {
                            dt = dt.Add(slot.BeginTime);
                        }

                        return dt;
                    }
                case TimeSlotMode.Monthly:
                    {
                        var sortMonthDays = slot.WorkMDay;
                        if (sortMonthDays.Count <= 0)
                        {
                            return DateTime.MaxValue;
                        }

                        // Scans the current and the following month from day 1, in WorkMDay order
                        // (expected ascending). Days that do not exist in a month, such as 31 in a
                        // 30-day month, are skipped, and dates before today match neither branch
                        // below.
                        DateTime dt = new DateTime(now.Year, now.Month, 1);
                        const int checkRange = 2;
                        for (int i = 0; i < checkRange; i++)
                        {
                            foreach (var d in sortMonthDays)
                            {
                                if (d > DateTime.DaysInMonth(dt.Year, dt.Month))
                                {
                                    continue;
                                }

                                DateTime nearTime = new DateTime(dt.Year, dt.Month, d);

                                // Today
                                if (nearTime == now.Date)
                                {
                                    // 全天
                                    if (slot.AllTimes)
                                    {
                                        // The date equals today, so this is the same moment as
                                        // now.
                                        return nearTime.Add(now.TimeOfDay);
                                    }
                                    // 未開始
                                    else if (slot.BeginTime > now.TimeOfDay)
                                    {
                                        return nearTime.Add(slot.BeginTime);
                                    }
                                    // 執行中
                                    else if (slot.BeginTime <= now.TimeOfDay && slot.EndTime > now.TimeOfDay)
                                    {
                                        return nearTime.Add(now.TimeOfDay);
                                    }
                                    else
                                    {
                                        // Today's window has already ended, so later days in the
                                        // list are tried.
                                        continue;
                                    }
                                }
                                else if (nearTime > now.Date)
                                {
                                    if (!slot.AllTimes)
                                    {
                                        nearTime = nearTime.Add(slot.BeginTime);
                                    }

                                    return nearTime;
                                }
                            }

                            dt = dt.AddMonths(1);
                        }

                        // If nothing is found in the two months, MaxValue is the result. For
                        // example, with only day 31 configured, today being the 31st after its
                        // window, and a next month with fewer days.
                        break;
                    }
                case TimeSlotMode.SpecificDay:
                    {
                        // 是否是執行中
                        if (slot.EndDate >= now.Date && slot.BeginDate <= now.Date)
                        {
                            // 全天
                            if (slot.AllTimes)
                            {
                                return now;
                            }
                            else if (slot.EndDate > now.Date) // next day
                            {

                                return now;
                            }
                            // 未開始
                            else if (slot.BeginTime > now.TimeOfDay)
                            {
                                var nowDate = new DateTime(now.Year, now.Month, now.Day);
                                return nowDate.Add(slot.BeginTime);
                            }
                            // 執行中
                            else if (slot.BeginTime <= now.TimeOfDay && slot.EndTime > now.TimeOfDay)
                            {
                                return now;
                            }
                        }

                        // Reached before the range, after it, or on the last day once its window
                        // has ended. The range start (plus BeginTime) is returned; in the last two
                        // cases it lies before now, which marks the slot expired.
                        DateTime nextTime = slot.BeginDate;
                        if (!slot.AllTimes)
                        {
                            nextTime = nextTime.Add(slot.BeginTime);
                        }
                        return nextTime;
                    }
            }

            // Reached when the monthly search runs out of months, or for a mode outside the three
            // handled.
            return DateTime.MaxValue;
        }
        #endregion // Calculate Next Ocurr Time

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Implement INotifyPropertyChanged

        /// <summary>
        /// Raises change events for the labels built from localized text, so bindings read them
        /// again in the new language.
        /// </summary>
        public void CultureChange()
        {
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("DisplayName");
            this.OnPropertyChanged("ContentType");
            this.OnPropertyChanged("Mode");
            this.OnPropertyChanged("ActiveTime");
            this.OnPropertyChanged("ActiveDate");
            this.OnPropertyChanged("EventType");
            this.OnPropertyChanged("ExtraInfo");
        }

        #region Implement IComparable
        /// <summary>
        /// Arguments that are not a WrapTimeSlotInfo rank after this one. A default slot ranks
        /// before any other, and between two defaults the one showing content ranks before the
        /// screen-off one. Non-default slots go by cached OccurDateTime, earliest first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var info = obj as WrapTimeSlotInfo;
            if (info == null)
            {
                return -1;
            }

            if (this == info)
            {
                return 0;
            }

            if (!this.IsDefault && !info.IsDefault)
            {
                // Equal times fall back to ScheduleType in descending enum order.
                if (this.OccurDateTime != info.OccurDateTime)
                {
                    return this.OccurDateTime.CompareTo(info.OccurDateTime);
                }
                else
                {
                    // 較高優先權的Type列在前面 , 例如週期優先於單次
                    return -1 * this.Content.ScheduleType.CompareTo(info.Content.ScheduleType);
                }
            }
            else
            {
                // Two default slots with the same screen-off state compare as equal.
                if (this.IsDefault == info.IsDefault)
                {
                    if (this.IsScreenOff != info.IsScreenOff)
                    {
                        if (this.IsScreenOff)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (this.IsDefault)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
        }
        #endregion // Implement IComparable
    }
}
