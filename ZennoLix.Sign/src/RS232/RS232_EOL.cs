/*
 * Line-ending choices. The XML and Description text of CR_AND_LF is CR+LF, which a member name
 * cannot hold.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_EOL
    {
        [XmlEnum("CR"), Description("CR")]
        CR = 0,

        [XmlEnum("LF"), Description("LF")]
        LF = 1,

        [XmlEnum("CR+LF"), Description("CR+LF")]
        CR_AND_LF = 2
    }
}
