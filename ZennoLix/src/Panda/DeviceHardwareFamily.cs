namespace ZennoLix.Panda
{
    /// <summary>
    /// Flags enum that starts at bit 0 with Unknown, so a zero value (DeviceHardwareNone) matches no
    /// family. A new family takes the next free bit, 1 &lt;&lt; 17.
    /// </summary>
    [System.Flags]
    public enum DeviceHardwareFamily
    {
        Unknown		= 1 << 0,
        ES6425		= 1 << 1,
        SMP862X		= 1 << 2,
        SMP863X		= 1 << 3,
        SK8855		= 1 << 4,
        SMP864X		= 1 << 5,
        AML8726M3	= 1 << 6,
        RK3188		= 1 << 7,
        RK3288		= 1 << 8,
        CDM         = 1 << 9,
        Generic     = 1 << 10,
        RK3368      = 1 << 11,
        RK3566      = 1 << 12,
        T410_RK3188_NoX264 = 1 << 13,
        T410_RK2918 = 1 << 14,
        S900_AM8726m1U = 1 << 15,
        OCTOPUS     = 1 << 16,
        DeviceHardwareNone = 0
    }
}
