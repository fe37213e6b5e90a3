/*
 * Parity settings numbered 0–2. XML and Description both use lowercase text.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_Parity
    {
        [XmlEnum("none"), Description("none")]
        None = 0,

        [XmlEnum("odd"), Description("odd")]
        Odd = 1,

        [XmlEnum("even"), Description("even")]
        Even = 2
    }
}
