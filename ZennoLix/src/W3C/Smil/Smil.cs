/*
 * Models a SMIL document for XmlSerializer: Smil is the root, holding a head with meta, metadata,
 * state, layout and transition elements and a body. Layout holds the root layout and Region
 * elements, and Region writes and reads its own attributes through IXmlSerializable. Position and
 * Color are small wrappers whose implicit conversions turn ints, doubles, colors and attribute
 * strings into SMIL text forms and back. List-backed collections are exposed to the serializer as
 * array properties and filled in code through Add.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using W3C.Xml;

namespace W3C.Smil
{
    /// <summary>
    /// A SMIL length: Absolute holds pixels, Relative holds a fraction where 0.5 means 50%, and
    /// None marks a missing or unreadable value.
    /// </summary>
    public struct Position
    {
        private double m_Value;
        private PositionType m_Type;

        /// <summary>
        /// None gives null; Absolute 120 gives "120px"; Relative is scaled by 100 with up to two
        /// decimals, e.g. 0.5 gives "50%" and 1/3 gives "33.33%".
        /// </summary>
        public override string ToString()
        {
            switch (m_Type)
            {
            case PositionType.None:
                return null;
            case PositionType.Absolute:
                return Math.Floor(m_Value).ToString(CultureInfo.InvariantCulture) + "px";
            case PositionType.Relative:
                return string.Format("{0}%", (m_Value * 100).ToString("0.##", CultureInfo.InvariantCulture));
            default:
                return null;
            }
        }

        /// <summary>
        /// An int means pixels and a double a fraction, so Region(100, 50, 0, 0) builds absolute
        /// positions while Region(1.0, 0.5, 0, 0) builds relative ones.
        /// </summary>
        public static implicit operator Position(int value)
        {
            return new Position { m_Value = value, m_Type = PositionType.Absolute };
        }

        public static implicit operator Position(double value)
        {
            return new Position { m_Value = value, m_Type = PositionType.Relative };
        }

        /// <summary>
        /// Parses attribute forms: "50%" gives Relative 0.5, while "120px" and "120" give Absolute
        /// 120. The percent number parses with the current culture; "12.5px" fails int parsing, and
        /// anything unparsable gives None.
        /// </summary>
        public static implicit operator Position(string value)
        {
            // A missing attribute (null) gives no position, as an unreadable value does.
            value = value ?? string.Empty;
            if (value.EndsWith("%", StringComparison.Ordinal))
            {
                double v;
                if (double.TryParse(value.Remove(value.Length - 1), out v))
                {
                    v /= 100;
                    return (Position)v;
                }
            }
            else if (value.EndsWith("px", StringComparison.Ordinal))
            {
                int v;
                if (int.TryParse(value.Remove(value.Length - 2), out v))
                {
                    return (Position)v;
                }
            }
            else
            {
                int v;
                if (int.TryParse(value, out v))
                {
                    return (Position)v;
                }
            }
            return new Position
            {
                m_Type = PositionType.None,
                m_Value = 0
            };
        }
    }

    /// <summary>
    /// ARGB color stored as ints and rendered in the text forms SMIL attributes take.
    /// </summary>
    public class Color
    {
        int A;
        int R;
        int G;
        int B;

        /// <summary>
        /// Opaque colors give "#RRGGBB"; partly transparent ones give rgba with alpha as a
        /// fraction, e.g. A = 128 gives 128/255 = 0.50196, written "0.5" by "G02". A = 0 with
        /// (R|G|B) equal to 255, as in (0,255,255,255), gives "transparent"; other A = 0 colors
        /// fall through to hex.
        /// </summary>
        public override string ToString()
        {
            if (this.A > 0)
            {
                if (255 == this.A)
                {
                    return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(this.A, this.R, this.G, this.B));
                }
                // rgba(227,23,13,.5)
                return string.Format("rgba({0},{1},{2},{3})",
                    R.ToString(CultureInfo.InvariantCulture),
                    G.ToString(CultureInfo.InvariantCulture),
                    B.ToString(CultureInfo.InvariantCulture),
                    ((double)A / 255).ToString("G02", CultureInfo.InvariantCulture)
                );
            }
            else if ( (R|G|B) == 255)
            {
                return "transparent";
            }
            return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(this.A, this.R, this.G, this.B));
        }

        public static implicit operator Color(System.Drawing.Color drawing_c)
        {
            return new Color()
            {
                A = drawing_c.A,
                R = drawing_c.R,
                G = drawing_c.G,
                B = drawing_c.B
            };
        }

        /// <summary>
        /// Inverse of ToString: "rgba(227,23,13,.5)" splits into 227, 23, 13 and .5, and alpha
        /// becomes Math.Round(127.5) = 128, rounding to even. Other text goes to
        /// ColorTranslator.FromHtml; both results pass through the System.Drawing.Color conversion.
        /// Wrong part counts or numbers throw.
        /// </summary>
        public static implicit operator Color(string value)
        {
            // rgba(227,23,13,.5), as ToString writes a partly transparent color; else an HTML color.
            if (value.StartsWith("rgba(", StringComparison.Ordinal))
            {
                string[] v = value.Substring(5).TrimEnd(')').Split(',');
                return System.Drawing.Color.FromArgb(
                    (int)Math.Round(double.Parse(v[3], CultureInfo.InvariantCulture) * 255),
                    int.Parse(v[0], CultureInfo.InvariantCulture),
                    int.Parse(v[1], CultureInfo.InvariantCulture),
                    int.Parse(v[2], CultureInfo.InvariantCulture));
            }
            return System.Drawing.ColorTranslator.FromHtml(value);
        }

        /// <summary>
        /// Same field copy for WPF's System.Windows.Media.Color.
        /// </summary>
        public static implicit operator Color(System.Windows.Media.Color windows_c)
        {
            return new Color()
            {
                A = windows_c.A,
                R = windows_c.R,
                G = windows_c.G,
                B = windows_c.B
            };
        }
    }

    /// <summary>
    /// Serializes itself: xml:id when Id is set, width, height, left and top on every write, and
    /// the other attributes only when they differ from their defaults, so ReadXml can restore what
    /// was written.
    /// </summary>
    public class Region : IdElement, IXmlSerializable
    {
        public Position Width
        {
            get;
            set;
        }

        public Position Height
        {
            get;
            set;
        }

        public Position Left
        {
            get;
            set;
        }

        public Position Top
        {
            get;
            set;
        }

        public FitType Fit
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at 1, full volume; WriteXml omits soundLevel at 1 and outside [0, 1).
        /// </summary>
        private double _soundLevel = 1;
        public double SoundLevel
        {
            get
            {
                return _soundLevel;
            }
            set
            {
                _soundLevel = value;
            }
        }

        public MediaAlignType MediaAlign
        {
            get;
            set;
        }

        public int Zindex
        {
            get;
            set;
        }

        public Color BackgroundColor
        {
            get;
            set;
        }

        public Region()
        {
        }

        public Region(int width, int height, int left, int top)
        {
            Width = width;
            Height = height;
            Left = left;
            Top = top;
        }

        public Region(double width, double height, double left, double top)
        {
            Width = width;
            Height = height;
            Left = left;
            Top = top;
        }

        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            if (this.Id != null)
            {
                // The XML namespace gives the attribute the reserved xml prefix, i.e. xml:id;
                // ReadXml reads it back from the same namespace.
                writer.WriteAttributeString("id", "http://www.w3.org/XML/1998/namespace", this.Id);
            }

            writer.WriteAttributeString("width", this.Width.ToString());
            writer.WriteAttributeString("height", this.Height.ToString());
            writer.WriteAttributeString("left", this.Left.ToString());
            writer.WriteAttributeString("top", this.Top.ToString());

            // Hidden is the unwritten default; ReadXml leaves Fit unchanged when the attribute is
            // missing or unrecognized.
            if (this.Fit != FitType.Hidden)
            {
                string fit = string.Empty;

                switch (this.Fit)
                {
                case FitType.Fill:
                    fit = "fill";
                    break;
                case FitType.Meet:
                    fit = "meet";
                    break;
                case FitType.MeetBest:
                    fit = "meetBest";
                    break;
                case FitType.Slice:
                    fit = "slice";
                    break;
                }

                writer.WriteAttributeString("fit", fit);
            }

            if (this.Zindex != 0)
            {
                writer.WriteAttributeString("z-index", this.Zindex.ToString(CultureInfo.InvariantCulture));
            }

            // Center writes "center"; other non-None values write an empty string.
            if (this.MediaAlign != MediaAlignType.None)
            {
                string ma = string.Empty;
                if (this.MediaAlign == MediaAlignType.Center)
                {
                    ma = "center";
                }
                writer.WriteAttributeString("mediaAlign", ma);
            }

            if (this.SoundLevel >= 0 && this.SoundLevel < 1)
            {
                // Truncates to a whole percent: 0.755 becomes 75.5, then (short) 75, written
                // "75%"; ReadXml turns "75%" back into 0.75.
                writer.WriteAttributeString("soundLevel", ((short)(this.SoundLevel * 100)).ToString(CultureInfo.InvariantCulture) + "%");
            }

            if (this.BackgroundColor != null)
            {
                writer.WriteAttributeString("backgroundColor", this.BackgroundColor.ToString());
            }
        }

        void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            Id = reader.GetAttribute("id", "http://www.w3.org/XML/1998/namespace");
            Width = (Position)reader.GetAttribute("width");
            Height = (Position)reader.GetAttribute("height");
            Left = (Position)reader.GetAttribute("left");
            Top = (Position)reader.GetAttribute("top");

            switch (reader.GetAttribute("fit"))
            {
            case "fill":
                Fit = FitType.Fill;
                break;
            case "meet":
                Fit = FitType.Meet;
                break;
            case "meetBest":
                Fit = FitType.MeetBest;
                break;
            case "slice":
                Fit = FitType.Slice;
                break;
            }

            int z;
            // TryParse of a missing attribute (null) fails, leaving Zindex as it was.
            if (int.TryParse(reader.GetAttribute("z-index"), out z))
            {
                this.Zindex = z;
            }

            if ("center" == reader.GetAttribute("mediaAlign"))
            {
                this.MediaAlign = MediaAlignType.Center;
            }

            double level;
            string soundLevel = reader.GetAttribute("soundLevel");
            // The number is divided by 100 whether or not it ended in '%', so "50" also means 0.5.
            if (soundLevel != null && double.TryParse(soundLevel.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out level))
            {
                this.SoundLevel = level / 100;
            }

            string backgroundColor = reader.GetAttribute("backgroundColor");
            if (backgroundColor != null)
            {
                // Goes through the string-to-Color conversion, which throws on text it can't
                // parse.
                this.BackgroundColor = backgroundColor;
            }

            // Moves past the region element, so the serializer goes on with what follows it.
            reader.Skip();
        }

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

    }

    /// <summary>
    /// Regions live in a list; the Regions property hands out and takes copies as arrays, so
    /// editing a returned array doesn't change the layout and Add is the way to append.
    /// </summary>
    public class Layout
    {
        private List<Region> m_Regions = new List<Region>();

        [XmlElement("root-layout")]
        public RootLayout RootLayout
        {
            get;
            set;
        }

        [XmlElement("region")]
        public Region[] Regions
        {
            get
            {
                return this.m_Regions.ToArray();
            }
            set
            {
                // Replaces the list with a copy of value; XmlSerializer sets the whole array here
                // after reading the region elements.
                this.m_Regions = new List<Region>(value);
            }
        }

        public void Add(Region region)
        {
            this.m_Regions.Add(region);
        }
    }

    public class Transition
        : IdElement
    {
        /// <summary>
        /// Kept out of the XML; DurationString carries it as the dur attribute through Duration's
        /// string conversions.
        /// </summary>
        [XmlIgnore]
        public Duration Duration
        {
            get;
            set;
        }

        [XmlAttribute("dur")]
        public string DurationString
        {
            get
            {
                return this.Duration.ToString();
            }
            set
            {
                this.Duration = (Duration)value;
            }
        }

        [XmlAttribute("type")]
        public TransitionType Type
        {
            get;
            set;
        }

        [XmlAttribute("subtype")]
        public TransitionSubType SubType
        {
            get;
            set;
        }

        [XmlAttribute("direction")]
        public TransitionDirection Direction
        {
            get;
            set;
        }

        [XmlIgnore]
        public System.Drawing.Color FadeColor
        {
            get;
            set;
        }

        /// <summary>
        /// FadeColor travels in the fadeColor attribute as an HTML color string, such as "#FF0000"
        /// or a color name.
        /// </summary>
        [XmlAttribute("fadeColor")]
        public string FadeColdeString
        {
            get
            {
                return ColorTranslator.ToHtml(this.FadeColor);
            }
            set
            {
                this.FadeColor = ColorTranslator.FromHtml(value);
            }
        }
    }

    /// <summary>
    /// The head element; meta and transition entries are list-backed like Layout's regions, copied
    /// in and out as arrays.
    /// </summary>
    public class SmilHeader
    {
        private List<Meta> m_Meta = new List<Meta>();

        private List<Transition> m_Transitions = new List<Transition>();

        [XmlElement("meta", typeof(Meta))]
        public Meta[] Meta
        {
            get
            {
                return this.m_Meta.ToArray();
            }
            set
            {
                this.m_Meta = new List<Meta>(value);
            }
        }

        [XmlElement("metadata", typeof(Metadata))]
        public Metadata Metadata
        {
            get;
            set;
        }

        [XmlElement("state", typeof(State))]
        public State State
        {
            get;
            set;
        }

        [XmlElement("layout", typeof(Layout))]
        public Layout Layout
        {
            get;
            set;
        }

        [XmlElement("transition", typeof(Transition))]
        public Transition[] Transitions
        {
            get
            {
                return this.m_Transitions.ToArray();
            }
            set
            {
                this.m_Transitions = new List<Transition>(value);
            }
        }

        public void Add(Meta meta)
        {
            this.m_Meta.Add(meta);
        }

        public void Add(Transition transition)
        {
            this.m_Transitions.Add(transition);
        }
    }

    /// <summary>
    /// Header and Body are created up front, so a new Smil serializes with head and body elements
    /// and code can add to them at once.
    /// </summary>
    [XmlRoot("smil")]
    public class Smil
    {
        [XmlElement("head")]
        public SmilHeader Header = new SmilHeader();

        [XmlElement("body")]
        public SmilElement Body = new SmilElement();
    }
}
