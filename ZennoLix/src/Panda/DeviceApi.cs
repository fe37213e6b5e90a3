/*
 * Each member is its own bit; zero matches no named member.
 */
namespace ZennoLix.Panda
{
    public enum DeviceApi
    {
        Unknown		= 1 << 0,
        LanModeApi	= 1 << 1,
        Adapi10		= 1 << 2,
        Adapi20		= 1 << 3,
        Exp		= 1 << 4
    }
}
