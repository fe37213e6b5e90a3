/*
 * XML-serializable text style. The serializer skips Color and writes it as the color element
 * through HtmlColor, which converts with ColorTranslator.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;


namespace ZennoLix.Sign.Model
{
   public class TextStyle
   {
      /// <summary>
      /// 代表 <font>
      /// </summary>
      [XmlElement("font", typeof(string), IsNullable = false)]
      public string Font { get { return _font; } set { _font = value; } }
      [XmlElement("fontsize", typeof(Double), IsNullable = false)]
      public Double Fontsize { get { return _fontsize; } set { _fontsize = value; } }
      [XmlIgnore]
      public Color  Color    { get { return _color; } set { _color = value; } }
      /// <summary>
      /// ToHtml writes a named color by its name and any other as #RRGGBB, so alpha is lost on a
      /// round trip.
      /// </summary>
      [XmlElement("color", typeof(string), IsNullable = false)]
      public string HtmlColor { get { return ColorTranslator.ToHtml(this.Color); } set { this.Color = ColorTranslator.FromHtml(value); } }

      private string _font      = string.Empty;
      private double _fontsize;
      private Color  _color     = Color.Empty;
   }
}
