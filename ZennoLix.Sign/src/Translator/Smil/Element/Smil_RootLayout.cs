/*
 * Holds a SMIL root layout's size and optional identifier for XmlSerializer, which writes Id as
 * the xml:id attribute and Width and Height as integer attributes.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_RootLayout
    {
        [XmlAttribute(@"xml:id")]
        public string Id { get; set; }
        [XmlAttribute("width")]
        public int Width { get; set; }
        [XmlAttribute("height")]
        public int Height { get; set; }
        internal Smil_RootLayout(string id, int width, int height)
        {
            this.Id = id;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Leaves Id null, so the layout carries only its size.
        /// </summary>
        internal Smil_RootLayout(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        internal Smil_RootLayout()
        {
        }
    }
}
