using System;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Addresses and fixed values of the first device-care API version. Settings as in
    /// ZennoLixCareConstants, under "weblib.CareV1.*".
    /// </summary>
    public static class ZennoLixCareConstantsV1
    {
        public static Uri IADEACARE_API_SERVER { get; private set; } = new Uri(SAWebConstants.Setting("weblib.CareV1.ApiServer", "https://care.zennolix.example/"));
        public static Uri IADEACARE_UI { get; private set; } = new Uri(SAWebConstants.Setting("weblib.CareV1.UI", "https://care.zennolix.example/login"));

        /// <summary>
        /// Path every V1 call starts with.
        /// </summary>
        public static string BASE_URL { get; set; } = SAWebConstants.Setting("weblib.CareV1.BaseUrl", "/v1/");

        public static string IADEACARE_APPLICATION_ID { get; set; } = SAWebConstants.Setting("weblib.CareV1.ApplicationId", "signage-authoring");
        public static string IADEACARE_APPLICATION_SECRET { get; set; } = SAWebConstants.Setting("weblib.CareV1.ApplicationSecret", string.Empty);
        /// <summary>
        /// Sent in the APPID header of every V1 call.
        /// </summary>
        public static string APP_ID { get; set; } = SAWebConstants.Setting("weblib.CareV1.AppId", "signage-authoring");

        public static string SECURITY_ID_FOR_IAM_CREDENTIAL { get; set; } = SAWebConstants.Setting("weblib.CareV1.CredentialSecurityId", "iamCredential");

        public const string CONTENT_TYPE_JSON = "application/json";
        /// <summary>
        /// Seconds a V1 call may wait for its reply.
        /// </summary>
        public const int URI_DEFAULT_TIMEOUT = 30;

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
