namespace ZennoLix.Panda
{
    /// <summary>
    /// Every value is a single bit, Unknown included, so no member equals zero. Xmp is the SOAP
    /// driver's API (Adapi10) and Nmp the HTTP form API (LanModeApi) under the names the sign
    /// library uses.
    /// </summary>
    public enum DeviceApi
    {
        Unknown		= 1 << 0,
        LanModeApi	= 1 << 1,
        Adapi10		= 1 << 2,
        Adapi20		= 1 << 3,
        Exp		= 1 << 4,
        Xmp		= Adapi10,
        Nmp		= LanModeApi
    }
}
