/*
 * Stores a width and height that XML serialization writes as elements W and H.
 */
namespace ZennoLix.Sign.Model
{
    public class Layout
    {
        [System.Xml.Serialization.XmlElement("W")]
        public int Width { get; set; }
        [System.Xml.Serialization.XmlElement("H")]
        public int Height { get; set; }
        /// <summary>
        /// Derived rather than stored, so it is kept out of the XML. It is true only when both are
        /// nonzero: 800 by 0 counts as unlimited.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsLimited { get => Width != 0 && Height != 0; }

        public void Reset()
        {
            Width = 0;
            Height = 0;
        }

        public Layout(int width, int height)
		{
            Width = width;
            Height = height;
        }

        /// <summary>
        /// XmlSerializer requires a parameterless constructor; an instance created this way starts
        /// at 0 by 0, so it is unlimited.
        /// </summary>
        public Layout() { Reset(); }
    }    
}
