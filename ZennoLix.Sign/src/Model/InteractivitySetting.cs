/*
 * Describes a slide activity started by a button or by the audience sensor, together with its
 * playback and button light behaviour, and stores it in config.xml as one element per property.
 * Every property goes through _set, so observers are notified once per real change and not when
 * the same value is assigned again. Clone copies every property and keeps identity and content;
 * Duplicate starts from Clone and gives a new UUID and no content. Load requires only id and mode
 * and keeps the defaults for the rest. Save writes every value in a form that Load parses back.
 */
using System;
using System.Globalization;
using System.Xml;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// An activity of a slide that a trigger plays: a GPIO button (InteractivityIndex, 1-based) or
   /// the audience sensor. Every setter that changes a value raises Notify(null).
   /// </summary>
   public class InteractivitySetting : Decorator, ICloneable
   {
      public static readonly int InteractivityIndex_None = 0;
      public static readonly double DefaultBlinkInterval = 0.5;

      private string _name = string.Empty;
      private InteractivityMode _mode = InteractivityMode.BUTTON;
      private int _index = InteractivityIndex_None;
      private bool _interruptable = true;
      private PlaybackBehavior _behavior = PlaybackBehavior.Once;
      private ButtonEffect _buttonEffect = ButtonEffect.Blink;
      private double _blinkInterval = DefaultBlinkInterval;
      private bool _applyToAll = true;

      public InteractivitySetting() : base() { }
      public InteractivitySetting(Guid id) { UUID = id; }

      /// <summary>
      /// A null name is stored as empty, so Name is never null and Save's CDATA section always gets
      /// a string.
      /// </summary>
      public string Name { get { return _name; } set { _set(ref _name, value ?? string.Empty); } }
      public InteractivityMode Mode { get { return _mode; } set { _set(ref _mode, value); } }
      public int InteractivityIndex { get { return _index; } set { _set(ref _index, value); } }
      public bool Interruptable { get { return _interruptable; } set { _set(ref _interruptable, value); } }
      public PlaybackBehavior Behavior { get { return _behavior; } set { _set(ref _behavior, value); } }
      public ButtonEffect ButtonEffect { get { return _buttonEffect; } set { _set(ref _buttonEffect, value); } }
      public double ButtonEffectBlinkInterval { get { return _blinkInterval; } set { _set(ref _blinkInterval, value); } }
      public bool ButtonEffectApplyToAll { get { return _applyToAll; } set { _set(ref _applyToAll, value); } }

      private void _set<T>(ref T field, T value)
      {
         // object.Equals compares boxed values, so this works for any T; for doubles two NaNs
         // count as equal and raise no notification.
         if (!Equals(field, value))
         {
            field = value;
            Notify(null);
         }
      }

      /// <summary>
      /// Same UUID and the same content reference as this activity.
      /// </summary>
      public object Clone()
      {
         return new InteractivitySetting(UUID)
         {
            Name = Name,
            Mode = Mode,
            InteractivityIndex = InteractivityIndex,
            Interruptable = Interruptable,
            Behavior = Behavior,
            ButtonEffect = ButtonEffect,
            ButtonEffectBlinkInterval = ButtonEffectBlinkInterval,
            ButtonEffectApplyToAll = ButtonEffectApplyToAll,
            Content = Content
         };
      }

      /// <summary>
      /// A new UUID and no content.
      /// </summary>
      public InteractivitySetting Duplicate()
      {
         var act = (InteractivitySetting)Clone();
         act.UUID = Guid.NewGuid();
         // Clearing Content leaves the duplicate without the original's content component.
         act.Content = null;
         return act;
      }

      #region config.xml : <activity type="interactivity">
      /// <summary>
      /// id and mode are required; the other values keep their defaults when absent.
      /// </summary>
      public override CommonResult Load(XmlNode root, CultureInfo culture, string version)
      {
         XmlNode node = root.SelectSingleNode("id");
         Guid id;
         if (node == null || !Guid.TryParse(node.InnerText, out id))
            return CommonResult.Fail("Format error. No valid interactivity id tag");
         UUID = id;

         InteractivityMode mode;
         node = root.SelectSingleNode("mode");
         // Enum.TryParse here is case-sensitive and also accepts numeric text, so "BUTTON" or a
         // number passes while "button" fails.
         if (node == null || !Enum.TryParse(node.InnerText, out mode))
            return CommonResult.Fail("Format error. No valid interactivity mode tag");
         Mode = mode;

         node = root.SelectSingleNode("name");
         if (node != null) Name = node.InnerText;

         node = root.SelectSingleNode("index");
         // Unlike id and mode, text that does not parse here throws FormatException out of Load
         // instead of returning Fail; the same holds for interruptable, blinkinterval and
         // applytoall.
         if (node != null) InteractivityIndex = Convert.ToInt32(node.InnerText, CultureInfo.InvariantCulture);

         node = root.SelectSingleNode("interruptable");
         // Convert.ToBoolean accepts "True" or "False" in any letter case, which matches what Save
         // writes.
         if (node != null) Interruptable = Convert.ToBoolean(node.InnerText);

         PlaybackBehavior behavior;
         node = root.SelectSingleNode("behavior");
         // An unknown behavior or buttoneffect is ignored and the default stays.
         if (node != null && Enum.TryParse(node.InnerText, out behavior)) Behavior = behavior;

         ButtonEffect effect;
         node = root.SelectSingleNode("buttoneffect");
         if (node != null && Enum.TryParse(node.InnerText, out effect)) ButtonEffect = effect;

         node = root.SelectSingleNode("blinkinterval");
         // With the invariant culture "0.5" parses the same on every machine, matching Save.
         if (node != null) ButtonEffectBlinkInterval = Convert.ToDouble(node.InnerText, CultureInfo.InvariantCulture);

         node = root.SelectSingleNode("applytoall");
         if (node != null) ButtonEffectApplyToAll = Convert.ToBoolean(node.InnerText);

         return CommonResult.Success();
      }

      public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
      {
         _append(xmldoc, root, "id", UUID.ToString());
         XmlNode node = xmldoc.CreateElement("name");
         // The name goes into a CDATA section so its text is kept without escaping; Load's
         // InnerText reads it back.
         node.AppendChild(xmldoc.CreateCDataSection(Name));
         root.AppendChild(node);
         _append(xmldoc, root, "mode", Mode.ToString());
         _append(xmldoc, root, "index", InteractivityIndex.ToString(CultureInfo.InvariantCulture));
         // bool.ToString gives "True" or "False", which Convert.ToBoolean in Load reads back.
         _append(xmldoc, root, "interruptable", Interruptable.ToString());
         _append(xmldoc, root, "behavior", Behavior.ToString());
         _append(xmldoc, root, "buttoneffect", ButtonEffect.ToString());
         _append(xmldoc, root, "blinkinterval", ButtonEffectBlinkInterval.ToString(CultureInfo.InvariantCulture));
         _append(xmldoc, root, "applytoall", ButtonEffectApplyToAll.ToString());
      }

      private static void _append(XmlDocument xmldoc, XmlNode root, string name, string text)
      {
         XmlNode node = xmldoc.CreateElement(name);
         node.InnerText = text;
         root.AppendChild(node);
      }
      #endregion
   }
}
