/*
 * Describes one SMIL media element, such as video, audio, img or text, for writing with
 * XmlSerializer. Typed values like Duration, BackgroundColor, ZIndex and Fit are marked XmlIgnore.
 * The serializer reaches them through string mirror properties that format them and return null
 * when unset, so the attribute is omitted. The derived classes add nothing, and each one's element
 * name comes from the XmlElement attributes on the container that holds it. Parameters live in a
 * private list that Add appends to and the Parameters property copies.
 */
using ZennoLix.Sign.Translator.Smil.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element.MediaElement
{
    /// <summary>
    /// 表示媒體資料的基底類別, 在這個基底類別中定義了所有媒體資料都會擁有的屬性
    /// </summary>
    public class Smil_Media_Base
    {
        /// <summary>
        /// The list starts empty, so a media item with no parameters writes no param children.
        /// </summary>
        List<Smil_Parameter> _parameters
            = new List<Smil_Parameter>();

        #region Properties

        [XmlElement(ElementName = "param", Type = typeof(Smil_Parameter))]
        public Smil_Parameter[] Parameters
        {
            get
            {
                // This returns a copy, so changing the array does not change the list. New
                // parameters must go through Add.
                return _parameters.ToArray();
            }
            set
            {
                // This replaces the list with a copy of the given array. A null array makes the
                // List constructor throw.
                _parameters = new List<Smil_Parameter>(value);
            }
        }

        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("expr")]
        public string Condition { get; set; }

        [XmlAttribute("src")]
        public string Source { get; set; }

        [XmlIgnore]
        public Smil_FitType Fit { get; set; }

        [XmlIgnore]
        public Smil_Attr_Duration Duration { get; set; }

        [XmlAttribute("dur")]
        public string DurationText
        {
            get
            {
                if (Duration == null)
                {
                    return null;
                }
                else
                {
                    return Duration.ToString();
                }
            }
            // XmlSerializer writes only public properties that have both a getter and a setter, so
            // this empty setter keeps the dur attribute in the output. A value read back from XML
            // is discarded.
            set
            {
                // do nothing
            }
        }

        [XmlIgnore]
        public Smil_Attr_Color BackgroundColor { get; set; }

        [XmlAttribute("backgroundColor")]
        public string BackgroundColorText
        {
            get
            {
                if (BackgroundColor == null)
                {
                    return null;
                }
                else
                {
                    return BackgroundColor.ToString();
                }
            }
            // This setter is empty for the same reason as DurationText's. The attribute is
            // written, and any value read back is dropped.
            set
            {
                // do nothing
            }
        }

        [XmlAttribute("region")]
        public string Region { get; set; }

        [XmlAttribute("fit")]
        public string FitText
        {
            get
            {
                // Each fit kind maps to its SMIL keyword. None or an unknown value gives null, so
                // no fit attribute is written.
                switch (this.Fit)
                {
                    case Smil_FitType.Fill:
                        return "fill";

                    case Smil_FitType.Hidden:
                        return "hidden";

                    case Smil_FitType.Meet:
                        return "meet";

                    case Smil_FitType.MeetBest:
                        return "meetBest";

                    case Smil_FitType.Scroll:
                        return "scroll";

                    case Smil_FitType.Slice:
                        return "slice";

                    case Smil_FitType.None:
                    default:
                        return null;
                }
            }
            set
            {
                // do nothing
            }
        }

        [XmlAttribute("systemComponent")]
        public string SystemComponent { get; set; }

        [XmlAttribute("type")]
        public string MediaType { get; set; }

        [XmlIgnore]
        public Smil_Attr_ZIndex ZIndex { get; set; }

        [XmlAttribute("z-index")]
        public string ZIndexText
        {
            get
            {
                if (ZIndex == null)
                {
                    return null;
                }
                else
                {
                    // The text comes from Smil_Attr_ZIndex.ToString.
                    return ZIndex.ToString();
                }
            }
            set
            {
                // do nothing
            }
        }

        [XmlAttribute("transIn")]
        public string TransitionInId { get; set; }
        #endregion

        internal Smil_Media_Base()
        {

        }

        /// <summary>
        /// Because of the implicit conversions, duration can be passed as a number of seconds, as a
        /// string such as "indefinite", or as null for no dur attribute.
        /// </summary>
        internal Smil_Media_Base(Smil_Attr_Duration duration, string source)
        {
            Duration = duration;
            Source = source;
        }

        public void Add(Smil_Parameter parameter)
        {
            // Items are appended in call order, which is the order in which the param elements are
            // written.
            _parameters.Add(parameter);
        }
    }

    /// <summary>
    /// These subclasses are empty. Each one exists so that the container's XmlElement attributes
    /// can give it its own element name; for example, a Smil_Media_Video child is written as video.
    /// </summary>
    public class Smil_Media_Animation : Smil_Media_Base
    {
    }

    public class Smil_Media_Audio : Smil_Media_Base
    {
    }

    public class Smil_Media_Image : Smil_Media_Base
    {
    }

    public class Smil_Media_Ref : Smil_Media_Base
    {
    }

    public class Smil_Media_Text : Smil_Media_Base
    {
    }

    public class Smil_Media_TextStream : Smil_Media_Base
    {
    }

    public class Smil_Media_Video : Smil_Media_Base
    {

    }
}
