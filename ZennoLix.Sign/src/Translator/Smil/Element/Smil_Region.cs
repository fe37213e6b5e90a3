/*
 * The region's values are held as typed properties marked XmlIgnore and written through string
 * twins whose getters format them. The twins' setters are empty, so reading a region back from XML
 * leaves every typed value unset.
 */
using System.Xml.Serialization;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// A region element of the layout. Media name it through their region attribute. Every
    /// attribute whose value is unset (null, or Smil_FitType.None) is left out.
    /// </summary>
    public class Smil_Region
    {
        [XmlAttribute("xml:id")]
        public string Id { get; set; }

        [XmlIgnore]
        public Smil_Attr_Position Width { get; set; }

        [XmlIgnore]
        public Smil_Attr_Position Height { get; set; }

        [XmlIgnore]
        public Smil_Attr_Position Left { get; set; }

        [XmlIgnore]
        public Smil_Attr_Position Top { get; set; }

        [XmlIgnore]
        public Smil_FitType Fit { get; set; }

        [XmlIgnore]
        public Smil_Attr_ZIndex ZIndex { get; set; }

        [XmlIgnore]
        public Smil_MediaAlignType? MediaAlign { get; set; }

        [XmlIgnore]
        public Smil_Attr_SoundLevel SoundLevel { get; set; }

        [XmlIgnore]
        public Smil_Attr_Color BackgroundColor { get; set; }

        /// <summary>
        /// Width?.ToString() gives null when Width is unset, and XmlSerializer writes no attribute
        /// for a null string. The empty setter only gives the property the set accessor the
        /// serializer expects.
        /// </summary>
        [XmlAttribute("width")]
        public string WidthText { get { return Width?.ToString(); } set { } }

        [XmlAttribute("height")]
        public string HeightText { get { return Height?.ToString(); } set { } }

        [XmlAttribute("left")]
        public string LeftText { get { return Left?.ToString(); } set { } }

        [XmlAttribute("top")]
        public string TopText { get { return Top?.ToString(); } set { } }

        /// <summary>
        /// Fit is not nullable, so an unset fit is told apart by reflection. XmlEnumName reads the
        /// member's XmlEnum name and returns null for a member that has none.
        /// </summary>
        [XmlAttribute("fit")]
        public string FitText { get { return SmilHelper.XmlEnumName(Fit); } set { } }

        [XmlAttribute("z-index")]
        public string ZIndexText { get { return ZIndex?.ToString(); } set { } }

        /// <summary>
        /// MediaAlign is nullable, so null drops the attribute. A set value is named through
        /// XmlEnumName, as Fit is.
        /// </summary>
        [XmlAttribute("mediaAlign")]
        public string MediaAlignText { get { return MediaAlign.HasValue ? SmilHelper.XmlEnumName(MediaAlign.Value) : null; } set { } }

        [XmlAttribute("soundLevel")]
        public string SoundLevelText { get { return SoundLevel?.ToString(); } set { } }

        [XmlAttribute("backgroundColor")]
        public string BackgroundColorText { get { return BackgroundColor?.ToString(); } set { } }

        /// <summary>
        /// Leaves every value null and Fit at its default member.
        /// </summary>
        internal Smil_Region()
        {
        }

        /// <summary>
        /// Size first, then position, as the translators pass them.
        /// </summary>
        public Smil_Region(Smil_Attr_Position width, Smil_Attr_Position height, Smil_Attr_Position left, Smil_Attr_Position top)
        {
            Width = width;
            Height = height;
            Left = left;
            Top = top;
        }
    }
}
