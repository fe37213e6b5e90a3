/*
 * Nine alignment points, backed by short and declared row by row in a 3×3 grid, numbered 0–8.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_MediaAlignType : short
    {
        [XmlEnum("topLeft")]
        TopLeft,

        [XmlEnum("topMid")]
        TopMid,

        [XmlEnum("topRight")]
        TopRight,

        [XmlEnum("midLeft")]
        MidLeft,

        /// <summary>
        /// value / 3 gives the row and value % 3 the column; for example, MidRight (5) is row 1,
        /// column 2.
        /// </summary>
        [XmlEnum("center")]
        Center,

        [XmlEnum("midRight")]
        MidRight,

        [XmlEnum("bottomLeft")]
        BottomLeft,

        [XmlEnum("bottomMid")]
        BottomMid,

        [XmlEnum("bottomRight")]
        BottomRight
    }
}
