using System;
using System.Drawing;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Kind of an editable element of a template page.
   /// </summary>
   public enum ELEMENT_TYPE
   {
      Unknown,
      Text,
      Playloop,
      Logo,
      BackgroundMusic
   }

   /// <summary>
   /// Content a playloop element accepts; a ticker zone accepts Text.
   /// </summary>
   [Flags]
   public enum CONTENT_FILTER
   {
      None = 0x00,
      Text = 0x01,
      Media = 0x02
   }

   /// <summary>
   /// Static description of one element of a template page, as read from the page and kept in the
   /// user data (elementinfo nodes of content.xml) for elements the user may move or hide.
   /// </summary>
   public class ElementBaseInfo
   {
      public enum POSITION_TYPE
      {
         Static,
         Fix,
         Dynamic
      }

      public enum Visibility
      {
         display,
         hidden
      }

      [XmlElement("groupname")]
      public string GroupName { get; set; }

      [XmlElement("zindex")]
      public int ZIndex { get; set; }

      [XmlElement("elementtype")]
      public ELEMENT_TYPE ElementType { get; set; }

      [XmlElement("contentfilter")]
      public CONTENT_FILTER ContentFilter { get; set; }

      [XmlElement("rect")]
      public Rectangle Rect { get; set; }

      [XmlElement("positiontype")]
      public POSITION_TYPE PositionType { get; set; }

      [XmlElement("display")]
      public Visibility Display { get; set; }

      public ElementBaseInfo()
      {
         GroupName = string.Empty;
         Rect = Rectangle.Empty;
         Display = Visibility.display;
      }
   }
}
