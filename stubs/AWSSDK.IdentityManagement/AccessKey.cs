// Stand-in for the AWS IAM client library's AccessKey model, written from this program's one caller
// (AWSCredentialsFactory.GetCredentialString): an IAM user's access key pair.
namespace Amazon.IdentityManagement.Model
{
    public class AccessKey
    {
        public string UserName { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
    }
}
