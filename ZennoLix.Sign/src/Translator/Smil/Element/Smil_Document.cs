using System.Xml.Serialization;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// The smil root element, in no namespace: the head, and a body holding one par.
    /// </summary>
    [XmlRoot("smil")]
    public class Smil_Document
    {
        [XmlElement("head")]
        public Smil_Head Header { get; set; } = new Smil_Head();

        [XmlElement("body")]
        public Smil_Body Body { get; set; } = new Smil_Body();
    }

    public class Smil_Body
    {
        [XmlElement("par")]
        public Smil_TimeContainer_Par Par { get; set; } = new Smil_TimeContainer_Par();
    }
}
