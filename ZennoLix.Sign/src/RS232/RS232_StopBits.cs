/*
 * Stop bits. Values equal the counts, and no member has value 0.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_StopBits
    {
        [XmlEnum("1"), Description("1")]
        Stop_1 = 1,

        [XmlEnum("2"), Description("2")]
        Stop_2 = 2
    }
}
