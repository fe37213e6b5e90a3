using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using System.Globalization;
using System.Text;
using W3C.Xml;


namespace W3C.Xml
{
	public class IdElement
	{
		/// <summary>
		/// A null id omits the attribute. Event assigns an id when another element refers to this
		/// one.
		/// </summary>
		[XmlAttribute("id")]
		public string Id { get; set; }
	}

}



namespace W3C.Smil
{
	/// <summary>
	/// Represents a single Duration with 'PrefixedTimeValueType' allowed characteristics.
	/// </summary>
	public struct Duration
	{
		#region private fields

		/// <summary>
		/// Total seconds value, based on the Duration types and the converted value set.
		/// </summary>
		private double m_TotalSeconds;
		/// <summary>
		/// The default (zero) type is None, so default(Duration) and an unset SmilElement.Duration
		/// write no dur attribute.
		/// </summary>
		private DurationType m_Type;
		#endregion

		#region public properties

		/// <summary>
		/// Gets a Duration that holds no value.
		/// </summary>
		public static Duration None
		{
			get
			{
				return c_None;
			}
		}

		/// <summary>
		/// Gets a Duration that is indefinite.
		/// </summary>
		public static Duration Indefinite
		{
			get
			{
				return c_Indefinite;
			}
		}
		#endregion

		#region public methods

		#region constructors


