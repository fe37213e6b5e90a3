namespace ZennoLix.Panda
{
    /// <summary>
    /// Player models as flags, one bit each, so a set of models can be held as one filter value
    /// (the LAN player filter starts at Unknown and ORs in each profile's type). Unknown is bit 0,
    /// so a filter always admits players whose model is not known (Unknown is also the type given
    /// when no profile names the model).
    /// </summary>
    [System.Flags]
    public enum DeviceType : long
    {
        Unknown     = 1L << 0,
        XMP         = 1L << 1,
        XDS101      = 1L << 2,
        XMP120      = 1L << 3,
        NMP210      = 1L << 4,
        EP1020r     = 1L << 5,
        XDS151      = 1L << 6,
        XDK081      = 1L << 7,
        XMP320      = 1L << 8,
        XDS195      = 1L << 9,
        XDS245      = 1L << 10,
        Cosmos      = 1L << 11,
        XMP2200     = 1L << 12,
        XDS1068     = 1L << 13,
        XDS1062     = 1L << 14,
        XDK0760     = 1L << 15,
        XDK1140     = 1L << 16,
        MBR1100     = 1L << 17,
        XDS1070     = 1L << 18,
        XDO0548     = 1L << 19,
        XMP7300     = 1L << 20,
        XDS2288     = 1L << 21,
        XDS1088     = 1L << 22,
        XDS1588     = 1L << 23,
        XDS1098     = 1L << 24,
        XMP6552     = 1L << 25,
        CDM         = 1L << 26,
        XMP8550     = 1L << 27,
        XDSCATA12   = 1L << 28,
        WRPCATA12   = 1L << 29,
        Generic     = 1L << 30,
        NMP         = 1L << 31,
        HMP         = 1L << 32,
        AndroidAuto = 1L << 33,
        Exp         = 1L << 34
    }
}
