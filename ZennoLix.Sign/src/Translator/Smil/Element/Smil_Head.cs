using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// The head element: metas, the optional metadata (RS-232 commands), the state data, the
    /// layout and the transitions, written in that order.
    /// </summary>
    public class Smil_Head
    {
        private List<Smil_Meta> _metas = new List<Smil_Meta>();
        private List<Smil_Transition> _transitions = new List<Smil_Transition>();

        [XmlElement("meta")]
        public Smil_Meta[] Metas
        {
            get { return _metas.ToArray(); }
            set { }
        }

        /// <summary>
        /// Null leaves the metadata element out.
        /// </summary>
        [XmlElement("metadata")]
        public Smil_Metadata Metadata { get; set; }

        [XmlElement("state")]
        public Smil_State State { get; set; } = new Smil_State();

        [XmlElement("layout")]
        public Smil_Layout Layout { get; set; } = new Smil_Layout();

        [XmlElement("transition")]
        public Smil_Transition[] Transitions
        {
            get { return _transitions.ToArray(); }
            set { }
        }

        public void Add(Smil_Meta meta)
        {
            _metas.Add(meta);
        }

        public void Add(Smil_Transition transition)
        {
            _transitions.Add(transition);
        }
    }
}
