using Amazon;
using Amazon.S3;
using Amazon.SecurityToken;

namespace ZennoLix.Weblib.CloudServer.AWS
{
    /// <summary>
    /// Where the S3 and STS clients send their requests. An empty ServiceUrl (the built-in value)
    /// means each region's own endpoints as listed in ServerHelper; a ServiceUrl such as
    /// "http://127.0.0.1:5000" sends everything there instead, with path-style bucket
    /// addressing when ForcePathStyle is set. Both start from the application settings
    /// "weblib.AWS.ServiceUrl" and "weblib.AWS.ForcePathStyle".
    /// </summary>
    public static class AWSEndpointSettings
    {
        public static string ServiceUrl { get; set; } = SAWebConstants.Setting("weblib.AWS.ServiceUrl", string.Empty);
        public static bool ForcePathStyle { get; set; } = bool.Parse(SAWebConstants.Setting("weblib.AWS.ForcePathStyle", "false"));

        internal static bool IsOverridden
        {
            get { return !string.IsNullOrEmpty(ServiceUrl); }
        }

        internal static AmazonS3Config CreateS3Config(RegionEndpoint region)
        {
            var config = new AmazonS3Config() { ForcePathStyle = ForcePathStyle };
            if (IsOverridden)
            {
                config.ServiceURL = ServiceUrl;
                config.AuthenticationRegion = (region ?? RegionEndpoint.USEast1).SystemName;
            }
            else
            {
                config.RegionEndpoint = region ?? RegionEndpoint.USEast1;
            }
            return config;
        }

        internal static AmazonSecurityTokenServiceConfig CreateSTSConfig()
        {
            var config = new AmazonSecurityTokenServiceConfig();
            if (IsOverridden)
            {
                config.ServiceURL = ServiceUrl;
                config.AuthenticationRegion = RegionEndpoint.USEast1.SystemName;
            }
            return config;
        }
    }
}
