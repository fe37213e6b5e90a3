using System.Xml.Serialization;

namespace W3C.Smil
{
    /// <summary>
    /// A meta element of the SMIL head. Either Name or HttpEquiv is set; a null one is omitted.
    /// </summary>
    public class Meta
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("http-equiv")]
        public string HttpEquiv { get; set; }

        [XmlAttribute("content")]
        public string Content { get; set; }
    }

    /// <summary>
    /// A param element: a name and value handed to the media object it is placed in.
    /// </summary>
    public class Parameter : SmilElement
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        public Parameter()
        {
        }

        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// A setvalue element: when it begins, the state variable named by ref takes value.
    /// </summary>
    public class Setvalue : SmilElement
    {
        [XmlAttribute("ref")]
        public string Ref { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        public Setvalue()
        {
        }

        public Setvalue(string name, string value)
        {
            Ref = name;
            Value = value;
        }
    }
}
