/*
 * RS232 baud rates. Each member's number is only its position, 0–7, and the rate itself lives in
 * the XmlEnum and Description text.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_BaudRate
    {
        [XmlEnum("1800"), Description("1800")]
        Rate_1800 = 0,

        [XmlEnum("2400"), Description("2400")]
        Rate_2400 = 1,

        [XmlEnum("4800"), Description("4800")]
        Rate_4800 = 2,

        /// <summary>
        /// For example, (int)Rate_9600 is 3, while its XML text and Description are both 9600.
        /// </summary>
        [XmlEnum("9600"), Description("9600")]
        Rate_9600 = 3,

        [XmlEnum("19200"), Description("19200")]
        Rate_19200 = 4,

        [XmlEnum("38400"), Description("38400")]
        Rate_38400 = 5,

        [XmlEnum("57600"), Description("57600")]
        Rate_57600 = 6,

        [XmlEnum("115200"), Description("115200")]
        Rate_115200 = 7
    }
}