		/// <summary>
		/// Initializes a new instance of the <see cref="Duration"/> structure to the value
		/// indicated by <paramref name="dur"/>.
		/// </summary>
		/// <param name="dur">A <see cref="Double"/> specifying a double-precision floating-point number.</param>
		/// <remarks>
		/// Use this operator to convert a <see cref="Double"/> into a
		/// <see cref="Duration"/>.
		/// </remarks>
		public static implicit operator Duration(double dur)
		{
			// A negative value is not a clock value. The cast sends null through the string
			// conversion, which yields None, so no dur attribute is written instead of a negative
			// one.
			if (dur < 0)
			{
				return (string)null;
			}
			// The value is stored as seconds. ToString prints at most two decimals, so 1.5 gives
			// "1.5" and 2.0 gives "2".
			return new Duration()
			{
				m_Type = DurationType.ClockValue,
				m_TotalSeconds = dur
			};
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Duration"/> structure to the value
		/// indicated by <paramref name="dur"/>.
		/// </summary>
		/// <param name="dur">A <see cref="Int32"/> specifying a single 32-bit integer number.</param>
		/// <remarks>
		/// Use this operator to convert a <see cref="Int32"/> into a
		/// <see cref="Duration"/>.
		/// </remarks>
		public static implicit operator Duration(int dur)
		{
			// Same rule as the double conversion: a negative integer becomes None.
			if (dur < 0)
			{
				return (string)null;
			}
			return new Duration()
			{
				m_Type = DurationType.ClockValue,
				m_TotalSeconds = dur
			};
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Duration"/> structure to the value
		/// indicated by <paramref name="duration"/>.
		/// </summary>
		/// <param name="duration">A string reference to convert into this Duration.</param>
		/// <remarks>
		/// Use this operator to convert a <see cref="String"/> into a
		/// <see cref="Duration"/>.
		/// </remarks>
		public static implicit operator Duration(string duration)
		{
			// Null means no value and maps to None. The other conversions reuse this path for
			// invalid input.
			if (duration == null)
			{
				return c_None;
			}

			// The match is ordinal and case-sensitive. "Indefinite" is not recognised, falls
			// through to the integer parse, fails and ends as None.
			if (duration.Equals("indefinite", StringComparison.Ordinal))
			{
				return new Duration()
				{
					m_Type = DurationType.Indefinite,
					m_TotalSeconds = 0
				};
			}

			int localValue;

			// Only whole numbers are accepted. Text with a unit or fraction, such as "5s" or
			// "1.5", fails here and ends as None.
			if (Int32.TryParse(duration, out localValue) == true)
			{
				return new Duration()
				{
					m_Type = DurationType.ClockValue,
					m_TotalSeconds = localValue
				};
			}

			// Unparseable text yields None instead of throwing, so the attribute disappears
			// without notice.
			return (string)null;
		}

		/// <summary>
		/// Used only for the static None and Indefinite values, whose seconds are never written.
		/// </summary>
		private Duration(DurationType type)
		{
			m_Type = type;
			m_TotalSeconds = 0;
		}

		#endregion

		/// <summary>
		/// Returns the value of this instance in attribute notation.
		/// </summary>
		/// <returns>A <see cref="String"/> for use in an attribute, or null if no value is set.</returns>
		public override string ToString()
		{
			// A null result makes XmlSerializer omit the attribute.
			switch (m_Type)
			{
				case DurationType.ClockValue:
					// The invariant culture keeps the decimal separator a dot on any server
					// locale. "0.##" rounds to two places, so 1.257 gives "1.26".
					return m_TotalSeconds.ToString("0.##", CultureInfo.InvariantCulture);
				case DurationType.Indefinite:
					return "indefinite";
				default:
				case DurationType.None:
					return null;

			}
		}
		#endregion


		#region enumerations

		/// <summary>
		/// Represents the Duration data types available for SMIL.
		/// </summary>
		private enum DurationType : short
		{
			/// <summary>
			/// Type is None.
			/// </summary>
			None,

			/// <summary>
			/// Type is a Smil Clock Value Type.
			/// </summary>
			ClockValue,

			/// <summary>
			/// Type is Indefinite.
			/// </summary>
			Indefinite
		}

		#endregion

		/// <summary>
		/// Static initialisers run before the None and Indefinite getters are first used, so their
		/// place at the end of the struct does not matter.
		/// </summary>
		private static Duration c_None = new Duration(DurationType.None);
		private static Duration c_Indefinite = new Duration(DurationType.Indefinite);
	}

	/// <summary>
	/// Represents a single RepeatCount with 'NonNegativeRealValueType' allowed characteristics.
	/// </summary>
	public struct RepeatCount
	{
		#region private fields
		private double m_Count;
		/// <summary>
		/// The default type is None, so an unset RepeatCount writes no repeatCount attribute.
		/// </summary>
		private RepeatCountType m_Type;
		#endregion

		#region public properties

		/// <summary>
		/// Gets a RepeatCount that is indefinite.
		/// </summary>
		public static RepeatCount Indefinite
		{
			get
			{
				return c_Indefinite;
			}
		}
		#endregion

		#region public methods

		#region constructors


		/// <summary>
		/// Initializes a new instance of the <see cref="RepeatCount"/> structure to the value
		/// indicated by <paramref name="count"/>.
		/// </summary>
		/// <param name="count">A <see cref="Double"/> specifying a double-precision floating-point number.</param>
		/// <remarks>
		/// Use this operator to convert a <see cref="Double"/> into a
		/// <see cref="RepeatCount"/>.
		/// </remarks>
		public static implicit operator RepeatCount(double count)
		{
			// A negative count collapses to None through the string conversion.
			if (count < 0)
			{
				return (string)null;
			}
			return new RepeatCount()
			{
				m_Type = RepeatCountType.Numeric,
				m_Count = count
			};
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RepeatCount"/> structure to the value
		/// indicated by <paramref name="count"/>.
		/// </summary>
		/// <param name="count">A string reference to convert into this RepeatCount.</param>
		/// <remarks>
		/// Use this operator to convert a <see cref="String"/> into a
		/// <see cref="RepeatCount"/>.
		/// </remarks>
		public static implicit operator RepeatCount(string count)
		{
			if (count == null)
			{
				// There is no static None for RepeatCount; the default value serves as one.
				return new RepeatCount();
			}

			if (count.Equals("indefinite", StringComparison.Ordinal))
			{
				return new RepeatCount()
				{
					m_Type = RepeatCountType.Indefinite,
					m_Count = 0
				};
			}

			int localValue;

			// Only integers parse here, so "2.5" ends as None even though the double conversion
			// accepts 2.5.
			if (Int32.TryParse(count, out localValue) == true)
			{
				return new RepeatCount()
				{
					m_Type = RepeatCountType.Numeric,
					m_Count = localValue
				};
			}

			return (string)null;
		}

		private RepeatCount(RepeatCountType type)
		{
			m_Type = type;
			m_Count = 0;
		}

		#endregion

		/// <summary>
		/// Returns the value of this instance in attribute notation.
		/// </summary>
		/// <returns>A <see cref="String"/> for use in an attribute, or null if no value is set.</returns>
		public override string ToString()
		{
			switch (m_Type)
			{
				case RepeatCountType.Numeric:
					return m_Count.ToString("0.##", CultureInfo.InvariantCulture);
				case RepeatCountType.Indefinite:
					return "indefinite";
				default:
				case RepeatCountType.None:
					return null;

			}
		}
		#endregion


		#region enumerations

		/// <summary>
		/// Represents the RepeatCount data types available for SMIL.
		/// </summary>
		private enum RepeatCountType : int
		{
			/// <summary>
			/// Type is None.
			/// </summary>
			None,


			/// <summary>
			/// Type is a Float.
			/// </summary>
			Numeric,

			/// <summary>
			/// Type is Indefinite.
			/// </summary>
			Indefinite
		}

		#endregion

		private static RepeatCount c_Indefinite = new RepeatCount(RepeatCountType.Indefinite);
	}



    /// <summary>
    /// Renders a wallclock begin or end value with an optional repetition and period, e.g.
    /// "wallclock(R3/yyyy-MM-ddT08:30:00/P1DT2H)".
    /// </summary>
    public class Wallclock : SmilTimingItem
    {

        public Wallclock(int repeat, 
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
            this.m_Repeat = repeat;
            this.m_Start = start;
            this.m_StartWeekday = start_weekday;
            this.m_PeriodYear = period_year;
            this.m_PeriodMonth = period_month;
            this.m_PeriodWeek = period_week;
            this.m_PeriodDay = period_day;
            this.m_PeriodHour = period_hour;
            this.m_PeriodMinute = period_minute;
            this.m_PeriodSecond = period_second;
        }

        #region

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





        #endregion

        #region public methods

        /// <summary>
        /// Gets the code defined for this timing item.
        /// </summary>
        /// <returns>A <see cref="String"/> for use in an attribute.</returns>
        public override string ToString()
        {
            #region setup

            // Any non-zero period component switches on the repetition form. With all seven at
            // zero, only the single instant is written.
            int hasPeriod = ((m_PeriodYear == 0) && (m_PeriodMonth == 0) && (m_PeriodWeek == 0) && (m_PeriodDay == 0) && (m_PeriodHour == 0) && (m_PeriodMinute == 0) && (m_PeriodSecond == 0)) ? 0 : 1;

            StringBuilder wallclock_value = new StringBuilder();
            wallclock_value.Append("wallclock(");

            //
            // if period - write repetition schema
            //
            if (hasPeriod != 0)
            {
                // A bare "R/" is the ISO 8601 form for unbounded repetition, which is what a zero
                // or negative m_Repeat produces.
                wallclock_value.Append("R");
                if (this.m_Repeat > 0)
                {
                    wallclock_value.Append(this.m_Repeat.ToString(CultureInfo.InvariantCulture));
                }
                wallclock_value.Append("/");
            }
        



            
            #endregion

            #region wallclock value

            wallclock_value.Append(m_Start.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo));

            // The sign gives the direction and the magnitude gives the weekday number, so 3 gives
            // "+w3" and -2 gives "-w2".
            if (m_StartWeekday != 0)
            {
                wallclock_value.Append(m_StartWeekday > 0 ? "+" : "-");
                wallclock_value.Append("w" + Math.Abs(m_StartWeekday).ToString(CultureInfo.InvariantCulture));
            }

            wallclock_value.Append("T");
            // "T" in the invariant culture is "HH:mm:ss". No zone designator is written, whatever
            // m_Start.Kind is.
            wallclock_value.Append(m_Start.ToString("T", DateTimeFormatInfo.InvariantInfo));

            #endregion

            #region time schema

            if (hasPeriod != 0)
            {
                wallclock_value.Append("/");
                
                wallclock_value.Append("P");
                // Zero components are skipped, so a period of 1 day and 2 hours gives "P1DT2H".
                if (m_PeriodYear > 0)
                {
                    wallclock_value.Append(m_PeriodYear.ToString(CultureInfo.InvariantCulture) + "Y");
                }
                if (m_PeriodMonth > 0)
                {
                    wallclock_value.Append(m_PeriodMonth.ToString(CultureInfo.InvariantCulture) + "M");
                }
                if (m_PeriodWeek > 0)
                {
                    wallclock_value.Append(m_PeriodWeek.ToString(CultureInfo.InvariantCulture) + "W");
                }
                if (m_PeriodDay > 0)
                {
                    wallclock_value.Append(m_PeriodDay.ToString(CultureInfo.InvariantCulture) + "D");
                }

                // The "T" separator is written only when a time component exists. This keeps "M"
                // meaning months before it and minutes after it.
                if ((m_PeriodHour > 0) || (m_PeriodMinute > 0) || (m_PeriodSecond > 0))
                {
                    wallclock_value.Append("T");
                    if (m_PeriodHour > 0)
                    {
                        wallclock_value.Append(m_PeriodHour.ToString(CultureInfo.InvariantCulture) + "H");
                    }
                    if (m_PeriodMinute > 0)
                    {
                        wallclock_value.Append(m_PeriodMinute.ToString(CultureInfo.InvariantCulture) + "M");
                    }
                    if (m_PeriodSecond > 0)
                    {
                        wallclock_value.Append(m_PeriodSecond.ToString(CultureInfo.InvariantCulture) + "S");
                    }
                }
            }
            #endregion


            wallclock_value.Append(")");


            return wallclock_value.ToString();

        }

        #endregion
    }

	/// <summary>
	/// Refers to the begin or end event of another element through that element's id.
	/// </summary>
	public class Event : SmilTimingItem
	{
		#region private fields

		private string m_TargetId;
		private SmilTimingEventType m_Event;

		#endregion

		#region public methods

		/// <summary>
		/// Initializes an <see cref="Event"/> object.
		/// </summary>
		/// <param name="elem">The <see cref="T:SmilElement"/> that is the target of the event.</param>
		/// <param name="e">The type of event to react to.</param>
		public Event(SmilElement elem, SmilTimingEventType e)
		{
			// A target without an id is given a generated unique id that starts with a letter.
			// This writes to the element itself, so its own id attribute and this reference agree
			// as long as the element is serialized afterwards. A null elem throws here.
			if (elem.Id == null)
			{
				elem.Id = "id" + Guid.NewGuid().ToString("N");
			}
			// The id is copied now, so changing elem.Id later does not change this reference.
			m_TargetId = elem.Id;
			m_Event = e;
		}

		/// <summary>
		/// Gets the code defined for this timing item.
		/// </summary>
		/// <returns>A <see cref="String"/> for use in an attribute.</returns>
		public override string ToString()
		{
			if (m_TargetId == null)
			{
				return null;
			} 
			// An id of "intro" gives "intro.beginEvent". Event types other than Begin and End
			// produce null.
			if (m_Event == SmilTimingEventType.Begin)
			{
				return m_TargetId + ".beginEvent";
			}
			else if (m_Event == SmilTimingEventType.End)
			{
				return m_TargetId + ".endEvent";
			}
			return null;
		}

		#endregion
	}

	/// <summary>
	/// Whole seconds relative to the sync base. A negative value is written with a leading minus.
	/// </summary>
	public class Offset : SmilTimingItem
	{
		#region private fields

		private int m_Value;
		#endregion

		#region public methods

		/// <summary>
		/// Initializes an <see cref="Offset"/> object.
		/// </summary>
		/// <param name="value">The value of the offset.</param>
		public Offset(int value)
		{
			m_Value = value;
		}
		/// <summary>
		/// Gets the code defined for this timing item.
		/// </summary>
		/// <returns>A <see cref="String"/> for use in an attribute.</returns>
		public override string ToString()
		{
			return m_Value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion
	}


	public class Accesskey : SmilTimingItem
    {
		#region private fields
		private string m_Key;
		#endregion

		#region public methods
		/// <summary>
		/// Initializes an <see cref="Accesskey"/> object.
		/// </summary>
		/// <param name="key">The <see cref="String"/> that is the accesskey character.</param>
		public Accesskey(string key)
		{
			m_Key = key;
		}

		/// <summary>
		/// Gets the code defined for this timing item.
		/// </summary>
		/// <returns>A <see cref="String"/> for use in an attribute.</returns>
		public override string ToString()
		{
			// The key is inserted as given, so "a" gives "accesskey(a)".
			return "accesskey(" + m_Key + ")";
		}

		#endregion
	}

	/// <summary>
	/// Represents a single item of a timing attribute value.
	/// </summary>
	public class SmilTimingItem
	{
	}

	/// <summary>
	/// Represents a list of timing items for a begin or end attribute.
	/// </summary>
	public class SmilTiming
	{
		#region private fields

		/// <summary>
		/// Items appear in the attribute in the order they were added.
		/// </summary>
		private List<SmilTimingItem> m_Items = new List<SmilTimingItem>();

		#endregion

		#region public methods

		/// <summary>
		/// Adds a timing item to the list.
		/// </summary>
		/// <param name="item">A Item (currently this may be an Event or an Offset).</param>
		public void Add(SmilTimingItem item) {
			m_Items.Add(item);
		}
		/// <summary>
		/// Adds an offset relative to the sync-base point.
		/// </summary>
		/// <param name="offset">an int of offset.</param>
		public void Add(int offset)
		{
			m_Items.Add(new Offset(offset));
		}

		/// <summary>
		/// Gets a string representing the value in attribute notation.
		/// </summary>
		/// <returns>A <see cref="string"/> representing the value.</returns>
		public override string ToString()
		{
			// Each item is prefixed with ';' and the leading one is trimmed afterwards. For
			// example, Offset 5 followed by an Event on "intro" gives "5;intro.beginEvent".
			string result = string.Empty;
			foreach (SmilTimingItem item in m_Items)
			{
				result += ";" + item.ToString();
			}
			result = result.TrimStart(new char[] { ';' });
			if (result.Length > 0)
			{
				return result;
			}
			// An empty list returns null, so the begin or end attribute is omitted.
			return null;
		}

		#endregion
	}

	/// <summary>
	/// Represents a Seq element in the SMIL language.
	/// </summary>
	public class Seq : SmilElement
	{
	}

	/// <summary>
	/// Represents a Par element in the SMIL language.
	/// </summary>
	public class Par : SmilElement
	{
	}

	/// <summary>
	/// Represents an Excl element in the SMIL language.
	/// </summary>
	public class Excl : SmilElement
	{
	}


	public class PriorityClass : SmilElement
	{
		#region public properties

		/// <summary>
		/// Gets or sets the higher priority action to take.
		/// </summary>
		[XmlIgnore]
		public PriorityClassHigherAction Higher { get; set; }

		/// <summary>
		/// Gets or sets the lower priority action to take.
		/// </summary>
		[XmlIgnore]
		public PriorityClassLowerAction Lower { get; set; }

		/// <summary>
		/// Gets or sets the same priority action to take.
		/// </summary>
		[XmlIgnore]
		public PriorityClassPeersAction Peers { get; set; }

		/// <summary>
		/// The setter is empty because XmlSerializer serializes only properties with both a public
		/// get and set. Any value read back is discarded, so Higher keeps its default after
		/// deserialization. The same holds for every XmlNullableAttribute property.
		/// </summary>
		[XmlAttribute("higher")]
		public string XmlNullableAttributeHigher
		{
			get
			{
				switch (Higher)
				{
						// Pause writes no attribute, which leaves the SMIL default of pause.
						case PriorityClassHigherAction.Pause:
						return null;
						case PriorityClassHigherAction.Stop:
						return "stop";
				}
				return null;
			}
			set
			{
			}
		}
			
		[XmlAttribute("lower")]
		public string XmlNullableAttributeLower
		{
			get
			{
				switch (Lower)
				{
						// Defer writes no attribute, which leaves the SMIL default of defer.
						case PriorityClassLowerAction.Defer:
						return null;
						case PriorityClassLowerAction.Never:
						return "never";
				}
				return null;
			}
			set
			{
			}
		}
			
		[XmlAttribute("peers")]
		public string XmlNullableAttributePeers
		{
			get
			{
				switch (Peers)
				{
						case PriorityClassPeersAction.Defer:
						return "defer";
						case PriorityClassPeersAction.Never:
						return "never";
						case PriorityClassPeersAction.Pause:
						return "pause";
						// Stop writes no attribute, which leaves the SMIL default of stop.
						case PriorityClassPeersAction.Stop:
						return null;
				}
				return null;
			}
			set
			{
			}
		}

		#endregion
	}

	/// <summary>
	/// Represents the common MediaObject element in the SMIL language.
	/// </summary>
	public class MediaObject : SmilElement
	{
		#region public properties
		
		/// <summary>
		/// Gets or sets the URL for this media object.
		/// </summary>
		[XmlAttribute("src")]
		public string Source { get; set; }

		/// <summary>
		/// Gets or sets a hint as to the type for this MediaObject.
		/// </summary>
		[XmlAttribute("type")]
		public string Type { get; set; }

		/// <summary>
		/// Gets or sets a reference to a Layout Region.
		/// </summary>
		[XmlAttribute("region")]
		public string Region { get; set; }

		/// <summary>
		/// Gets or sets an enumeration representing the fit of this MediaObject.
		/// </summary>
		[XmlIgnore]
		public FitType Fit { get; set; }

		/// <summary>
		/// Hidden writes no attribute, since hidden is the SMIL default fit.
		/// </summary>
		[XmlAttribute("fit")]
		public string XmlNullableAttributeFit
		{
			get
			{
				switch (Fit)
				{
						case FitType.Fill:
						return "fill";
						case FitType.Meet:
						return "meet";
						case FitType.MeetBest:
						return "meetBest";
						case FitType.Slice:
						return "slice";
						case FitType.Hidden:
						return null;
				}
				return null;
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets or sets a TransitionInId pointing to a Transition for this MediaObject.
		/// </summary>
		[XmlAttribute("transIn")]
		public string TransitionInId { get; set; }
				

		/// <summary>
		/// Gets or sets the left Position of this MediaObject.
		/// </summary>
		[XmlIgnore]
		public Position Left { get; set; }

		/// <summary>
		/// Gets or sets the top Position of this MediaObject.
		/// </summary>
		[XmlIgnore]
		public Position Top { get; set; }

		[XmlAttribute("left")]
		public string XmlNullableAttributeLeft
		{
			get
			{
				// Position.ToString supplies the attribute text; a null result omits the
				// attribute.
				return Left.ToString();
			}
			set
			{
			}
		}
			
		[XmlAttribute("top")]
		public string XmlNullableAttributeTop
		{
			get
			{
				return Top.ToString();
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets or sets the background color of this MediaObject.
		/// </summary>
		[XmlIgnore]
		public Color BackgroundColor { get; set; }

		[XmlAttribute("backgroundColor")]
		public string XmlNullableAttributeBackgroundColor
		{
			get
			{
				// When no color is set, no attribute is written.
				if (BackgroundColor != null)
				{
					return BackgroundColor.ToString();
				}
				return null;
			}
			set
			{
			}
		}

		#endregion
	}

	/// <summary>
	/// Represents a Video element in the SMIL language.
	/// </summary>
	public class Video : MediaObject
	{
	}

	/// <summary>
	/// Represents an Audio element in the SMIL language.
	/// </summary>
	public class Audio : MediaObject
	{
	}

	/// <summary>
	/// Represents an Image element in the SMIL language.
	/// </summary>
	public class Image : MediaObject
	{
	}
	
	/// <summary>
	/// Inherits the media attributes, so src names the content to fetch ahead. It is serialized as
	/// "prefetch".
	/// </summary>
	public class Prefetch : MediaObject
	{
	}

	/// <summary>
	/// Represents an Animation element in the SMIL language.
	/// </summary>
	public class Animation : SmilElement
	{
		#region public properties
		/// <summary>
		/// Gets or sets the attribute that is animated.
		/// </summary>
		[XmlAttribute("attributeName")]
		public Attribute AttributeName { get; set; }

		/// <summary>
		/// Gets or sets the from value of the animation.
		/// </summary>
		[XmlAttribute("from")]
		public int From { get; set; }

		/// <summary>
		/// Gets or sets the to value of the animation.
		/// </summary>
		[XmlAttribute("to")]
		public int To { get; set; }
		#endregion
	}
		

	/// <summary>
	/// Represents basic elements found in the SMIL language.
	/// </summary>
    public class SmilElement : SmilBody
	{
		#region public properties

		/// <summary>
		/// Gets or sets the Duration for this element.
		/// </summary>
		[XmlIgnore]
		public Duration Duration { get; set; }

		[XmlAttribute("dur")]
		public string XmlNullableAttributeDuration
		{
			get
			{
				return this.Duration.ToString();
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets or sets the Repeatcount for this element.
		/// </summary>
		[XmlIgnore]
		public RepeatCount RepeatCount { get; set; }

		[XmlAttribute("repeatCount")]
		public string XmlNullableAttributeRepeatCount
		{
			get
			{
				return this.RepeatCount.ToString();
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets the SmilTiming for this element's begin attribute.
		/// </summary>
		[XmlIgnore]
		public SmilTiming Begin
		{
			// Never null, because m_Begin is created with the element and never replaced. Callers
			// add items to the returned timing in place.
			get { return m_Begin; }
		}
			
		/// <summary>
		/// Gets the SmilTiming for this element's end attribute.
		/// </summary>
		[XmlIgnore]
		public SmilTiming End
		{
			get { return m_End; }
		}

		[XmlAttribute("begin")]
        public string XmlNullableAttributeBegin
        {
            get
            {
                // An empty timing yields null from SmilTiming.ToString, which drops the attribute.
                if (m_Begin != null)
                {
                    return m_Begin.ToString();
                }
                return null;
            }
            set
            {
            }
        }
		[XmlAttribute("end")]
        public string XmlNullableAttributeEnd
        {
            get
            {
                if (m_End != null)
                {
                    return m_End.ToString();
                }
                return null;
            }
            set
            {
            }

        }
			

		/// <summary>
		/// Gets or sets an enumeration describing what to do when the element's end.
		/// </summary>
		[XmlIgnore]
		public FillType Fill { get; set; }

		[XmlAttribute("fill")]
		public string XmlNullableAttributeFill
		{
			get
			{
				switch (Fill)
				{
						
						// Auto and Hold both write no fill attribute.
						case FillType.Auto:
						return null;
						case FillType.Remove:
						return "remove";
						case FillType.Freeze:
						return "freeze";
						case FillType.Hold:
						return null;
						case FillType.Transition:
						return "transition";
				}
				return null;
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets or sets an enumeration describing what to do when the element restarts.
		/// </summary>
		[XmlIgnore]
		public RestartType Restart { get; set; }

		[XmlAttribute("restart")]
		public string XmlNullableAttributeRestart
		{
			get
			{
				switch (Restart)
				{
						case RestartType.Always:
						return "always";
						case RestartType.WhenNotActive:
						return "whenNotActive";
						case RestartType.Never:
						return "never";
						// Default writes no restart attribute.
						case RestartType.Default:
						return null;
				}
				return null;
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets or sets an Expression that evaluates to true.
		/// </summary>
		[XmlAttribute("expr")]
		public string Expression { get; set; }

		#endregion

		#region private fields
		private SmilTiming m_Begin = new SmilTiming();
		private SmilTiming m_End = new SmilTiming();
		#endregion

	}

	/// <summary>
	/// Represents the Body of a SMIL document.
	/// </summary>
    public class SmilBody : IdElement
	{
		/// <summary>
		/// A public field, which XmlSerializer writes as an attribute only when it is non-null.
		/// </summary>
		[XmlAttribute("systemComponent")]
		public string SystemComponent;

		#region public properties

		/// <summary>
		/// Returns an array containing all elements in this body section.
		/// </summary>
		[XmlElement("seq", typeof(Seq))]
		[XmlElement("par", typeof(Par))]
		[XmlElement("excl", typeof(Excl))]
		[XmlElement("priorityClass", typeof(PriorityClass))]
		[XmlElement("ref", typeof(MediaObject))]
		[XmlElement("video", typeof(Video))]
		[XmlElement("img", typeof(Image))]
		[XmlElement("audio", typeof(Audio))]
		[XmlElement("animate", typeof(Animation))]
		[XmlElement("param", typeof(Parameter))]
		[XmlElement("setvalue", typeof(Setvalue))]
		[XmlElement("prefetch", typeof(Prefetch))]
		public SmilElement[] Items
		{
			// Each element is written under the name matching its exact runtime type, so a Video
			// becomes "video" and a base MediaObject becomes "ref". A SmilElement subclass not
			// listed above makes XmlSerializer throw InvalidOperationException.
			get
			{
				// Returns a copy, so changing the array does not change this element; use Add
				// instead.
				return m_Elements.ToArray();
			}
			set
			{
				// XmlSerializer assigns the whole array here when reading. A null value throws
				// ArgumentNullException from the List constructor.
				m_Elements = new List<SmilElement>(value);
			}
		}
		#endregion

		#region public methods

		/// <summary>
		/// Adds an element to the element collection.
		/// </summary>
		/// <param name="item">The SmilElement to add to this body element.</param>
		public void Add(SmilElement item)
		{
			m_Elements.Add(item);
		}

		#endregion

		#region private fields
		private List<SmilElement> m_Elements = new List<SmilElement>();
		#endregion
	}

	/// <summary>
	/// Represents a Meta element within the SMIL Document.
	/// </summary>
	public class Metadata
	{
		/// <summary>
		/// Gets or sets the ID for this Meta element.
		/// </summary>
		[XmlAttribute("id")]
		public string Id { get; set; }
	}

	/// <summary>
	/// Represents a State element within the SMIL Document's Header.
	/// </summary>
	public class State
	{
		/// <summary>
		/// Gets the array of Datas in this State element.
		/// </summary>
		[XmlElement("data")]
		public Data[] Data
		{
			get
			{
				// Returns a copy, so use Add to change the contents.
				return m_datas.ToArray();
			}
			set
			{
				m_datas = new List<Data>(value);
			}
		}
			
		/// <summary>
		/// Adds a Data to this State element.
		/// </summary>
		/// <param name="data">The Data to add to this State element.</param>
		public void Add(Data data)
		{
			m_datas.Add(data);
		}
		private List<Data> m_datas = new List<Data>();
	}

	/// <summary>
	/// Represents a Data element within the SMIL Document's Header.
	/// </summary>
	public class Data : IXmlSerializable
	{
		/// <summary>
		/// Adds a value pair to this Data element.
		/// </summary>
		/// <param name="key">The key of the KeyValuePair to add to this State element.</param>
		/// <param name="value">The value of the KeyValuePair to add to this State element.</param>
		public void Add(string key, string value)
		{
			// A duplicate key throws ArgumentException. Each key later becomes an element name in
			// WriteXml.
			m_vars.Add(key, value);
		}

        #region IXmlSerializable members
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Each pair is written as <key>value</key>. Dictionary enumeration order is not
            // guaranteed, so element order should not be relied on.
            foreach (KeyValuePair<string, string> kvp in m_vars)
            {
                writer.WriteStartElement(kvp.Key);
                writer.WriteString(kvp.Value);
                writer.WriteEndElement();
            }
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
        }

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            // Null is the expected return value for GetSchema.
            return null;
        }
        #endregion

        private Dictionary<string, string> m_vars = new Dictionary<string, string>();
    }

    /// <summary>
    /// Represents a RootLayout element within the SMIL Document's Header.
    /// </summary>
    public class RootLayout : IdElement
    {
        /// <summary>
        /// Gets or sets the Width of the RootLayout.
        /// </summary>
        [XmlAttribute("width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the Height of the RootLayout.
        /// </summary>
        [XmlAttribute("height")]
        public int Height { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor because the sized constructor is also
        /// declared.
        /// </summary>
        public RootLayout() { }

        /// <summary>
        /// Initializes a RootLayout with width and height values.
        /// </summary>
        /// <param name="width">The width of the RootLayout.</param>
        /// <param name="height">The height of the RootLayout.</param>
        public RootLayout(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
