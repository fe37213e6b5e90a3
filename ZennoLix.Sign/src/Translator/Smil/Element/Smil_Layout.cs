using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// The layout element: the root-layout (the screen) and the regions, written in the order
    /// they were added.
    /// </summary>
    public class Smil_Layout
    {
        private List<Smil_Region> _regions = new List<Smil_Region>();

        [XmlElement("root-layout")]
        public Smil_RootLayout RootLayout { get; set; }

        [XmlElement("region")]
        public Smil_Region[] Regions
        {
            get { return _regions.ToArray(); }
            set { }
        }

        public void Add(Smil_Region region)
        {
            _regions.Add(region);
        }
    }
}
