/*
 * Models a SMIL time container. The Seq, Par and Excl subclasses add nothing, so they differ only
 * in the element name XmlSerializer gives them. The container keeps nested containers and media
 * items in two separate lists filled through the Add overloads, and exposes them as arrays whose
 * runtime types pick each child's element name. Timing values are held as typed objects and
 * written through string mirror properties whose setters ignore input, so these values serialize
 * out but are not read back.
 */
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement
{
    /// <summary>
    /// 時間容器的基底類別, 可包含子時間容器與媒體資料
    /// </summary>
    public class Smil_TimeContainer_Base
    {
        /// <summary>
        /// Children are split by kind, so containers and media added alternately are not
        /// interleaved in the output. Each group keeps its own Add order.
        /// </summary>
        List<Smil_TimeContainer_Base> m_timeItems
            = new List<Smil_TimeContainer_Base>();

        List<Smil_Media_Base> m_mediaItems
            = new List<Smil_Media_Base>();

        /// <summary>
        /// Begin and End are created here and never replaced, because their properties have no
        /// setter. Callers change them only through the returned object.
        /// </summary>
        Smil_Attr_Timing m_Begin
            = new Smil_Attr_Timing();

        Smil_Attr_Timing m_End
            = new Smil_Attr_Timing();

        public void Add(Smil_TimeContainer_Base element)
        {
            m_timeItems.Add(element);
        }

        public void Add(Smil_Media_Base element)
        {
            m_mediaItems.Add(element);
        }

        [XmlAttribute("sync")]
        public string Sync { get; set; }

        /// <summary>
        /// The serializer chooses each item's element name by its runtime type: a
        /// Smil_TimeContainer_Par child is written as par and a Smil_TimeContainer_Seq child as
        /// seq.
        /// </summary>
        [XmlElement(ElementName = "seq", Type = typeof(Smil_TimeContainer_Seq))]
        [XmlElement(ElementName = "par", Type = typeof(Smil_TimeContainer_Par))]
        [XmlElement(ElementName = "excl", Type = typeof(Smil_TimeContainer_Excl))]
        [XmlElement(ElementName = "priorityClass", Type = typeof(Smil_TimeContainer_PriorityClass))]
        public Smil_TimeContainer_Base[] TimeItems
        {
            get
            {
                // This returns a copy of the list, so editing the array adds no children. Children
                // must be added through Add.
                return m_timeItems.ToArray();
            }
            // The setter lets XmlSerializer include the property. Arrays assigned to it, including
            // deserialized children, are ignored.
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Smil_Prefetch is listed with the media types, so prefetch items share the media list and
        /// its order.
        /// </summary>
        [XmlElement(ElementName = "ref", Type = typeof(Smil_Media_Ref))]
        [XmlElement(ElementName = "audio", Type = typeof(Smil_Media_Audio))]
        [XmlElement(ElementName = "video", Type = typeof(Smil_Media_Video))]
        [XmlElement(ElementName = "img", Type = typeof(Smil_Media_Image))]
        [XmlElement(ElementName = "text", Type = typeof(Smil_Media_Text))]
        [XmlElement(ElementName = "textstream", Type = typeof(Smil_Media_TextStream))]
        [XmlElement(ElementName = "animation", Type = typeof(Smil_Media_Animation))]
        [XmlElement(ElementName = "prefetch", Type = typeof(Smil_Prefetch))]
        public Smil_Media_Base[] Medias
        {
            get
            {
                return m_mediaItems.ToArray();
            }
            set
            {
                // do nothing
            }
        }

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
            set
            {
                // do nothing
            }
        }

        [XmlAttribute("begin")]
        public string BeginText
        {
            get
            {
                // Text is always produced from the Begin object. What an untouched Begin writes is
                // decided by Smil_Attr_Timing.ToString.
                return m_Begin.ToString();
            }
            set
            {
                // do nothing
            }
        }

        [XmlIgnore]
        public Smil_RestartType Restart { get; set; }

        [XmlIgnore]
        public Smil_Attr_Timing Begin
        {
            get { return m_Begin; }
        }

        [XmlIgnore]
        public Smil_Attr_Timing End
        {
            get { return m_End; }
        }

        [XmlIgnore]
        public Smil_Attr_RepeatCount RepeatCount { get; set; }

        [XmlAttribute("end")]
        public string EndText
        {
            get
            {
                return m_End.ToString();
            }
            set
            {
                // do nothing
            }
        }

        [XmlAttribute("repeatCount")]
        public string RepeatCountText
        {
            get
            {
                if (RepeatCount == null)
                {
                    return null;
                }
                else
                {
                    // The text comes from Smil_Attr_RepeatCount.ToString, which gives null for the
                    // None kind, so the attribute is then omitted.
                    return RepeatCount.ToString();
                }
            }
            set
            {
                // do nothing
            }
        }

        [XmlAttribute("restart")]
        public string RestartText
        {
            get
            {
                // Only Always, Never and WhenNotActive produce a restart attribute. Any other
                // value, including one not covered by these cases, gives null.
                switch (this.Restart)
                {
                    case Smil_RestartType.Always:
                        return "always";
                    case Smil_RestartType.Never:
                        return "never";
                    case Smil_RestartType.WhenNotActive:
                        return "whenNotActive";
                    default:
                        return null;
                }
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// This is written as xml:id. Smil_TimingItem_Event fills it with a generated value when a
        /// container without one is used as an event target.
        /// </summary>
        [XmlAttribute("xml:id")]
        public string Id { get; set; }
    }
}
