using System.Xml.Serialization;
using ZennoLix.Sign.Model.Playloops;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Content of a logo element: one image. Stored in content.xml as a serialized Logo.
   /// </summary>
   public class Logo
   {
      [XmlElement("item")]
      public ImagePlayitem Item { get; set; }

      /// <summary>
      /// The copy holds its own copy of the image item.
      /// </summary>
      public Logo Clone()
      {
         return new Logo() { Item = Item == null ? null : (ImagePlayitem)Item.Clone() };
      }
   }
}
