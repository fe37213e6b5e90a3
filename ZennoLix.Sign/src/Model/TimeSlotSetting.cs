/*
 * Holds one schedule entry and reads and writes it as XML: a name, a default flag, a playback mode
 * with its weekday, month-day or date-range selection, a daily time window and a trigger switch.
 * Load reads child elements of the given node and accepts some missing tags only when version is
 * "1.0.0". Save writes the same element names under a root node, so a saved entry loads back when
 * the same culture is passed. Setters go through _assign_datamember_value or compare flag arrays,
 * so Notify(null) fires only on a real change. Clone copies every property through those setters
 * and keeps the UUID, and Duplicate then gives the copy a new UUID and drops Content.
 */
using ZennoLix.Sign.Utility;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace ZennoLix.Sign.Model
{
    public class TimeSlotSetting : Decorator, ICloneable
    {
        #region Clone
        /// <summary>
        /// Copies each property through its setter. DayOfWeek and DayOfMonth pass through their
        /// getters and setters, so the copy gets its own new flag arrays rather than sharing
        /// m_WDays or m_MDays.
        /// </summary>
        public object Clone()
        {
            return new TimeSlotSetting(UUID) { IsDefault = IsDefault, Name = Name, Mode = Mode, DayOfWeek = DayOfWeek, DayOfMonth = DayOfMonth, ActTimes = ActTimes, ActDates = ActDates, EnableTrigger = EnableTrigger, Content = Content };
        }
        #endregion


        #region private data members
        private bool _isDefault;
        private string _name = string.Empty;
        private TimeSlotMode _mode;
        /// <summary>
        /// One flag per weekday, indexed from Sunday at 0, so a new setting has all seven days
        /// selected.
        /// </summary>
        private bool[] m_WDays = Enumerable.Repeat(true, 7).ToArray();
        /// <summary>
        /// One flag per day of month, index 0 for day 1 through index 30 for day 31; none are set
        /// at first.
        /// </summary>
        private bool[] m_MDays = Enumerable.Repeat(false, 31).ToArray();
        /// <summary>
        /// AllTimes starts true, with a stored window running from zero to one hour.
        /// </summary>
        private struActTimes m_ActTimes = new struActTimes(true, new TimeSpan(0, 0, 0), new TimeSpan(1, 0, 0));
        /// <summary>
        /// Starts as the full DateTime range.
        /// </summary>
        private struActDates m_ActDates = new struActDates(DateTime.MinValue, DateTime.MaxValue);
        private bool _enableTrigger;
        #endregion


        #region constructors

        public TimeSlotSetting() : base() { }
        /// <summary>
        /// Keeps the given id; Clone uses this to carry the same UUID into the copy.
        /// </summary>
        public TimeSlotSetting(Guid id) { UUID = id; }
        #endregion


        #region method:Duplicate
        /// <summary>
        /// Returns a copy that differs only by a new random UUID and a null Content.
        /// </summary>
        public TimeSlotSetting Duplicate()
        {
            var result = (TimeSlotSetting)Clone();
            result.UUID = Guid.NewGuid();
            result.Content = null;
            return result;
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }
        #endregion


        #region method:Load
        /// <summary>
        /// Returns Fail at the first required tag that is missing or malformed. Properties assigned
        /// before that point keep their new values, so a failed load can leave the object partly
        /// changed.
        /// </summary>
        public override CommonResult Load(XmlNode root, CultureInfo culture, string version)
        {
            //isDefault
            XmlNode node = root.SelectSingleNode("isDefault");
            // Convert.ToBoolean accepts only True or False text in any letter case; other text
            // throws instead of returning Fail.
            if (null != node) IsDefault = Convert.ToBoolean(node.InnerText);
            else if (version == "1.0.0") IsDefault = true;
            else return CommonResult.Fail("Format error. No isDefault tag");

            //uuid
            XmlNode nodeUuid = null;
            nodeUuid = root.SelectSingleNode("id");
            // Version 1.0.0 data may lack the id, and UUID then keeps whatever value it had before
            // the call.
            if (null == nodeUuid)
            {
                if (version != "1.0.0") return CommonResult.Fail("Format error. No id tag");
            }
            else
            {
                try { UUID = new Guid(nodeUuid.InnerText); }
                catch (Exception ex) { return CommonResult.Fail("Format error. Parse uuid failed. Error = " + ex.ToString()); }
            }

            // timeslot name
            nodeUuid = root.SelectSingleNode("name");
            // The name comes from a name element, which is what Save writes, or else from a name
            // attribute on root.
            if (null == nodeUuid)
                Name = root.Attributes["name"].Value;
            else
                Name = nodeUuid.InnerText;


            // time setting
            XmlNode nodeTimeSetting = null;
            nodeTimeSetting = root.SelectSingleNode("timesetting");
            if (null == nodeTimeSetting) return CommonResult.Fail("Format error. No timesetting tag");

            // alltimes
            var enableAllTimes = new struActTimes();
            node = nodeTimeSetting.SelectSingleNode("alltimes");
            if (null != node) enableAllTimes.AllTimes = Convert.ToBoolean(node.InnerText);

            //begintime
            node = nodeTimeSetting.SelectSingleNode("begintime");
            // Save writes these times in the "c" format, such as 01:00:00 for one hour, which this
            // parse reads back.
            if (null != node) enableAllTimes.BeginTime = TimeSpan.Parse(node.InnerText, culture);

            //endtime
            node = nodeTimeSetting.SelectSingleNode("endtime");
            if (null != node) enableAllTimes.EndTime = TimeSpan.Parse(node.InnerText, culture);
            ActTimes = enableAllTimes;

            // playback mode
            node = nodeTimeSetting.SelectSingleNode("mode");
            TimeSlotMode tMode;
            if (null == node)
            {
                // Only version 1.0.0 may omit mode, and it then defaults to Weekly, so the days
                // tag below becomes required.
                if ("1.0.0" == version)
                {
                    Mode = TimeSlotMode.Weekly;
                }
                else return CommonResult.Fail("Format error. No mode tag");
            }
            else
            {
                // Enum.TryParse also accepts numeric text, so a number with no named member passes
                // here and falls to the default branch of the switch.
                if (!Enum.TryParse(node.InnerText, out tMode)) return CommonResult.Fail("Format error. Parse mode failed.");
                Mode = tMode;
            }

            // mode specfic settings
            switch (Mode)
            {
                // Only the selection for the current Mode is read, and the other selections keep
                // their earlier values. Save likewise writes only the current Mode's selection.
                case TimeSlotMode.Weekly:
                    node = nodeTimeSetting.SelectSingleNode("days");
                    if (null == node) return CommonResult.Fail("Format error. No days tag.");
                    var listDayOfWeek = new List<DayOfWeek>();
                    // Each item must be an exact, case-sensitive member name such as Monday.
                    // Numeric items such as 1 and empty items fail IsDefined, so an empty days tag
                    // returns Fail.
                    foreach (var item in node.InnerText.Split(new[] { ',' }))
                    {
                        if (!Enum.IsDefined(typeof(DayOfWeek), item)) return CommonResult.Fail("Format error. Parse days failed.");
                        listDayOfWeek.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), item));
                    }
                    // The setter turns the names into flags, so a day listed twice counts once.
                    DayOfWeek = listDayOfWeek;
                    break;
                case TimeSlotMode.Monthly:
                    node = nodeTimeSetting.SelectSingleNode("mdays");
                    if (null == node) return CommonResult.Fail("Format error. No mdays tag.");
                    var listDayOfMonth = new List<int>();
                    foreach (var item in node.InnerText.Split(','))
                    {
                        // Non-numeric or empty text returns Fail. Days above 31 pass
                        // this check, and the DayOfMonth setter later drops them.
                        int day;
                        if (!int.TryParse(item, out day) || day <= 0) return CommonResult.Fail("Format error. Parse mdays failed.");
                        listDayOfMonth.Add(day);
                    }
                    DayOfMonth = listDayOfMonth;
                    break;
                case TimeSlotMode.SpecificDay:
                    // Starts from a fresh struActDates, so a missing begindate or enddate is not
                    // taken from the current ActDates.
                    struActDates enableSpecDay = new struActDates();
                    node = nodeTimeSetting.SelectSingleNode("begindate");
                    // Save writes dates in the culture's short date pattern, so the same culture
                    // must be passed here for the text to parse.
                    if (null != node) enableSpecDay.BeginDate = Convert.ToDateTime(node.InnerText, culture);

                    node = nodeTimeSetting.SelectSingleNode("enddate");
                    if (null != node) enableSpecDay.EndDate = Convert.ToDateTime(node.InnerText, culture);

                    ActDates = enableSpecDay;
                    break;
                default:
                    break;
            }

            // Optional for every version; when the tag is absent, EnableTrigger keeps its current
            // value.
            node = nodeTimeSetting.SelectSingleNode("enabletrigger");
            if (null != node) EnableTrigger = Convert.ToBoolean(node.InnerText);

            return CommonResult.Success();
        }
        #endregion


        #region method:Save
        /// <summary>
        /// Appends isDefault, name and id directly under root. It then builds timesetting in full
        /// and attaches it as the last child. Load looks each element up by name, so their order
        /// does not matter to it.
        /// </summary>
        public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
        {
            XmlNode node = xmldoc.CreateElement("isDefault");
            node.InnerText = IsDefault.ToString();
            root.AppendChild(node);

            node = xmldoc.CreateElement("name");
            // CDATA keeps the name text as is even when it contains characters such as < or &, and
            // Load reads it back through InnerText.
            node.AppendChild(xmldoc.CreateCDataSection(Name));
            root.AppendChild(node);

            // save uuid
            node = xmldoc.CreateElement("id");
            node.InnerText = UUID.ToString();
            root.AppendChild(node);

            //TimeSlot Settings root
            XmlNode nodeTimeSetting = xmldoc.CreateElement("timesetting");

            //alltimes
            XmlNode nodeAllTimes = null;
            nodeAllTimes = xmldoc.CreateElement("alltimes");
            nodeAllTimes.InnerText = ActTimes.AllTimes.ToString();
            nodeTimeSetting.AppendChild(nodeAllTimes);

            //begintime
            XmlNode nodeBeginTime = null;
            nodeBeginTime = xmldoc.CreateElement("begintime");
            // The "c" format is culture-insensitive, so the culture argument does not change these
            // times.
            nodeBeginTime.InnerText = ActTimes.BeginTime.ToString("c", culture);
            nodeTimeSetting.AppendChild(nodeBeginTime);

            //EndTime
            XmlNode nodeEndTime = null;
            nodeEndTime = xmldoc.CreateElement("endtime");
            nodeEndTime.InnerText = ActTimes.EndTime.ToString("c", culture);
            nodeTimeSetting.AppendChild(nodeEndTime);

            //PlaybckMode
            XmlNode nodePlaybackMode = null;
            nodePlaybackMode = xmldoc.CreateElement("mode");
            // Written as the member name, such as Weekly, which Enum.TryParse in Load reads back.
            nodePlaybackMode.InnerText = Mode.ToString();
            nodeTimeSetting.AppendChild(nodePlaybackMode);
            switch (Mode)
            {
                case TimeSlotMode.Weekly:
                    nodePlaybackMode = xmldoc.CreateElement("days");
                    // Writes names in Sunday-first order, for example Monday,Friday, which is the
                    // form the IsDefined check in Load expects.
                    nodePlaybackMode.InnerText = string.Join<DayOfWeek>(",", DayOfWeek);
                    nodeTimeSetting.AppendChild(nodePlaybackMode);
                    break;
                case TimeSlotMode.Monthly:
                    nodePlaybackMode = xmldoc.CreateElement("mdays");
                    // Writes day numbers counted from 1, for example 1,15,31.
                    nodePlaybackMode.InnerText = string.Join<int>(",", DayOfMonth);
                    nodeTimeSetting.AppendChild(nodePlaybackMode);
                    break;
                case TimeSlotMode.SpecificDay:
                    //BeginDate
                    nodePlaybackMode = xmldoc.CreateElement("begindate");
                    // Uses the culture's short date pattern, which keeps only the date, so any
                    // time of day in ActDates is lost on a save and load.
                    nodePlaybackMode.InnerText = ActDates.BeginDate.ToString("d", culture);
                    nodeTimeSetting.AppendChild(nodePlaybackMode);

                    //EndDate
                    nodePlaybackMode = xmldoc.CreateElement("enddate");
                    nodePlaybackMode.InnerText = ActDates.EndDate.ToString("d", culture);
                    nodeTimeSetting.AppendChild(nodePlaybackMode);
                    break;
                default:
                    break;
            }

            nodePlaybackMode = xmldoc.CreateElement("enabletrigger");
            nodePlaybackMode.InnerText = EnableTrigger.ToString();
            nodeTimeSetting.AppendChild(nodePlaybackMode);

            root.AppendChild(nodeTimeSetting);
        }
        #endregion

        #region private method : _assign_datamember_value<T>
        /// <summary>
        /// 簡化屬性存取函式撰寫的樣本
        /// </summary>
        private void _assign_datamember_value<T>(ref T datamember, ref T newvalue)
        {
            // Assigns and calls Notify(null) only when Equals reports a difference, so setting the
            // same value again does not notify.
            if (false == datamember.Equals(newvalue))
            {
                datamember = newvalue;
                Notify(null);
            }
        }
        #endregion

        /// <summary>
        /// 用於計畫表內容之顯示名稱。
        /// </summary>
        public string Name { get { return _name; } set { _assign_datamember_value(ref _name, ref value); } }

        /// <summary>
        /// 所選的播放模式。
        /// </summary>
        public TimeSlotMode Mode { get { return _mode; } set { _assign_datamember_value(ref _mode, ref value); } }

        /// <summary>
        /// 用於指定播放的星期。此星期採用序號之方式，
        /// 即以週日為第0日、週一為第1日、...週六為第6日。
        /// </summary>
        public List<DayOfWeek> DayOfWeek
        {
            get
            {
                var days = new List<DayOfWeek>();
                // Maps index i to Sunday + i, so flags set at indexes 1 and 5 give Monday and
                // Friday.
                for (int i = 0; i < m_WDays.Length; ++i)
                    if (m_WDays[i]) days.Add(System.DayOfWeek.Sunday + i);
                return days;
            }
            set
            {
                var days = Enumerable.Repeat(false, m_WDays.Count()).ToArray();
                // Builds a new all-false array and sets one flag per listed day, so duplicates do
                // no harm and days left out are turned off.
                foreach (var item in value) days[(int)item - (int)System.DayOfWeek.Sunday] = true;
                // Replaces the array and notifies only when some flag differs in an
                // element-by-element comparison.
                if (false == days.SequenceEqual(m_WDays))
                {
                    m_WDays = days;
                    Notify(null);
                }
            }
        }

        /// <summary>
        /// 用於指定播放的某個月。此月份採自1開始。
        /// </summary>
        public List<int> DayOfMonth
        {
            get
            {
                var days = new List<int>();
                for (int i = 0; i < m_MDays.Length; ++i)
                    if (m_MDays[i]) days.Add(i + 1);
                return days;
            }
            set
            {
                var days = Enumerable.Repeat(false, m_MDays.Count()).ToArray();
                // Days above 31 are skipped rather than stored; for example, day 5 sets index 4.
                foreach (var item in value) if (item <= m_MDays.Count()) days[item - 1] = true;
                if (false == days.SequenceEqual(m_MDays))
                {
                    m_MDays = days;
                    Notify(null);
                }
            }
        }

        /// <summary>
        /// // 固定時間播放之起始時間設定。
        /// </summary>
        public struActTimes ActTimes { get { return m_ActTimes; } set { _assign_datamember_value(ref m_ActTimes, ref value); } }

        /// <summary>
        /// 用於指定播放的起訖日期設定。
        /// </summary>
        public struActDates ActDates { get { return m_ActDates; } set { _assign_datamember_value(ref m_ActDates, ref value); } }

        /// <summary>
        /// 是否啟動trigger (如嵌入式. 嵌入式的就不會有手動轉換指定plist的功能)
        /// </summary>
        public bool EnableTrigger { get { return _enableTrigger; } set { _assign_datamember_value(ref _enableTrigger, ref value); } }

        public static readonly string STR_DEFAULT = "Default";
        public static readonly string STR_DEFAULT_SCREENOFF = "DefaultScreenOff";
    }
}
