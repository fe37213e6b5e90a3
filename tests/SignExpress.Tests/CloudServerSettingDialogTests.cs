using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Amazon.IdentityManagement.Model;
using Xunit;
using SignExpress.UI.Utility;
using weblib.Tests.Cloud;
using ZennoLix.Weblib.CloudServer.AWS;

namespace SignExpress.Tests
{
    /// <summary>
    /// Cloud server settings dialog, Modify: the credentials file chosen must be of the server's
    /// IAM user. Runs against moto_server, where each IAM user made has its own user ID.
    /// </summary>
    [Collection("app")]
    public class CloudServerSettingDialogTests
    {
        private readonly AppFixture _fx;

        public CloudServerSettingDialogTests(AppFixture fx)
        {
            _fx = fx;
        }

        [Fact]
        public void ModifyRefusesTheCredentialsFileOfAnotherUser()
        {
            string url = AWSEndpointSettings.ServiceUrl;
            using (var moto = new MotoServer())
            {
                AWSEndpointSettings.ServiceUrl = moto.Url;
                try
                {
                    var config = new AWSS3ServerConfig() { Name = "moto", CredentialFilepath = _credentials_of_new_user(moto.Url, "owner") };
                    Assert.NotEmpty(config.CredentialUserID);
                    var model = new AWSServerSettingDialogViewModel(config, AWSServerSettingDialogViewModel.SettingMode.Modify);

                    model.CredentialFilepath = _credentials_of_new_user(moto.Url, "stranger");
                    Assert.False(model.IsSameIAMUserID);
                    Assert.True(model.IsCredentialInvalid);

                    model.CredentialFilepath = config.CredentialFilepath;
                    Assert.False(model.IsCredentialInvalid);
                }
                finally
                {
                    AWSEndpointSettings.ServiceUrl = url;
                }
            }
        }

        /// <summary>
        /// An IAM user with an access key, made through moto's IAM API (it checks no signature, the
        /// credential scope names the service), written as the program writes a credentials file.
        /// </summary>
        private string _credentials_of_new_user(string motoUrl, string user)
        {
            XElement key = null;
            foreach (var action in new[] { "CreateUser", "CreateAccessKey" })
            {
                using (var web = new WebClient() { Proxy = null })
                {
                    web.Headers[HttpRequestHeader.Authorization] = "AWS4-HMAC-SHA256 Credential=AKIATEST/20240101/us-east-1/iam/aws4_request, SignedHeaders=host, Signature=0";
                    web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    key = XElement.Parse(web.UploadString(motoUrl, "Version=2010-05-08&Action=" + action + "&UserName=" + user));
                }
            }
            string value(string name) => key.Descendants().First(e => e.Name.LocalName == name).Value;
            var path = Path.Combine(_fx.DataDir, user + ".csv");
            File.WriteAllText(path, AWSCredentialsFactory.GetCredentialString(new AccessKey() { UserName = user, AccessKeyId = value("AccessKeyId"), SecretAccessKey = value("SecretAccessKey") }));
            return path;
        }
    }
}
