using System;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Addresses of the device-care service (API version v23July2019): the server, its sign-in
    /// page and the base path of each part of its API, and this program's application ID and
    /// secret. Each value is a setting that starts from the application setting of the same
    /// name ("weblib.Care.ApiServer" and so on) or the built-in value, and can be changed while
    /// running.
    /// </summary>
    public static class ZennoLixCareConstants
    {
        public static Uri IADEACARE_API_SERVER { get; private set; } = new Uri(SAWebConstants.Setting("weblib.Care.ApiServer", "https://care.zennolix.example/"));
        public static Uri IADEACARE_UI { get; private set; } = new Uri(SAWebConstants.Setting("weblib.Care.UI", "https://care.zennolix.example/login"));

        public static string IADEACARE_APPLICATION_ID { get; set; } = SAWebConstants.Setting("weblib.Care.ApplicationId", "signage-authoring");
        public static string IADEACARE_APPLICATION_SECRET { get; set; } = SAWebConstants.Setting("weblib.Care.ApplicationSecret", string.Empty);

        public static string APPLICATION_BASE_PATH { get; set; } = SAWebConstants.Setting("weblib.Care.ApplicationPath", "/api/application/v1/");
        public static string ACCOUNT_BASE_PATH { get; set; } = SAWebConstants.Setting("weblib.Care.AccountPath", "/api/account/v1/");
        public static string DEVICE_BASE_PATH { get; set; } = SAWebConstants.Setting("weblib.Care.DevicePath", "/api/device/v1/");
        public static string LICENSE_BASE_PATH { get; set; } = SAWebConstants.Setting("weblib.Care.LicensePath", "/api/license/v1/");
        public static string S3_BASE_PATH { get; set; } = SAWebConstants.Setting("weblib.Care.S3Path", "/api/s3/v1/");

        /// <summary>
        /// Name under which the account's cloud storage credential is kept as security data.
        /// </summary>
        public static string SECURITY_ID_FOR_IAM_CREDENTIAL { get; set; } = SAWebConstants.Setting("weblib.Care.CredentialSecurityId", "iamCredential");

        public static void UpdateServerBaseUrl(string url)
        {
            IADEACARE_API_SERVER = new Uri(url);
        }

        public static void UpdateUILocation(string url)
        {
            IADEACARE_UI = new Uri(url);
        }
    }
}
