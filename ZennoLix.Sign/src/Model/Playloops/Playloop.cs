/*
 * Holds an ordered list of play items and serializes it as an Items element through
 * GenericSerializer, passing every concrete Playitem type found in this assembly so subclasses
 * round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.Playloops
{
  public class Playloop : IXmlSerializable
  {
    private static Type[] _itemTypes;

    static Playloop()
    {
      _itemTypes = GetItemTypes().ToArray();
    }

    public Playloop()
    {
      Items = new List<Playitem>();
    }

    public List<Playitem> Items
    {
      get;
      set;
    }

    #region IXmlSerializable 成員

    /// <summary>
    /// Deep copy: each item is copied through its own Clone, so edits to the copy do not touch this
    /// loop's items.
    /// </summary>
    public Playloop Clone()
    {
      Playloop collection = new Playloop();
      foreach (Playitem playitem in this.Items)
      {
        collection.Items.Add(playitem.Clone());
      }
      return collection;
    }

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // An empty outer element carries no Items child; reading it just advances past it and keeps
      // the current list.
      bool wasEmpty = reader.IsEmptyElement;
      reader.Read();
      if (wasEmpty)
        return;

      reader.MoveToContent();
      reader.ReadStartElement("Items");

      Items.Clear();

      var items = GenericSerializer.Deserialize<List<Playitem>>(reader, _itemTypes);
      Items.AddRange(items);

      reader.ReadEndElement();
      // The second end tag closes the outer element that ReadXml was positioned on.
      reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement("Items");
      GenericSerializer.Serialize<List<Playitem>>(this.Items, writer, _itemTypes);
      writer.WriteEndElement();
    }
    #endregion

    public static List<Type> GetItemTypes()
    {
      List<Type> list = new List<Type>();

      var myAssembly = typeof(Playloop).Assembly;

      var itemType = typeof(Playitem);

      foreach (var type in myAssembly.GetTypes())
      {
        // Playitem itself is included when it is concrete.
        if (type.IsAbstract || type.IsInterface)
          continue;

        if (itemType.IsAssignableFrom(type))
        {
          list.Add(type);
        }
      }

      return list;
    }
  }
}
