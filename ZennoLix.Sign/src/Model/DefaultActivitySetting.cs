/*
 * Holds how long a slide's default activity plays, and stores it in config.xml as an id element
 * and a duration element. Both are written with the invariant culture, so Load reads back what
 * Save wrote. Clone keeps the identity and the shared content, while Duplicate starts from Clone
 * and gives a fresh copy.
 */
using System;
using System.Globalization;
using System.Xml;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// The activity a slide plays by default, for Duration seconds. DUR_NONE (-1) plays it without
   /// end, which a slot's only slide does.
   /// </summary>
   public class DefaultActivitySetting : Decorator, ICloneable
   {
      public static readonly int DUR_NONE = -1;
      public static readonly int DUR_DEFAULT = 30;

      private int _duration = DUR_NONE;

      public DefaultActivitySetting() : base() { }
      public DefaultActivitySetting(Guid id) { UUID = id; }

      public int Duration
      {
         get { return _duration; }
         set
         {
            // Observers hear only real changes; assigning the same value raises nothing.
            if (_duration != value)
            {
               _duration = value;
               Notify(null);
            }
         }
      }

      /// <summary>
      /// Same UUID and the same content reference as this activity.
      /// </summary>
      public object Clone()
      {
         return new DefaultActivitySetting(UUID) { Duration = Duration, Content = Content };
      }

      /// <summary>
      /// A new UUID and no content.
      /// </summary>
      public DefaultActivitySetting Duplicate()
      {
         var act = (DefaultActivitySetting)Clone();
         act.UUID = Guid.NewGuid();
         // Clearing Content leaves the copy without the original's content component.
         act.Content = null;
         return act;
      }

      #region config.xml : <activity type="default">
      public override CommonResult Load(XmlNode root, CultureInfo culture, string version)
      {
         XmlNode node = root.SelectSingleNode("id");
         if (node == null)
            return CommonResult.Fail("Format error. No activity id tag");

         Guid id;
         if (!Guid.TryParse(node.InnerText, out id))
            return CommonResult.Fail("Format error. Parse activity id from " + node.InnerText + " failed.");
         // Values read before a later failure stay set: a valid id with a bad duration still
         // leaves the new UUID in place.
         UUID = id;

         node = root.SelectSingleNode("duration");
         if (node == null)
            return CommonResult.Fail("Format error. No activity duration tag");

         int duration;
         // Integer style allows a sign, so "-1" loads as DUR_NONE, while "1,000" or "1.5" fail.
         if (!int.TryParse(node.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out duration))
            return CommonResult.Fail("Format error. Parse activity duration from " + node.InnerText + " failed.");
         Duration = duration;

         return CommonResult.Success();
      }

      public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
      {
         XmlNode node = xmldoc.CreateElement("id");
         node.InnerText = UUID.ToString();
         root.AppendChild(node);

         node = xmldoc.CreateElement("duration");
         node.InnerText = Duration.ToString(CultureInfo.InvariantCulture);
         root.AppendChild(node);
      }
      #endregion
   }
}
