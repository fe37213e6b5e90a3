using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// A param element: a name and value handed to the media element it is placed in, for example
    /// the widget preferences or the "control" id of an RS-232 command.
    /// </summary>
    public class Smil_Parameter
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        internal Smil_Parameter()
        {
        }

        public Smil_Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
