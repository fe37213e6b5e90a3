/*
 * Flags enum. All is 0, so All | Http equals Http.
 */
using System;

namespace ZennoLix.Sign.Utility.DataValidator
{
    [Flags]
    public enum UriProtocal
    {
        All = 0x00,
        Http = 0x01,
        Ftp = 0x02,
        Rtsp = 0x04
    }
}
