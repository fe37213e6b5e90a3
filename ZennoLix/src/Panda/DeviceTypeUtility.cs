/*
 * Maps device types to hardware families, maps families to the API a driver must use, and parses
 * type names. ApiOfType goes through FamilyOfType, so a type missing from the family switch comes
 * out as Unknown family and then Unknown API.
 */
using System;

namespace ZennoLix.Panda
{
    public static class DeviceTypeUtility
    {
        /// <summary>
        /// Several device types share a family. Any type not listed, including Unknown, gives
        /// DeviceHardwareFamily.Unknown, so a new device type needs a case here before ApiOfType
        /// can report an API for it.
        /// </summary>
        public static DeviceHardwareFamily FamilyOfType(this DeviceType type)
        {
            switch (type)
            {
                case DeviceType.XMP:
                    return DeviceHardwareFamily.SMP863X;

                case DeviceType.XDS101:
                case DeviceType.XMP120:
                case DeviceType.NMP210:
                case DeviceType.EP1020r:
                case DeviceType.XDS151:
                case DeviceType.XDK081:
                    return DeviceHardwareFamily.SK8855;

                case DeviceType.XMP320:
                case DeviceType.XDS195:
                case DeviceType.XDS245:
                case DeviceType.Cosmos:
                    return DeviceHardwareFamily.SMP864X;

                case DeviceType.XMP2200:
                case DeviceType.XDS1068:
                case DeviceType.XDS1062:
                case DeviceType.XDK0760:
                case DeviceType.XDK1140:
                    return DeviceHardwareFamily.AML8726M3;

                case DeviceType.MBR1100:
                case DeviceType.XDS1070:
                case DeviceType.XDO0548:
                    return DeviceHardwareFamily.RK3188;

                case DeviceType.XMP7300:
                case DeviceType.XDS2288:
                case DeviceType.XDS1088:
                case DeviceType.XDS1588:
                    return DeviceHardwareFamily.RK3288;

                case DeviceType.XDS1098:
                case DeviceType.XMP6552:
                    return DeviceHardwareFamily.RK3368;

                case DeviceType.CDM:
                    return DeviceHardwareFamily.CDM;

                case DeviceType.XMP8550:
                case DeviceType.XDSCATA12:
                case DeviceType.WRPCATA12:
                    return DeviceHardwareFamily.RK3566;

                case DeviceType.Generic:
                    return DeviceHardwareFamily.Generic;

                default:
                    return DeviceHardwareFamily.Unknown;
            }
        }

        /// <summary>
        /// Each family maps to LanModeApi, Adapi10 or Adapi20, and any unlisted family gives
        /// Unknown. For example, XMP320 gives SMP864X and then Adapi10, and XMP8550 gives RK3566
        /// and then Adapi20.
        /// </summary>
        public static DeviceApi ApiOfType(this DeviceType type)
        {
            switch (FamilyOfType(type))
            {
                case DeviceHardwareFamily.ES6425:
                case DeviceHardwareFamily.SMP862X:
                    return DeviceApi.LanModeApi;

                case DeviceHardwareFamily.SMP863X:
                case DeviceHardwareFamily.SK8855:
                case DeviceHardwareFamily.SMP864X:
                    return DeviceApi.Adapi10;

                case DeviceHardwareFamily.AML8726M3:
                case DeviceHardwareFamily.RK3188:
                case DeviceHardwareFamily.RK3288:
                case DeviceHardwareFamily.CDM:
                case DeviceHardwareFamily.Generic:
                case DeviceHardwareFamily.RK3368:
                case DeviceHardwareFamily.RK3566:
                    return DeviceApi.Adapi20;

                default:
                    return DeviceApi.Unknown;
            }
        }

        /// <summary>
        /// Case-insensitive, so xmp320 gives XMP320. Unknown names, empty strings and null all give
        /// Unknown, since ArgumentNullException derives from ArgumentException; a numeric string is
        /// accepted by Enum.Parse even without a matching member.
        /// </summary>
        public static DeviceType Parse(string str)
        {
            try
            {
                return (DeviceType)Enum.Parse(typeof(DeviceType), str, true);
            }
            catch (ArgumentException)
            {
                return DeviceType.Unknown;
            }
        }
    }
}
