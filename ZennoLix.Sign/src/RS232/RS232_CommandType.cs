/*
 * Command kinds On, Off and Value, numbered 0–2.
 */
namespace ZennoLix.Sign.RS232
{
    public enum RS232_CommandType
    {
        On = 0,
        Off = 1,
        Value = 2
    }
}
