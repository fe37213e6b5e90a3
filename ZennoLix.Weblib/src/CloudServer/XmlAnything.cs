/*
 * Wraps a value of type T so XmlSerializer keeps its runtime subtype. WriteXml stores the
 * assembly-qualified runtime type name in a "type" attribute and then serializes the value with a
 * serializer for that type. ReadXml reads the attribute, checks that the type is assignable to T,
 * and deserializes. A null value is written as type "null" with no content.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZennoLix.Weblib.CloudServer
{
    public sealed class XmlAnything<T> : IXmlSerializable
    {
        public XmlAnything() { } // For XmlSerializer

        public XmlAnything(T t) { Value = t; }

        public T Value { get; set; }

        public void WriteXml(XmlWriter writer)
        {
            if (Value == null)
            {
                writer.WriteAttributeString("type", "null");
                return;
            }
            var type = Value.GetType();
            var serializer = new XmlSerializer(type);
            writer.WriteAttributeString("type", type.AssemblyQualifiedName);
            serializer.Serialize(writer, Value);
        }

        public void ReadXml(XmlReader reader)
        {
            if (!reader.HasAttributes)
                throw new FormatException("expected a type attribute!");

            string value = reader.GetAttribute("type");
            // Moves past the wrapper's start tag onto the serialized value's element.
            reader.Read();
            if (value == "null")
                return;
            var type = Type.GetType(value);
            // Rejects names that don't resolve to a type or resolve to one not assignable to T.
            if (type == null || !typeof(T).IsAssignableFrom(type))
                throw new FormatException("unexpected type attribute!");
            var serializer = new XmlSerializer(type);
            Value = (T)serializer.Deserialize(reader);
            // Consumes the wrapper's closing tag after the value.
            reader.ReadEndElement();
        }

        public XmlSchema GetSchema() { return (null); }
    }
}
