using ZennoLix.Weblib.ZennoLixCare.v1;

namespace ZennoLix.Weblib.ZennoLixCare.License
{
    /// <summary>
    /// Licence categories, names and function scopes; both API versions use the same strings, so
    /// these are the V1 values.
    /// </summary>
    public static class LicenseConstants
    {
        public static readonly string LicenseCategory_iCare = LicenseV1Constants.LicenseCategory_iCare;
        public static readonly string LicenseCategory_cloudUpdate = LicenseV1Constants.LicenseCategory_cloudUpdate;
        public static readonly string LicenseName_CloudUpdate = LicenseV1Constants.LicenseName_CloudUpdate;
        internal static readonly string DeviceFunction_UpdateCloudContent = LicenseV1Constants.DeviceFunction_UpdateCloudContent;
        internal static readonly string DeviceFunction_ChangeConfiguration = LicenseV1Constants.DeviceFunction_ChangeConfiguration;
        internal static readonly string DeviceFunction_GetScreenshot_Long = LicenseV1Constants.DeviceFunction_GetScreenshot_Long;
        internal static readonly string DeviceFunction_GetScreenshot_Normal = LicenseV1Constants.DeviceFunction_GetScreenshot_Normal;
    }
}
