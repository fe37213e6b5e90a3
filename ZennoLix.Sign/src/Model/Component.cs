using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Receives the notifications of the subjects it is attached to.
   /// </summary>
   public abstract class Observer
   {
      public abstract void Update(Subject theChangedSubject, object param);
   }

   /// <summary>
   /// Node of the playlist tree (time slots, slides, activities, presentations). A plain component
   /// is a leaf: it has no children, so it refuses Add and has nothing to remove or move.
   /// </summary>
   public abstract class Component : Subject
   {
      /// <summary>
      /// A component without an image of its own has no thumbnail.
      /// </summary>
      public virtual Image Thumbnail { get { return null; } }
      public virtual Uri ThumbnailPath { get { return null; } }

      /// <summary>
      /// A leaf holds no cached data; containers pass the call on to their children.
      /// </summary>
      public virtual void ReleaseCache() { }

      public virtual int ChildCount { get { return 0; } }
      public virtual Component GetChild(int index)
      {
         throw new ArgumentOutOfRangeException("index", "A leaf component has no children.");
      }
      public virtual void Add(Component c)
      {
         throw new InvalidOperationException("A leaf component cannot hold children.");
      }
      public virtual bool Remove(Component c) { return false; }
      public virtual bool Move(int index, Component c) { return false; }

      /// <summary>
      /// Collects the components of type T at the top of the tree under c: c itself when it is a
      /// T, otherwise the T children found by walking down through containers that are not T. A
      /// null c gives an empty list.
      /// </summary>
      public static List<T> GetComponentList<T>(Component c) where T : Component
      {
         var list = new List<T>();
         _collect(c, list);
         return list;
      }

      private static void _collect<T>(Component c, List<T> list) where T : Component
      {
         if (c == null)
            return;

         if (c is T)
         {
            list.Add((T)c);
            return;
         }

         for (int i = 0; i < c.ChildCount; i++)
            _collect(c.GetChild(i), list);
      }
   }

   /// <summary>
   /// Ordered list of child components. Observers attached to the list are attached to every child
   /// as well, so a change anywhere below reaches them.
   /// </summary>
   public class Composite : Component
   {
      private readonly List<Component> _children = new List<Component>();

      public override int ChildCount { get { return _children.Count; } }

      public override Component GetChild(int index) { return _children[index]; }

      public override void Add(Component c)
      {
         if (c == null)
            return;
         foreach (var o in Observers)
            c.Attach(o);
         _children.Add(c);
         Notify(null);
      }

      public override bool Remove(Component c)
      {
         if (!_children.Remove(c))
            return false;
         Notify(null);
         return true;
      }

      /// <summary>
      /// Moves c to index (clamped to the last position). False when c is not a child.
      /// </summary>
      public override bool Move(int index, Component c)
      {
         int from = _children.IndexOf(c);
         if (from < 0 || index < 0)
            return false;
         if (from == index)
            return true;

         _children.RemoveAt(from);
         _children.Insert(Math.Min(index, _children.Count), c);
         Notify(null);
         return true;
      }

      /// <summary>
      /// The first child stands for the whole list.
      /// </summary>
      public override Image Thumbnail { get { return _children.Count > 0 ? _children[0].Thumbnail : null; } }
      public override Uri ThumbnailPath { get { return _children.Count > 0 ? _children[0].ThumbnailPath : null; } }

      public override void ReleaseCache()
      {
         foreach (var c in _children)
            c.ReleaseCache();
      }

      public override void Attach(Observer o)
      {
         base.Attach(o);
         foreach (var c in _children)
            c.Attach(o);
      }

      public override void Detach(Observer o)
      {
         base.Detach(o);
         foreach (var c in _children)
            c.Detach(o);
      }
   }

   /// <summary>
   /// A setting (time slot, slide, activity) wrapped around one content component. The setting's
   /// observers also observe its content.
   /// </summary>
   public abstract class Decorator : Component
   {
      private Guid _uuid = Guid.NewGuid();
      private Component _content;

      public Guid UUID
      {
         get { return _uuid; }
         protected set { _uuid = value; }
      }

      public Component Content
      {
         get { return _content; }
         set
         {
            if (_content == value)
               return;
            if (_content != null)
               foreach (var o in Observers)
                  _content.Detach(o);
            _content = value;
            if (_content != null)
               foreach (var o in Observers)
                  _content.Attach(o);
            Notify(null);
         }
      }

      public override Image Thumbnail { get { return _content != null ? _content.Thumbnail : null; } }
      public override Uri ThumbnailPath { get { return _content != null ? _content.ThumbnailPath : null; } }

      public override void ReleaseCache()
      {
         if (_content != null)
            _content.ReleaseCache();
      }

      public override void Attach(Observer o)
      {
         base.Attach(o);
         if (_content != null)
            _content.Attach(o);
      }

      public override void Detach(Observer o)
      {
         base.Detach(o);
         if (_content != null)
            _content.Detach(o);
      }

      /// <summary>
      /// Reads this setting from its element in config.xml of the given version.
      /// </summary>
      public abstract Utility.CommonResult Load(System.Xml.XmlNode root, System.Globalization.CultureInfo culture, string version);

      /// <summary>
      /// Writes this setting into root, in the newest config.xml layout.
      /// </summary>
      public abstract void Save(System.Xml.XmlDocument xmldoc, System.Xml.XmlNode root, System.Globalization.CultureInfo culture);
   }
}
