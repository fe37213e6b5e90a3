/*
 * Plain property bags for a license record and the device identities tied to it. Nothing here
 * validates or converts values: dates stay strings, and the key's duration is a whole number of
 * days.
 */
namespace ZennoLix.Weblib.ZennoLixCare
{
    public class LicenseRawInfo
    {
        /// <summary>
        /// Owner and assignee share the DeviceCharacteristicInfo shape, so both carry the same set
        /// of account, player and virtual device identifiers.
        /// </summary>
        public DeviceCharacteristicInfo ownerID { get; set; }

        public DeviceCharacteristicInfo assignee { get; set; }

        public int licenseKeyDurationInDay { get; set; }

        public string licenseToken { get; set; }

        public string licenseCategory { get; set; }

        public string licenseVersion { get; set; }

        public int licenseLevelInCategory { get; set; }

        public string licenseName { get; set; }

        public string licenseShowName { get; set; }

        public bool isFreeLicense { get; set; }

        public bool isLicenseTransferable { get; set; }

        public bool isLicenseKeyActivated { get; set; }

        /// <summary>
        /// Activation and expiry dates are kept as raw strings; this class does no parsing or time
        /// zone handling.
        /// </summary>
        public string licenseKeyActivateDate { get; set; }

        public string licenseKeyExpiryDate { get; set; }

        public string licenseKeyPartialCode { get; set; }

        public bool isExpired { get; set; }
    }

    public class DeviceCharacteristicInfo
    {
        public string AccountID { set; get; }

        public string PlayerID { set; get; }

        public string VirtualDeviceID { set; get; }

        public string VirtualDevicePairedID { set; get; }

        public string Name { set; get; }
    }
}
