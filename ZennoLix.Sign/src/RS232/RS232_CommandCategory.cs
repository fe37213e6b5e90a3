/*
 * RS232 command categories; only ScreenPower, value 0, is declared.
 */
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZennoLix.Sign.RS232
{
    public enum RS232_CommandCategory
    {
        [XmlEnum("ScreenPower"), Description("Screen on/off")]
        ScreenPower = 0
    }
}
