using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// The state element of the head with its one data element. Each entry is written as
    /// &lt;id&gt;value&lt;/id&gt; inside &lt;data&gt;, in the order added; a media element reads an
    /// entry through an attribute value template such as src="{url1}".
    /// </summary>
    public class Smil_State : IXmlSerializable
    {
        public Smil_Data Data { get; } = new Smil_Data();

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("data");
            foreach (var entry in Data.Entries)
            {
                writer.WriteElementString(entry.Key, entry.Value);
            }
            // Always written as an end tag, so "</data>" appears even when there is no entry.
            writer.WriteFullEndElement();
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.Skip();
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }
    }

    public class Smil_Data
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        internal IEnumerable<KeyValuePair<string, string>> Entries
        {
            get { return _entries; }
        }

        /// <summary>
        /// id becomes an element name, so it must be a valid XML name (SmilInformation.MediaID is).
        /// </summary>
        public void Add(string id, string value)
        {
            _entries.Add(new KeyValuePair<string, string>(id, value));
        }
    }
}
