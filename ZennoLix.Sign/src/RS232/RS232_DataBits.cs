/*
 * RS232 data bits. Values 0–3 are indices, and the bit count is in the text, so (int)DATA_8 is 3.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_DataBits
    {
        [XmlEnum("5"), Description("5")]
        DATA_5 = 0,


        [XmlEnum("6"), Description("6")]
        DATA_6 = 1,

        [XmlEnum("7"), Description("7")]
        DATA_7 = 2,

        [XmlEnum("8"), Description("8")]
        DATA_8 = 3
    }
}
