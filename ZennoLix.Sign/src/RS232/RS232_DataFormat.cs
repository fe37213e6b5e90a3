/*
 * Data format choices for RS232. XML uses lowercase text, and Description is display text.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_DataFormat
    {
        [XmlEnum("ascii"), Description("ASCII")]
        ASCII = 0,

        [XmlEnum("binary"), Description("binary")]
        Binary = 1
    }
}
