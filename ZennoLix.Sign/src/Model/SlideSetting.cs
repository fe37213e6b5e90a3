/*
 * Slide model that keeps only its identifier in XML and stores its duration in the first
 * DefaultActivitySetting child of its Content. Load accepts three layouts chosen by the version
 * string, and Save writes the newest one. Clone and Duplicate make copies with the same or a new
 * identifier.
 */
using System;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace ZennoLix.Sign.Model
{
   public class SlideSetting : Decorator, ICloneable
   {
      /// <summary>
      /// The copy keeps the same UUID and refers to the same Content value as the source.
      /// </summary>
      public object Clone() { return new SlideSetting(this.UUID) { Duration = this.Duration, Content = this.Content }; }

      public SlideSetting() : base() { }
      public SlideSetting(Guid id) { UUID = id; }
      /// <summary>
      /// Gives a copy with a fresh UUID and no Content, so its Duration reads as DUR_NONE until
      /// content holding a DefaultActivitySetting is assigned.
      /// </summary>
      public SlideSetting Duplicate()
      {
         var slide = (SlideSetting)Clone();
         slide.UUID = Guid.NewGuid();
         slide.Content = null;
         return slide;
      }

      #region sign-xml-schema-2.2.0 : <page>
      /// <summary>
      /// Version 1.0.0 reads nothing and succeeds, and 1.0.1 reads id and duration from a nested
      /// slidesetting element. Any other version reads only an id element directly under root. A
      /// missing tag or an id that is not a GUID returns a failure instead of throwing.
      /// </summary>
      public override Utility.CommonResult Load(XmlNode root, CultureInfo culture, string version)
      {
         if (version == "1.0.0") return Utility.CommonResult.Success();

         XmlNode node = null;
         if (version == "1.0.1")
         {
            // Read slide setting
            XmlNode slidesetting = root.SelectSingleNode("slidesetting");
            if (slidesetting == null)
               return Utility.CommonResult.Fail("Format error. No slide setting tag");

            node = slidesetting.SelectSingleNode("id");
            if (node == null)
               return Utility.CommonResult.Fail("Format error. No slide id tag");

            try { UUID = new Guid(node.InnerText); }
            catch { return Utility.CommonResult.Fail("Format error. Parse slide id from " + node.InnerText + " failed."); }

            node = slidesetting.SelectSingleNode("duration");
            if (node == null)
               return Utility.CommonResult.Fail("Format error. No slide duration tag");

            // Goes through the Duration setter, so the value is kept only if Content already holds
            // a DefaultActivitySetting.
            Duration = Convert.ToInt32(node.InnerText);

            return Utility.CommonResult.Success();
         }

         // v1.0.2
         node = root.SelectSingleNode("id");
         if (node == null)
            return Utility.CommonResult.Fail("Format error. No slide id tag");

         try { UUID = new Guid(node.InnerText); }
         catch { return Utility.CommonResult.Fail("Format error. Parse slide id from " + node.InnerText + " failed."); }

         return Utility.CommonResult.Success();
      }

      public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
      {
         var node = xmldoc.CreateElement("id");
         node.InnerText = UUID.ToString();
         root.AppendChild(node);
      }
      #endregion

      public int Duration
      {
         get { var da = DefaultActivity; return (da != null) ? da.Duration : DefaultActivitySetting.DUR_NONE; }
         set { var da = DefaultActivity; if (da != null) da.Duration = value; }
      }

      public DefaultActivitySetting DefaultActivity
      {
         get
         {
            if (this.Content != null)
            {
               for (int i = 0; i < this.Content.ChildCount; i++)
               {
                  var child = this.Content.GetChild(i);
                  if (child is DefaultActivitySetting) return (DefaultActivitySetting)child;
               }
            }
            return null;
         }
      }
   }
}
